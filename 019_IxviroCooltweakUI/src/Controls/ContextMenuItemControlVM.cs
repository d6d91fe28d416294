/*
 * A view model for one node of an editable context-menu tree, wrapping a private clone of a
 * ContextMenuItemInfo and building one child view model per child info, recursively. When a child
 * is added to Items, Items_CollectionChanged sets its Parent and subscribes to its events. Delete,
 * Create, Update, Copy, Cut, Paste and CommandUpdate therefore travel up the chain unchanged, and
 * a listener on the root still receives the originating node. MenuActions works out which actions
 * fit the node's current state, and HandleAction checks that list again before acting. Structural
 * changes register an undo action built from a snapshot of the tree, perform the change, then
 * commit. ToContextMenuItemInfo turns the view model tree back into info objects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls.Dialogs;
using Ixviro.Cooltweak.UI.ViewModels;
using Ixviro.Cooltweak.Localization;
using Ixviro.Wpf.ViewModels;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Common.Features;
using Ixviro.Cooltweak.UI.Features;

namespace Ixviro.Cooltweak.UI.Controls
{
    public class ContextMenuItemControlVM : BaseLocalizedVM, IEquatable<ContextMenuItemControlVM>, INotifyPropertyChanged
    {
        #region Events

        /// <summary>
        /// Raised by OnDelete with this node as both sender and payload; parents re-raise it
        /// through OnDeleteForward without wrapping it again.
        /// </summary>
        public event EventHandler<Core.Utils.EventArgs<ContextMenuItemControlVM>> Delete;
        public void OnDelete()
        {
            // Copying the delegate to a local before the null check means a handler removed
            // between the check and the call cannot cause a null invocation.
            var handler = Delete;
            if (handler != null) handler(this, new Core.Utils.EventArgs<ContextMenuItemControlVM>(this));
        }
        /// <summary>
        /// Re-raises a child's event with the child's own sender and arguments, so every ancestor
        /// passes the originating node upward untouched.
        /// </summary>
        protected void OnDeleteForward(object sender, Core.Utils.EventArgs<ContextMenuItemControlVM> args)
        {
            var handler = Delete;
            if (handler != null) handler(sender, args);
        }

        public event EventHandler<Core.Utils.EventArgs<ContextMenuItemControlVM>> Create;
        public void OnCreate()
        {
            var handler = Create;
            if (handler != null) handler(this, new Core.Utils.EventArgs<ContextMenuItemControlVM>(this));
        }
        protected void OnCreateForward(object sender, Core.Utils.EventArgs<ContextMenuItemControlVM> args)
        {
            var handler = Create;
            if (handler != null) handler(sender, args);
        }

        public event EventHandler<Core.Utils.EventArgs<ContextMenuItemControlVM>> Update;
        public void OnUpdate()
        {
            var handler = Update;
            if (handler != null) handler(this, new Core.Utils.EventArgs<ContextMenuItemControlVM>(this));
        }
        protected void OnUpdateForward(object sender, Core.Utils.EventArgs<ContextMenuItemControlVM> args)
        {
            var handler = Update;
            if (handler != null) handler(sender, args);
        }

        /// <summary>
        /// Unlike the other events, the payload is the picked CommandInfo rather than a node; the
        /// sender identifies the node that asked for it.
        /// </summary>
        public event EventHandler<Core.Utils.EventArgs<CommandInfo>> CommandUpdate;
        public void OnCommandUpdate(CommandInfo command)
        {
            var handler = CommandUpdate;
            if (handler != null) handler(this, new Core.Utils.EventArgs<CommandInfo>(command));
        }
        protected void OnCommandUpdateForward(object sender, Core.Utils.EventArgs<CommandInfo> args)
        {
            var handler = CommandUpdate;
            if (handler != null) handler(sender, args);
        }

        public event EventHandler<Core.Utils.EventArgs<ContextMenuItemControlVM>> Copy;
        public void OnCopy()
        {
            var handler = Copy;
            if (handler != null) handler(this, new Core.Utils.EventArgs<ContextMenuItemControlVM>(this));
        }
        protected void OnCopyForward(object sender, Core.Utils.EventArgs<ContextMenuItemControlVM> args)
        {
            var handler = Copy;
            if (handler != null) handler(sender, args);
        }

        public event EventHandler<Core.Utils.EventArgs<ContextMenuItemControlVM>> Cut;
        public void OnCut()
        {
            var handler = Cut;
            if (handler != null) handler(this, new Core.Utils.EventArgs<ContextMenuItemControlVM>(this));
        }
        protected void OnCutForward(object sender, Core.Utils.EventArgs<ContextMenuItemControlVM> args)
        {
            var handler = Cut;
            if (handler != null) handler(sender, args);
        }

        public event EventHandler<Core.Utils.EventArgs<ContextMenuItemControlVM>> Paste;
        public void OnPaste()
        {
            var handler = Paste;
            if (handler != null) handler(this, new Core.Utils.EventArgs<ContextMenuItemControlVM>(this));
        }
        protected void OnPasteForward(object sender, Core.Utils.EventArgs<ContextMenuItemControlVM> args)
        {
            var handler = Paste;
            if (handler != null) handler(sender, args);
        }

        /// <summary>
        /// Raised only by the EditLabel action. Items_CollectionChanged does not subscribe to it,
        /// so it is not forwarded to parents and only direct listeners of this node hear it.
        /// </summary>
        public event EventHandler LabelFocusRequest;
        protected void OnLabelFocusRequest()
        {
            var handler = LabelFocusRequest;
            if (handler != null) handler(this, new EventArgs());
        }

        #endregion Events


        #region Properties

        #region MenuContainer

        /// <summary>
        /// Set by the constructor and handed to every child that Load creates, so the whole tree
        /// built from one call shares one container.
        /// </summary>
        public ContextMenuVM MenuContainer { get; protected set; }

        #endregion

        #region RootNode

        /// <summary>
        /// Walks the Parent chain recursively; a node whose Parent is null is its own root.
        /// </summary>
        public ContextMenuItemControlVM RootNode
        {
            get
            {
                if (Parent == null) return this;
                return Parent.RootNode;
            }
        }

        #endregion

        #region Parent

        /// <summary>
        /// Assigned by the parent's Items_CollectionChanged when this node is added, and cleared by
        /// Unload.
        /// </summary>
        public ContextMenuItemControlVM Parent { get; set; }

        #endregion

        #region Items

        /// <summary>
        /// The handler attached in the constructor wires every child added here, setting its Parent
        /// and subscribing to its events.
        /// </summary>
        protected ObservableCollection<ContextMenuItemControlVM> items = new ObservableCollection<ContextMenuItemControlVM>();
        public ObservableCollection<ContextMenuItemControlVM> Items { get { return items; } }

        #endregion

        #region Id

        /// <summary>
        /// Shared by all instances. Load takes the next value with Interlocked.Increment, so the
        /// first node loaded gets 1 and the next gets 2. Loading the same instance again gives it a
        /// new Id. Equals and IsDescendantOf compare nodes by this Id.
        /// </summary>
        private static int _InstanceCounter;
        public int Id { get; protected set; }

        #endregion

        #region CurrentMenuItemInfo

        /// <summary>
        /// The clone made in Load. Label, CommandId and icon edits write into it, and
        /// ToContextMenuItemInfo refills its Items.
        /// </summary>
        protected ContextMenuItemInfo CurrentMenuItemInfo { get; private set; }

        #endregion

        #region Label

        /// <summary>
        /// The last committed label. It starts as the loaded label and is advanced by
        /// SendUpdateIfModified. The Label setter falls back to it on empty input, and
        /// CancelLabelChange restores it.
        /// </summary>
        protected string previousLabel;
        [LocalizableProperty]
        public string Label
        {
            // Reads through CurrentMenuItemInfo, so it needs Load to have run with a non-null
            // info.
            get { return CurrentMenuItemInfo.Label; }
            set
            {
                // The existing localized flag survives only on the empty-input path; any non-empty
                // text counts as typed text and is stored as not localized.
                var isLocalized = CurrentMenuItemInfo.IsLocalized;
                // Check label is not null or empty, or use previous value if it is!
                if (string.IsNullOrEmpty(value))
                {
                    // A null or empty value reverts to the committed label instead of storing a
                    // blank one.
                    value = previousLabel;
                }
                else
                {
                    // Replace disallowed characters
                    var builder = new StringBuilder();
                    // Each character missing from ValidChars is replaced one-for-one by '?', so
                    // the length is unchanged before truncation.
                    foreach (char c in value)
                    {
                        if (!ContextMenuItemInfo.ValidChars.Contains(c))
                        {
                            builder.Append('?');
                        }
                        else
                        {
                            builder.Append(c);
                        }
                    }
                    value = builder.ToString();
                    isLocalized = false;

                    // Limit size to 30 characters
                    if (value.Length > 30)
                    {
                        // Truncation runs after replacement, so a 35-character input keeps its
                        // first 30 characters, including any '?' substitutions.
                        value = value.Substring(0, 30);
                    }
                }

                // The label and its localized flag are stored together. The notification and the
                // statistics flag below follow every assignment, including a revert to the
                // committed label.
                CurrentMenuItemInfo.SetLabel(value, isLocalized);
                base.OnPropertyChanged("Label");
                // Set on every assignment, even when the new text equals the current label.
                ApplicationStatistics.Editor.MenuIsRenamed = true;
            }
        }

        public string PreviousLabel { get { return previousLabel; } }

        #endregion

        #region CommandId

        /// <summary>
        /// Backed by CurrentMenuItemInfo; Guid.Empty means the node carries no command.
        /// IsEmptyFolder is notified because it is derived from this value.
        /// </summary>
        public Guid CommandId
        {
            get { return CurrentMenuItemInfo.CommandId; }
            set
            {
                CurrentMenuItemInfo.CommandId = value;
                OnPropertyChanged("CommandId");
                OnPropertyChanged("IsEmptyFolder");
            }
        }

        #endregion

        #region IsLiveModeCommand

        /// <summary>
        /// Filled in Load from the matching command's IsLive result.
        /// </summary>
        private bool isLiveModeCommand;
        public bool IsLiveModeCommand
        {
            get { return isLiveModeCommand; }
            set
            {
                isLiveModeCommand = value;
                OnPropertyChanged("IsLiveModeCommand");
            }
        }

        #endregion

        #region IsSelected

        protected bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Every property derived from selection is notified here, so bindings to the
                // button visibility, opacity and label brushes refresh together.
                isSelected = value;
                OnPropertyChanged("IsSelected");
                OnPropertyChanged("LabelForeground");
                OnPropertyChanged("LiveLabelForeground");
                OnPropertyChanged("IsMenuButtonVisible");
                OnPropertyChanged("IsMoveButtonVisible");
                OnPropertyChanged("ButtonsOpacity");
                // Deselection automatically cancels edit mode
                if (!IsSelected)
                {
                    // Leaving edit mode runs SendUpdateIfModified, so a rename still pending when
                    // the node is deselected is reported through Update.
                    IsEditMode = false;
                }
            }
        }

        #endregion

        #region IsRollOver

        protected bool isRollOver;
        public bool IsRollOver
        {
            get { return isRollOver; }
            set
            {
                isRollOver = value;
                OnPropertyChanged("IsRollOver");
                OnPropertyChanged("IsMenuButtonVisible");
                OnPropertyChanged("IsMoveButtonVisible");
                OnPropertyChanged("ButtonsOpacity");
                // The assignment does not store a value. It makes the private setter below
                // re-evaluate cascading rollover and notify the ancestors.
                IsCascadingRollover = value;
            }
        }

        #endregion

        #region IsCascadingRollover

        /// <summary>
        /// True when this node or any descendant is rolled over, computed recursively on each read.
        /// </summary>
        public bool IsCascadingRollover
        {
            get
            {
                if (IsRollOver) return true;
                return Items.Any(i => i.IsCascadingRollover);
            }
            // Stores nothing: it raises a change notification and hands the freshly computed value
            // to the parent, so each ancestor up to the root refreshes in turn.
            private set
            {
                OnPropertyChanged("IsCascadingRollover");
                if (Parent != null) Parent.IsCascadingRollover = IsCascadingRollover;
            }
        }

        #endregion

        #region IsExpanded

        /// <summary>
        /// Nodes start expanded.
        /// </summary>
        protected bool isExpanded = true;
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        #endregion

        #region IsEditable

        /// <summary>
        /// Editable, deletable and movable all default to true, and Load resets all three to true
        /// on every load.
        /// </summary>
        protected bool isEditable = true;
        public bool IsEditable
        {
            get { return isEditable; }
            set
            {
                isEditable = value;
                OnPropertyChanged("IsEditable");
            }
        }

        #endregion

        #region IsDeletable

        protected bool isDeletable = true;
        public bool IsDeletable
        {
            get { return isDeletable; }
            set
            {
                isDeletable = value;
                OnPropertyChanged("IsDeletable");
            }
        }

        #endregion

        #region IsMovable

        protected bool isMovable = true;
        public bool IsMovable
        {
            get { return isMovable; }
            set
            {
                isMovable = value;
                OnPropertyChanged("IsMovable");
            }
        }

        #endregion

        #region IsMenuButtonVisible

        /// <summary>
        /// Recomputed on read; the IsSelected and IsRollOver setters raise its change notification.
        /// </summary>
        public bool IsMenuButtonVisible { get { return IsSelected || IsRollOver; } }

        #endregion

        #region IsMoveButtonVisible

        /// <summary>
        /// The root (depth 0) never shows the move button. A depth-1 child shows it when movable
        /// and either selected or rolled over.
        /// </summary>
        public bool IsMoveButtonVisible { get { return Depth > 0 && IsMovable && (IsSelected || IsRollOver); } }

        #endregion

        #region ButtonsOpacity

        /// <summary>
        /// 1 when selected, 0.7 when only rolled over, 0 otherwise; selection wins when both are
        /// true.
        /// </summary>
        public double ButtonsOpacity { get { return (IsSelected) ? 1 : ((IsRollOver) ? 0.7 : 0); } }

        #endregion

        #region IconUrl

        protected string iconUrl;
        public string IconUrl
        {
            get
            {
                // A null or empty stored URL reads as the built-in resource image, so bindings
                // always get a path.
                if (string.IsNullOrEmpty(iconUrl))
                {
                    return @"/Ixviro.Cooltweak.Editor;component/Resources/images/logo_16.png";
                }
                else
                {
                    return iconUrl;
                }
            }
            set
            {
                iconUrl = value;
                // The check goes through the getter, so a null or empty value yields the default
                // resource path and writes nothing to the info. Any other value without the
                // resource marker is stored in the info as an unresolved icon path.
                if (!IconUrl.Contains(";component/"))
                {
                    CurrentMenuItemInfo.SetUnresolvedIconPath(IconUrl);
                }
                OnPropertyChanged("IconUrl");
            }
        }

        /// <summary>
        /// Captured in Load from the resolved icon path; nothing else in this class changes it
        /// afterwards.
        /// </summary>
        protected string previousIconUrl;
        public string PreviousIconUrl { get { return previousIconUrl; } }

        #endregion

        #region IsEditMode

        protected bool isEditMode;
        public bool IsEditMode
        {
            get { return isEditMode; }
            set
            {
                // A request to enter edit mode on a non-editable node is ignored. Leaving edit
                // mode is always allowed.
                if (!IsEditable && value) return;

                isEditMode = value;
                OnPropertyChanged("IsEditMode");
                // Every exit from edit mode, whether by deselection, ValidateLabelChange or
                // CancelLabelChange, reports a changed label through SendUpdateIfModified.
                if (!IsEditMode)
                {
                    SendUpdateIfModified();
                }
            }
        }

        #endregion

        #region Depth

        /// <summary>
        /// Counts ancestors recursively: the root is 0, a child 1, a grandchild 2.
        /// </summary>
        public int Depth { get { return (Parent != null) ? Parent.Depth + 1 : 0; } }

        #endregion

        #region HasCommand

        /// <summary>
        /// False for nodes whose CommandId is Guid.Empty.
        /// </summary>
        public bool HasCommand { get { return CommandId != Guid.Empty; } }

        #endregion

        #region ItemWidth

        protected double itemWidth;
        public double ItemWidth
        {
            // Indents by 20 per level: a stored width of 300 reads as 260 at depth 2.
            get { return itemWidth - 20 * Depth; }
            set
            {
                itemWidth = value;
                OnPropertyChanged("ItemWidth");
                // Children receive the raw width, not the indented one, so each level subtracts
                // its own indent from the same base value.
                foreach (var item in Items)
                {
                    item.ItemWidth = value;
                }
            }
        }

        #endregion

        #region LabelForeground

        /// <summary>
        /// Looked up in the application resources on each read; the 'as' cast yields null if the
        /// resource found is not a Brush.
        /// </summary>
        public Brush LabelForeground { get { return ((IsSelected) ? Application.Current.FindResource("TextWhiteSolidBrush") : Application.Current.FindResource("TextMiddleDarkBlueSolidBrush")) as Brush; } }

        #endregion

        #region LiveLabelForeground

        public Brush LiveLabelForeground { get { return ((IsSelected) ? Application.Current.FindResource("TextWhiteSolidBrush") : Application.Current.FindResource("FruityBlueTextBrush")) as Brush; } }

        #endregion

        #region MenuActions

        /// <summary>
        /// MenuActions never adds None, so HandleAction ignores it.
        /// </summary>
        public enum ContextMenuItemActions
        {
            None,
            EditLabel,
            EditPicture,
            AddSubItem,
            DeleteItem,
            Empty,
            Copy,
            Cut,
            Paste,
            ConvertToTweak
        }

        [LocalizableProperty]
        public IList<ContextMenuItemActions> MenuActions
        {
            get
            {
                // A new list is built on every read, with entries added in the order of the checks
                // below.
                IList<ContextMenuItemActions> actions = new List<ContextMenuItemActions>();

                if (IsEditable)
                {
                    actions.Add(ContextMenuItemActions.EditLabel);
                    actions.Add(ContextMenuItemActions.EditPicture);
                }
                if (GlobalManager.IsContextMenuChildCreationAvailable(this))
                {
                    actions.Add(ContextMenuItemActions.AddSubItem);
                }
                // Offered only for a non-root node with no children and no command, that is, an
                // empty folder below the root.
                if (Depth > 0 && Items.Count == 0 && CommandId == Guid.Empty)
                {
                    actions.Add(ContextMenuItemActions.ConvertToTweak);
                }
                if (GlobalManager.IsContextMenuCopyAvailable(this))
                {
                    actions.Add(ContextMenuItemActions.Copy);
                    actions.Add(ContextMenuItemActions.Cut);
                }
                // Paste depends on the clipboard content at the moment the list is read.
                var data = ApplicationClipboard.GetContextMenuItem();
                if (data != null && GlobalManager.IsContextMenuPasteAvailable(data.Item, this))
                {
                    actions.Add(ContextMenuItemActions.Paste);
                }
                if (Items.Count > 0)
                {
                    actions.Add(ContextMenuItemActions.Empty);
                }
                if (IsDeletable)
                {
                    actions.Add(ContextMenuItemActions.DeleteItem);
                }

                return actions;
            }
        }

        #endregion

        #region CommandState

        /// <summary>
        /// Set in Load from the matching command's validation state.
        /// </summary>
        protected CommandInfo.ValidationStates commandState;
        public CommandInfo.ValidationStates CommandState
        {
            get { return commandState; }
            set
            {
                commandState = value;
                OnPropertyChanged("CommandState");
                // Each property derived from the state is notified so the icon, tooltip and
                // validity bindings refresh together.
                OnPropertyChanged("IsCommandStateIconVisible");
                OnPropertyChanged("CommandStateIconUrl");
                OnPropertyChanged("IsCommandStateWarningTooltipVisible");
                OnPropertyChanged("IsCommandValid");
                OnPropertyChanged("IsEmptyFolder");
            }
        }

        #endregion

        #region IsCommandStateIconVisible

        public bool IsCommandStateIconVisible { get { return CommandState == CommandInfo.ValidationStates.Error; } }

        #endregion

        #region IsCommandValid

        public bool IsCommandValid
        {
            get { return CommandState != CommandInfo.ValidationStates.Error; }
            // Assignments are accepted but have no effect; the value always comes from
            // CommandState.
            set { }
        }

        #endregion

        #region IsCommandStateWarningTooltipVisible

        public bool IsCommandStateWarningTooltipVisible { get { return CommandState == CommandInfo.ValidationStates.Warning; } }

        #endregion

        #region CommandStateIconUrl

        public Uri CommandStateIconUrl
        {
            get
            {
                string type;
                switch (CommandState)
                {
                    // Error and Warning both map to the same image name; every other state maps to
                    // "none".
                    case CommandInfo.ValidationStates.Error: type = "warning21"; break;
                    case CommandInfo.ValidationStates.Warning: type = "warning21"; break;
                    default: type = "none"; break;
                }
                return new Uri(string.Format(@"/Ixviro.Cooltweak.Editor;component/Resources/images/{0}.png", type), UriKind.RelativeOrAbsolute);
            }
        }

        #endregion

        #region IsEmptyFolder

        /// <summary>
        /// Notified by the CommandId and CommandState setters and by every change to Items.
        /// </summary>
        public bool IsEmptyFolder { get { return CommandId == Guid.Empty && Items.Count == 0; } }

        #endregion

        #endregion Properties


        #region Methodes

        #region .ctor

        /// <summary>
        /// The collection handler is attached before Load, so children added during Load get their
        /// Parent and event forwarding. Without a command list, no command state is computed for
        /// this node or its children.
        /// </summary>
        public ContextMenuItemControlVM(ContextMenuVM menu, ContextMenuItemInfo menuitemInfo)
        {
            MenuContainer = menu;
            items.CollectionChanged += Items_CollectionChanged;

            Load(menuitemInfo);
        }

        public ContextMenuItemControlVM(ContextMenuVM menu, ContextMenuItemInfo menuitemInfo, IList<CommandInfo> commands)
        {
            MenuContainer = menu;
            items.CollectionChanged += Items_CollectionChanged;

            Load(menuitemInfo, commands);
        }

        #endregion

        #region Load

        public void Load(ContextMenuItemInfo menuitemInfo)
        {
            Load(menuitemInfo, null);
        }

        /// <summary>
        /// Rebuilds the node from menuitemInfo. Children are read from the passed info, while edits
        /// go to the clone.
        /// </summary>
        public void Load(ContextMenuItemInfo menuitemInfo, IList<CommandInfo> commands)
        {
            // Clears any previous children and the Parent reference. As a result, reloading a node
            // already in a tree leaves its Parent null until it is added to a collection again.
            Unload();
            // With null info the method stops after unloading. The node is left with no children,
            // and its other state is unchanged.
            if (menuitemInfo == null) return;
            CurrentMenuItemInfo = menuitemInfo.FlatClone();
            // A fresh Id on every load means a reloaded node no longer equals view models built
            // from its earlier load.
            Id = Interlocked.Increment(ref _InstanceCounter);
            previousLabel = menuitemInfo.Label;
            iconUrl = menuitemInfo.GetResolvedIconPath();
            previousIconUrl = menuitemInfo.GetResolvedIconPath();
            IsDeletable = true;
            IsMovable = true;
            IsEditable = true;
            // The command is matched by Id. If no command matches, CommandState and
            // IsLiveModeCommand keep their earlier values, which are the defaults on a new
            // instance.
            if (CurrentMenuItemInfo.CommandId != Guid.Empty && commands != null)
            {
                var command = commands.Where(c => c.Id == menuitemInfo.CommandId).FirstOrDefault();
                if (command != null)
                {
                    IList<CommandInfo.ValidationMessage> messages = new List<CommandInfo.ValidationMessage>();
                    CommandState = command.GetValidationState(out messages);
                    IsLiveModeCommand = command.IsLive();
                }
            }
            // Add menuitem children
            foreach (var childMenuitemInfo in menuitemInfo.Items)
            {
                // Children are built recursively with the same container and command list. Each
                // Add fires Items_CollectionChanged, which links the child to this node.
                Items.Add(new ContextMenuItemControlVM(MenuContainer, childMenuitemInfo, commands));
            }
        }

        public void Unload()
        {
            Parent = null;
            // The collection handler is detached while children are unloaded and cleared, then
            // attached again so later additions are still wired.
            items.CollectionChanged -= Items_CollectionChanged;
            // Unload children
            foreach (var child in Items) child.Unload();
            Items.Clear();
            items.CollectionChanged += Items_CollectionChanged;
        }

        #endregion

        #region IsDescendantOf

        /// <summary>
        /// Compares Ids up the Parent chain. A node is not its own descendant, and a null argument
        /// or a missing parent returns false. For a grandchild of X, the parent's Id differs from
        /// X's, so the method recurses; the parent's Parent is X, so it returns true.
        /// </summary>
        public bool IsDescendantOf(ContextMenuItemControlVM item)
        {
            if (item == null || Parent == null) return false;
            if (Parent.Id == item.Id) return true;
            return Parent.IsDescendantOf(item);
        }

        #endregion

        #region CreateNewChild

        public void CreateNewChild(string label, bool isLocalized, CommandInfo command)
        {
            // The child is created by GlobalManager, not by this method.
            GlobalManager.AddNewContextMenuChild(this, label, isLocalized, command);
        }

        #endregion

        #region HandleAction

        public void HandleAction(ContextMenuItemActions action)
        {
            // The offered actions are recomputed, so a request that no longer applies, such as
            // Paste with an empty clipboard or Empty on a childless node, does nothing.
            if (!MenuActions.Contains(action)) return;

            switch (action)
            {
                #region AddSubItem
                case ContextMenuItemActions.AddSubItem:
                    // The picker is shown only when the running application implements
                    // IHostApplication. The result arrives later through the handlers subscribed
                    // here, and they unsubscribe themselves.
                    var host = Application.Current as IHostApplication;
                    if (host != null)
                    {
                        var picker = host.ShowModalTweakPickerBox(TweakPickerBoxVM.PickContexts.CreateMenu);
                        picker.TweakSelected += AddSubItem_TweakSelected;
                        picker.Cancel += AddSubItem_Cancel;
                    }
                    break;
                #endregion

                #region ConvertToTweak
                case ContextMenuItemActions.ConvertToTweak:
                    var host2 = Application.Current as IHostApplication;
                    if (host2 != null)
                    {
                        // Same flow as AddSubItem, but the picked command is passed upward through
                        // CommandUpdate instead of creating a child.
                        var picker = host2.ShowModalTweakPickerBox(TweakPickerBoxVM.PickContexts.AddTweakToCommand);
                        picker.TweakSelected += ConvertToTweak_TweakSelected;
                        picker.Cancel += ConvertToTweak_Cancel;
                    }
                    break;
                #endregion

                #region DeleteItem
                case ContextMenuItemActions.DeleteItem:
                    // Record action
                    var a = new ContextMenuRefreshAllAction(
                        ContextMenuActionBase.MenuActions.MenuDelete,
                        ToContextMenuItemInfo(),
                        MenuContainer.ToContextMenuInfo(),
                        ConfigurationManager.Current.User.Commands);
                    UndoRedoContextMenuManager.Current.AddAction(a);
                    // Action
                    GlobalManager.DeleteContextMenuItem(this);
                    a.Commit();
                    // Notify
                    OnDelete();
                    break;
                #endregion

                #region Empty
                case ContextMenuItemActions.Empty:
                    // Record action
                    var b = new ContextMenuRefreshAllAction(
                        ContextMenuActionBase.MenuActions.MenuClear,
                        ToContextMenuItemInfo(),
                        MenuContainer.ToContextMenuInfo(),
                        ConfigurationManager.Current.User.Commands);
                    UndoRedoContextMenuManager.Current.AddAction(b);
                    // Action
                    GlobalManager.EmptyContextMenu(this);
                    b.Commit();
                    // Notify
                    OnUpdate();
                    break;
                #endregion

                #region EditLabel
                case ContextMenuItemActions.EditLabel:
                    // Global action
                    IsEditMode = true;
                    // Record action
                    var c = new ContextMenuNoUndoAction(ContextMenuActionBase.MenuActions.LabelChange);
                    UndoRedoContextMenuManager.Current.AddAction(c);
                    // Actions callback
                    OnLabelFocusRequest();
                    break;
                #endregion

                #region EditPicture
                case ContextMenuItemActions.EditPicture:
                    // Global action
                    IsSelected = true;
                    // Record action handeled by GlobalManager.AddMenuIcon()
                    // Actions
                    var dlg = DialogManager.GetOpenFileDialog(Translator.GetString("ContextMenu_ChooseIconTitle"), DocumentCategories.Images);
                    dlg.InitialDirectory = ConfigurationManager.Current.User.Preferences.ResourcesDirectory;
                    var result = dlg.ShowDialog();
                    if (result.HasValue && result.Value)
                    {
                        GlobalManager.AddMenuIcon(this, dlg.FileName);
                    }
                    break;
                #endregion

                #region Copy
                case ContextMenuItemActions.Copy:
                    // Copy, Cut and Paste only raise events; the actual work is left to whoever
                    // listens at the root.
                    OnCopy();
                    break;
                #endregion

                #region Cut
                case ContextMenuItemActions.Cut:
                    OnCut();
                    break;
                #endregion

                #region Paste
                case ContextMenuItemActions.Paste:
                    OnPaste();
                    break;
                #endregion

                default:
                    break;
            }
        }

        #endregion

        #region ValidateLabelChange

        public void ValidateLabelChange()
        {
            // Leaving edit mode first reports a changed label via Update. Then the latest
            // LabelChange action is committed, but only while it is still in the Registered state.
            IsEditMode = false;
            var action = UndoRedoContextMenuManager.Current.GetLastActionByType(ContextMenuActionBase.MenuActions.LabelChange);
            if (action != null && action.ActionState == UndoRedoActionBase.ActionStates.Registered)
            {
                action.Commit();
            }
        }

        #endregion

        #region CancelLabelChange

        public void CancelLabelChange()
        {
            // The committed label is restored before leaving edit mode, so SendUpdateIfModified
            // finds no difference and raises no Update. After that, the pending LabelChange action
            // is discarded.
            Label = PreviousLabel;
            IsEditMode = false;
            // Cancel undo/redo saved state
            var action = UndoRedoContextMenuManager.Current.GetLastActionByType(ContextMenuActionBase.MenuActions.LabelChange);
            if (action != null && action.ActionState == UndoRedoActionBase.ActionStates.Registered)
            {
                action.Discard();
            }
        }
        
        #endregion

        #region SendUpdateIfModified

        protected void SendUpdateIfModified()
        {
            // The committed label is advanced before Update is raised, so a second call with no
            // new edits does nothing.
            if (previousLabel != Label)
            {
                previousLabel = Label;
                OnUpdate();
            }
        }

        #endregion

        #region UpdateInternal

        protected override void UpdateInternal(CultureInfo culture)
        {
            base.UpdateInternal(culture);
            // The new culture is passed down to each child's Update, so relocalization covers the
            // whole subtree.
            foreach (var item in Items)
            {
                ((BaseLocalizedVM)item).Update(culture);
            }
        }

        #endregion

        #region ToContextMenuItemInfo

        public ContextMenuItemInfo ToContextMenuItemInfo()
        {
            // The held clone itself is reused. Its Items are rebuilt from the current children
            // recursively and the same instance is returned, so later edits to this node also show
            // in earlier results.
            var menuitemInfo = CurrentMenuItemInfo;
            menuitemInfo.Items.Clear();
            foreach (var item in Items)
            {
                menuitemInfo.Items.Add(item.ToContextMenuItemInfo());
            }
            return menuitemInfo;
        }

        #endregion

        #region Event Handlers

        protected void AddSubItem_TweakSelected(object sender, Core.Utils.EventArgs<CommandInfo> e)
        {
            var picker = sender as TweakPickerBox;
            // Both handlers are removed first, so a picker reaches this node at most once. A null
            // selection is then treated as nothing picked.
            picker.TweakSelected -= AddSubItem_TweakSelected;
            picker.Cancel -= AddSubItem_Cancel;
            if (e.Value == null) return;
            // Record action
            var a = new ContextMenuRefreshAllAction(
                ContextMenuActionBase.MenuActions.MenuAdd,
                ToContextMenuItemInfo(),
                MenuContainer.ToContextMenuInfo(),
                ConfigurationManager.Current.User.Commands);
            UndoRedoContextMenuManager.Current.AddAction(a);
            // Actions
            CreateNewChild("ContextMenu_NewNodeDefaultLabel", true, e.Value);
            // Commit
            a.Commit();
        }

        protected void AddSubItem_Cancel(object sender, EventArgs e)
        {
            // Cancelling removes both subscriptions and changes nothing else.
            var picker = sender as TweakPickerBox;
            picker.TweakSelected -= AddSubItem_TweakSelected;
            picker.Cancel -= AddSubItem_Cancel;
        }

        protected void ConvertToTweak_TweakSelected(object sender, Core.Utils.EventArgs<CommandInfo> e)
        {
            var picker = sender as TweakPickerBox;
            picker.TweakSelected -= ConvertToTweak_TweakSelected;
            picker.Cancel -= ConvertToTweak_Cancel;
            // A null selection ends the flow after unsubscribing; otherwise the command travels up
            // through CommandUpdate with this node as sender.
            if (e.Value == null) return;
            //  Send to parent (ConvertToTweakAction will do the rest)
            OnCommandUpdate(e.Value);
        }

        protected void ConvertToTweak_Cancel(object sender, EventArgs e)
        {
            // Cancelling removes both subscriptions and changes nothing else.
            var picker = sender as TweakPickerBox;
            picker.TweakSelected -= ConvertToTweak_TweakSelected;
            picker.Cancel -= ConvertToTweak_Cancel;
        }

        protected void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removed children stop forwarding events to this node, but their Parent is left as it
            // was.
            if (e.OldItems != null)
            {
                foreach (ContextMenuItemControlVM item in e.OldItems)
                {
                    item.Delete -= Item_Delete;
                    item.Create -= Item_Create;
                    item.Update -= Item_Update;
                    item.Copy -= Item_Copy;
                    item.Cut -= Item_Cut;
                    item.Paste -= Item_Paste;
                    item.CommandUpdate -= Item_CommandUpdate;
                }
            }
            // A Move or Replace lists the item under both old and new items, so it is unsubscribed
            // and then subscribed again, ending with exactly one subscription.
            if (e.NewItems != null)
            {
                foreach (ContextMenuItemControlVM item in e.NewItems)
                {
                    item.Parent = this;
                    item.Delete += Item_Delete;
                    item.Create += Item_Create;
                    item.Update += Item_Update;
                    item.Copy += Item_Copy;
                    item.Cut += Item_Cut;
                    item.Paste += Item_Paste;
                    item.CommandUpdate += Item_CommandUpdate;
                }
            }

            // Raised on every collection change, since adding or removing children changes the
            // empty-folder test.
            OnPropertyChanged("IsEmptyFolder");
        }

        /// <summary>
        /// Each child handler passes the child's sender and arguments on unchanged through the
        /// matching forward method.
        /// </summary>
        protected void Item_Delete(object sender, Core.Utils.EventArgs<ContextMenuItemControlVM> e)
        {
            OnDeleteForward(sender, e);
        }

        protected void Item_Create(object sender, Core.Utils.EventArgs<ContextMenuItemControlVM> e)
        {
            OnCreateForward(sender, e);
        }

        protected void Item_Update(object sender, Core.Utils.EventArgs<ContextMenuItemControlVM> e)
        {
            OnUpdateForward(sender, e);
        }

        protected void Item_CommandUpdate(object sender, Core.Utils.EventArgs<CommandInfo> e)
        {
            OnCommandUpdateForward(sender, e);
        }

        protected void Item_Copy(object sender, Core.Utils.EventArgs<ContextMenuItemControlVM> e)
        {
            OnCopyForward(sender, e);
        }

        protected void Item_Cut(object sender, Core.Utils.EventArgs<ContextMenuItemControlVM> e)
        {
            OnCutForward(sender, e);
        }

        protected void Item_Paste(object sender, Core.Utils.EventArgs<ContextMenuItemControlVM> e)
        {
            OnPasteForward(sender, e);
        }

        #endregion

        #endregion Methodes


        #region IEquatable<ContextMenuItemControlVM>

        /// <summary>
        /// Equality compares only Ids. Because every load draws a new Id, two separately loaded
        /// nodes never compare equal, even when built from the same info.
        /// </summary>
        public bool Equals(ContextMenuItemControlVM other)
        {
            if (other == null) return false;
            return Id == other.Id;
        }

        #endregion IEquatable<ContextMenuItemControlVM>

    }
}

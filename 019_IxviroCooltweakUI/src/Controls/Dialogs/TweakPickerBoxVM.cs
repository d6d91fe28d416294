/*
 * Backs a WPF dialog for choosing a tweak (a configured command), grouped into categories.
 * Initialize(context) rebuilds the category list from two sources: the static-list template
 * categories, and one category built from the user's first context menu. It then selects the model
 * mode and the first category. Choosing a category copies its commands into
 * SelectedCategoriesTweaks and selects the first one, which leaves only that tweak's description
 * visible. Setters raise change notifications for the computed properties that depend on them, so
 * bound panels and labels refresh. GetSelectedCommand hands out Clone(false) of the chosen
 * command, and nested view models wrap categories, commands and operations for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Web;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.UI.Controls.Dialogs
{
    public class TweakPickerBoxVM : BaseLocalizedVM, System.ComponentModel.INotifyPropertyChanged
    {
        #region Enums
        /// <summary>
        /// Each member name becomes part of the Title and HeaderLabel resource keys, and only
        /// CreateMenu makes the menu creation panel visible.
        /// </summary>
        public enum PickContexts
        {
            AddTweakToCommand,
            CreateMenu,
            PickATweak
        }
        /// <summary>
        /// ChooseFromModel shows the model panel and EmptyTweak shows the empty panel;
        /// IsMenuCreationWithActionSelected maps these to true and false.
        /// </summary>
        public enum TweakSelectionModes
        {
            ChooseFromModel,
            EmptyTweak
        }
        #endregion

        #region Getter & Setters

        #region UI
        protected PickContexts pickContext;
        public PickContexts PickContext
        {
            get { return this.pickContext; }
            // The visibility flag, title and header are computed from the context and have no
            // setters of their own, so they are notified here; dropping one leaves its binding
            // showing the old context.
            set
            {
                this.pickContext = value;
                this.OnPropertyChanged("PickContext");
                this.OnPropertyChanged("IsMenuCreationPanelVisible");
                this.OnPropertyChanged("Title");
                this.OnPropertyChanged("HeaderLabel");
            }
        }

        [LocalizablePropertyAttribute]
        public string Title
        {
            // The resource key is derived from the enum name, e.g. CreateMenu gives
            // "PickContexts_CreateMenu_Title"; renaming a PickContexts member requires renaming
            // its resource keys.
            get { return Translator.GetString(string.Format("PickContexts_{0}_Title", this.PickContext)); }
        }
        [LocalizablePropertyAttribute]
        public string HeaderLabel
        {
            // Uses the same key scheme as Title with a _Label suffix, e.g. PickATweak gives
            // "PickContexts_PickATweak_Label".
            get { return Translator.GetString(string.Format("PickContexts_{0}_Label", this.PickContext)); }
        }
        [LocalizablePropertyAttribute]
        public string SelectionLabel
        {
            get
            {
                // The resource key switches on whether a tweak is selected; the SelectedTweak
                // setter raises SelectionLabel so this text follows the selection.
                return Translator.GetString
                (
                    this.SelectedTweak == null
                    ? "Word_Tweak_Empty"
                    : "MsgTweakPicker_Header_SelectedTweak"
                );
            }
        }
        [LocalizablePropertyAttribute]
        public string SelectedTweakLabel
        {
            get
            {
                if (this.SelectedTweak != null)
                    return this.SelectedTweak.Label;
                else
                    return string.Empty;
            }
        }
        public Uri SelectedTweakIcon
        {
            get
            {
                if (this.SelectedTweak != null)
                    return this.SelectedTweak.IconPath;
                else
                    return null;
            }
        }
        [LocalizablePropertyAttribute]
        public Uri FolderMenuBackgroundImage
        {
            get
            {
                // Chooses a culture-specific image by two-letter language name, e.g. a French UI
                // culture yields "/Resources/CommandPicker/FolderMenu.fr.png".
                return new Uri
                (
                    string.Format
                    (
                        "/Resources/CommandPicker/FolderMenu.{0}.png",
                        System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName
                    ),
                    UriKind.RelativeOrAbsolute
                );
            }
        }

        #endregion

        #region Selection Modes
        protected TweakSelectionModes selectedSelectionMode;
        public TweakSelectionModes SelectedSelectionMode
        {
            get
            {
                return this.selectedSelectionMode;
            }
            // Three computed properties read this mode, including the bool proxy
            // IsMenuCreationWithActionSelected, so all of them are notified along with the mode
            // itself.
            set
            {
                this.selectedSelectionMode = value;
                this.OnPropertyChanged("SelectedSelectionMode");
                this.OnPropertyChanged("IsTweakModelPanelVisible");
                this.OnPropertyChanged("IsMenuCreationWithActionSelected");
                this.OnPropertyChanged("IsTweakEmptyPanelVisible");
            }
        }
        #endregion

        #region From Model
        protected readonly System.Collections.ObjectModel.ObservableCollection<CommandCategoryInfoVM> tweakCategories
            = new System.Collections.ObjectModel.ObservableCollection<CommandCategoryInfoVM>();
        public System.Collections.ObjectModel.ObservableCollection<CommandCategoryInfoVM> TweakCategories
        {
            get { return this.tweakCategories; }
        }

        protected CommandCategoryInfoVM selectedTweakCategory;
        public CommandCategoryInfoVM SelectedTweakCategory
        {
            get { return this.selectedTweakCategory; }
            // Changing the category immediately rebuilds the visible command list and reselects
            // its first command.
            set
            {
                this.selectedTweakCategory = value;
                this.OnPropertyChanged("SelectedTweakCategory");

                this.UpdateCommandList();
            }
        }

        protected readonly System.Collections.ObjectModel.ObservableCollection<CommandInfoVM> selectedCategoriesTweaks
            = new System.Collections.ObjectModel.ObservableCollection<CommandInfoVM>();
        public System.Collections.ObjectModel.ObservableCollection<CommandInfoVM> SelectedCategoriesTweaks
        {
            get { return this.selectedCategoriesTweaks; }
        }

        protected CommandInfoVM selectedTweak;
        public CommandInfoVM SelectedTweak
        {
            get { return this.selectedTweak; }
            set
            {
                // A null value falls back to the first tweak of the current list, so while that
                // list has entries the selection cannot be cleared; it stays null only when the
                // list is empty.
                this.selectedTweak = value ?? this.SelectedCategoriesTweaks.FirstOrDefault();
                this.OnPropertyChanged("SelectedTweak");
                this.OnPropertyChanged("SelectionLabel");
                this.OnPropertyChanged("SelectedTweakLabel");
                this.OnPropertyChanged("SelectedTweakIcon");

                // Only the selected tweak shows its description. The comparison is by Id, so any
                // other entry sharing the selected Id keeps its current visibility.
                if (this.selectedTweak != null)
                {
                    this.selectedTweak.IsDescriptionVisible = true;
                    foreach (CommandInfoVM tweak in this.SelectedCategoriesTweaks)
                        if (tweak.Id != this.selectedTweak.Id)
                            tweak.IsDescriptionVisible = false;
                }
            }
        }

        public bool IsTweakModelPanelVisible
        {
            get { return this.SelectedSelectionMode == TweakSelectionModes.ChooseFromModel; }
        }
        public bool IsTweakEmptyPanelVisible
        {
            get { return this.SelectedSelectionMode == TweakSelectionModes.EmptyTweak; }
        }
        #endregion

        #region Create Menu
        public bool IsMenuCreationPanelVisible
        {
            get { return this.PickContext == PickContexts.CreateMenu; }
        }
        public bool IsMenuCreationWithActionSelected
        {
            get { return this.SelectedSelectionMode == TweakSelectionModes.ChooseFromModel; }
            // Two-way proxy over SelectedSelectionMode: true maps to ChooseFromModel and false to
            // EmptyTweak, and the mode setter raises this property's notification.
            set { this.SelectedSelectionMode = value ? TweakSelectionModes.ChooseFromModel : TweakSelectionModes.EmptyTweak; }
        }
        #endregion

        public Ixviro.Cooltweak.Configuration.CommandInfo Command { get; set; }

        #endregion Getter & Setters

        #region Initialization

        /// <summary>
        /// Can run more than once, since UpdateInternal calls it on culture change; clearing the
        /// categories first keeps repeated calls from duplicating them.
        /// </summary>
        public void Initialize(PickContexts context)
        {
            this.PickContext = context;
            this.TweakCategories.Clear();

            #region Load Tweaks from configuration
            // Index of template commands, searched by Guid to resolve each static-list entry.
            System.Collections.Generic.IList<Ixviro.Cooltweak.Configuration.CommandInfo> allCommands = ConfigurationManager.Current.Application.Templates.Commands;
            // Only StaticList and UserCommands categories are loaded; every other category type is
            // ignored.
            foreach (CommandCategoryInfo category in from c in ConfigurationManager.Current.Application.Templates.Categories
                                                     where (c.CategoryType == CommandCategoryInfo.CategoryTypes.StaticList)
                                                           || (c.CategoryType == CommandCategoryInfo.CategoryTypes.UserCommands)
                                                     select c)
            {
                CommandCategoryInfoVM categoryVM = new CommandCategoryInfoVM(category);
                if (category.CategoryType == CommandCategoryInfo.CategoryTypes.StaticList)
                {
                    foreach (Guid commandId in category.Commands)
                    {
                        #region Load Command corresponding to Guid from index
                        // Linear search for each id; ids with no matching template command are
                        // skipped without error.
                        Ixviro.Cooltweak.Configuration.CommandInfo commandInfo = (from c in allCommands where c.Id == commandId select c).FirstOrDefault();
                        if (commandInfo != null)
                            categoryVM.Commands.Add(new CommandInfoVM(commandInfo));
                        #endregion
                    }
                    // A static list whose ids all failed to resolve is dropped rather than shown
                    // empty.
                    if (categoryVM.Commands.Count == 0)
                        categoryVM = null;
                }
                else
                {
                    // Only the first user context menu is used, and with none the user-commands
                    // category is dropped. A menu whose items resolve to no commands still yields
                    // the category, with an empty list.
                    Ixviro.Cooltweak.Configuration.ContextMenuInfo currentMenu = (from c in ConfigurationManager.Current.User.ContextMenus select c).FirstOrDefault();
                    if (currentMenu != null)
                    {
                        // Wraps the top-level items under a new root item so that one recursive
                        // call walks the whole tree.
                        ContextMenuItemInfo rootMenu = new ContextMenuItemInfo();
                        foreach (ContextMenuItemInfo menuItem in currentMenu.Items)
                            rootMenu.Items.Add(menuItem);

                        foreach (CommandInfoVM menuCommand in GetMenuCommandsRecursive(rootMenu))
                            categoryVM.Commands.Add(menuCommand);
                    }
                    else
                        categoryVM = null;
                }

                if (categoryVM != null)
                    this.TweakCategories.Add(categoryVM);
            }
            #endregion

            // The mode is set before the category because the category setter fills the list and
            // selects its first tweak. With no categories, the list is cleared and SelectedTweak
            // is not reassigned.
            this.SelectedSelectionMode = TweakSelectionModes.ChooseFromModel;
            this.SelectedTweakCategory = this.TweakCategories.FirstOrDefault();
        }

        /// <summary>
        /// Returns Clone(false) of the wrapped command rather than the instance held by the view
        /// model, or null when no tweak is selected.
        /// </summary>
        public Ixviro.Cooltweak.Configuration.CommandInfo GetSelectedCommand()
        {
            if (this.SelectedTweak != null)
                return this.SelectedTweak.Command.Clone(false);

            return null;
        }

        /// <summary>
        /// Depth-first and pre-order: an item's own command comes before its children's. For
        /// example, item A with a command, containing child B with a command, yields [A, B]. An
        /// item with Guid.Empty or an unknown CommandId adds nothing itself, but its children are
        /// still walked.
        /// </summary>
        protected IList<CommandInfoVM> GetMenuCommandsRecursive(ContextMenuItemInfo menu)
        {
            IList<CommandInfoVM> commands = new List<CommandInfoVM>();
            if (menu.CommandId != Guid.Empty)
            {
                Ixviro.Cooltweak.Configuration.CommandInfo actionCommandInfo = (from c in ConfigurationManager.Current.User.Commands where c.Id == menu.CommandId select c).FirstOrDefault();
                if (actionCommandInfo != null)
                {
                    // Label and description are changed on the Clone(false) result, not on the
                    // object taken from ConfigurationManager.Current.User.Commands.
                    actionCommandInfo = actionCommandInfo.Clone(false);
                    actionCommandInfo.Label = menu.Label;
                    // The description is a resource format string that receives the menu label as
                    // {0}.
                    actionCommandInfo.Description = string.Format(Translator.GetString("MsgCommander_DontAskForOnCommand_CheckboxText"), menu.Label);

                    // An explicit icon replaces the Id-based default that CommandInfoVM.IconPath
                    // would otherwise build.
                    commands.Add(new CommandInfoVM(actionCommandInfo) { IconPath = new Uri("pack://application:,,,/Ixviro.Cooltweak.UI.Controls;component/Resources/16x16-apps-universal-access-application-menu-icon.png", UriKind.RelativeOrAbsolute) });
                }
            }

            foreach (ContextMenuItemInfo menuItem in menu.Items)
                foreach (CommandInfoVM loadedMenuItem in this.GetMenuCommandsRecursive(menuItem))
                    commands.Add(loadedMenuItem);

            return commands;
        }

        /// <summary>
        /// Refills the same collection instance the view is bound to. When no category is selected
        /// the list stays empty and SelectedTweak is left as it was.
        /// </summary>
        protected void UpdateCommandList()
        {
            this.SelectedCategoriesTweaks.Clear();
            if (this.SelectedTweakCategory != null)
            {
                foreach (CommandInfoVM cmdInfoVM in this.SelectedTweakCategory.Commands)
                    this.SelectedCategoriesTweaks.Add(cmdInfoVM);

                // Goes through the setter so that labels and description visibility update; an
                // empty category gives null here.
                this.SelectedTweak = SelectedCategoriesTweaks.FirstOrDefault();
            }
        }

        /// <summary>
        /// On a culture change, rebuilds everything with the current context. This regenerates
        /// descriptions formatted once from Translator in GetMenuCommandsRecursive, and it resets
        /// the selection to the first category.
        /// </summary>
        protected override void UpdateInternal(System.Globalization.CultureInfo culture)
        {
            base.UpdateInternal(culture);
            this.Initialize(this.PickContext);
        }
        #endregion

        /// <summary>
        /// Forwards the interface event to the base PropertyChanged event, so listeners attached
        /// through INotifyPropertyChanged receive the base class notifications.
        /// </summary>
        event System.ComponentModel.PropertyChangedEventHandler System.ComponentModel.INotifyPropertyChanged.PropertyChanged
        {
            add { base.PropertyChanged += value; }
            remove { base.PropertyChanged -= value; }
        }

        #region View Models

        /// <summary>
        /// Wraps a configuration category for display; Initialize fills Commands after
        /// construction.
        /// </summary>
        public class CommandCategoryInfoVM : BaseLocalizedVM
        {
            public CommandCategoryInfoVM(CommandCategoryInfo cat)
            {
                this.category = cat;
            }

            protected CommandCategoryInfo category;
            [LocalizablePropertyAttribute]
            public string Label
            {
                get
                {
                    // When IsLocalized is set, the stored Label is used as a resource key;
                    // otherwise it is shown as literal text.
                    if (!this.category.IsLocalized)
                        return this.category.Label;

                    return Translator.GetString(this.category.Label);
                }
            }

            protected readonly System.Collections.ObjectModel.ObservableCollection<CommandInfoVM> commands
                = new System.Collections.ObjectModel.ObservableCollection<CommandInfoVM>();
            public System.Collections.ObjectModel.ObservableCollection<CommandInfoVM> Commands
            {
                get { return this.commands; }
            }
        }

        public class CommandInfoVM : Ixviro.Wpf.ViewModels.BaseLocalizedVM, System.ComponentModel.INotifyPropertyChanged
        {
            internal Ixviro.Cooltweak.Configuration.CommandInfo Command { get; private set; }
            public Guid Id
            {
                get { return this.Command.Id; }
            }

            protected Uri iconPath;
            public Uri IconPath
            {
                // Without an explicit icon, the path is built from the command Id as
                // "/Ixviro.Cooltweak.UI;component/Resources/{Id}.24.png". Setting null restores
                // this default.
                get { return this.iconPath ?? new Uri(string.Format("/Ixviro.Cooltweak.UI;component/Resources/{0}.24.png", this.Command.Id), UriKind.RelativeOrAbsolute); }
                set
                {
                    this.iconPath = value;
                    this.OnPropertyChanged("IconPath");
                }
            }

            [LocalizablePropertyAttribute]
            public string Label
            {
                get
                {
                    // Label and Description each have their own flag, so one can be a resource key
                    // while the other is literal text.
                    if (!this.Command.IsLabelLocalized)
                        return this.Command.Label;

                    return Translator.GetString(this.Command.Label);
                }
            }
            [LocalizablePropertyAttribute]
            public string Description
            {
                get
                {
                    if (!this.Command.IsDescriptionLocalized)
                        return this.Command.Description;

                    return Translator.GetString(this.Command.Description);
                }
            }

            [LocalizablePropertyAttribute]
            public string CommandOperationsDescription
            {
                get
                {
                    // Zero or one operation both use the Empty text; only two or more format the
                    // count, e.g. 3 operations fill {0} with 3.
                    if (this.Command.Operations.Count <= 1)
                        return Translator.GetString("Tweak_Operations_Empty");

                    return string.Format(Translator.GetString("Tweak_Operations_NotEmpty"), this.Command.Operations.Count);
                }
            }

            protected bool isDescriptionVisible;
            public bool IsDescriptionVisible
            {
                get { return this.isDescriptionVisible; }
                set
                {
                    this.isDescriptionVisible = value;
                    this.OnPropertyChanged("IsDescriptionVisible");
                }
            }

            /// <summary>
            /// Counts Operators, which is filled once in the constructor, whereas
            /// CommandOperationsDescription reads Command.Operations each time it is read.
            /// </summary>
            public bool HasMultipleOperators { get { return this.Operators.Count > 1; } }
            protected readonly IList<CommandOperationInfoVM> operators
                = new List<CommandOperationInfoVM>();
            public IList<CommandOperationInfoVM> Operators
            {
                get { return this.operators; }
            }

            public CommandInfoVM(Ixviro.Cooltweak.Configuration.CommandInfo command)
            {
                this.Command = command;
                // Operators is built once here; later changes to command.Operations are not
                // mirrored into it.
                foreach (OperationInfo info in command.Operations)
                    this.Operators.Add(new CommandOperationInfoVM(info));
            }

            event System.ComponentModel.PropertyChangedEventHandler System.ComponentModel.INotifyPropertyChanged.PropertyChanged
            {
                add { base.PropertyChanged += value; }
                remove { base.PropertyChanged -= value; }
            }
        }

        public class CommandOperationInfoVM : Ixviro.Wpf.ViewModels.BaseLocalizedVM, System.ComponentModel.INotifyPropertyChanged
        {
            internal Ixviro.Cooltweak.Configuration.OperationInfo Operation { get; private set; }

            protected Uri iconPath;
            public Uri IconPath
            {
                get
                {
                    // The default icon name comes from the lower-cased operation type, so each
                    // OperationType value needs a matching 32x32-tedim-{type}.png resource.
                    Uri defaultIconUri = this.iconPath
                                      ?? new Uri(string.Format("/Ixviro.Cooltweak.UI;component/Resources/32x32-tedim-{0}.png", this.Operation.OperationType.ToString().ToLowerInvariant()), UriKind.RelativeOrAbsolute);

                    return defaultIconUri;
                }
                set
                {
                    this.iconPath = value;
                    this.OnPropertyChanged("IconPath");
                }
            }
            [LocalizablePropertyAttribute]
            public string Label
            {
                get
                {
                    // The resource key is built from the enum name, so renaming an OperationType
                    // member requires renaming its key.
                    return Translator.GetString(string.Format("Word_CommandOperations_Apply_{0}", this.Operation.OperationType));
                }
            }

            public CommandOperationInfoVM(OperationInfo operation)
            {
                this.Operation = operation;
            }

            event System.ComponentModel.PropertyChangedEventHandler System.ComponentModel.INotifyPropertyChanged.PropertyChanged
            {
                add { base.PropertyChanged += value; }
                remove { base.PropertyChanged -= value; }
            }
        }
        #endregion
    }
}

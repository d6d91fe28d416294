/*
 * Drives a dialog in which the user picks a tweak, either from the configured templates or from
 * the commands behind their own context-menu items. Initialize builds one category view model per
 * usable template category. Native categories resolve command ids against the template commands.
 * The user-menu category flattens the first user context menu tree through
 * GetMenuCommandsRecursive. Choosing a category refills SelectedCategoriesTweaks and selects its
 * first tweak, which is then the only one with its description shown. GetSelectedCommand hands out
 * a Clone(false) of the chosen command, and a UI culture change reruns Initialize with the current
 * context.
 */
using System;
using Ixviro.Wpf.ViewModels;
using System.ComponentModel;
using Ixviro.Cooltweak.Configuration;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Ixviro.Cooltweak.Editor.Controls.Dialogs
{
    public class TweakPickerBoxVM : BaseLocalizedVM, INotifyPropertyChanged
    {
        /// <summary>
        /// Readonly so bindings keep one instance; Initialize clears and refills it on every call.
        /// </summary>
        protected readonly ObservableCollection<CommandCategoryInfoVM> tweakCategories = new ObservableCollection<CommandCategoryInfoVM>();
        /// <summary>
        /// Filled by UpdateCommandList with the same CommandInfoVM instances held by the selected
        /// category, so IsDescriptionVisible changes made here also show through that category's
        /// Commands.
        /// </summary>
        protected readonly ObservableCollection<CommandInfoVM> selectedCategoriesTweaks = new ObservableCollection<CommandInfoVM>();

        /// <summary>
        /// Starts as AddTweakToCommand, the first enum member, until Initialize or the setter
        /// assigns it.
        /// </summary>
        protected PickContexts pickContext;
        protected TweakSelectionModes selectedSelectionMode;
        protected CommandCategoryInfoVM selectedTweakCategory;
        protected CommandInfoVM selectedTweak;

        /// <summary>
        /// Member names are formatted into resource keys such as PickContexts_CreateMenu_Title, so
        /// renaming a member changes which strings are looked up.
        /// </summary>
        public enum PickContexts
        {
            AddTweakToCommand,
            CreateMenu,
            PickATweak,
        }

        /// <summary>
        /// IsTweakModelPanelVisible, IsTweakEmptyPanelVisible and IsMenuCreationWithActionSelected
        /// are all derived from this mode.
        /// </summary>
        public enum TweakSelectionModes
        {
            ChooseFromModel,
            EmptyTweak,
        }

        /// <summary>
        /// Wraps one CommandCategoryInfo; the constructor leaves Commands empty and the outer
        /// Initialize fills it.
        /// </summary>
        public class CommandCategoryInfoVM : BaseLocalizedVM
        {
            protected readonly ObservableCollection<CommandInfoVM> commands = new ObservableCollection<CommandInfoVM>();

            protected CommandCategoryInfo category;

            [LocalizableProperty]
            public string Label
            {
                get
                {
                    // When IsLocalized is set, the stored label is treated as a resource key
                    // rather than display text.
                    if (category.IsLocalized)
                    {
                        return Translator.GetString(category.Label);
                    }

                    return category.Label;
                }
            }

            public ObservableCollection<CommandInfoVM> Commands
            {
                get { return commands; }
            }

            public CommandCategoryInfoVM(CommandCategoryInfo cat)
            {
                category = cat;
            }
        }

        /// <summary>
        /// Wraps one CommandInfo and builds one CommandOperationInfoVM per operation when
        /// constructed; Operators is a plain list, so later changes to it raise no notifications.
        /// </summary>
        public class CommandInfoVM : BaseLocalizedVM, INotifyPropertyChanged
        {
            protected readonly IList<CommandOperationInfoVM> operators = new List<CommandOperationInfoVM>();
            protected Uri iconPath;
            protected bool isDescriptionVisible;
            
            internal CommandInfo Command { get; private set; }

            public Guid Id
            {
                get { return Command.Id; }
            }

            public Uri IconPath
            {
                get
                {
                    // With no explicit icon, the path is built from the command Guid, giving
                    // commands/{Id}.png; setting IconPath to null brings this fallback back.
                    if (iconPath == null)
                    {
                        return new Uri(String.Format("/Ixviro.Cooltweak.Editor;component/Resources/images/commands/{0}.png", Command.Id), UriKind.RelativeOrAbsolute);

                    }

                    return iconPath;
                }

                set 
                { 
                    iconPath = value;
                    OnPropertyChanged("IconPath");
                }
            }

            [LocalizableProperty]
            public string Label
            {
                get
                {
                    if (Command.IsLabelLocalized)
                    {
                        return Translator.GetString(Command.Label);
                    }

                    return Command.Label;
                }
            }

            [LocalizableProperty]
            public string Description
            {
                get
                {
                    if (Command.IsDescriptionLocalized)
                    {
                        return Translator.GetString(Command.Description);
                    }

                    return Command.Description;
                }
            }

            [LocalizableProperty]
            public string CommandOperationsDescription
            {
                get
                {
                    // Two or more operations use the plural key with the count as {0}, so 3
                    // operations format it with 3. Zero or one operation both use the OneAction
                    // key.
                    if (Command.Operations.Count > 1)
                    {
                        return String.Format(Translator.GetString("TweakPicker_TweakContains_MultipleActions"), Command.Operations.Count);
                    }

                    return Translator.GetString("TweakPicker_TweakContains_OneAction");
                }
            }

            public bool IsDescriptionVisible
            {
                get { return isDescriptionVisible; }
                set 
                { 
                    isDescriptionVisible = value;
                    OnPropertyChanged("IsDescriptionVisible");
                }
            }

            /// <summary>
            /// Counts the operator view models built in the constructor, which mirror
            /// Command.Operations as it was at that moment.
            /// </summary>
            public bool HasMultipleOperators
            {
                get
                {
                    return this.Operators.Count > 1;
                }
            }

            public IList<CommandOperationInfoVM> Operators
            {
                get { return operators; }
            }

            public CommandInfoVM(CommandInfo command)
            {
                Command = command;
                
                foreach (var operation in command.Operations)
                {
                    this.Operators.Add(new CommandOperationInfoVM(operation));
                }
            }

            #region INotifyPropertyChanged Members

            /// <summary>
            /// Explicit interface event that forwards add and remove to the base class event, so
            /// listeners attached through INotifyPropertyChanged get the base class notifications.
            /// </summary>
            event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
            {
                add
                {
                    base.PropertyChanged += value;
                }

                remove
                {
                    base.PropertyChanged -= value;
                }
            }

            #endregion
        }

        /// <summary>
        /// Wraps one OperationInfo for display in a tweak's operation list.
        /// </summary>
        public class CommandOperationInfoVM : BaseLocalizedVM, INotifyPropertyChanged
        {
            protected Uri iconPath;

            internal OperationInfo Operation { get; private set; }

            public Uri IconPath
            {
                get 
                {
                    if (iconPath == null)
                    {
                        // The icon name is the lowercased OperationType name with a _20 suffix, so
                        // a type named Abc maps to operators/abc_20.png.
                        return new Uri(String.Format("/Ixviro.Cooltweak.Editor;component/Resources/images/operators/{0}_20.png", Operation.OperationType.ToString().ToLowerInvariant()), UriKind.RelativeOrAbsolute);
                    }

                    return iconPath;
                }

                set
                {
                    iconPath = value;
                    OnPropertyChanged("IconPath");
                }
            }

            [LocalizableProperty]
            public string Label
            {
                get
                {
                    // Unlike the icon, the resource key keeps the enum name's original casing.
                    return Translator.GetString(String.Format("TweakPicker_OperationLabel_{0}", Operation.OperationType));
                }
            }

            public CommandOperationInfoVM(OperationInfo operation)
            {
                Operation = operation;
            }

            #region INotifyPropertyChanged Members

            event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
            {
                add
                {
                    base.PropertyChanged += value;
                }

                remove
                {
                    base.PropertyChanged -= value;
                }
            }

            #endregion
        }

        public PickContexts PickContext
        {
            get
            {
                return pickContext;
            }

            // Title, SelectionLabel and the menu panel visibility are raised here so bindings
            // re-read them after the context changes.
            set
            {
                pickContext = value;
                OnPropertyChanged("PickContext");
                OnPropertyChanged("Title");
                OnPropertyChanged("SelectionLabel");
                OnPropertyChanged("IsMenuCreationPanelVisible");
            }
        }

        [LocalizableProperty]
        public string Title
        {
            get
            {
                return Translator.GetString(String.Format("PickContexts_{0}_Title", PickContext));
            }
        }

        [LocalizableProperty]
        public string HeaderLabel
        {
            get
            {
                return Translator.GetString(String.Format("PickContexts_{0}_Label", PickContext));
            }
        }

        [LocalizableProperty]
        public string SelectionLabel
        {
            get
            {
                // Re-raised by the SelectedTweak setter, so it switches between the two keys
                // whenever the selection changes.
                return Translator.GetString(SelectedTweak == null ? "TweakPicker_NoSelection" : "TweakPicker_YourSelection");
            }
        }

        [LocalizableProperty]
        public string SelectedTweakLabel
        {
            get
            {
                if (SelectedTweak != null)
                {
                    return SelectedTweak.Label;
                }

                return String.Empty;
            }
        }

        public Uri SelectedTweakIcon
        {
            get
            {
                if (SelectedTweak != null)
                {
                    return SelectedTweak.IconPath;
                }

                return null;
            }
        }

        [LocalizableProperty]
        public Uri FolderMenuBackgroundImage
        {
            get
            {
                // Picks the image folder from the current UI culture each time it is read, so
                // fr-FR gives localized/fr/folder_menu_bg.jpg.
                return new Uri(String.Format("/Ixviro.Cooltweak.Editor;component/Resources/images/localized/{0}/folder_menu_bg.jpg", Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName), UriKind.RelativeOrAbsolute);
            }
        }

        public TweakSelectionModes SelectedSelectionMode
        {
            get
            {
                return selectedSelectionMode;
            }

            set
            {
                // Each derived flag is raised after the field is stored, so bindings read the new
                // mode.
                selectedSelectionMode = value;
                OnPropertyChanged("SelectedSelectionMode");
                OnPropertyChanged("IsMenuCreationWithActionSelected");
                OnPropertyChanged("IsTweakModelPanelVisible");
                OnPropertyChanged("IsTweakEmptyPanelVisible");
            }
        }

        public ObservableCollection<CommandCategoryInfoVM> TweakCategories
        {
            get { return tweakCategories; }
        }

        public CommandCategoryInfoVM SelectedTweakCategory
        {
            get
            {
                return selectedTweakCategory;
            }

            set
            {
                // Setting a category always rebuilds the tweak list and resets SelectedTweak to
                // the category's first tweak.
                selectedTweakCategory = value;
                OnPropertyChanged("SelectedTweakCategory");
                UpdateCommandList();
            }
        }

        public ObservableCollection<CommandInfoVM> SelectedCategoriesTweaks
        {
            get { return selectedCategoriesTweaks; }
        }

        public CommandInfoVM SelectedTweak
        {
            get
            {
                return selectedTweak;
            }

            set
            {
                // A null value falls back to the first tweak in the current list, so null only
                // sticks when that list is empty.
                selectedTweak = value ?? SelectedCategoriesTweaks.FirstOrDefault();

                OnPropertyChanged("SelectedTweak");
                OnPropertyChanged("SelectionLabel");
                OnPropertyChanged("SelectedTweakLabel");
                OnPropertyChanged("SelectedTweakIcon");

                // Shows the description of the selected tweak and hides the others. Entries are
                // matched by Id, so another entry with the same Id keeps whatever visibility it
                // already had.
                if (selectedTweak != null)
                {
                    selectedTweak.IsDescriptionVisible = true;

                    foreach (var tweak in SelectedCategoriesTweaks)
                    {
                        if (tweak.Id != selectedTweak.Id)
                        {
                            tweak.IsDescriptionVisible = false;
                        }
                    }
                }
            }
        }

        public bool IsTweakModelPanelVisible
        {
            get
            {
                return SelectedSelectionMode == TweakSelectionModes.ChooseFromModel;
            }
        }

        public bool IsTweakEmptyPanelVisible
        {
            get
            {
                return SelectedSelectionMode == TweakSelectionModes.EmptyTweak;
            }
        }

        public bool IsMenuCreationPanelVisible
        {
            get
            {
                return PickContext == PickContexts.CreateMenu;
            }
        }

        /// <summary>
        /// Two-way bool view of the mode: true maps to ChooseFromModel and false to EmptyTweak. The
        /// setter goes through SelectedSelectionMode so every dependent notification fires.
        /// </summary>
        public bool IsMenuCreationWithActionSelected
        {
            get
            {
                return SelectedSelectionMode == TweakSelectionModes.ChooseFromModel;
            }

            set
            {
                SelectedSelectionMode = value ? TweakSelectionModes.ChooseFromModel : TweakSelectionModes.EmptyTweak;
            }
        }

        public CommandInfo Command
        {
            get;
            set;
        }

        /// <summary>
        /// Order matters. The context is set first, then the categories are rebuilt, then the mode
        /// is reset and the first category selected. That last step cascades into UpdateCommandList
        /// and SelectedTweak. Each call discards the previous category view models.
        /// </summary>
        public void Initialize(PickContexts context)
        {
            PickContext = context;
            TweakCategories.Clear();

            var templateInfo = ConfigurationManager.Current.Application.Templates;

            foreach (var cat in templateInfo.Categories)
            {
                var catInfoVM = new CommandCategoryInfoVM(cat);

                switch (cat.CategoryType)
                {
                    case CommandCategoryInfo.CategoryTypes.Native:

                        foreach (var tweakId in cat.Commands)
                        {
                            // Linear search per id; ids with no matching template command are
                            // skipped without error.
                            var commandInfo = ConfigurationManager.Current.Application.Templates.Commands.Where(c => c.Id == tweakId).FirstOrDefault();

                            if (commandInfo != null)
                            {
                                catInfoVM.Commands.Add(new CommandInfoVM(commandInfo));
                            }
                        }

                        // A native category whose ids all failed to resolve is dropped from the
                        // list.
                        if (catInfoVM.Commands.Count == 0) catInfoVM = null;

                        break;

                    case CommandCategoryInfo.CategoryTypes.UserDefinedContextMenus:

                        // Only the first user context menu list is read; its top-level items are
                        // gathered under a new ContextMenuItemInfo root so one recursive walk
                        // covers them all.
                        var menuList = ConfigurationManager.Current.User.ContextMenus.FirstOrDefault();

                        if (menuList != null)
                        {
                            var mainCategoryMenu = new ContextMenuItemInfo();

                            foreach (var menu in menuList.Items)
                            {
                                mainCategoryMenu.Items.Add(menu);
                            }

                            foreach (var cmdVM in GetMenuCommandsRecursive(mainCategoryMenu))
                            {
                                // Unlike the native case, this category is kept even when the walk
                                // yields no commands.
                                catInfoVM.Commands.Add(cmdVM);
                            }
                        }
                        else
                        {
                            catInfoVM = null;
                        }

                        break;

                    // Any other category type is left out of the picker.
                    default:
                        catInfoVM = null;
                        break;
                }

                if (catInfoVM != null)
                {
                    TweakCategories.Add(catInfoVM);
                }
            }

            SelectedSelectionMode = TweakSelectionModes.ChooseFromModel;
            // With no categories this is null, and UpdateCommandList then only empties the tweak
            // list.
            SelectedTweakCategory = TweakCategories.FirstOrDefault();
        }

        /// <summary>
        /// Returns Clone(false) of the wrapped CommandInfo rather than the instance held by the
        /// view model, or null when nothing is selected.
        /// </summary>
        public CommandInfo GetSelectedCommand()
        {
            if (SelectedTweak != null)
            {
                return SelectedTweak.Command.Clone(false);
            }

            return null;
        }

        /// <summary>
        /// Pre-order depth-first walk: a node's own command comes first, then each child's results
        /// in order. For a root with children A (has a command) and B (none, with child C that has
        /// one), the result is [A, C].
        /// </summary>
        protected IList<CommandInfoVM> GetMenuCommandsRecursive(ContextMenuItemInfo menu)
        {
            var commands = new List<CommandInfoVM>();

            if (menu.CommandId != Guid.Empty)
            {
                // An item whose CommandId matches no user command adds nothing itself, but its
                // children are still walked.
                var cmd = ConfigurationManager.Current.User.Commands.Where(c => c.Id == menu.CommandId).FirstOrDefault();

                if (cmd != null)
                {
                    // Label and description are set on the Clone(false) result, not on the entry
                    // found in User.Commands. The description formats the menu label into the
                    // resource string as {0}.
                    cmd = cmd.Clone(false);
                    cmd.Label = menu.Label;
                    cmd.Description = String.Format(Translator.GetString("TweakPicker_UserTweakMenu_Description"), menu.Label);

                    // An explicit icon replaces the Id-based fallback path for every user-menu
                    // entry.
                    commands.Add(new CommandInfoVM(cmd) { IconPath = new Uri("/Ixviro.Cooltweak.Editor;component/Resources/images/commands/default.png", UriKind.RelativeOrAbsolute) });
                }
            }

            foreach (var item in menu.Items)
            {
                var lst = GetMenuCommandsRecursive(item);

                foreach (var cmd in lst)
                {
                    commands.Add(cmd);
                }
            }
 
            return commands;
        }

        protected void UpdateCommandList()
        {
            // Cleared and refilled in place so the bound collection instance stays the same.
            SelectedCategoriesTweaks.Clear();

            // With no category selected, SelectedTweak is not reassigned.
            if (SelectedTweakCategory != null)
            {
                foreach (var cmd in SelectedTweakCategory.Commands)
                {
                    SelectedCategoriesTweaks.Add(cmd);
                }

                SelectedTweak = SelectedCategoriesTweaks.FirstOrDefault();
            }
        }

        /// <summary>
        /// After a culture change, the whole dialog is rebuilt for the current context. This resets
        /// the selection to the first category and its first tweak.
        /// </summary>
        protected override void UpdateInternal(System.Globalization.CultureInfo culture)
        {
            base.UpdateInternal(culture);
            Initialize(PickContext);
        }

        #region INotifyPropertyChanged Members

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add
            {
                base.PropertyChanged += value;
            }

            remove
            {
                base.PropertyChanged -= value;
            }
        }

        #endregion
    }
}

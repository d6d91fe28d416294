/*
 * Coordinates three output-option panels (move and rename, quality and properties, event commands)
 * behind a list of category tabs, one tab per panel, and merges their settings into one
 * OutputInfo. Each panel is handed a shared collector delegate that asks this view model for the
 * merged output, built by passing a fresh OutputInfo through every panel's SaveTo in turn and then
 * cached. When any panel raises Change, the cache is dropped, each panel recomputes its state,
 * each tab copies its panel's validity and modification count, the totals are summed here, and
 * Change is re-raised to listeners.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Ixviro.Wpf.ViewModels;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Common;
using System.Windows;
using System.Globalization;
using Ixviro.Wpf;

namespace Ixviro.Cooltweak.UI.Controls.OutputOptions
{
    public class MainVM : BaseLocalizedVM, INotifyPropertyChanged
    {
        #region Enums
        /// <summary>
        /// One value per tab; Initialize creates a tab for each of these three, which is what lets
        /// the First() lookups below find a match.
        /// </summary>
        public enum OutputOptionsCategories
        {
            MoveAndRename,
            QualityAndProperties,
            EventCommands,
        }
        #endregion
        #region Events
        public event EventHandler Change;
        /// <summary>
        /// Raised after every panel change, once the panels, the tabs and the totals have been
        /// refreshed; handlers receive null rather than an EventArgs instance.
        /// </summary>
        protected void OnChange()
        {
            if (Change != null)
                Change(this, null);
        }
        #endregion
        #region Properties
        /// <summary>
        /// True only when no category tab is invalid, as worked out in UpdateState.
        /// </summary>
        public bool IsValid
        {
            get { return isValid; }
            protected set
            {
                isValid = value;
                OnPropertyChanged("IsValid");
            }
        }
        /// <summary>
        /// Only the move and rename panel receives the live-mode flag; the other two panels are
        /// left unchanged.
        /// </summary>
        public bool IsLiveMode
        {
            get { return isLiveMode; }
            set
            {
                isLiveMode = value;

                OnPropertyChanged("IsLiveMode");

                MoveRenamePanelViewmodel.IsLiveMode = value;
            }
        }
        /// <summary>
        /// Negative values are clamped to zero, and IsModificationCountVisible is notified with it
        /// because that property is derived from this one.
        /// </summary>
        public int ModificationCount
        {
            get { return modificationCount; }
            protected set
            {
                modificationCount = Math.Max(0, value);
                OnPropertyChanged("ModificationCount");
                OnPropertyChanged("IsModificationCountVisible");
            }
        }
        public bool IsModificationCountVisible
        { get { return ModificationCount > 0; } }

        protected readonly MoveRenamePanelVM moveRenamePanelViewmodel = new MoveRenamePanelVM();
        public MoveRenamePanelVM MoveRenamePanelViewmodel
        { get { return moveRenamePanelViewmodel; } }

        protected readonly QualityPropertiesPanelVM qualityPropertiesPanelViewmodel = new QualityPropertiesPanelVM();
        public QualityPropertiesPanelVM QualityPropertiesPanelViewmodel
        { get { return qualityPropertiesPanelViewmodel; } }

        protected readonly EventCommandPanelVM eventCommandPanelViewmodel = new EventCommandPanelVM();
        public EventCommandPanelVM EventCommandPanelViewmodel
        { get { return eventCommandPanelViewmodel; } }

        /// <summary>
        /// Filled once by Initialize in enum order; UpdateState and SelectCategoryTab look tabs up
        /// by category rather than by position.
        /// </summary>
        protected readonly IList<CategoryTabVM> categoryTabs = new List<CategoryTabVM>();
        public IList<CategoryTabVM> CategoryTabs
        { get { return categoryTabs; } }

        protected CategoryTabVM selectedCategoryTab;
        /// <summary>
        /// Setting a tab also notifies the three visibility flags, since each one is computed from
        /// the selected tab's category.
        /// </summary>
        public CategoryTabVM SelectedCategoryTab
        {
            get { return selectedCategoryTab; }
            set
            {
                selectedCategoryTab = value;

                OnPropertyChanged("SelectedCategoryTab");
                OnPropertyChanged("IsEventCommandPanelVisible");
                OnPropertyChanged("IsQualityPropertiesPanelVisible");
                OnPropertyChanged("IsRenameMovePanelVisible");
            }
        }

        /// <summary>
        /// Reads SelectedCategoryTab without a null check, so these flags depend on Initialize
        /// having already selected the first tab.
        /// </summary>
        public bool IsRenameMovePanelVisible
        { get { return SelectedCategoryTab.Category == OutputOptionsCategories.MoveAndRename; } }
        public bool IsQualityPropertiesPanelVisible
        { get { return SelectedCategoryTab.Category == OutputOptionsCategories.QualityAndProperties; } }
        public bool IsEventCommandPanelVisible
        { get { return SelectedCategoryTab.Category == OutputOptionsCategories.EventCommands; } }
        #endregion
        #region Fields
        /// <summary>
        /// Holds the merged output from the last full SaveTo pass; UpdatePanelsState resets it to
        /// null so the next request rebuilds it from the panels.
        /// </summary>
        private OutputInfo cachedOptionOptions;
        protected bool isValid = false;
        protected bool isLiveMode = false;
        protected int modificationCount = 0;
        #endregion
        #region Constructors
        public MainVM()
        {
            // All three panels share this one collector, so any panel can see the settings held by
            // the others; it always requests the Multiple output type.
            Func<OutputInfo> optionCollector = () => { return GetOutputInfo(OutputInfo.OutputTypes.Multiple); };

            MoveRenamePanelViewmodel.OutputOptionCollector = optionCollector;
            QualityPropertiesPanelViewmodel.OutputOptionCollector = optionCollector;
            EventCommandPanelViewmodel.OutputOptionCollector = optionCollector;

            MoveRenamePanelViewmodel.Change += MoveRenamePanelViewmodel_Change;
            QualityPropertiesPanelViewmodel.Change += QualityPropertiesPanelViewmodel_Change;
            EventCommandPanelViewmodel.Change += EventCommandPanelViewmodel_Change;

            // The panels do not refresh their own state on change; this view model calls
            // UpdateState on all of them after clearing the shared cache, in the change handlers
            // and in Load.
            MoveRenamePanelViewmodel.IsStateAutoUpdatedOnChange = false;
            QualityPropertiesPanelViewmodel.IsStateAutoUpdatedOnChange = false;
            EventCommandPanelViewmodel.IsStateAutoUpdatedOnChange = false;

            // Runs last so the tabs exist and a tab is selected before any visibility flag is
            // read.
            Initialize();
        }
        #endregion
        #region Methods
        private void Initialize()
        {
            CategoryTabs.Clear();
            CategoryTabs.Add(new CategoryTabVM(OutputOptionsCategories.MoveAndRename));
            CategoryTabs.Add(new CategoryTabVM(OutputOptionsCategories.QualityAndProperties));
            CategoryTabs.Add(new CategoryTabVM(OutputOptionsCategories.EventCommands));

            SelectedCategoryTab = CategoryTabs.First();
        }
        /// <summary>
        /// A null multiple-file output is replaced with the default Multiple output, while
        /// singleFileOutput is passed to the panels as given.
        /// </summary>
        public void Load(OutputInfo singleFileOutput, OutputInfo multipleFileOutput)
        {
            if (multipleFileOutput == null)
                multipleFileOutput = OutputInfo.GetDefault(OutputInfo.OutputTypes.Multiple);

            MoveRenamePanelViewmodel.Load(singleFileOutput, multipleFileOutput);
            QualityPropertiesPanelViewmodel.Load(singleFileOutput, multipleFileOutput);
            EventCommandPanelViewmodel.Load(singleFileOutput, multipleFileOutput);

            // Each panel's load built the cached output while the others still held the previous
            // command, so the cache is dropped and the panels' state worked out again.
            UpdatePanelsState();
            UpdateState();
        }
        /// <summary>
        /// With no cache, a new OutputInfo of the requested type passes through the move/rename,
        /// quality and event-command SaveTo calls in that order, each able to build on the previous
        /// result, and the result is stored. After that, each call returns a clone of the cached
        /// output with OutputType overwritten, so callers asking for Single or Multiple share one
        /// set of settings.
        /// </summary>
        public OutputInfo GetOutputInfo(OutputInfo.OutputTypes type)
        {
            OutputInfo result;

            if (cachedOptionOptions == null)
            {
                OutputInfo output = new OutputInfo();
                output.OutputType = type;
                output = MoveRenamePanelViewmodel.SaveTo(output);
                output = QualityPropertiesPanelViewmodel.SaveTo(output);
                output = EventCommandPanelViewmodel.SaveTo(output);
                result = output;

                cachedOptionOptions = output;
            }
            else
            {
                OutputInfo output = cachedOptionOptions.Clone();
                output.OutputType = type;
                return output;
            }

            return result;
        }
        public void SelectCategoryTab(OutputOptionsCategories category)
        {
            // First() throws if no tab has the category; each enum value gets a tab in Initialize,
            // so only a value outside the enum can fail here.
            SelectedCategoryTab = CategoryTabs.Where(c => c.Category == category).First();
        }
        /// <summary>
        /// Passes the new culture on to the base class, the three panels and every tab, so labels
        /// such as CategoryTabVM.Label can be re-read in that culture.
        /// </summary>
        protected override void UpdateInternal(CultureInfo culture)
        {
            base.UpdateInternal(culture);

            MoveRenamePanelViewmodel.Update(culture);
            QualityPropertiesPanelViewmodel.Update(culture);
            EventCommandPanelViewmodel.Update(culture);

            foreach (var item in CategoryTabs)
                item.Update(culture);
        }
        /// <summary>
        /// Copies each panel's validity and modification count onto its tab, then folds the tabs:
        /// for example counts of 2, 0 and 1 give a total of 3 and make the count visible, and a
        /// single invalid tab makes IsValid false.
        /// </summary>
        private void UpdateState()
        {
            CategoryTabVM categoryQuality = CategoryTabs.Where(t => t.Category == OutputOptionsCategories.QualityAndProperties).First();
            categoryQuality.IsValid = QualityPropertiesPanelViewmodel.IsValid;
            categoryQuality.ModificationCount = QualityPropertiesPanelViewmodel.ModificationCount;

            CategoryTabVM categoryMoveRename = CategoryTabs.Where(t => t.Category == OutputOptionsCategories.MoveAndRename).First();
            categoryMoveRename.IsValid = MoveRenamePanelViewmodel.IsValid;
            categoryMoveRename.ModificationCount = MoveRenamePanelViewmodel.ModificationCount;

            CategoryTabVM categoryEventCommand = CategoryTabs.Where(t => t.Category == OutputOptionsCategories.EventCommands).First();
            categoryEventCommand.IsValid = EventCommandPanelViewmodel.IsValid;
            categoryEventCommand.ModificationCount = EventCommandPanelViewmodel.ModificationCount;

            IsValid = CategoryTabs.Count(t => t.IsValid == false) == 0;
            ModificationCount = CategoryTabs.Sum(t => t.ModificationCount);
        }
        /// <summary>
        /// The cache is cleared before the panels update, so any panel that calls the collector
        /// during UpdateState gets output rebuilt from current values rather than a stale copy.
        /// </summary>
        private void UpdatePanelsState()
        {
            cachedOptionOptions = null;
            MoveRenamePanelViewmodel.UpdateState();
            QualityPropertiesPanelViewmodel.UpdateState();
            EventCommandPanelViewmodel.UpdateState();
        }


        /// <summary>
        /// The three change handlers run the same sequence: clear the cache and refresh the panels,
        /// recompute the tabs and totals, then notify listeners, so listeners always see the new
        /// totals.
        /// </summary>
        void QualityPropertiesPanelViewmodel_Change(object sender, EventArgs e)
        {
            UpdatePanelsState();
            UpdateState();

            OnChange();
        }
        void MoveRenamePanelViewmodel_Change(object sender, EventArgs e)
        {
            UpdatePanelsState();
            UpdateState();

            OnChange();
        }
        void EventCommandPanelViewmodel_Change(object sender, EventArgs e)
        {
            UpdatePanelsState();
            UpdateState();
            OnChange();
        }
        #endregion

        #region INotifyPropertyChanged members
        /// <summary>
        /// Explicit implementation that forwards subscriptions to the base class's PropertyChanged
        /// event, so binding through the interface receives the notifications raised by
        /// OnPropertyChanged.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { base.PropertyChanged += value; }
            remove { base.PropertyChanged -= value; }
        }
        #endregion

        /// <summary>
        /// Per-category tab state: a translated, uppercased label plus validity and modification
        /// count pushed in by MainVM.UpdateState.
        /// </summary>
        public class CategoryTabVM : BaseLocalizedVM, INotifyPropertyChanged
        {
            [LocalizableProperty]
            public string Label
            { get { return Translator.GetString(Category).ToUpper(); } }

            protected OutputOptionsCategories category;
            public OutputOptionsCategories Category
            {
                get { return category; }
                set
                {
                    category = value;
                    OnPropertyChanged("Content");
                }
            }
            /// <summary>
            /// Starts valid with no modifications until MainVM.UpdateState copies in its panel's
            /// values.
            /// </summary>
            protected bool isValid = true;
            public bool IsValid
            {
                get { return isValid; }
                set 
                { 
                    isValid = value;
                    OnPropertyChanged("IsValid");
                }
            }
            protected int modificationCount = 0;
            public int ModificationCount
            {
                get { return modificationCount; }
                set
                {
                    // Clamped at zero, so a negative value from a panel shows as zero.
                    modificationCount = Math.Max(0, value);
                    OnPropertyChanged("ModificationCount");
                }
            }
            public CategoryTabVM(OutputOptionsCategories category)
            {
                // Assigns the field directly, so no change notification is raised during
                // construction.
                this.category = category;
            }

            #region INotifyPropertyChanged members
            event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
            {
                add { base.PropertyChanged += value; }
                remove { base.PropertyChanged -= value; }
            }
            #endregion
        }
    }
}

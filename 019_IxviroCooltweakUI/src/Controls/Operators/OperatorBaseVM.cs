using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Web.Requests.V3;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.UI.Controls.Operators
{
    /// <summary>
    /// View model of one step (operation) of a command in the operator editor. It holds the
    /// operation being edited, loads it into the derived view model (LoadInternal), builds the
    /// edited operation back (GetOperationInternal), validates it on each change and hands the
    /// result to OnValidationDone. The step list (MainVM) listens to Change and to the
    /// delete/copy/paste requests.
    /// </summary>
    public abstract class OperatorBaseVM : BaseLocalizedVM, INotifyPropertyChanged
    {
        #region Events

        public event EventHandler Change;
        public event EventHandler<EventArgs<OperatorBaseVM>> DeleteRequested;
        public event EventHandler<EventArgs<OperatorBaseVM>> CopyRequest;
        public event EventHandler<EventArgs<OperatorBaseVM>> PasteBeforeRequest;
        public event EventHandler<EventArgs<OperatorBaseVM>> PasteAfterRequest;

        /// <summary>
        /// Validates the edited operation and tells the list; nothing is raised while the
        /// operation is being loaded.
        /// </summary>
        protected void OnChange()
        {
            if (IsLoading)
                return;

            Validate();

            if (Change != null)
                Change(this, EventArgs.Empty);
        }

        private void Raise(EventHandler<EventArgs<OperatorBaseVM>> handler)
        {
            if (handler != null)
                handler(this, new EventArgs<OperatorBaseVM>(this));
        }

        #endregion

        #region Fields

        private OperationInfo operation;
        private MainVM.RollingPanels openedPanel;
        private OperationPresetInfoVM mouseOverPreset;
        private string testSettingsFilePath;
        private bool isValid = true;
        private bool isLiveModeEnabled;
        private bool isCopyPasteEnabled;
        private bool isDeletable;
        private bool isMovable;
        private int indexInCommand;

        #endregion

        #region Constructor and factory

        protected OperatorBaseVM(OperationInfo operation)
        {
            RuntimeId = Guid.NewGuid();
            InitialId = operation == null ? Guid.Empty : operation.InternalId;

            // Validation waits for the first change: the derived view model finishes its own
            // construction after this.
            LoadOperation(operation);
        }

        /// <summary>
        /// Creates the view model that edits the given operation, by its type; an operation
        /// with no editor of its own gets the empty one.
        /// </summary>
        public static OperatorBaseVM Get(OperationInfo operation)
        {
            if (operation is ResizeOperationInfo) return new OperatorResizeVM(operation);
            if (operation is WatermarkOperationInfo) return new OperatorWatermarkVM(operation);
            if (operation is ScriptCommandOperationInfo) return new OperatorScriptCommandVM(operation);
            if (operation is TwitterPublishOperationInfo) return new OperatorTwitterPublishVM(operation);
            if (operation is FacebookPublishOperationInfo) return new OperatorFacebookPublishVM(operation);
            if (operation is PicasaPublishOperationInfo) return new OperatorPicasaPublishVM(operation);
            if (operation is FlickrPublishOperationInfo) return new OperatorFlickrPublishVM(operation);
            if (operation is Web500pxPublishOperationInfo) return new OperatorWeb500pxPublishVM(operation);

            return new EmptyOperatorVM(operation);
        }

        #endregion

        #region Load, build and validate

        protected bool IsLoading { get; private set; }

        /// <summary>The operation as loaded; derived view models read it through a typed view.</summary>
        protected OperationInfo Operation
        {
            get { return operation; }
        }

        protected virtual void Load(OperationInfo operation)
        {
            LoadOperation(operation);

            if (operation != null)
                Validate();
        }

        private void LoadOperation(OperationInfo operation)
        {
            IsLoading = true;
            try
            {
                this.operation = operation;

                if (operation != null)
                    LoadInternal();
            }
            finally
            {
                IsLoading = false;
            }

            OnPropertyChanged("OperationType");
            OnPropertyChanged("Label");
            OnPropertyChanged("SelectedParametersMode");
        }

        /// <summary>Copies the loaded operation into the view model's fields.</summary>
        protected abstract void LoadInternal();

        /// <summary>Writes the view model's fields into the given copy of the operation.</summary>
        protected abstract OperationInfo GetOperationInternal(OperationInfo operation);

        /// <summary>Shows the result of the last validation on the fields.</summary>
        protected abstract void OnValidationDone(OperatorValidationStatus status);

        /// <summary>Lets a step keep some of its own settings when a preset is applied.</summary>
        protected virtual OperationInfo PreparePreset(OperationInfo preset)
        {
            return preset;
        }

        /// <summary>
        /// The operation as edited: a copy of the loaded one with the view model's values; the
        /// loaded operation itself is left as it is until the command is saved.
        /// </summary>
        public OperationInfo GetOperation()
        {
            return GetOperationInternal(operation == null ? null : operation.Clone());
        }

        private void Validate()
        {
            var edited = GetOperation();

            if (edited != null)
                OnValidationDone(edited.Validate());
        }

        /// <summary>Returns a new view model over a copy of the edited operation.</summary>
        public OperatorBaseVM Clone()
        {
            var edited = GetOperation();

            return Get(edited == null ? null : edited.Clone());
        }

        #endregion

        #region Properties

        /// <summary>Identity of this view model instance, used to find it in a step list.</summary>
        public Guid RuntimeId { get; private set; }

        /// <summary>Id of the operation this view model was created for.</summary>
        public Guid InitialId { get; private set; }

        public OperationTypes OperationType
        {
            get { return operation == null ? OperationTypes.None : operation.OperationType; }
        }

        [LocalizableProperty]
        public string Label
        {
            get { return Translator.GetString("OperationTitle_{0}".Fmt(OperationType)); }
        }

        public OperationParametersDefinitionModes SelectedParametersMode
        {
            get { return operation == null ? default(OperationParametersDefinitionModes) : operation.ParameterMode; }
        }

        public virtual bool IsParametersModeVisible
        {
            get { return false; }
        }

        /// <summary>Whether the step offers its parameters to be set live, when the command runs.</summary>
        public bool IsLiveModeEnabled
        {
            get { return isLiveModeEnabled; }
            set
            {
                isLiveModeEnabled = value;
                OnPropertyChanged("IsLiveModeEnabled");
            }
        }

        public virtual bool IsTestSettingsPanelEnabled
        {
            get { return true; }
        }

        public IOperatorVMList ParentList { get; set; }

        public bool IsValid
        {
            get { return isValid; }
            set
            {
                isValid = value;
                OnPropertyChanged("IsValid");
            }
        }

        public bool IsCopyPasteEnabled
        {
            get { return isCopyPasteEnabled; }
            set
            {
                isCopyPasteEnabled = value;
                OnPropertyChanged("IsCopyPasteEnabled");
                OnPropertyChanged("ActionMenuItems");
            }
        }

        public bool IsDeletable
        {
            get { return isDeletable; }
            set
            {
                isDeletable = value;
                OnPropertyChanged("IsDeletable");
                OnPropertyChanged("ActionMenuItems");
            }
        }

        public bool IsMovable
        {
            get { return isMovable; }
            set
            {
                isMovable = value;
                OnPropertyChanged("IsMovable");
            }
        }

        public int IndexInCommand
        {
            get { return indexInCommand; }
            set
            {
                indexInCommand = value;
                OnPropertyChanged("IndexInCommand");
            }
        }

        public MainVM.RollingPanels OpenedPanel
        {
            get { return openedPanel; }
            set
            {
                openedPanel = value;
                OnPropertyChanged("OpenedPanel");
                OnPropertyChanged("IsTestSettingsPanelOpened");
                OnPropertyChanged("IsPresetsPanelOpened");
            }
        }

        public bool IsTestSettingsPanelOpened
        {
            get { return OpenedPanel == MainVM.RollingPanels.TestSettings; }
        }

        public bool IsPresetsPanelOpened
        {
            get { return OpenedPanel == MainVM.RollingPanels.Presets; }
        }

        /// <summary>The file the step's settings are tried on; the list shares it between its steps.</summary>
        public string TestSettingsFilePath
        {
            get { return testSettingsFilePath; }
            set
            {
                testSettingsFilePath = value;
                OnPropertyChanged("TestSettingsFilePath");
            }
        }

        /// <summary>Sets the test file without raising TestSettingsFilePath, which the list
        /// listens to in order to share it.</summary>
        public void SetTestSettingsFilePathInternal(string path)
        {
            testSettingsFilePath = path;
        }

        #endregion

        #region Presets

        /// <summary>The application's presets for this step's operation type.</summary>
        [LocalizableProperty]
        public IList<OperationPresetInfoVM> Presets
        {
            get
            {
                IList<OperationPresetInfo> presets;
                var settings = ConfigurationManager.Current.Application;

                if (settings == null || !settings.OperationPresets.TryGetValue(OperationType, out presets) || presets == null)
                    return new List<OperationPresetInfoVM>();

                return presets.Select(p => new OperationPresetInfoVM(p)).ToList();
            }
        }

        /// <summary>The preset under the mouse, shown as a preview of what it sets.</summary>
        public OperationPresetInfoVM MouseOverPreset
        {
            get { return mouseOverPreset; }
            set
            {
                mouseOverPreset = value;
                OnPropertyChanged("MouseOverPreset");
            }
        }

        /// <summary>
        /// The preset picked in the presets panel: its operation is loaded into this step,
        /// keeping what PreparePreset keeps, and the step counts as changed.
        /// </summary>
        public OperationPresetInfoVM SelectedPreset
        {
            get { return null; }
            set
            {
                if (value == null || value.Preset == null || value.Preset.Presets == null)
                    return;

                Load(PreparePreset(value.Preset.Presets.Clone()));

                ApplicationStatistics.Update<IStatsMenuEditorUIRequestDataV3>(report => report.MenuEditor.AddOperationPreset(value.Label));

                OnPropertyChanged("SelectedPreset");
                OnChange();
            }
        }

        public class OperationPresetInfoVM : BaseVM
        {
            public OperationPresetInfoVM(OperationPresetInfo preset)
            {
                Preset = preset;
            }

            public OperationPresetInfo Preset { get; private set; }

            public string Label
            {
                get { return Preset.IsLabelLocalized ? Translator.GetString(Preset.Label) : Preset.Label; }
            }

            public string Description
            {
                get { return Preset.IsDescriptionLocalized ? Translator.GetString(Preset.Description) : Preset.Description; }
            }
        }

        #endregion

        #region Actions

        public enum OperatorActions
        {
            None,
            Copy,
            PasteBefore,
            PasteAfter,
            DeleteItem
        }

        /// <summary>The actions the step's menu offers in its present state.</summary>
        [LocalizableProperty]
        public IList<OperatorActionMenuItemVM> ActionMenuItems
        {
            get
            {
                var actions = new List<OperatorActionMenuItemVM>();

                if (IsCopyPasteEnabled)
                {
                    actions.Add(new OperatorActionMenuItemVM(this, OperatorActions.Copy));
                    actions.Add(new OperatorActionMenuItemVM(this, OperatorActions.PasteBefore));
                    actions.Add(new OperatorActionMenuItemVM(this, OperatorActions.PasteAfter));
                }

                if (IsDeletable)
                    actions.Add(new OperatorActionMenuItemVM(this, OperatorActions.DeleteItem));

                return actions;
            }
        }

        public void HandleAction(OperatorActions action)
        {
            switch (action)
            {
                case OperatorActions.Copy:
                    Raise(CopyRequest);
                    break;
                case OperatorActions.PasteBefore:
                    Raise(PasteBeforeRequest);
                    break;
                case OperatorActions.PasteAfter:
                    Raise(PasteAfterRequest);
                    break;
                case OperatorActions.DeleteItem:
                    Raise(DeleteRequested);
                    break;
            }
        }

        public class OperatorActionMenuItemVM : BaseVM
        {
            public OperatorActionMenuItemVM(OperatorBaseVM @operator, OperatorActions action)
            {
                Operator = @operator;
                Action = action;
            }

            public OperatorBaseVM Operator { get; private set; }

            public OperatorActions Action { get; private set; }

            public string Label
            {
                get { return Translator.GetString(Action); }
            }
        }

        #endregion

        protected override void UpdateInternal(CultureInfo culture)
        {
            base.UpdateInternal(culture);

            OnPropertyChanged("Label");
            OnPropertyChanged("Presets");
            OnPropertyChanged("ActionMenuItems");
        }
    }
}

/*
 * View models for the live editor's setting groups. Output-option groups wrap a panel view model,
 * rebuild their summary lines and copy its validity whenever the panel loads, changes or reports a
 * validity change. They hand back output options through the panel's SaveTo. Operator groups build
 * a CommandInfo from their operations, show that operation's translated validation errors and
 * judge the whole command with GlobalValidator. The resize group does this for one resize
 * operator. ProcessValidationInfo pairs a command with a list of engine files.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls.OutputOptions;
using Ixviro.Cooltweak.UI.Controls.Operators;
using Ixviro.Wpf.ViewModels;
using System.Globalization;
using System.Windows;

namespace Ixviro.Cooltweak.UI.Windows.LiveEditor
{
   public class MoveAndRenameSettingsVM : OutputOptionSettingsVM<MoveRenamePanelVM>
   {
      public override MainWindowVM.OutputOptionsTypeGroups OutputOptionTypeGroup
      {
         get { return MainWindowVM.OutputOptionsTypeGroups.MoveAndRename; }
      }

      /// <summary>
      /// Creates its own fresh panel view model and defers to the panel-taking constructor.
      /// </summary>
      public MoveAndRenameSettingsVM()
         : this(new MoveRenamePanelVM())
      {

      }

      public MoveAndRenameSettingsVM(MoveRenamePanelVM vm)
         : base(vm)
      {

      }

      /// <summary>
      /// Each summary line is a token list; here the flag is false for translated labels and true
      /// for values taken from the panel.
      /// </summary>
      protected override void UpdateSummaryContents()
      {
         IList<SummaryTokenVM> line;
         // Clearing first keeps repeated refreshes from stacking duplicate lines.
         Summary.Lines.Clear();

         // Any mode other than Custom produces a single summary line and returns early. In that case
         // the move and rename options below are never listed, even when they are checked.
         if (PanelViewModel.SelectedMoveMode != OutputInfo.OutputModes.Custom)
         {
            line = new List<SummaryTokenVM>();
            // The summary text key is the enum key of the mode followed by "_Live".
            line.Add(new SummaryTokenVM(Translator.GetString(
               Translator.GetEnumKey(PanelViewModel.SelectedMoveMode) + "_Live"), true));
            Summary.Lines.Add(line);
            return;
         }

         // In Custom mode each checked option adds one line, in the fixed order processed move,
         // processed rename, initial move, initial rename; with none checked the summary stays
         // empty.
         if (PanelViewModel.IsMoveProcessedFileChecked)
         {
            line = new List<SummaryTokenVM>();
            line.Add(new SummaryTokenVM(Translator.GetString("MoveProcessedFileTo") + ": ", false));
            line.Add(new SummaryTokenVM(PanelViewModel.MoveProcessedFilePath, true));
            Summary.Lines.Add(line);
         }

         if (PanelViewModel.IsRenameProcessedFileChecked)
         {
            line = new List<SummaryTokenVM>();
            line.Add(new SummaryTokenVM(Translator.GetString("RenameProcessedFileAs") + ": ", false));
            line.Add(new SummaryTokenVM(PanelViewModel.RenameProcessedFilePattern, true));
            Summary.Lines.Add(line);
         }

         if (PanelViewModel.IsMoveInitialFileChecked)
         {
            line = new List<SummaryTokenVM>();
            line.Add(new SummaryTokenVM(Translator.GetString("MoveInitialFileTo") + ": ", false));
            line.Add(new SummaryTokenVM(PanelViewModel.MoveInitialFilePath, true));
            Summary.Lines.Add(line);
         }

         if (PanelViewModel.IsRenameInitialFileChecked)
         {
            line = new List<SummaryTokenVM>();
            line.Add(new SummaryTokenVM(Translator.GetString("RenameInitialFileAs") + ": ", false));
            line.Add(new SummaryTokenVM(PanelViewModel.RenameInitialFilePattern, true));
            Summary.Lines.Add(line);
         }
      }

      /// <summary>
      /// Forwards the optional options object, null by default, straight to the panel's SaveTo.
      /// </summary>
      public override OutputInfo GetOutputOptions(OutputInfo options = null)
      {
         return PanelViewModel.SaveTo(options);
      }
   }

   public abstract class OperatorSettingsVM : GroupSettingsVM
   {
      public abstract MainWindowVM.OperationTypeGroups OperationTypeGroup { get; }

      protected abstract OperationInfo GetSelectedOperation();
      protected abstract IList<OperationInfo> GetOperations();
      protected abstract OperatorBaseVM GetOperatorAt(int index);

      /// <summary>
      /// Toggling the check re-runs operation validation first, then group validation.
      /// </summary>
      protected override void OnIsCheckedChanged()
      {
         base.OnIsCheckedChanged();

         ValidateOperationState();
         ValidateGroupState();
      }

      /// <summary>
      /// Copies the subclass's operations into a new CommandInfo; a null list from GetOperations is
      /// treated as empty instead of being iterated.
      /// </summary>
      public virtual CommandInfo GetCommand()
      {
         var command = new CommandInfo();

         foreach (OperationInfo operation in
            (GetOperations() ?? new List<OperationInfo>()))
            command.Operations.Add(operation);

         return command;
      }

      /// <summary>
      /// With no selected operation, the existing error messages are left unchanged. Otherwise they
      /// are replaced by the translated values of the validation errors. The integer keys of the
      /// error entries are not used.
      /// </summary>
      protected virtual void ValidateOperationState()
      {
         var operation = GetSelectedOperation();
         if (operation == null) return;


         OperatorValidationStatus validation = operation.Validate();
         if (ErrorMessages.Count > 0)
            ErrorMessages.Clear();

         foreach (KeyValuePair<int, string> item in validation.Errors)
            ErrorMessages.Add(Translator.TryGetString(item.Value, null));
      }
      /// <summary>
      /// An unselected group always counts as valid. A selected one is valid unless the whole
      /// command's state is Error or Empty, so any other state passes.
      /// </summary>
      protected virtual void ValidateGroupState()
      {
         if (!IsSelected)
         {
            IsValid = true;
            return;
         }

         CommandInfo cmd = GetCommand();

         // This list is overwritten by the out argument and the returned messages are not used.
         IList<GlobalValidator.CommandValidationMessage> messages = new List<GlobalValidator.CommandValidationMessage>();
         var state = GlobalValidator.GetCommandOperatorsState(cmd, out messages);

         IsValid = state != GlobalValidator.CommandValidationStates.Error &&
                   state != GlobalValidator.CommandValidationStates.Empty;
      }

      /// <summary>
      /// Re-validating after the culture update refreshes the translated error messages.
      /// </summary>
      protected override void UpdateInternal(CultureInfo culture)
      {
         base.UpdateInternal(culture);
         ValidateOperationState();
         ValidateGroupState();
      }
   }

   /// <summary>
   /// Non-generic base so callers can handle output-option groups without knowing the panel type.
   /// </summary>
   public abstract class OutputOptionSettingsVM : GroupSettingsVM
   {
      public abstract MainWindowVM.OutputOptionsTypeGroups OutputOptionTypeGroup { get; }
      public abstract OutputInfo GetOutputOptions(OutputInfo options = null);

      protected abstract void ValidateOutputOptionsState();
   }

   public abstract class OutputOptionSettingsVM<T> : OutputOptionSettingsVM
      where T : OutputOptionPanelBaseVM
   {
      public T PanelViewModel { get; private set; }

      /// <summary>
      /// The panel is assigned before anything else because UpdateUI, run here, calls the
      /// subclass's UpdateSummaryContents before the subclass constructor body executes. Handlers
      /// are attached before the first refresh, and IsLoaded is set last.
      /// </summary>
      protected OutputOptionSettingsVM(T panelViewModel)
      {
         PanelViewModel = panelViewModel;

         PanelViewModel.IsEmbeddedDisplay = true;
         Label = Translator.GetEnumKey(PanelViewModel.Category);

         PanelViewModel.Loaded += PanelViewModel_Loaded;
         PanelViewModel.Change += PanelViewModel_Change;
         PanelViewModel.IsValidChanged += PanelViewModel_IsValidChanged;

         UpdateUI();
         IsLoaded = true;
      }

      protected virtual void PanelViewModel_Loaded(object sender, EventArgs e)
      {
         UpdateUI();
      }
      protected virtual void PanelViewModel_Change(object sender, EventArgs e)
      {
         UpdateUI();
      }
      /// <summary>
      /// Only validity is copied here; the summary is not rebuilt.
      /// </summary>
      protected virtual void PanelViewModel_IsValidChanged(object sender, EventArgs e)
      {
         IsValid = PanelViewModel.IsValid;
      }

      /// <summary>
      /// The summary is rebuilt before validity is recomputed.
      /// </summary>
      protected virtual void UpdateUI()
      {
         UpdateSummaryContents();
         ValidateOutputOptionsState();
      }

      protected override void ValidateOutputOptionsState()
      {
         IsValid = PanelViewModel.IsValid;
      }

      /// <summary>
      /// The base group updates for the culture first, then the wrapped panel gets the same
      /// culture.
      /// </summary>
      protected override void UpdateInternal(CultureInfo culture)
      {
         base.UpdateInternal(culture);
         PanelViewModel.Update(culture);
      }
   }

   public class ProcessValidationInfo
   {
      /// <summary>
      /// The list instance never changes; the Files setter only replaces its contents.
      /// </summary>
      private readonly IList<EngineFileMetaInfo> files = new List<EngineFileMetaInfo>();

      public CommandInfo Command { get; private set; }
      public IList<EngineFileMetaInfo> Files
      {
         get { return files; }
         // Clears, then copies each item, so a null value leaves the list empty. Later edits to
         // the passed list do not affect this one.
         set
         {
            files.Clear();
            if (value == null) return;
            foreach (EngineFileMetaInfo input in value)
               Files.Add(input);
         }
      }

      public ProcessValidationInfo(CommandInfo command)
      {
         Command = command;
      }
   }

   public class QualityPropertiesSettingsVM : OutputOptionSettingsVM<QualityPropertiesPanelVM>
   {
      public override MainWindowVM.OutputOptionsTypeGroups OutputOptionTypeGroup
      {
         get { return MainWindowVM.OutputOptionsTypeGroups.QualityProperties; }
      }

      public QualityPropertiesSettingsVM()
         : this(new QualityPropertiesPanelVM())
      {
         
      }

      public QualityPropertiesSettingsVM(QualityPropertiesPanelVM vm)
         : base(vm)
      {

      }

      /// <summary>
      /// The summary has 2 to 4 lines. The compression line always comes first and the metadata
      /// line always comes last. Each preservation line appears only when its option is checked.
      /// </summary>
      protected override void UpdateSummaryContents()
      {
         IList<SummaryTokenVM> line;
         Summary.Lines.Clear();

         line = new List<SummaryTokenVM>();
         // The translated compression label is lowercased with invariant casing rules.
         line.Add(new SummaryTokenVM((Translator.GetString("Compression")).ToLowerInvariant() + ": ", false));
         line.Add(new SummaryTokenVM(PanelViewModel.CompressionSummaryLabel, true));
         Summary.Lines.Add(line);

         if (PanelViewModel.IsInitialFilePropertiesPreservedChecked)
         {
            line = new List<SummaryTokenVM>();
            line.Add(new SummaryTokenVM(Translator.GetString("PreserveExtensionProperty"), false));
            Summary.Lines.Add(line);
         }

         if (PanelViewModel.IsInitialFileDatePreservedChecked)
         {
            line = new List<SummaryTokenVM>();
            line.Add(new SummaryTokenVM(Translator.GetString("PreserveDateModified"), false));
            Summary.Lines.Add(line);
         }

         line = new List<SummaryTokenVM>();
         line.Add(new SummaryTokenVM(Translator.GetString("Metadata") + ": ", false));
         // The metadata value shows the translated Preserve or NoPreserve text, depending on the
         // check box.
         line.Add(new SummaryTokenVM(PanelViewModel.IsInitialFileMetaPreservedChecked
            ? Translator.GetString("Preserve") : Translator.GetString("NoPreserve"), true));
         Summary.Lines.Add(line);
      }

      public override OutputInfo GetOutputOptions(OutputInfo options = null)
      {
         return PanelViewModel.SaveTo(options);
      }
   }

   public class ResizeOperatorSettingsVM : OperatorSettingsVM
   {
      private readonly OperatorResizeVM resizeSettings;
      public override MainWindowVM.OperationTypeGroups OperationTypeGroup
      {
         get { return MainWindowVM.OperationTypeGroups.Resize; }
      }

      public OperatorResizeVM ResizeSettings { get { return resizeSettings; } }

      /// <summary>
      /// Starts from the empty resize operation; the "as" cast passes null if the returned info is
      /// not a ResizeOperationInfo.
      /// </summary>
      public ResizeOperatorSettingsVM()
         : this(OperationInfo.GetEmptyOperationInfo(OperationTypes.Resize) as ResizeOperationInfo)
      {
      }

      /// <summary>
      /// The change handler is subscribed and then called directly with null arguments to build the
      /// initial summary and validation. IsLoaded is set afterwards, so this first call does not
      /// check the group.
      /// </summary>
      public ResizeOperatorSettingsVM(ResizeOperationInfo operation)
      {
         resizeSettings = new OperatorResizeVM(operation);
         ResizeSettings.Change += ResizeSettings_Change;

         ResizeSettings_Change(null, null);
         Label = "Resize";
         IsLoaded = true;
      }

      private void ResizeSettings_Change(object sender, EventArgs e)
      {
         UpdateSummaryContents();
         ValidateOperationState();
         ValidateGroupState();

         // After construction, any edit to the resize settings checks the group automatically.
         if (IsLoaded) IsChecked = true;
      }

      protected override OperationInfo GetSelectedOperation()
      {
         return ResizeSettings.GetOperation();
      }
      protected override IList<OperationInfo> GetOperations()
      {
         return new List<OperationInfo>() { ResizeSettings.GetOperation() };
      }
      /// <summary>
      /// There is only one operator, so the index is ignored.
      /// </summary>
      protected override OperatorBaseVM GetOperatorAt(int index)
      {
         return ResizeSettings;
      }

      /// <summary>
      /// The summary is one line such as "800px x 600px, &lt;mode&gt;". Each size is joined
      /// directly to the translated unit key with the suffix "_Short".
      /// </summary>
      protected override void UpdateSummaryContents()
      {
         // The tokens are built before the summary is cleared, then added as the single line.
         IList<SummaryTokenVM> tokens = new List<SummaryTokenVM>();

         tokens.Add(new SummaryTokenVM(
            ResizeSettings.FrameWidth + Translator.GetString(Translator.GetEnumKey(
               ResizeSettings.SelectedWidthUnit) + "_Short"), true));

         tokens.Add(new SummaryTokenVM(" x ", false));

         tokens.Add(new SummaryTokenVM(
            ResizeSettings.FrameHeight + Translator.GetString(Translator.GetEnumKey(
               ResizeSettings.SelectedHeightUnit) + "_Short"), true));

         // The selected resizing mode is used directly as a translation key, prefixed with a comma
         // and space.
         tokens.Add(new SummaryTokenVM(
            ", " + Translator.GetString(ResizeSettings.SelectedResizingMode), 
            false));

         Summary.Lines.Clear();
         Summary.Lines.Add(tokens);
      }

      /// <summary>
      /// The base update re-validates before the resize settings receive the new culture.
      /// </summary>
      protected override void UpdateInternal(CultureInfo culture)
      {
         base.UpdateInternal(culture);
         ResizeSettings.Update(culture);
      }
   }
}

/*
 * Builds the live editor's summary of the before- and after-processing event commands. It adds one
 * row per enabled action, made of a translated label and the translated name of the selected
 * command type. It produces output settings by handing them to the panel view model's SaveTo.
 */
using System;
using System.Collections.Generic;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls.LiveEditor;
using Ixviro.Cooltweak.UI.Controls.OutputOptions;

namespace Ixviro.Cooltweak.UI.Windows.LiveEditor
{
	public class EventCommandSettingsVM : OutputOptionSettingsVM<EventCommandPanelVM>
	{
		public override MainWindowVM.OutputOptionsTypeGroups OutputOptionTypeGroup
		{
			get { return MainWindowVM.OutputOptionsTypeGroups.EventCommands; }
		}

        /// <summary>
        /// The parameterless constructor creates a new panel view model and chains to the other
        /// constructor, so the base always receives a panel.
        /// </summary>
        public EventCommandSettingsVM() : this(new EventCommandPanelVM()) { }

		public EventCommandSettingsVM(EventCommandPanelVM vm) : base(vm) { }

		protected override void UpdateSummaryContents()
		{
			// Clearing first makes each call rebuild the summary from scratch; without it, rows
			// would pile up on every update.
			Summary.Lines.Clear();

		    IList<SummaryTokenVM> row;

			if (PanelViewModel.IsActionBeforeProcessingChecked)
			{
				row = new List<SummaryTokenVM>();
				row.Add(new SummaryTokenVM(Translator.GetString("OUTPUT_BEFORE_PROCESSING") + ": ", false));
				// The selected command type goes to GetString(Enum), so its translated display name is
				// shown, not the raw value. The second token is flagged true, unlike the label
				// token.
				row.Add(new SummaryTokenVM(Translator.GetString(PanelViewModel.ActionBeforeProcessing.CommonProperties.SelectedCommandType), true));
				Summary.Lines.Add(row);
			}

			// The two checks are independent, so the summary gets zero, one or two rows, and stays
			// empty when neither action is enabled.
			if (PanelViewModel.IsActionAfterProcessingChecked)
			{
				row = new List<SummaryTokenVM>();
				row.Add(new SummaryTokenVM(Translator.GetString("OUTPUT_AFTER_PROCESSING") + ": ", false));
				row.Add(new SummaryTokenVM(Translator.GetString(PanelViewModel.ActionAfterProcessing.CommonProperties.SelectedCommandType), true));
				Summary.Lines.Add(row);
			}
		}

		public override OutputInfo GetOutputOptions(OutputInfo options = null)
		{
			return PanelViewModel.SaveTo(options);
		}
	}
}

/*
 * Edits the two commands that run before and after output processing. Each command has a checkbox
 * and a child options view model, and both are loaded from and saved back into an OutputInfo.
 * Every checkbox edit and every child Change event goes through the base OnChange. That call
 * recomputes validity, the warning text and the count of enabled commands in UpdateStateInternal.
 * Clearing IsLoading at the end of the constructor runs the first state update, built from this
 * panel's own values saved into a new OutputInfo.
 */
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Common;
using Ixviro.Wpf.ViewModels;
using System.Globalization;

namespace Ixviro.Cooltweak.UI.Controls.OutputOptions
{
	public class EventCommandPanelVM : OutputOptionPanelBaseVM, INotifyPropertyChanged
	{
		protected bool isActionBeforeProcessingChecked;
		protected bool isActionAfterProcessingChecked;
		private bool isActionAfterProcessingCheckValid;

		public bool IsActionBeforeProcessingChecked
		{
			get { return isActionBeforeProcessingChecked; }
			set
			{
				isActionBeforeProcessingChecked = value;
				this.OnPropertyChanged(nameof(IsActionBeforeProcessingChecked));
				OnChange();
			}
		}

		[LocalizableProperty()]
		public EventCommandOptionsVM ActionBeforeProcessing => actionBeforeProcessing;

		public bool IsActionAfterProcessingChecked
		{
			get { return isActionAfterProcessingChecked; }
			set
			{
				isActionAfterProcessingChecked = value;
				this.OnPropertyChanged(nameof(IsActionAfterProcessingChecked));
				OnChange();
			}
		}

		[LocalizableProperty()]
		public EventCommandOptionsVM ActionAfterProcessing => actionAfterProcessing;

		public bool IsActionAfterProcessingCheckValid
		{
			get { return isActionAfterProcessingCheckValid; }
			set
			{
				isActionAfterProcessingCheckValid = value;
				this.OnPropertyChanged(nameof(IsActionAfterProcessingCheckValid));
			}
		}
		
		/// <summary>
		/// Both children are created with the panel and never replaced, so the Change subscriptions
		/// made in the constructor stay attached for the panel's lifetime.
		/// </summary>
		readonly EventCommandOptionsVM actionBeforeProcessing = new EventCommandOptionsVM();
		readonly EventCommandOptionsVM actionAfterProcessing = new EventCommandOptionsVM();
		
        public EventCommandPanelVM() : base(MainVM.OutputOptionsCategories.EventCommands)
		{
			ActionBeforeProcessing.Change += ActionBeforeProcessing_Change;
			ActionAfterProcessing.Change += ActionAfterProcessing_Change;
			// The base constructor left IsLoading true, so clearing it here fires OnLoaded, which
			// runs UpdateState and raises Loaded.
			IsLoading = false;
		}

		protected override void LoadInternal(OutputInfo outputOptions)
		{
			// Each assignment goes through the setter, so OnChange re-runs UpdateState when
			// auto-update is on, while Load keeps IsLoading true and the Change event silent. The
			// checkbox is set before the child is loaded, so those updates still see the child's
			// previous values.
			IsActionBeforeProcessingChecked = false;
			IsActionBeforeProcessingChecked = outputOptions.BeforeProcessingCommand != null && outputOptions.BeforeProcessingCommand.IsEnabled;
			ActionBeforeProcessing.Load(outputOptions.BeforeProcessingCommand);

			IsActionAfterProcessingChecked = false;
			IsActionAfterProcessingChecked = outputOptions.AfterProcessingCommand != null && outputOptions.AfterProcessingCommand.IsEnabled;
			ActionAfterProcessing.Load(outputOptions.AfterProcessingCommand);
		}

		protected override OutputInfo SaveToInternal(OutputInfo outputOptions)
		{
			// The returned object is dereferenced directly, and its IsEnabled is overwritten by
			// the checkbox, so the saved enabled flag comes from the panel rather than the child.
			outputOptions.BeforeProcessingCommand = ActionBeforeProcessing.GetOutputEventCommandInfo();
			outputOptions.BeforeProcessingCommand.IsEnabled = IsActionBeforeProcessingChecked;

			outputOptions.AfterProcessingCommand = ActionAfterProcessing.GetOutputEventCommandInfo();
			outputOptions.AfterProcessingCommand.IsEnabled = IsActionAfterProcessingChecked;

			return outputOptions;
		}

		protected override void UpdateInternal(CultureInfo culture)
		{
			base.UpdateInternal(culture);
		}

		protected override void UpdateStateInternal(OutputInfo outputOptions)
		{
			// IsValid is false only for Error; any other status counts as valid, even when
			// messages are returned.
			var validationStatus = GlobalValidator.GetOutputOptionsEventCommandPanelState(outputOptions, out var validationMessageList);
			IsValid = validationStatus != GlobalValidator.CommandValidationStates.Error;
			// The after-processing check stays valid unless the panel is in error and one of the
			// messages carries the invalid-processing-path code.
			IsActionAfterProcessingCheckValid = IsValid || !validationMessageList.Any(m => m.Code == GlobalValidator.CommandValidationCodes.OutputOptionsProcessingPathIsInvalid);

			string warning = null;

			if (!IsValid)
			{
				// Zero or several messages get the counted text, e.g. 3 messages format
				// ValidationMessage with 3. Exactly one message gets the path text if it has the
				// path code, otherwise the generic single-message text.
				if (validationMessageList.Count != 1)
					warning = string.Format(Translator.GetString("ValidationMessage"), validationMessageList.Count);
				else if (!IsActionAfterProcessingCheckValid)
					warning = Translator.GetString("InvalidProcessingPathMessage");
				else
					warning = Translator.GetString("SingleValidationMessage");
			}

			WarningMessage = warning;

			// Counts enabled commands, from 0 to 2; a null command counts as disabled.
			int warningCount = 0;

			if (outputOptions.BeforeProcessingCommand != null && outputOptions.BeforeProcessingCommand.IsEnabled)
				warningCount++;

			if (outputOptions.AfterProcessingCommand != null && outputOptions.AfterProcessingCommand.IsEnabled)
				warningCount++;

			ModificationCount = warningCount;
		}

		/// <summary>
		/// Child edits are forwarded into the panel's own OnChange, so state updates and the Change
		/// event follow them too.
		/// </summary>
		private void ActionAfterProcessing_Change(object sender, EventArgs e)
		{
			OnChange();
		}

		private void ActionBeforeProcessing_Change(object sender, EventArgs e)
		{
			OnChange();
		}
	}
}

/*
 * Serves as the abstract base for live editor group view models, holding a label key, a summary
 * and a list of error messages. On each culture update it runs the base update and then has the
 * subclass rebuild its summary.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.UI.Controls.LiveEditor;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.UI.Windows.LiveEditor
{
	public abstract class GroupSettingsVM : GroupSummaryVM
	{
		private string label;
		private readonly SummaryContentVM summary = new SummaryContentVM();
		private readonly ObservableCollection<string> errorMessages = new ObservableCollection<string>();

		[LocalizableProperty]
		public string Label
		{
			// The stored value is translated again on every read, so the label follows culture
			// changes without being reset, and is then upper-cased.
			get { return Translator.TryGetString(label, null).ToUpperInvariant(); }
			protected set
			{
				label = value;
				// Both notifications are raised so that bindings to either name refresh when the
				// label key changes.
				OnPropertyChanged("Label");
				OnPropertyChanged("LabelOnIcon");
			}
		}

		[LocalizableProperty]
		public virtual string PanelLabel
		{
			get { return Label; }
		}

		public virtual bool IsSummaryVisible
		{
			get { return IsChecked; }
		}

		protected bool IsLoaded { get; set; }

		public SummaryContentVM Summary
		{
			get { return summary; }
		}

		public ObservableCollection<string> ErrorMessages
		{
			get { return errorMessages; }
		}

		protected override void UpdateInternal(System.Globalization.CultureInfo culture)
		{
			base.UpdateInternal(culture);

			// The summary is rebuilt only after the base update has run for the new culture.
			UpdateSummaryContents();
		}

		protected abstract void UpdateSummaryContents();
	}
}

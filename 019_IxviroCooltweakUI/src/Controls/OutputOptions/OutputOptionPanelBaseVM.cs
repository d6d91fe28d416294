/*
 * Shared base for output option panels that holds the loading flag, validity, warning text and
 * modification count. Subclasses fill in the load, save and state-update steps through
 * LoadInternal, SaveToInternal and UpdateStateInternal. Load wraps LoadInternal in IsLoading, so
 * edits made during loading update state without raising Change. UpdateState takes its options
 * from OutputOptionCollector when that yields one, otherwise from the panel's own values.
 */
using System;
using Ixviro.Wpf.ViewModels;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Common;
using System.ComponentModel;

namespace Ixviro.Cooltweak.UI.Controls.OutputOptions
{
	public abstract class OutputOptionPanelBaseVM : BaseLocalizedVM, INotifyPropertyChanged
	{
		#region Events

		public event EventHandler Loaded;

		protected void OnLoaded()
		{
			UpdateState();
			Loaded?.Invoke(this, null);
		}

		public event EventHandler Change;

		protected void OnChange()
		{
			// State is recomputed even while loading; only the Change notification is held back
			// until IsLoading is false.
			if (IsStateAutoUpdatedOnChange)
				UpdateState();

			if (!IsLoading)
				Change?.Invoke(this, null);
		}

		public event EventHandler IsValidChanged;

		protected void OnIsValidChanged()
		{
			IsValidChanged?.Invoke(this, null);
		}

		#endregion

		#region Comman Properties

		private bool isLoading;
		protected bool isValid;
		protected string warningMessage;
		protected int modificationCount;

		public Func<OutputInfo> OutputOptionCollector { get; set; }
		public MainVM.OutputOptionsCategories Category { get; private set; }

		/// <summary>
		/// Only a true-to-false transition fires OnLoaded, and setting the same value does nothing.
		/// A subclass constructor that sets it to false triggers the first OnLoaded.
		/// </summary>
		protected bool IsLoading
		{
			get { return isLoading; }
			set
			{
				if (isLoading == value)
					return;

				isLoading = value;

				if (!isLoading)
					OnLoaded();
			}
		}

		bool isEmbeddedDisplay;
		public bool IsEmbeddedDisplay { get => isEmbeddedDisplay; set { isEmbeddedDisplay = value; OnPropertyChanged(nameof(IsEmbeddedDisplay)); } }

		[LocalizableProperty()]
		public string Title => Translator.GetString(Category).ToUpper();

		public bool IsValid
		{
			get { return isValid; }
			set
			{
				// PropertyChanged is raised on every set, but IsValidChanged only when the value
				// actually flips.
				var isValidChanged = isValid != value;
				isValid = value;
				this.OnPropertyChanged(nameof(IsValid));

				if (isValidChanged)
					OnIsValidChanged();
			}
		}

		public string WarningMessage
		{
			get { return warningMessage; }
			set
			{
				warningMessage = value;
				this.OnPropertyChanged(nameof(WarningMessage));
			}
		}

		public int ModificationCount
		{
			get { return modificationCount; }
			set
			{
				// Negative counts are clamped, e.g. -2 is stored as 0.
				modificationCount = value > 0 ? value : 0;
				this.OnPropertyChanged(nameof(ModificationCount));
			}
		}
		#endregion

		public bool IsStateAutoUpdatedOnChange { get; set; }

		protected OutputOptionPanelBaseVM(MainVM.OutputOptionsCategories category)
		{
			Category = category;
			IsStateAutoUpdatedOnChange = true;
			IsLoading = true;
		}
		
		public virtual void Load(OutputInfo singleFileOutput, OutputInfo multipleFileOutput)
		{
			IsLoading = true;
			// A null multiple-file output is replaced by an empty OutputInfo of type Multiple, so
			// LoadInternal always receives an object.
			var output = multipleFileOutput;

			if (multipleFileOutput == null)
			{
				output = new OutputInfo();
				output.OutputType = OutputInfo.OutputTypes.Multiple;
			}

			LoadInternal(output);
			IsLoading = false;
			UpdateState();
		}

		protected abstract void LoadInternal(OutputInfo outputOptions);

		public virtual OutputInfo SaveTo(OutputInfo output)
		{
			if (output == null)
				output = new OutputInfo();

			return SaveToInternal(output);
		}

		protected abstract OutputInfo SaveToInternal(OutputInfo outputOptions);

		public virtual void UpdateState()
		{
			OutputInfo outputOptions = null;

			// A null collector result falls back to this panel's values alone, saved into a fresh
			// OutputInfo.
			if (OutputOptionCollector != null)
				outputOptions = OutputOptionCollector();

			if (outputOptions == null)
				outputOptions = SaveTo(null);

			UpdateStateInternal(outputOptions);
		}
		protected abstract void UpdateStateInternal(OutputInfo outputOptions);
	}
}

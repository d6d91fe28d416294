/*
 * Holds the three flags that drive one settings group in the live editor: checked, selected and
 * valid. Each flag raises PropertyChanged only when its value actually changes. IsChecked and
 * IsValid also raise their own events.
 */
using System;
using System.ComponentModel;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.UI.Controls.LiveEditor
{
    /// <summary>
    /// View model of a GroupSummary: a group of settings that the user checks (it takes part in
    /// the job), selects (its panel is shown) and that is valid or not.
    /// </summary>
    public class GroupSummaryVM : BaseLocalizedVM, INotifyPropertyChanged
    {
        private bool isChecked;
        private bool isSelected;
        /// <summary>
        /// A new group counts as valid. Setting it to true before any false value raises nothing.
        /// </summary>
        private bool isValid = true;

        public event EventHandler IsCheckedChanged;
        public event EventHandler IsValidChanged;

        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                // The equality guard keeps repeated assignments silent. Bindings and
                // IsCheckedChanged listeners therefore fire only on real changes.
                if (isChecked == value) return;
                isChecked = value;
                OnPropertyChanged("IsChecked");
                // Bindings on IsSummaryVisible are told to re-read it whenever IsChecked or
                // IsSelected changes.
                OnPropertyChanged("IsSummaryVisible");
                OnIsCheckedChanged();
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected == value) return;
                isSelected = value;
                OnPropertyChanged("IsSelected");
                OnPropertyChanged("IsSummaryVisible");
            }
        }

        public bool IsValid
        {
            get { return isValid; }
            set
            {
                if (isValid == value) return;
                isValid = value;
                OnPropertyChanged("IsValid");
                if (IsValidChanged != null) IsValidChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Derived classes may override this hook. An override that skips the base call stops
        /// IsCheckedChanged from being raised.
        /// </summary>
        protected virtual void OnIsCheckedChanged()
        {
            if (IsCheckedChanged != null) IsCheckedChanged(this, EventArgs.Empty);
        }
    }
}

/*
 * A WPF dialog control for choosing a font, keeping its state in a FontPickerBoxVM held as its
 * DataContext and reporting the outcome through FontSelected or Cancel. The OK button and the
 * Return key in the text box both raise FontSelected with the current view model, and the Cancel
 * button raises Cancel. The ViewModel setter keeps a SelectAllTextRequest subscription on the
 * current model and initializes each newly assigned model, so the model can ask the text box to
 * take focus and select its text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixviro.Core.Utils;
using Ixviro.Wpf;

namespace Ixviro.Cooltweak.UI.Controls.Dialogs
{
    public partial class FontPickerBox : UserControl
    {
        public event EventHandler<EventArgs<FontPickerBoxVM>> FontSelected;

        protected void OnFontSelected()
        {
            // Handlers receive the bound view model as the event payload; with no subscribers the
            // call is skipped.
            if (FontSelected != null) FontSelected(this, new EventArgs<FontPickerBoxVM>(this.ViewModel));
        }

        public event EventHandler Cancel;

        protected void OnCancel()
        {
            if (Cancel != null) Cancel(this, new EventArgs());
        }

        /// <summary>
        /// Unsubscribing from the old model before the DataContext swap stops a replaced model from
        /// still driving this text box; assigning null leaves no subscription and skips Initialize.
        /// </summary>
        public FontPickerBoxVM ViewModel { get { return this.DataContext as FontPickerBoxVM; } set { if (this.ViewModel != null) { this.ViewModel.SelectAllTextRequest -= this.ViewModel_SelectAllTextRequest; } this.DataContext = value; if (this.ViewModel != null) { this.ViewModel.SelectAllTextRequest += this.ViewModel_SelectAllTextRequest; this.ViewModel.Initialize(); } } }

        public FontPickerBox()
        {
            InitializeComponent();
            this.ViewModel = new FontPickerBoxVM();
        }

        void ViewModel_SelectAllTextRequest(object sender, EventArgs e)
        {
            TBoxText.FocusElement();
            this.TBoxText.SelectAllText();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue carries the new IsVisible value, so focus and selection happen only when
            // the control is shown, not when it is hidden.
            if ((bool)e.NewValue)
            {
                this.TBoxText.FocusElement();
                this.TBoxText.SelectAllText();
            }
        }

        private void ButOk_Click(object sender, RoutedEventArgs e)
        {
            this.OnFontSelected();
        }

        private void ButCancel_Click(object sender, RoutedEventArgs e)
        {
            this.OnCancel();
        }

        private void LBoxFontFamily_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.ViewModel != null)
            {
                (sender as ListBox).ScrollIntoViewCentered(this.ViewModel.SelectedFontFamily);
            }
        }

        private void ButShowMacro_MouseDown(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel == null) return;
            this.ViewModel.IsTextMacroHelperPanelVisible = true;
        }

        private void ButHideMacro_MouseDown(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel == null) return;
            this.ViewModel.IsTextMacroHelperPanelVisible = false;
        }

        private void TBoxText_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return confirms just as OK does, and the key event is not marked handled.
            if (e.Key == Key.Return) { OnFontSelected(); }
        }
    }
}

/*
 * Presents a color picker whose state lives in a ColorPickerBoxVM held as the data context, and
 * reports the outcome through events. The OK button raises ColorSelected with the view model's
 * SelectedColor, and the Cancel button raises Cancel. Assigning ViewModel sets the data context
 * and then calls Initialize on the new model. The constructor assigns a fresh model right after
 * InitializeComponent.
 */
using Ixviro.Core.Utils;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ixviro.Cooltweak.UI.Controls.Dialogs {
    /// <summary>
    /// Kullanıcının bir renk seçmesini sağlayan dialog kontrolü.
    /// </summary>
    public partial class ColorPickerBox : UserControl {
        #region Events

        /// <summary>
        /// Kullanıcı bir renk seçtiğinde meydana gelir.
        /// </summary>
        public event EventHandler<EventArgs<Color>> ColorSelected;

        #endregion

        #region Private Methods

        /// <summary>
        /// Renk Seçildiğinde
        /// </summary>
        protected void OnColorSelected(Color color){
            // Copying the delegate to a local first means a handler unsubscribed between the null
            // check and the call cannot cause a null invocation.
            EventHandler<EventArgs<Color>> colorSelected = ColorSelected;
            if (colorSelected != null)
            {
                colorSelected(this, new EventArgs<Color>(color));
            }
        }

        public event EventHandler Cancel;

        protected void OnCancel()
        {
            EventHandler cancel = Cancel;
            cancel?.Invoke(this, EventArgs.Empty);
        }

        public ColorPickerBoxVM ViewModel
        {
            get { return DataContext as ColorPickerBoxVM; }
            set
            {
                DataContext = value;

                // The getter re-reads DataContext, so assigning null skips Initialize.
                if (ViewModel != null)
                {
                    ViewModel.Initialize();
                }
            }
        }

        #endregion

        public ColorPickerBox()
        {
	    InitializeComponent();
	    ViewModel = new ColorPickerBoxVM();
        }

        private void ButOk_Click(object sender, RoutedEventArgs e)
        {
            // No event fires until OK is pressed; the color sent is whatever the view model holds
            // at that moment.
            OnColorSelected(ViewModel.SelectedColor);
        }

        private void ButCancel_Click(object sender, RoutedEventArgs e)
        {
            OnCancel();
        }
    }
}

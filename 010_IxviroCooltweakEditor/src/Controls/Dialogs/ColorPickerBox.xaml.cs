/*
 * A WPF user control for picking a color, which gives its result through two events. The OK button
 * raises ColorSelected with the view model's SelectedColor, and the Cancel button raises Cancel.
 * The view model lives in DataContext, and assigning it also calls its Initialize.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using Ixviro.Core.Utils;

namespace Ixviro.Cooltweak.Editor.Controls.Dialogs
{
    /// <summary>
    /// Logique d'interaction pour ColorPickerBox.xaml
    /// </summary>
    public partial class ColorPickerBox : UserControl
    {
        public event EventHandler<EventArgs<Color>> ColorSelected;

        /// <summary>
        /// When no handler is subscribed, ColorSelected is null and the call does nothing.
        /// </summary>
        protected void OnColorSelected(Color color)
        {
            if (ColorSelected != null)
                ColorSelected(this, new EventArgs<Color>(color));
        }

        public event EventHandler Cancel;

        protected void OnCancel()
        {
            if (Cancel != null)
                Cancel(this, new EventArgs());
        }

        public ColorPickerBoxVM ViewModel
        {
            get
            {
                return DataContext as ColorPickerBoxVM;
            }
            set
            {
                // The getter reads DataContext back as ColorPickerBoxVM, so assigning null skips
                // the Initialize call below.
                DataContext = value;
                if (ViewModel != null)
                {
                    ViewModel.Initialize();
                }
            }
        }

        public ColorPickerBox()
        {
            InitializeComponent();
            // This runs after InitializeComponent, so the newly built view model is initialized
            // once through the setter.
            ViewModel = new ColorPickerBoxVM();
        }

        private void ButOk_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            OnColorSelected(ViewModel.SelectedColor);
        }

        private void ButCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            OnCancel();
        }
    }
}

/*
 * Hosts a dialog whose body comes from the BoxContentTemplate dependency property and whose
 * buttons forward clicks to a DialogBoxVM kept as the data context. Each clicked button's own
 * DataContext is passed as the button model to OnButtonClick.
 */
using Ixviro.Core.Utils;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Ixviro.Cooltweak.UI.Controls.Dialogs
{
    /// <summary>
    /// Dialog kutusu kontrolü
    /// </summary>
    public partial class DialogBox : UserControl
    {
        /// <summary>
        /// Registered without default metadata, so the template is null until XAML or code sets it.
        /// </summary>
        public static readonly DependencyProperty BoxContentTemplateProperty =
            DependencyProperty.Register("BoxContentTemplate", typeof (DataTemplate),
                                        typeof (DialogBox));

        public DataTemplate BoxContentTemplate
        {
            get { return (DataTemplate) GetValue(BoxContentTemplateProperty); }
            set { SetValue(BoxContentTemplateProperty, value); }
        }

        public DialogBoxVM ViewModel
        {
            get { return DataContext as DialogBoxVM; }
            set { DataContext = value; }
        }

        public DialogBox()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Clicks that arrive before a DialogBoxVM is assigned are ignored.
            if (ViewModel == null)
            {
                return;
            }

            var button = sender as Button;
            // The cast needs the sender to be a Button whose DataContext is a DialogButtonVM;
            // anything else throws.
            ViewModel.OnButtonClick((DialogBoxVM.DialogButtonVM) button.DataContext);
        }
    }
}

/*
 * Shows a tooltip whose view model comes from the tooltip type. Setting TooltipType stores the
 * type and replaces the default view model with one built for that type. Each time the control
 * becomes visible, the view model's TooltipsType is written back to itself.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixviro.Cooltweak.UI.Controls
{
    /// <summary>
    /// Interaction logic for TooltipControl.xaml
    /// </summary>
    public partial class TooltipControl : UserControl
    {
        public TooltipControlVM ViewModel
        {
            get { return DataContext as TooltipControlVM; }
            set { DataContext = value; }
        }

        protected TooltipControlVM.TooltipsTypes tooltipType;
        public TooltipControlVM.TooltipsTypes TooltipType
        {
            get { return tooltipType; }
            set
            {
                tooltipType = value;
                // Any view model assigned before this point is replaced.
                ViewModel = new TooltipControlVM(value);
            }
        }

        public TooltipControl()
        {
            InitializeComponent();
            ViewModel = new TooltipControlVM();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                // Assigning the current value back to the property runs its setter again each time
                // the control is shown.
                ViewModel.TooltipsType = ViewModel.TooltipsType;
            }
        }
    }
}

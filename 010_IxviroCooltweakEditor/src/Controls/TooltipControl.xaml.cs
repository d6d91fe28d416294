using System.Windows;

namespace Ixviro.Cooltweak.Editor.Controls
{
    /// <summary>
    /// Provides structure for displaying tooltips.
    /// </summary>
    public partial class TooltipControl
    {
        /// <summary>
        /// Gets or sets the associated <see cref="TooltipControlVM"/>.
        /// </summary>
        public TooltipControlVM ViewModel
        {
            get { return DataContext as TooltipControlVM; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Protected field for <see cref="TooltipType"/>.
        /// </summary>
        protected TooltipControlVM.TooltipsTypes tooltipType;

        /// <summary>
        /// Gets or sets which <see cref="TooltipControlVM.TooltipsTypes"/> to display.
        /// </summary>
        public TooltipControlVM.TooltipsTypes TooltipType
        {
            get { return tooltipType; }
            set
            {
                tooltipType = value;
                // Replacing the DataContext with a fresh view model rebinds the content to the new
                // type and drops the previous instance.
                ViewModel = new TooltipControlVM(value);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TooltipControl"/> class.
        /// </summary>
        public TooltipControl()
        {
            InitializeComponent();
            // Ensures ViewModel is set before the visibility handler reads it.
            ViewModel = new TooltipControlVM();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the Visible state refreshes; assigning the current type back to itself runs the
            // view model's setter again without changing the value.
            if (Visibility == System.Windows.Visibility.Visible)
                ViewModel.TooltipsType = ViewModel.TooltipsType;
        }
    }
}

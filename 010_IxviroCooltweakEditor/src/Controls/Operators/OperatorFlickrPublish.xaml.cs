using System.Windows;
using System.Windows.Controls;

namespace Ixviro.Cooltweak.Editor.Controls.Operators
{
    /// <summary>
    /// Flickr publish operator of an edited tweak.
    /// </summary>
    public partial class OperatorFlickrPublish : UserControl
    {
        /// <summary>
        /// Gets or sets ViewModel of the control.
        /// </summary>
        public OperatorFlickrPublishVM ViewModel
        {
            // Null when DataContext is not an OperatorFlickrPublishVM. This file adds no handlers
            // beyond InitializeComponent.
            get { return DataContext as OperatorFlickrPublishVM; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public OperatorFlickrPublish()
        {
            InitializeComponent();
        }
    }
}

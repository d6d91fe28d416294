/*
 * Code-behind for a WPF user control that keeps its resize view model in DataContext. The
 * constructor only builds the content declared in the XAML.
 */
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Media;
using Ixviro.Messaging;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Ixviro.Cooltweak.UI.Controls.Operators
{
    /// <summary>
    /// Interaction logic for OperatorResize.xaml
    /// </summary>
    public partial class OperatorResize : System.Windows.Controls.UserControl
    {
        public OperatorResizeVM ViewModel
        {
            // The as cast gives null when DataContext is unset or holds another type, so check the
            // result before use.
            get { return DataContext as OperatorResizeVM; }
            set { DataContext = value; }
        }

        public OperatorResize()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind that builds the control's XAML content and exposes its DataContext as an
 * OperatorResizeVM view model.
 */
using System.Windows;
using System.Windows.Controls;
using Ixviro.Cooltweak.Configuration;
using Microsoft.Win32;

namespace Ixviro.Cooltweak.Editor.Controls.Operators
{
	/// <summary>
	/// Interaction logic for OperatorResize.xaml
	/// </summary>
	public partial class OperatorResize
	{
        #region Properties
        public OperatorResizeVM ViewModel
        {
            // The as-cast yields null when DataContext is unset or holds another type.
            get { return DataContext as OperatorResizeVM; }
            set { DataContext = value; }
        }
        #endregion

        #region Constructor
        public OperatorResize()
		{
			this.InitializeComponent();
		}
        #endregion

    }
}

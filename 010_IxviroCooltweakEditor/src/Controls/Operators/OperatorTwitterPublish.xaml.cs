/*
 * Operator editor control whose view model is kept as its DataContext.
 */
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Configuration.LanguageResources;
using System.Windows;
using System.Windows.Controls;

namespace Ixviro.Cooltweak.Editor.Controls.Operators
{
	public partial class OperatorTwitterPublish : UserControl
	{
		public OperatorTwitterPublish()
		{
			InitializeComponent();
		}


		#region Properties
		public OperatorTwitterPublishVM ViewModel
		{
			// Returns null when the DataContext is unset or of another type.
			get { return DataContext as OperatorTwitterPublishVM; }
			set { DataContext = value; }
		}
        #endregion
    }
}

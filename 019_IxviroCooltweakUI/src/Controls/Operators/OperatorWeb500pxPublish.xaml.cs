/*
 * Code-behind for the 500px publish operator view; it loads its XAML and exposes DataContext as
 * OperatorWeb500pxPublishVM.
 */
namespace Ixviro.Cooltweak.UI.Controls.Operators {

	using System.Windows.Controls;
	using Ixviro.Cooltweak.UI.ViewModels;

	public partial class OperatorWeb500pxPublish : UserControl {

		public OperatorWeb500pxPublishVM ViewModel {
			get {
				return DataContext as OperatorWeb500pxPublishVM;
			}
			set {
				DataContext = value;
			}
		}

		public OperatorWeb500pxPublish() {
			this.InitializeComponent();
		}

	}

}

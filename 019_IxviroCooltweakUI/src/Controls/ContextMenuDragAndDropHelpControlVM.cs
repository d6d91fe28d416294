using System.ComponentModel;
using Ixviro.Wpf.ViewModels;
using System.Globalization;

namespace Ixviro.Cooltweak.UI.Controls
{
	/// <summary>
	/// VM for a little popup that shows help texts about
	/// reordering options in context menus.
	/// </summary>
	public class ContextMenuDragAndDropHelpControlVM : BaseLocalizedVM, INotifyPropertyChanged
	{
		public string MoveAfterImagePath
		{
			get
			{
				return "/Ixviro.Cooltweak.UI;component/Resources/arrow-down.png";
			}
		}

		public string MoveInsideImagePath
		{
			get
			{
				return "/Ixviro.Cooltweak.UI;component/Resources/arrow-right.png";
			}
		}

		/// <summary>
		/// Paths are constant, but the popup re-raises them on culture change so bound images
		/// refresh along with the localized texts.
		/// </summary>
		protected override void UpdateInternal(CultureInfo culture)
		{
			base.UpdateInternal(culture);
			OnPropertyChanged("MoveAfterImagePath");
			OnPropertyChanged("MoveInsideImagePath");
		}
	}
}

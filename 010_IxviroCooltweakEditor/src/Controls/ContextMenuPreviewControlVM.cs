/*
 * View model behind a context menu preview. It holds the menu being previewed, a visibility flag
 * and a margin that places the menu over a preview image. Assigning CurrentMenu detaches this
 * object from the previous menu's events and from the application's culture change event, then
 * attaches to the new menu. A culture change is passed on to Update with the new culture.
 */
using System;
using System.Windows;
using Ixviro.Core;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Editor.Controls.ContextMenu;
using EventArgs = Ixviro.Core.Utils.EventArgs;

namespace Ixviro.Cooltweak.Editor.Controls
{
	public class ContextMenuPreviewControlVM : Wpf.ViewModels.BaseLocalizedVM, System.ComponentModel.INotifyPropertyChanged
	{
	    private ViewModels.ContextMenuVM currentMenu;
	    private bool isVisible;
	    public ViewModels.ContextMenuVM CurrentMenu
	    {
            get { return currentMenu; }
	        set
	        {
	            // This has to run before the field is overwritten, because UnbindContextMenu reads
	            // CurrentMenu to find the handlers to remove; in the other order the old menu
	            // would keep its handlers attached.
	            UnbindContextMenu();
                currentMenu = value;
                BindContextMenu();
                OnPropertyChanged("CurrentMenu");
	        }
	    }

	    public bool IsVisible
	    {
	        get { return isVisible; }
	        set { isVisible = value;
	            OnPropertyChanged("IsVisible");
	        }
	    }

        #region MenuMargin

        /// <summary>
        /// Starting position of 120 left and 135 top, which holds until UpdateSize is first called.
        /// </summary>
        Thickness menuMargin = new Thickness(120,135,0,0);
        public Thickness MenuMargin
        {
            get { return menuMargin; }
            protected set
            {
                menuMargin = value;
                OnPropertyChanged("MenuMargin");
            }
        }
        #endregion MenuMargin

        [Wpf.ViewModels.LocalizablePropertyAttribute]
		public string LabelDelete
		{
			// FindResource throws if the key is missing, and string.Concat turns the returned
			// object into a string.
			get { return FormattingExtensions.ToSentenceCase(string.Concat(Application.Current.FindResource("Common_Delete")), (System.Globalization.CultureInfo)null); }
		}

        private void BindContextMenu()
        {
            // With no menu assigned, the culture event is not subscribed either, so culture
            // changes are ignored until a menu is set.
            if (CurrentMenu == null)
                return;
            // If the application does not implement ILocalizedApplication, the culture
            // subscription is skipped and only the menu events are bound.
            var la = Application.Current as ILocalizedApplication;
            if(la != null)
            la.CultureChanged += Application_CultureChanged;
            CurrentMenu.Change += CurrentMenu_Change;
            CurrentMenu.ItemChange += CurrentMenu_ItemChange;
            CurrentMenu.ItemCommandChange += CurrentMenu_ItemCommandChange;
            
        }
        private void UnbindContextMenu()
        {
            if (CurrentMenu == null)
                return;
            var la = Application.Current as ILocalizedApplication;
            if (la != null)
                la.CultureChanged -= Application_CultureChanged;
            CurrentMenu.Change -= CurrentMenu_Change;
            CurrentMenu.ItemChange -= CurrentMenu_ItemChange;
            CurrentMenu.ItemCommandChange -= CurrentMenu_ItemCommandChange;
        }

        private void Application_CultureChanged(object sender, EventArgs<System.Globalization.CultureInfo> e)
        {
            Update(e.Value);
        }

        private void CurrentMenu_ItemCommandChange(object sender, EventArgs<CommandInfo> e)
		{
		}

		private void CurrentMenu_ItemChange(object sender, ViewModels.ContextMenuItemChangeEventArgs e)
		{
		}

		private void CurrentMenu_Change(object sender, EventArgs<ViewModels.ContextMenuVM> e)
		{
		}

        public void UpdateSize(Size size,Size imageSize)
        {
            // The left offset is 80% of the image width and the top offset is 30% of its height; a
            // 500×400 image gives left 400 and top 120.
            MenuMargin = new Thickness(imageSize.Width - .2 * imageSize.Width, .3 * imageSize.Height , 0,0);
        }
	}

}

/*
 * Holds the view state for a context-menu preview: the menu shown, its offset over a preview
 * image, and a localized delete label. Assigning CurrentMenu first detaches this object's handlers
 * from the previous menu and the application's culture event, then attaches them to the new menu.
 * UpdateSize derives MenuMargin from the image size, and both properties raise change
 * notifications through the base class's event.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Ixviro.Core;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.ViewModels;
using Ixviro.Wpf.ViewModels;
using Ixviro.Web.Social;
using System.Windows;

namespace Ixviro.Cooltweak.UI.Controls
{
    public class ContextMenuPreviewControlVM : BaseLocalizedVM, INotifyPropertyChanged
    {
        private ContextMenuVM currentMenu;

        public ContextMenuVM CurrentMenu
        {
            get
            {
                return currentMenu;
            }
            set
            {
                // This must run before the assignment, because UnbindContextMenu reads CurrentMenu
                // to find the menu to detach from; reversing the order would leave the old menu
                // holding this object's handlers.
                UnbindContextMenu();

                currentMenu = value;

                BindContextMenu();

                OnPropertyChanged("CurrentMenu");
            }
        }

        /// <summary>
        /// This offset is used until UpdateSize first runs.
        /// </summary>
        private Thickness menuMargin = new Thickness(120, 135, 0, 0);

        public Thickness MenuMargin 
        {
            get
            {
                return menuMargin;
            }

            protected set
            {
                menuMargin = value;
                OnPropertyChanged("MenuMargin");
            }
        }

        [LocalizableProperty]
        public string LabelDelete
        {
            get
            {
                // The resource is looked up on every read, so the label follows resource changes;
                // FindResource throws if the key is absent.
                return (Application.Current.FindResource("label.delete").ToString()).ToSentenceCase(null);
            }
        }

        private void BindContextMenu()
        {
            // With no menu, nothing is attached, including the culture handler, so culture changes
            // are only followed while a menu is set.
            if (CurrentMenu == null)
            {
                return;
            }
            CurrentMenu.Change += new EventHandler<Ixviro.Core.Utils.EventArgs<ContextMenuVM>>(CurrentMenu_Change);
            CurrentMenu.ItemChange += new EventHandler<ContextMenuItemChangeEventArgs>(CurrentMenu_ItemChange);

            // The culture hook is attached only when the running application implements
            // ILocalizedApplication.
            var app = Application.Current as ILocalizedApplication;
            if (app != null)
            {
                app.CultureChanged += new EventHandler<Core.Utils.EventArgs<CultureInfo>>(Application_CultureChanged);
            }
            CurrentMenu.ItemCommandChange += new EventHandler<Core.Utils.EventArgs<CommandInfo>>(CurrentMenu_ItemCommandChange);
        }

        private void UnbindContextMenu()
        {
            if (CurrentMenu == null)
            {
                return;
            }
            // Removing via a freshly created delegate works because delegates compare equal by
            // target and method.
            CurrentMenu.ItemCommandChange -= new EventHandler<Core.Utils.EventArgs<CommandInfo>>(CurrentMenu_ItemCommandChange);
            var app = Application.Current as ILocalizedApplication;
            if (app != null)
            {
                app.CultureChanged -= new EventHandler<Core.Utils.EventArgs<CultureInfo>>(Application_CultureChanged);
            }
            CurrentMenu.Change -= new EventHandler<Core.Utils.EventArgs<ContextMenuVM>>(CurrentMenu_Change);
            CurrentMenu.ItemChange -= new EventHandler<ContextMenuItemChangeEventArgs>(CurrentMenu_ItemChange);
        }

        void Application_CultureChanged(object sender, Core.Utils.EventArgs<CultureInfo> e)
        {
            Update(e.Value);
        }

        void CurrentMenu_ItemCommandChange(object sender, Core.Utils.EventArgs<CommandInfo> e)
        {
        }

        void CurrentMenu_ItemChange(object sender, ContextMenuItemChangeEventArgs e)
        {
        }

        void CurrentMenu_Change(object sender, Core.Utils.EventArgs<ContextMenuVM> e)
        {
        }

        public void UpdateSize(Size size, Size imageSize)
        {
            // The left offset is 80% of the image width and the top offset is 30% of its height;
            // for a 400x300 image that gives Thickness(320, 90, 0, 0).
            MenuMargin = new Thickness(imageSize.Width - ((double)0.20) * imageSize.Width, ((double)0.30) * imageSize.Height, 0, 0);
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// This explicit implementation forwards subscriptions to the base class's PropertyChanged,
        /// so listeners reached through the interface receive the same notifications.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { base.PropertyChanged += value; }
            remove { base.PropertyChanged -= value; }
        }

        #endregion
    }
}

/*
 * Serves two fixed image file names to a help control. After the base class handles a culture
 * update, it raises property-changed for both names so that bound views reload them.
 */
using System.ComponentModel;
using Ixviro.Wpf.ViewModels;
using System.Globalization;

namespace Ixviro.Cooltweak.Editor.Controls
{
    public class ContextMenuDragAndDropHelpControlVM : BaseLocalizedVM, INotifyPropertyChanged
    {
        #region Properties

        public string MoveAfterImagePath { get { return "ctxmenu_drop_after.png"; } }
        public string MoveInsideImagePath { get { return "ctxmenu_drop_inside.png"; } }

        #endregion

        #region BaseLocalizedVM

        protected override void UpdateInternal(CultureInfo culture)
        {
            base.UpdateInternal(culture);
            OnPropertyChanged("MoveAfterImagePath");
            OnPropertyChanged("MoveInsideImagePath");
        }


        #endregion

        #region INotifyPropertyChanged

        /// <summary>
        /// Explicit interface event that passes each subscription and removal to the base class's
        /// PropertyChanged event.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { base.PropertyChanged += value; }
            remove { base.PropertyChanged -= value; }
        }

        #endregion
    }

}

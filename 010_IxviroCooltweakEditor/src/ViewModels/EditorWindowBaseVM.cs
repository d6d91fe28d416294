/*
 * Holds the shared state of an editor window: the unsaved-changes flag, a modal-mode flag, one
 * visibility flag per modal overlay, the wait-message text and the tooltip switch. Each setter
 * stores the value and then calls OnPropertyChanged with the property's name, so bound views
 * refresh. Nothing here links IsInModalMode to the separate overlay flags, so whoever opens or
 * closes an overlay sets each flag on its own. Change notification is reached through the
 * interface event at the end, which hands handlers to the base class's PropertyChanged event.
 */
using System.ComponentModel;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.Editor.ViewModels
{
    public abstract class EditorWindowBaseVM : BaseLocalizedVM, INotifyPropertyChanged, IEditorWindowVM
    {
        #region Protected Members

        protected bool hasUnsavedChanges;
        protected bool isInModalMode;
        protected bool isModalColorPickerVisible;
        protected bool isModalFontPickerVisible;
        protected bool isModalUserPreferencesVisible;
        protected bool isModalTweakPickerVisible;
        protected bool isModalWaitMessageVisible;
        protected bool isModalNetworkCheckerVisible;
        /// <summary>
        /// Starts true, so tooltips are on until a caller turns them off.
        /// </summary>
        protected bool isTooltipEnabled = true;

        /// <summary>
        /// Stays null until assigned, so ModalWaitMessageText returns null before the first wait
        /// message.
        /// </summary>
        protected string modalWaitMessageText;

        #endregion

        #region Properties

        public bool HasUnsavedChanges
        {
            get { return this.hasUnsavedChanges; }
            set
            {
                // There is no equality check, so setting the same value again still raises a
                // notification.
                this.hasUnsavedChanges = value;
                this.OnPropertyChanged("HasUnsavedChanges");
            }
        }

        public bool IsInModalMode
        {
            get { return this.isInModalMode; }
            set
            {
                this.isInModalMode = value;
                this.OnPropertyChanged("IsInModalMode");
            }
        }

        public bool IsModalColorPickerVisible
        {
            get { return this.isModalColorPickerVisible; }
            set
            {
                this.isModalColorPickerVisible = value;
                this.OnPropertyChanged("IsModalColorPickerVisible");
            }
        }

        public bool IsModalFontPickerVisible
        {
            get { return this.isModalFontPickerVisible; }
            set
            {
                this.isModalFontPickerVisible = value;
                this.OnPropertyChanged("IsModalFontPickerVisible");
            }
        }

        public bool IsModalUserPreferencesVisible
        {
            get { return this.isModalUserPreferencesVisible; }
            set
            {
                this.isModalUserPreferencesVisible = value;
                this.OnPropertyChanged("IsModalUserPreferencesVisible");
            }
        }

        public bool IsModalTweakPickerVisible
        {
            get { return this.isModalTweakPickerVisible; }
            set
            {
                this.isModalTweakPickerVisible = value;
                this.OnPropertyChanged("IsModalTweakPickerVisible");
            }
        }

        public bool IsModalWaitMessageVisible
        {
            get { return this.isModalWaitMessageVisible; }
            set
            {
                this.isModalWaitMessageVisible = value;
                this.OnPropertyChanged("IsModalWaitMessageVisible");
            }
        }

        public bool IsModalNetworkCheckerVisible
        {
            get { return this.isModalNetworkCheckerVisible; }
            set
            {
                this.isModalNetworkCheckerVisible = value;
                this.OnPropertyChanged("IsModalNetworkCheckerVisible");
            }
        }

        public string ModalWaitMessageText
        {
            get { return this.modalWaitMessageText; }
            set
            {
                this.modalWaitMessageText = value;
                this.OnPropertyChanged("ModalWaitMessageText");
            }
        }

        public bool IsTooltipEnabled
        {
            get { return this.isTooltipEnabled; }
            set
            {
                this.isTooltipEnabled = value;
                this.OnPropertyChanged("IsTooltipEnabled");
            }
        }

        #endregion

        #region INotifyPropertyChanged

        /// <summary>
        /// Explicit interface event whose add and remove go to the base PropertyChanged event.
        /// Handlers attached through an INotifyPropertyChanged reference end up on the same event
        /// as those attached on the base class.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { base.PropertyChanged += value; }
            remove { base.PropertyChanged -= value; }
        }

        #endregion
    }
}

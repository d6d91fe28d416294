/*
 * View model for a color picker dialog that holds an alpha switch, the color shown when the dialog
 * opened and the color currently picked. Each setter stores its value and then raises a change
 * notification by property name so bound controls refresh. When alpha is turned off, SelectedColor
 * forces any color assigned to it to full opacity.
 */
using System.ComponentModel;
using System.Windows.Media;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.UI.Controls.Dialogs
{
    public class ColorPickerBoxVM : BaseVM, INotifyPropertyChanged
    {
        #region Properties

        public bool IsAlphaEnabled
        {
            get
            {
                return this.isAlphaEnabled;
            }
            set
            {
                isAlphaEnabled = value;
                OnPropertyChanged("IsAlphaEnabled");
            }
        }
        protected bool isAlphaEnabled = true;

        /// <summary>
        /// Color which was selected when the dialog box first popped up
        /// </summary>
        public Color InitialColor
        {
            get
            {
                return this.initialColor;
            }
            set
            {
                this.initialColor = value;
                OnPropertyChanged("InitialColor");
            }
        }
        protected Color initialColor = Colors.Black;

        /// <summary>
        /// Selected color for the picker
        /// </summary>
        public Color SelectedColor
        {
            get
            {
                return this.selectedColor;
            }
            set
            {
                // Color is a struct, so only the incoming copy is altered. For example, a color
                // with A = 128 is stored with A = 255. This happens only on assignment, so turning
                // alpha off later leaves an already stored translucent color as it is.
                if (!this.IsAlphaEnabled)
                {
                    value.A = 255;
                }
                this.selectedColor = value;
                OnPropertyChanged("SelectedColor");
            }
        }
        protected Color selectedColor = Colors.Black;
        #endregion

        #region Methods
        public void Initialize()
        {
        }
        #endregion
    }
}

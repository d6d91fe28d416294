/*
 * Holds the state of a color picker dialog for binding: the starting color, the color being chosen
 * and whether the alpha channel may be edited, raising a change notification on each set.
 */
using System.ComponentModel;
using Ixviro.Cooltweak.Configuration.Resources.Localization;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.Editor.Controls.Dialogs
{
    public class ColorPickerBoxVM : BaseVM, INotifyPropertyChanged
    {

        #region Protected Members

        protected bool isAlphaEnabled                               = true;
        protected System.Windows.Media.Color initialColor           = System.Windows.Media.Colors.Black;
        protected System.Windows.Media.Color selectedColor          = System.Windows.Media.Colors.Black;

        #endregion


        #region Public Properties

        public bool IsAlphaEnabled
        {
            get { return isAlphaEnabled; }
            set
            {
                // Turning alpha off later does not rewrite a color already stored; only the next
                // SelectedColor assignment is forced opaque.
                isAlphaEnabled = value;
                OnPropertyChanged("IsAlphaEnabled");
            }
        }

        public System.Windows.Media.Color InitialColor
        {
            get { return initialColor; }
            set
            {
                initialColor = value;
                OnPropertyChanged("InitialColor");
            }
        }

        public System.Windows.Media.Color SelectedColor
        {
            get { return selectedColor; }
            set
            {
                // With alpha disabled the incoming color is made opaque before storing, so A=128,
                // R=10, G=20, B=30 is kept as A=255 with the same RGB; Color is a struct, so the
                // caller's value is untouched.
                if (!IsAlphaEnabled)
                    value.A = 255;
                selectedColor = value;
                OnPropertyChanged("SelectedColor");
            }
        }

        #endregion

        #region Public Methods

        public void Initialize()
        {
            
        }

        #endregion

    }
}

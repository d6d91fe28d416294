/*
 * Hosts a font picker dialog whose state lives in a FontPickerBoxVM held as the DataContext.
 * Assigning ViewModel detaches the previous instance's select-all request, attaches the new one
 * and calls its Initialize. The constructor performs that assignment with a fresh instance. The OK
 * and Cancel buttons raise FontSelected (carrying the view model) or Cancel for the host to act
 * on.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Ixviro.Core.Utils;
using Ixviro.Wpf;

namespace Ixviro.Cooltweak.Editor.Controls.Dialogs
{
    public partial class FontPickerBox : UserControl
    {
        // Events //////////////////////////////////////////////////////////////////////////////////////////////
        public event EventHandler<EventArgs<FontPickerBoxVM>> FontSelected;
        /// <summary>
        /// Passes the current ViewModel, which may be null if it was set to null.
        /// </summary>
        protected void OnFontSelected()
        {
            if (FontSelected != null)
                FontSelected(this, new EventArgs<FontPickerBoxVM>(ViewModel));
        }
        public event EventHandler Cancel;
        protected void OnCancel()
        {
            if (Cancel != null)
                Cancel(this, new EventArgs());
        }

        // Properties //////////////////////////////////////////////////////////////////////////////////////////
        #region
        public FontPickerBoxVM ViewModel
        {
            get { return DataContext as FontPickerBoxVM; }
            set
            {
                // Unsubscribing before DataContext changes stops a replaced view model from still
                // moving focus in this control's text box.
                if (ViewModel != null)
                    ViewModel.SelectAllTextRequest -= new EventHandler(ViewModel_SelectAllTextRequest);
                DataContext = value;
                if (ViewModel != null)
                {
                    ViewModel.SelectAllTextRequest += new EventHandler(ViewModel_SelectAllTextRequest);
                    // Initialize runs on every assignment of a non-null view model, including the
                    // one made by the constructor.
                    ViewModel.Initialize();
                }
            }
        }
        #endregion

        // Constructors ////////////////////////////////////////////////////////////////////////////////////////////
        public FontPickerBox()
        {
            InitializeComponent();
            // Assigned after InitializeComponent so that TBoxText exists before the select-all
            // handler is subscribed.
            ViewModel = new FontPickerBoxVM();
        }

        void ViewModel_SelectAllTextRequest(object sender, EventArgs e)
        {
            TBoxText.FocusElement();
            TBoxText.SelectAllText();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue holds the new visibility; only showing the control selects the text, and
            // hiding it does nothing.
            if ((bool)e.NewValue)
            {
                TBoxText.FocusElement();
                TBoxText.SelectAllText();
            }
        }

        private void ButOk_Click(object sender, RoutedEventArgs e)
        {
            OnFontSelected();
        }

        private void ButCancel_Click(object sender, RoutedEventArgs e)
        {
            OnCancel();
        }

        private void LBoxFontFamily_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The list is centred on the selected family only in search mode.
            if (ViewModel == null || !ViewModel.IsFontFamilySearchMode)
                return;
            ListBox lbox = sender as ListBox;
            lbox.ScrollIntoViewCentered(ViewModel.SelectedFontFamily);
        }

        private void ButShowMacro_MouseDown(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
                return;
            // Does nothing when no view model is set.
            ViewModel.IsTextMacroHelperPanelVisible = true;
        }

        private void ButHideMacro_MouseDown(object sender, RoutedEventArgs e)
        {
            if (ViewModel == null)
                return;
            ViewModel.IsTextMacroHelperPanelVisible = false;
        }
    }
}

/*
 * Lets the user pick a tweak and reports the choice through TweakSelected, or reports a dismissal
 * through Cancel. The OK button and a left double-click on a list item both run
 * ChooseSelectedTweak. That method reads the view model's selection mode. It then passes on either
 * the model's selected command, with its localized text resolved, or a new command whose Id is
 * Guid.Empty.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Input;

using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;

namespace Ixviro.Cooltweak.UI.Controls.Dialogs
{
    /// <summary>
    /// Interaction logic for TweakPickerBox.xaml
    /// </summary>
    public partial class TweakPickerBox : UserControl
    {
        public event EventHandler<Core.Utils.EventArgs<CommandInfo>> TweakSelected;
        /// <summary>
        /// Raises TweakSelected only when a handler is attached, and the chosen command travels in
        /// the event args.
        /// </summary>
        protected void OnTweakSelected(CommandInfo tweak)
        {
            if (TweakSelected != null) TweakSelected(this, new Core.Utils.EventArgs<CommandInfo>(tweak));
        }

        public event EventHandler Cancel;
        protected void OnCancel()
        {
            if (Cancel != null) Cancel(this, new EventArgs());
        }

        public TweakPickerBoxVM ViewModel
        {
            get { return this.DataContext as TweakPickerBoxVM; }
            // Assigning a non-null view model also initializes it for the CreateMenu context, so
            // every model set here is prepared before use. Assigning null only clears the
            // DataContext.
            set
            {
                this.DataContext = value;
                if (this.ViewModel != null)
                    this.ViewModel.Initialize(TweakPickerBoxVM.PickContexts.CreateMenu);
            }
        }

        public TweakPickerBox()
        {
            this.InitializeComponent();
            this.ViewModel = new TweakPickerBoxVM();
        }

        protected void ChooseSelectedTweak()
        {
            var selectionMode = this.ViewModel.SelectedSelectionMode;

            // Any mode other than ChooseFromModel or EmptyTweak does nothing. ChooseFromModel with
            // no selected command also does nothing.
            if (selectionMode == TweakPickerBoxVM.TweakSelectionModes.ChooseFromModel)
            {
                CommandInfo selectedTweak = this.ViewModel.GetSelectedCommand();
                if (selectedTweak == null) return;

                // Label and description keys are replaced by their translated text and the flags
                // are cleared. The subscriber gets display-ready strings, and a second pick does
                // not translate text that is already translated.
                if (selectedTweak.IsLabelLocalized)
                {
                    selectedTweak.Label = Translator.GetString(selectedTweak.Label);
                    selectedTweak.IsLabelLocalized = false;
                }
                if (selectedTweak.IsDescriptionLocalized)
                {
                    selectedTweak.Description = Translator.GetString(selectedTweak.Description);
                    selectedTweak.IsDescriptionLocalized = false;
                }
                this.OnTweakSelected(selectedTweak);
            }
            else if (selectionMode == TweakPickerBoxVM.TweakSelectionModes.EmptyTweak)
            {
                CommandInfo tweak = new CommandInfo();
                tweak.Id = Guid.Empty;
                OnTweakSelected(tweak);
            }
        }

        /*
         * Controle eventleri
         */

        private void ButOk_Click(object sender, RoutedEventArgs e)
        {
            ChooseSelectedTweak();
        }

        private void ButCancel_Click(object sender, RoutedEventArgs e)
        {
            OnCancel();
        }

        private void TweakListItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button double-click confirms the pick, and other clicks are ignored
            // here.
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
                this.ChooseSelectedTweak();
        }
    }
}

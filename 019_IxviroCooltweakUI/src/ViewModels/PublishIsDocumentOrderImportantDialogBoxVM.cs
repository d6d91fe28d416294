/*
 * View model for a publishing dialog with one "Preserve Order" button and a command that turns its
 * parameter into a button action. Any click or command run goes through the base handling, then
 * closes the dialog.
 */
using System;
using System.Text;
using System.Windows.Input;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.UI.Controls.Dialogs;
using Ixviro.Wpf;

namespace Ixviro.Cooltweak.UI.ViewModels
{
    public class PublishIsDocumentOrderImportantDialogBoxVM : HostableDialogBoxVM
    {
        #region Constants

        public const string YesAction = "Yes";
        public const string NoAction = "No";
        public const string CancelAction = "Cancel";

        public const string DialogTemplateName = "DialogBoxTemplate_PublishIsDocumentOrderImportant";

        #endregion



        #region Constructors

        public PublishIsDocumentOrderImportantDialogBoxVM(IDialogHost host)
            : base(host)
        {
            Title = Translator.GetString("Publish Tweaks and Themes");
            Width = 510;

            // No and Cancel are not added as buttons; other actions reach OnButtonClick only as
            // PreserveOrderCommand's parameter.
            Buttons.Add(new DialogButtonVM { Action = YesAction, Label = Translator.GetString("Preserve Order") });

            PreserveOrderCommand = new RelayCommand(PreserveOrderCommandExecute);
        }

        #endregion



        #region Properties

        public ICommand PreserveOrderCommand { get; private set; }
        #endregion



        #region Methods

        private void PreserveOrderCommandExecute(object action)
        {
            // Concatenating with "" turns a null parameter into an empty action instead of
            // throwing.
            var button = new DialogButtonVM { Action = "" + action };
            OnButtonClick(button);
        }

        public override void OnButtonClick(DialogButtonVM button)
        {
            // The action is not checked here; the dialog closes after the base handling whichever
            // action arrives.
            base.OnButtonClick(button);

            OnClosed();
            DialogHost.CloseDialog();
        }
        #endregion
    }
}

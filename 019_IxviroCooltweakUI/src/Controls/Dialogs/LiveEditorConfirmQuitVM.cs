/*
 * Asks the user to confirm quitting the live editor while documents listed in UpdatedDocuments
 * have unsaved changes. Callers fill UpdatedDocuments, and every change to it raises
 * PropertyChanged for UnsavedChangesText so that a bound message is recomputed. A choice arrives
 * through UserChoiceCommand and becomes a transient DialogButtonVM. OnButtonClick then raises
 * ButtonClick, then Closed, then closes the dialog through the non-null host.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixviro.Wpf.ViewModels;
using Ixviro.Cooltweak.UI.Controls.LiveEditor;
using Ixviro.Cooltweak.Common;

namespace Ixviro.Cooltweak.UI.Controls.Dialogs
{
    public class LiveEditorConfirmQuitVM : HostableDialogBoxVM
    {
        #region Action-related definitions

        public const string QuitAction = "Quit";
        public const string UndoQuitAction = "UndoQuit";

        #endregion Action-related definitions

        #region Public Properties
        public const string DialogTemplateName = "DialogBoxTemplate_LiveEditorConfirmQuit";

        public System.Windows.Input.ICommand UserChoiceCommand
        {
            get;
            private set;
        }

        public string UnsavedChangesText
        {
            get
            {
                // A count of 0 gives null. A count of 1 gives the translated single-document text.
                // A count of 3 gives "3" followed by the translated suffix. The chosen piece is
                // then placed into the message template. An empty piece also returns null, so the
                // view never receives a bare template.
                string str = "";
                int count = UpdatedDocuments.Count;
                if (count > 0)
                {
                    if (count == 1)
                    {
                        str = "" + Translator.GetString("LiveEditorConfirmQuit_UnsavedChangesIn");
                    }
                    else
                    {
                        str = UpdatedDocuments.Count + "" + Translator.GetString("LiveEditorConfirmQuit_MultipleSuffix");
                    }
                }
                else
                {
                    str = "";
                }
                if(string.IsNullOrEmpty(str))
                {
                    return null;
                }
                return string.Format(Translator.GetString("LiveEditor_UnsavedChangesInMessage"), str);
            }
        }

        /// <summary>
        /// Readonly, so the CollectionChanged subscription made in the constructor stays attached
        /// for the life of this object.
        /// </summary>
        private readonly ObservableCollection<FilePreviewVM> updatedDocuments = new ObservableCollection<FilePreviewVM>();
        public ObservableCollection<FilePreviewVM> UpdatedDocuments
        {
            get
            {
                return updatedDocuments;
            }
        }

        #endregion Public Properties

        #region Constructors

        public LiveEditorConfirmQuitVM(IDialogHost host)
            : base(host)
        {
            Title = Translator.GetString("LiveEditorConfirmQuit_Title");

            Width = 510;

            // Needed because UnsavedChangesText has no setter to announce it. Without this
            // handler, a bound view would keep showing the text for the old count.
            UpdatedDocuments.CollectionChanged += new NotifyCollectionChangedEventHandler(UpdatedDocuments_CollectionChanged);
            UserChoiceCommand = new Ixviro.Wpf.RelayCommand(UserChoiceCommandExecute);
        }

        void UpdatedDocuments_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("UnsavedChangesText");
        }

        #endregion Constructors

        #region Behaviour overrides

        public override void OnButtonClick(DialogBoxVM.DialogButtonVM button)
        {
            // Listeners see the chosen action and Data before Closed fires and before the host
            // closes the dialog.
            base.OnButtonClick(button);
            OnClosed();
            DialogHost.CloseDialog();
        }

        #endregion Behaviour overrides

        private void UserChoiceCommandExecute(object action)
        {
            // A null command parameter becomes an empty Action, and this button is not part of
            // Buttons.
            var info = new DialogBoxVM.DialogButtonVM() { Action = Convert.ToString(action) };
            OnButtonClick(info);
        }
    }
}

/*
 * Drives a general message dialog with a title, a message, buttons chosen by flag, optional extra
 * content sections and an optional internal error. Buttons placed in Buttons are mirrored into
 * LocalizedButtons with a label from ButtonsLabels or, failing that, from Translator. A click is
 * reported back through OnButtonClick, which raises ButtonClick with the button and the current
 * Data. Changes to AdditionalContents re-raise the visibility properties of the extra sections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Linq;
using Ixviro.Cooltweak.Configuration.Resources.Localization;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.Editor.Controls.Dialogs
{
    public class UserMessageBoxVM : BaseVM, INotifyPropertyChanged
    {

        #region Enums

        /// <summary>
        /// Each value is its own bit, so a combination such as Yes | No gives 0x6.
        /// </summary>
        [Flags]
        public enum DialogButtons
        {
            None    = 0x0,
            Ok      = 0x1,
            Yes     = 0x2,
            No      = 0x4,
            Cancel  = 0x8,
            Close   = 0x10,
            Retry   = 0x20,
            Continue= 0x40,
        }

        /// <summary>
        /// The visibility properties test for exact values, so an entry of DocumentOrdering |
        /// CreateNewMenu (0x3) shows neither section.
        /// </summary>
        [Flags]
        public enum SpecificContents
        {
            None                = 0x0,
            DocumentOrdering    = 0x1,
            CreateNewMenu       = 0x2
        }

        #endregion

        #region Custom Types

        public class ButtonClickInfo
        {
            public DialogButtons Button { get; set; }
            public string Data { get; set; }
        }

        public class DialogButtonData
        {
            public DialogButtons Button { get; set; }
            public string        Label  { get; set; }
        }

        #endregion

        #region Events

        public event EventHandler<Core.Utils.EventArgs<ButtonClickInfo>> ButtonClick;
        /// <summary>
        /// Data is read at click time, so the event carries whatever Data holds when the button is
        /// pressed; with no handler nothing happens.
        /// </summary>
        public void OnButtonClick(DialogButtons button)
        {
            if (ButtonClick == null)
                return;
            ButtonClick(this, new Core.Utils.EventArgs<ButtonClickInfo>(new ButtonClickInfo { Button = button, Data = Data}));
        }

        #endregion

        #region Public Properties

        private string title = null;
        public string Title
        {
            get { return title; }
            set 
            { 
                title = value;
                OnPropertyChanged("Title");
            }
        }

        private string message = null;
        public string Message
        {
            get { return message; }
            set
            {
                message = value;
                OnPropertyChanged("Message");
            }
        }

        /// <summary>
        /// Free text returned with each ButtonClick; setting it raises no change notification.
        /// </summary>
        public string Data { get; set; }
        
        private readonly ObservableCollection<DialogButtons> buttons = new ObservableCollection<DialogButtons>();
        public ObservableCollection<DialogButtons> Buttons { get { return buttons; } }

        /// <summary>
        /// A label here overrides Translator for its button, but LocalizedButtons only picks it up
        /// on the next change to Buttons, so labels should be filled before buttons are added.
        /// </summary>
        protected readonly IDictionary<DialogButtons, string> buttonsLabels = new Dictionary<DialogButtons, string>();
        public IDictionary<DialogButtons, string> ButtonsLabels { get { return buttonsLabels; } }

        private readonly ObservableCollection<DialogButtonData> localizedButtons = new ObservableCollection<DialogButtonData>();
        public ObservableCollection<DialogButtonData> LocalizedButtons { get { return localizedButtons; } }

        private readonly ObservableCollection<SpecificContents> additionalContents = new ObservableCollection<SpecificContents>();
        public ObservableCollection<SpecificContents> AdditionalContents { get { return additionalContents; } }

        private bool isInternalErrorVisible = false;
        public bool IsInternalErrorVisible 
        {
            // True only when an InternalError exists and the flag is on; InternalError raises no
            // notification of its own, so bindings refresh only when the flag is set.
            get { return InternalError != null && isInternalErrorVisible; } 
            set 
            {
                isInternalErrorVisible = value;
                OnPropertyChanged("IsInternalErrorVisible");
            }
        }
        public Exception InternalError  { get; set; }

        public bool IsDocumentOrderingContentVisible //does not depend on IsInternalErrorVisible
        {
            get { return AdditionalContents.Contains(UserMessageBoxVM.SpecificContents.DocumentOrdering); }
        }

        public bool IsNewMenuFromLiveEditorContentVisible
        {
            get { return AdditionalContents.Contains(UserMessageBoxVM.SpecificContents.CreateNewMenu); }
        }

        private string newMenuName = null;
        public string NewMenuName
        {
            get
            {
                // A null or empty name falls back to the translated default label, so setting an
                // empty string reads back the default.
                if (!string.IsNullOrEmpty(newMenuName))
                    return newMenuName;
                return Configuration.Resources.Localization.CoreTranslator.GetString("ContextMenu_NewNodeDefaultLabel");
            }
            set
            {
                newMenuName = value;
                OnPropertyChanged("NewMenuName");
            }
        }
        #endregion


        #region Constructor

        public UserMessageBoxVM()
        {
            #region EVENTS
            // These handlers keep LocalizedButtons and the section visibility properties in step
            // with the two collections for the life of the object.
            Buttons.CollectionChanged += Buttons_CollectionChanged;
            AdditionalContents.CollectionChanged += AdditionalContents_CollectionChanged;
            #endregion
        }

        #endregion


        #region Private and Protected Methods

        private void AdditionalContents_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("IsDocumentOrderingContentVisible");
            OnPropertyChanged("IsNewMenuFromLiveEditorContentVisible");
        }

        private void Buttons_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The whole list is rebuilt on any add, remove or clear, so LocalizedButtons keeps the
            // order of Buttons and each label is looked up again.
            LocalizedButtons.Clear();
            foreach(DialogButtons button in Buttons)
                LocalizedButtons.Add(new DialogButtonData { Button = button, Label = GetButtonLabel(button) });
        }


        private string GetButtonLabel(DialogButtons button)
        {
            // A custom label wins; otherwise Translator.GetString is asked for the enum value
            // itself.
            if (ButtonsLabels.ContainsKey(button))
                return ButtonsLabels[button];

            return Translator.GetString(button);
        }
        #endregion

    }
}

using System;
using System.ComponentModel;
using Ixviro.Wpf.ViewModels;
using System.Collections.ObjectModel;

namespace Ixviro.Cooltweak.UI.Controls.Dialogs
{
    /// <summary>
    /// Dialog view model bound to a host; derived dialogs call DialogHost.CloseDialog without a
    /// null check, so the host is required here.
    /// </summary>
    public class HostableDialogBoxVM : DialogBoxVM
    {
        public HostableDialogBoxVM(IDialogHost host)
        {
            // Fails at construction rather than later, when a button click would reach a null
            // host.
            if (host == null)
            {
                throw new Ixviro.Core.Exceptions.InvalidArgumentException("host", "host cannot be null");
            }
            this.DialogHost = host;

        }
    }

    /// <summary>
    /// Defines basic DialogBoxVMs in Cooltweak.
    /// </summary>
    public class DialogBoxVM : Ixviro.Wpf.ViewModels.BaseLocalizedVM, INotifyPropertyChanged
    {
        #region Events
        #region ButtonClick
        /// <summary>
        /// Raised when a button is clicked.
        /// </summary>
        public event EventHandler<Ixviro.Core.Utils.EventArgs<ButtonClickInfo>> ButtonClick;

        /// <summary>
        /// Raises the ButtonClick event.
        /// </summary>
        /// <param name="button">
        /// The ButtonVM object representing the button to which this event refers.
        /// </param>
        public virtual void OnButtonClick(DialogButtonVM button)
        {
            // With no subscriber the click is dropped silently; derived dialogs still close
            // afterwards.
            if (ButtonClick != null)
            {
                // Data is copied at click time, so later changes to Data do not alter the event
                // arguments already raised.
                ButtonClick(this, new Ixviro.Core.Utils.EventArgs<ButtonClickInfo>(new ButtonClickInfo()
                {
                    Button = button,
                    Data = this.Data,
                    ViewModel = this
                }));
            }
        }
        #endregion
        #region Closed
        /// <summary>
        /// Raised when the dialog is closed.
        /// </summary>
        public event EventHandler Closed;

        /// <summary>
        /// Raises the Closed event.
        /// </summary>
        public virtual void OnClosed()
        {
            if (Closed != null)
            {
                // Raised with empty event arguments; subscribers get only the sender.
                Closed(this, new EventArgs());
            }
        }
        #endregion
        #endregion

        public IDialogHost DialogHost
        {
            get;
            // Only derived classes set the host; HostableDialogBoxVM sets it once and rejects
            // null.
            protected set;
        }

        public string Data
        {
            get;
            set;
        }

        private string title;
        /// <summary>
        /// The title of the dialogbox.
        /// </summary>
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
                OnPropertyChanged("Title");
            }
        }

        /// <summary>
        /// Default preferred width; the dialogs in this set override it with 510.
        /// </summary>
        private double width = 470;
        /// <summary>
        /// The preferred width of the dialogbox.
        /// </summary>
        public double Width
        {
            get
            {
                return width;
            }
            set
            {
                width = value;
                OnPropertyChanged("Width");
            }
        }

        /// <summary>
        /// Readonly so the instance bound by the view is never replaced; callers add and remove
        /// buttons instead.
        /// </summary>
        private readonly ObservableCollection<DialogButtonVM> buttons = new ObservableCollection<DialogButtonVM>();
        /// <summary>
        /// Gets the collection containing the buttons of the dialog box.
        /// </summary>
        public ObservableCollection<DialogButtonVM> Buttons
        {
            get
            {
                return buttons;
            }
        }
        
        /// <summary>
        /// Containts event data about a specific ButtonClick event.
        /// </summary>
        public class ButtonClickInfo
        {
            /// <summary>
            /// The ButtonVM object that was clicked.
            /// </summary>
            public DialogButtonVM Button
            {
                get;
                set;
            }

            /// <summary>
            /// The data of the DialogBoxVM that raised the event.
            /// </summary>
            public string Data
            {
                get;
                set;
            }

            /// <summary>
            /// The DialogBoxVM (view model) that raised the event.
            /// </summary>
            public DialogBoxVM ViewModel
            {
                get;
                set;
            }
        }

        public class DialogButtonVM : Ixviro.Wpf.ViewModels.BaseVM, INotifyPropertyChanged
        {
            /// <summary>
            /// Free-form string compared by handlers; the dialogs define their own action
            /// constants.
            /// </summary>
            private string action;
            /// <summary>
            /// Gets or sets the action string that indicates the button was pressed.
            /// </summary>
            public string Action
            {
                get
                {
                    return action;
                }
                set
                {
                    action = value;
                    OnPropertyChanged("Action");
                }
            }
            private string label;
            /// <summary>
            /// Gets or sets the user visible label of the button.
            /// </summary>
            public string Label
            {
                get
                {
                    return label;
                }
                set
                {
                    label = value;
                    OnPropertyChanged("Label");
                }
            }

            private bool isEnabled = true;
            /// <summary>
            /// Gets or sets a value whether the button is enabled or not.
            /// </summary>
            public bool IsEnabled
            {
                get
                {
                    return isEnabled;
                }
                set
                {
                    isEnabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }
        }
    }
}

/*
 * Collects a feedback type, a mail address and a message from a bound window, checks them, and
 * sends them to the web API on a background thread. Each input setter raises change notifications
 * for every computed property that depends on it, so the bound validation labels and the
 * form-validity flag refresh at once. SendMessageAsync copies the inputs into a request object and
 * hands it to a BackgroundWorker. DoWork calls the proxy and packs the outcome into a private
 * result object. RunWorkerCompleted then either switches to the greeting step or shows an error,
 * and failures of reportable kinds are traced with the user's input attached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Ixviro.Core;
using Ixviro.Core.Exceptions;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Web;
using Ixviro.Cooltweak.Web.Requests;
using Ixviro.Cooltweak.Web.Responses;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.UI.Windows
{
    public class FeedbackWindowVM : BaseLocalizedVM, INotifyPropertyChanged
    {
        /// <summary>
        /// Handles one request at a time; SendMessageAsync checks IsBusy before starting it again.
        /// </summary>
        private readonly BackgroundWorker SendMessageWorker;

        public FeedbackWindowVM()
            : base()
        {
         
            // Adds every value of the enum once, in declaration order, so the selection list
            // always matches the enum.
            foreach (FeedbackReportRequestData.FeedbackTypes type in Enum.GetValues(typeof(FeedbackReportRequestData.FeedbackTypes)))
            { feedbackTypes.Add(type); }



            // The handlers are attached once here, so every send run uses the same DoWork and
            // completion pair.
            SendMessageWorker = new BackgroundWorker();
            SendMessageWorker.DoWork += SendMessageWorker_DoWork;
            SendMessageWorker.RunWorkerCompleted += SendMessageWorker_RunWorkerCompleted;
        }





        /// <summary>
        /// Starts as Form, the enum's zero value, so the window opens on the input form.
        /// </summary>
        private FeedbackSteps feedbackStep;

        public FeedbackSteps FeedbackStep
        {
            get { return feedbackStep; }
            // Only the completion handler changes the step, after a successful send.
            private set
            {
                feedbackStep = value;
                OnPropertyChanged("FeedbackStep");
            }
        }







        
        private readonly IList<FeedbackReportRequestData.FeedbackTypes> feedbackTypes = new List<FeedbackReportRequestData.FeedbackTypes>();
        public IList<FeedbackReportRequestData.FeedbackTypes> FeedbackTypes
        {
            get { return this.feedbackTypes; }
        }


        /// <summary>
        /// Defaults to the enum's zero value until the user picks a type.
        /// </summary>
        private FeedbackReportRequestData.FeedbackTypes selectedFeedbackType;

        public FeedbackReportRequestData.FeedbackTypes SelectedFeedbackType
        {
            get { return this.selectedFeedbackType; }
            // The type decides whether a mail address is required, so every mail- and
            // validity-related property is re-announced along with the description.
            set
            {
                this.selectedFeedbackType = value;
                OnPropertyChanged("SelectedFeedbackType");
                OnPropertyChanged("FeedbackTypeDescription");
                OnPropertyChanged("IsMandatoryMail");
                OnPropertyChanged("UserMailInfoLabel");
                OnPropertyChanged("IsUserMailValid");
                OnPropertyChanged("UserMailValidationLabel");
                OnPropertyChanged("IsFeedbackFormValid");
            }
        }

        [LocalizableProperty]
        public string FeedbackTypeDescription
        {
            get
            {
                // The resource key is the enum key plus "_Description"; each feedback type needs
                // such an entry in the translations.
                string key = Translator.GetEnumKey(SelectedFeedbackType) + "_Description";
                return Translator.GetString(key);
            }
        }

        private string userMail;
        public string UserMail
        {
            get { return userMail; }
            set
            {
                userMail = value;
                OnPropertyChanged("UserMail");
                OnPropertyChanged("IsUserMailValid");
                OnPropertyChanged("UserMailValidationLabel");
                OnPropertyChanged("IsFeedbackFormValid");
            }
        }
        /// <summary>
        /// Worked cases: with BugReport or Contact an empty mail gives false. With any other type
        /// an empty mail gives true, and a non-empty mail must still pass IsValidMail.
        /// </summary>
        public bool IsUserMailValid
        {
            get
            {
                if (IsMandatoryMail)
                {
                    if (string.IsNullOrEmpty(UserMail)) return false;
                    return UserMail.IsValidMail();
                }
                else
                {
                    if (string.IsNullOrEmpty(UserMail)) return true;
                    return UserMail.IsValidMail();
                }
            }
            set { }
        }

        /// <summary>
        /// Only these two feedback types require a mail address; the setter of SelectedFeedbackType
        /// re-announces this value.
        /// </summary>
        public bool IsMandatoryMail
        {
            get
            {
                return SelectedFeedbackType == FeedbackReportRequestData.FeedbackTypes.BugReport ||
                       SelectedFeedbackType == FeedbackReportRequestData.FeedbackTypes.Contact;
            }
        }

        [LocalizableProperty]
        public string UserMailInfoLabel
        {
            get
            {
                // Picks the resource text that marks the mail field as required or optional.
                return IsMandatoryMail ?
                    Translator.GetString("IxviroCooltweaksFeedbackWindowForm_UserMail_InfoLabelMandatory") :
                    Translator.GetString("IxviroCooltweaksFeedbackWindowForm_UserMail_InfoLabel");
            }
        }

        [LocalizableProperty]
        public string UserMailValidationLabel
        {
            get
            {
                // The label follows IsUserMailValid, so it matches the actual validation result.
                return IsUserMailValid ?
                    Translator.GetString("IxviroCooltweaksFeedbackWindowForm_UserMail_ValidationLabelValid") :
                    Translator.GetString("IxviroCooltweaksFeedbackWindowForm_UserMail_ValidationLabelInvalid");
            }
            set { }
        }






        private string userMessage;
        public string UserMessage
        {
            get { return userMessage; }
            set
            {
                userMessage = value;
                OnPropertyChanged("UserMessage");
                OnPropertyChanged("IsUserMessageValid");
                OnPropertyChanged("IsFeedbackFormValid");
            }
        }
        /// <summary>
        /// The message must be longer than 10 characters. For example, 10 characters gives false
        /// and 11 gives true; null or empty gives false.
        /// </summary>
        public bool IsUserMessageValid
        {
            get
            {
                if (!string.IsNullOrEmpty(UserMessage))
                {
                    return UserMessage.Length > 10;

                }
                return false;
            }
            set { }
        }

        /// <summary>
        /// True only when both the mail check and the message check pass; SendMessageAsync relies
        /// on this as its gate.
        /// </summary>
        public bool IsFeedbackFormValid
        {
            get
            {
                if (IsUserMailValid)
                {
                    return IsUserMessageValid;
                }
                return false;
            }
        }

        private bool isSending;

        /// <summary>
        /// Set to true just before the worker starts and back to false first thing in the
        /// completion handler, whatever the outcome.
        /// </summary>
        public bool IsSending
        {
            get { return this.isSending; }
            set
            {
                this.isSending = value;
                OnPropertyChanged("IsSending");
            }
        }

        private string errorMessage;

        /// <summary>
        /// Setting null or an empty string hides the error panel through
        /// IsErrorMessagePanelVisible.
        /// </summary>
        public string ErrorMessage
        {
            get { return this.errorMessage; }
            set
            {
                this.errorMessage = value;
                OnPropertyChanged("ErrorMessage");
                OnPropertyChanged("IsErrorMessagePanelVisible");
            }
        }

        public bool IsErrorMessagePanelVisible
        {
            get { return !string.IsNullOrEmpty(ErrorMessage); }
        }



        /// <summary> UI Klasse, von der das Fenster aus geöffnet wurde. </summary>
        public FeedbackReportRequestData.UIWindows UIWindow
        {
            get { return this.uiWindow; }
            set
            {
                this.uiWindow = value;
                OnPropertyChanged("UIWindow");
            }
        }
        private FeedbackReportRequestData.UIWindows uiWindow;




        /// <summary>
        /// Does nothing when the form is invalid or a send is already running. The request is built
        /// from the current property values before the worker starts, so it holds the input as it
        /// was at the moment of the call.
        /// </summary>
        public void SendMessageAsync()
        {
            if (IsFeedbackFormValid)
            {
                if (!SendMessageWorker.IsBusy)
                {
                    FeedbackReportRequestData requestdata = new FeedbackReportRequestData();
                    requestdata.UIWindow = this.UIWindow;
                    requestdata.UserMail = this.UserMail;
                    requestdata.UserMessage = this.UserMessage;
                    requestdata.FeedbackType = this.SelectedFeedbackType;


                    IsSending = true;
                    SendMessageWorker.RunWorkerAsync(requestdata);
                }
            }
        }




        /// <summary>
        /// Carries the outcome from DoWork to the completion handler through the event's Result.
        /// </summary>
        class FeedbackResponseInfo
        {
            public bool IsSuccess { get; set; }
            public string Message { get; set; }
            public FeedbackReportResponseData Data { get; set; }
        }


        private void SendMessageWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The result is created before anything can fail, so the completion handler always
            // gets an object. If the argument is missing, it returns with IsSuccess false and
            // Message null, which clears ErrorMessage and leaves the step unchanged.
            e.Result = new FeedbackResponseInfo();
            FeedbackReportResponseData response;

            WrappedErrorException error = null;
            FeedbackReportRequestData requestdata;

            try
            {
                requestdata = e.Argument as FeedbackReportRequestData;
                    
                if (requestdata == null) return;

                // Runs synchronously on the worker thread; any exception it throws is caught below
                // and does not reach the completion event.
                response = ConfigurationManager.GetCooltweakProxy().SendFeedbackReportData(requestdata);

                ((FeedbackResponseInfo)e.Result).IsSuccess = true;
                ((FeedbackResponseInfo)e.Result).Message = response.Message;
                ((FeedbackResponseInfo)e.Result).Data = response;

            }
            catch (ApiResponseException ex)
            {
                ((FeedbackResponseInfo)e.Result).IsSuccess = false;
                ((FeedbackResponseInfo)e.Result).Message = string.IsNullOrEmpty(ex.Message) ?
                        Translator.TryGetString(Translator.GetEnumKey(ex.ErrorType), null) :
                        ex.Message;

                // Only the generic exception type carries response data; with the plain type, Data
                // stays null.
                var rEx = ex as ApiResponseException<FeedbackReportResponseData>;
                if (rEx != null)
                { ((FeedbackResponseInfo)e.Result).Data = rEx.ResponseData; }

                // Only reportable error types are traced; the rest just show their message to the
                // user.
                if (ex.IsReportableErrorType)
                {
                    error = new WrappedErrorException("WebAPIErrorInFeedbackWindow", "Webapi Fehler in FeedbackWindowVM.cs: " + ex.ErrorType, ex);
                }
            }
            catch (Exception ex)
            {
                // Any non-API failure leaves IsSuccess false and shows the exception's message.
                ((FeedbackResponseInfo)e.Result).Message = ex.Message;
                // IsSuccess is never set in this path, so it keeps its default of false.
                error = new WrappedErrorException("UnknownErrorInFeedbackWindow", "Unbekannter Fehler: " + ex.GetType(), ex);
            }

            // The trace reads UserMail and UserMessage from the view model at this point, not from
            // the request object.
            if (error != null)
            {
                error.Data.Add("UserMail", this.UserMail);
                error.Data.Add("UserMessage", this.UserMessage);
                ErrorManager.TraceErrorAsync(error, Core.Enums.ErrorGravities.Critical);
            }
        }


        private void SendMessageWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cleared before the result is examined, so the sending state ends even when the
            // result is missing.
            IsSending = false;
            FeedbackResponseInfo sendInfo = e.Result as FeedbackResponseInfo;

            if (sendInfo != null)
            {
                if (sendInfo.IsSuccess)
                {
                    // On success the window moves to the greeting step. The message is cleared
                    // while the mail is kept, which makes the form invalid again until a new
                    // message is typed.
                    this.FeedbackStep = FeedbackSteps.Greetings;
                    this.UserMessage = null;
                    this.ErrorMessage = null;
                }
                else
                {
                    // On failure the step stays on Form and the inputs are kept, so the user can
                    // send again.
                    this.ErrorMessage = sendInfo.Message;
                }
            }
        }





        /// <summary>
        /// Form is the default step; Greetings is reached only after a successful send.
        /// </summary>
        public enum FeedbackSteps
        {
            Form,
            Greetings
        }
    }
}

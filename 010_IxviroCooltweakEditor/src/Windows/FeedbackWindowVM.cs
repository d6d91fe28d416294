/*
 * Backs a two-step feedback form in which the user picks a feedback type from every value of the
 * proxy's FeedbackTypes enum and enters a mail address and a message. Each input change raises
 * change notifications for every property derived from it, so validity and labels update live.
 * SendMessageAsync packs the inputs into a request and hands it to a BackgroundWorker, whose
 * DoWork calls the Cooltweak proxy and records the outcome in a private FeedbackResponseInfo,
 * tracing qualifying errors through ErrorManager. RunWorkerCompleted then clears IsSending and
 * either moves to the Greetings step or shows the failure text in ErrorMessage.
 */
#region usings

using System;
using System.Windows;
using System.Collections.Generic;
using Ixviro.Cooltweak.Editor.Properties;
using Ixviro.Cooltweak.Editor.Usercontrols;
using Ixviro.Wpf.ViewModels;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Utils;
using Ixviro.Core.IO.Files;
using System.ComponentModel;
using System.Net.Mail;
using Ixviro.Web.Social.CoolTweak;
using Ixviro.Cooltweak.Configuration;

#endregion

namespace Ixviro.Cooltweak.Editor.Windows
{
	public class FeedbackWindowVM : BaseLocalizedVM, INotifyPropertyChanged
	{

		#region enums
		/// <summary>
		/// Form is the input step; Greetings is set only by a successful send in
		/// RunWorkerCompleted.
		/// </summary>
		public enum FeedbackSteps
		{
			Form,
			Greetings
		}
		#endregion

		#region private vars
        /// <summary>
        /// Created once in the constructor; its IsBusy flag is what stops SendMessageAsync from
        /// starting a second send while one is running.
        /// </summary>
        readonly BackgroundWorker SendMessageWorker;

        FeedbackSteps feedbackStep;
		CooltweakProxy.FeedbackReportRequestData.FeedbackTypes selectedFeedbackType;
		string userMail;
		string userMessage;
		bool isSending;
        string errorMessage;
        CooltweakProxy.FeedbackReportRequestData.UIWindows uiWindow;
		#endregion

		#region properties

		public FeedbackSteps FeedbackStep
		{
			get
			{
				return feedbackStep;
			}
			private set
			{
				feedbackStep = value;
				OnPropertyChanged("FeedbackStep");
			}
		}
        /// <summary>
        /// Filled once in the constructor and not changed afterwards, so no change notification is
        /// raised for it.
        /// </summary>
        readonly IList<CooltweakProxy.FeedbackReportRequestData.FeedbackTypes> feedbackTypes = new List<CooltweakProxy.FeedbackReportRequestData.FeedbackTypes>();
		public IList<CooltweakProxy.FeedbackReportRequestData.FeedbackTypes> FeedbackTypes
		{
			get
			{
				return feedbackTypes;
			}
		}

		public CooltweakProxy.FeedbackReportRequestData.FeedbackTypes SelectedFeedbackType
		{
			get
			{
				return selectedFeedbackType;
			}
			set
			{
				// The type decides whether the mail is mandatory, so the description, the mail
				// labels and every validity property that depends on it are re-announced along
				// with the type itself.
				selectedFeedbackType = value;
                OnPropertyChanged("SelectedFeedbackType");
                OnPropertyChanged("FeedbackTypeDescription");

                OnPropertyChanged("IsFeedbackFormValid");
                OnPropertyChanged("IsMandatoryMail");
                OnPropertyChanged("IsUserMailValid");
                OnPropertyChanged("UserMailInfoLabel");
                OnPropertyChanged("UserMailValidationLabel");
			}
		}

        [LocalizableProperty]
        public string FeedbackTypeDescription
        {
            get
            {
                // The resource key is the enum key plus "_Description", so each feedback type
                // needs its own description entry.
                return Translator.GetString(Translator.GetEnumKey(SelectedFeedbackType) + "_Description");
            }
        }

		public string UserMail
		{
			get
			{
				return userMail;
			}
			set
			{
				userMail = value;
				OnPropertyChanged("UserMail");
				OnPropertyChanged("IsUserMailValid");
				OnPropertyChanged("IsFeedbackFormValid");
			}
		}

		public bool IsUserMailValid
		{
			get
			{
                // Mandatory case rejects an empty address; optional case accepts an empty one but
                // still checks any text entered. Example: FunctionalityIssue with empty mail gives
                // false, any other type with empty mail gives true.
                if (IsMandatoryMail)
                {
                    return (!string.IsNullOrEmpty(UserMail) && UserMail.IsValidMail());
                }
                else
                {
                    return string.IsNullOrEmpty(UserMail) || UserMail.IsValidMail();
                }
			}
			set
			{
				// Read-only property, case setter is not handled by binding
			}
		}

        public bool IsMandatoryMail
        {
            get
            {
                // Only these two types require an address; every other type leaves it optional.
                return (SelectedFeedbackType == CooltweakProxy.FeedbackReportRequestData.FeedbackTypes.FunctionalityRequest ||
                    SelectedFeedbackType == CooltweakProxy.FeedbackReportRequestData.FeedbackTypes.FunctionalityIssue);
            }
        }

        [LocalizableProperty]
        public string UserMailInfoLabel
        {
            get
            {
                return Translator.GetString(
                    IsMandatoryMail ?
                    "FeedbackWindow_MailInfo_Mandatory" :
                    "FeedbackWindow_MailInfo_Optional");

            }
        }

        [LocalizableProperty]
        public string UserMailValidationLabel
        {
            get
            {
                // Chooses the "empty" text when there is no address and the "error" text
                // otherwise, so one label covers both ways IsUserMailValid can fail.
                return Translator.GetString(
                    string.IsNullOrEmpty(UserMail) ?
                    "FeedbackWindow_Mail_ValidationEmpty" :
                    "FeedbackWindow_Mail_ValidationError");
            }
            set { }
        }

		public string UserMessage
		{
			get
			{
				return userMessage;
			}
			set
			{
				userMessage = value;
				OnPropertyChanged("UserMessage");
				OnPropertyChanged("IsUserMessageValid");
				OnPropertyChanged("IsFeedbackFormValid");
			}
		}

		public bool IsUserMessageValid
		{
			get
			{
				// Needs more than 10 characters: a 10-character message fails, an 11-character one
				// passes, and null fails.
				return (!string.IsNullOrEmpty(UserMessage) && UserMessage.Length > 10);
			}
			set
			{
				// Read-only property, case setter is not handled by binding
			}
		}

		public bool IsFeedbackFormValid
		{
			get
			{
				// Also gates SendMessageAsync, not only the form's UI.
				return (IsUserMailValid && IsUserMessageValid);
			}
		}

		public bool IsSending
		{
			get
			{
				return isSending;
			}
			set
			{
				isSending = value;
				OnPropertyChanged("IsSending");
			}
		}

        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
            set
            {
                errorMessage = value;
                OnPropertyChanged("ErrorMessage");
                OnPropertyChanged("IsErrorMessagePanelVisible");
            }
        }

        /// <summary>
        /// Derived from ErrorMessage, so setting ErrorMessage to null or empty hides the panel.
        /// </summary>
        public bool IsErrorMessagePanelVisible
        {
            get
            {
                return !string.IsNullOrEmpty(ErrorMessage);
            }
        }

        public CooltweakProxy.FeedbackReportRequestData.UIWindows UIWindow
        {
            get
            {
                return uiWindow;
            }
            set
            {
                uiWindow = value;
                OnPropertyChanged("UIWindow");
            }
        }
		#endregion

		public FeedbackWindowVM()
		{
            // Enum.GetValues returns the values in ascending numeric order, which is the order the
            // list shows.
            foreach (CooltweakProxy.FeedbackReportRequestData.FeedbackTypes feedbackType in Enum.GetValues(typeof(CooltweakProxy.FeedbackReportRequestData.FeedbackTypes)))
            {
                feedbackTypes.Add(feedbackType);
            }

            // When the worker is started from the UI thread, RunWorkerCompleted is raised back on
            // it, which is where the handler sets the bound properties.
            SendMessageWorker = new BackgroundWorker();
            SendMessageWorker.DoWork += SendMessageWorker_DoWork;
            SendMessageWorker.RunWorkerCompleted += SendMessageWorker_RunWorkerCompleted;
		}

        public void SendMessageAsync()
        {
            // Returns silently when the form is invalid or a send is already running; no error
            // text is set.
            if(!IsFeedbackFormValid || SendMessageWorker.IsBusy)
            {
                return;
            }

            // The inputs are copied into the request here and passed to the worker as its
            // argument.
            CooltweakProxy.FeedbackReportRequestData requestData = new CooltweakProxy.FeedbackReportRequestData
            {
                UIWindow = UIWindow,
                UserMail = UserMail,
                UserMessage = UserMessage,
                FeedbackType = SelectedFeedbackType
            };

            // Set before the worker starts so the busy state shows at once; only
            // RunWorkerCompleted clears it.
            IsSending = true;
            SendMessageWorker.RunWorkerAsync(requestData);
        }

        private void SendMessageWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The result object is created first so RunWorkerCompleted always receives a
            // FeedbackResponseInfo, even on an early return or an exception; IsSuccess starts out
            // false.
            e.Result = new FeedbackResponseInfo();
            WrappedErrorException exception = null;

            try
            {
                CooltweakProxy.FeedbackReportRequestData requestData = e.Argument as CooltweakProxy.FeedbackReportRequestData;
                // When the argument is not a request, the result stays unsuccessful with no
                // message, so completion sets ErrorMessage to null and no panel appears.
                if (requestData == null)
                {
                    return;
                }

                // This blocking call runs on the worker thread, keeping the UI responsive.
                CooltweakProxy proxy = ConfigurationManager.GetCooltweakProxy();
                CooltweakProxy.FeedbackReportResponseData responseData = proxy.SendFeedbackReportData(requestData);

                ((FeedbackResponseInfo)e.Result).IsSuccess = true;
                ((FeedbackResponseInfo)e.Result).Message = responseData.Message;
                ((FeedbackResponseInfo)e.Result).Data = responseData;
            }
            catch (CooltweakProxy.ApiResponseException cex)
            {
                ((FeedbackResponseInfo)e.Result).IsSuccess = false;
                ((FeedbackResponseInfo)e.Result).Message = string.IsNullOrEmpty(cex.Message) ? Translator.TryGetString(Translator.GetEnumKey(cex.ErrorType)) : cex.Message;
                // Response data is attached only when the exception is the generic variant that
                // carries a FeedbackReportResponseData.
                CooltweakProxy.ApiResponseException<CooltweakProxy.FeedbackReportResponseData> cexwr = cex as CooltweakProxy.ApiResponseException<CooltweakProxy.FeedbackReportResponseData>;
                if (cexwr != null)
                {
                    ((FeedbackResponseInfo)e.Result).Data = cexwr.ResponseData;
                }
                // Other API errors still reach the user through Message but are not traced.
                if (cex.IsReportableErrorType)
                {
                    // Only log error for specific error types
                    exception = new WrappedErrorException("FeedbackWindowVM_00001", "Erreur lors de la soumission d'un retour utilisateur (API)", cex);
                }
            }
            catch (Exception ex)
            {
                ((FeedbackResponseInfo)e.Result).Message = ex.Message;
                // IsSuccess stays false from its default; the raw exception message becomes the
                // text shown to the user.
                exception = new WrappedErrorException("FeedbackWindowVM_00002", "Erreur lors de la soumission d'un retour utilisateur", ex);
            }

            if (exception != null)
            {
                // The user's inputs are attached to the traced error as extra data.
                exception.Data.Add("UserMail", UserMail);
                exception.Data.Add("UserMessage", UserMessage);
                ErrorManager.TraceErrorAsync(exception, ErrorGravities.Error);
            }
        }

        private void SendMessageWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cleared before the result is inspected, so the busy state ends whatever the outcome.
            IsSending = false;
            FeedbackResponseInfo responseInfo = e.Result as FeedbackResponseInfo;
            if (responseInfo != null)
            {
                if (responseInfo.IsSuccess)
                {
                    FeedbackStep = FeedbackSteps.Greetings;
                    // The message is cleared but the mail is kept; the setter re-raises validity,
                    // so the form stays invalid until a new message is typed.
                    UserMessage = null;
                    ErrorMessage = null;
                }
                else
                {
                    ErrorMessage = responseInfo.Message;
                }
            }

        }

        /// <summary>
        /// Carries the outcome from DoWork to RunWorkerCompleted through e.Result.
        /// </summary>
        private class FeedbackResponseInfo
        {
            public bool IsSuccess { get; set; }
            public string Message { get; set; }
            public CooltweakProxy.FeedbackReportResponseData Data { get; set; }
        }

	}

}

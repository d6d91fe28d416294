/*
 * Holds one view model per kind of notification shown in the notification window. Each one derives
 * from an abstract base that carries the title and the close and settings button flags, and fixes
 * its own content kind and size. The outer window view model reads that size to choose the window
 * height. The in-progress content listens to engine progress messages for a single processing ID
 * and raises ProcessingFinished once progress reaches 100. The other contents expose click events
 * that the view fires through their On… methods, passing along the data each one holds. Titles and
 * labels are looked up through Translator by fixed string keys and formatted with counts or
 * versions.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Ixviro.Core.Data;
using Ixviro.Wpf.ViewModels;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Web.Social;
using Ixviro.Core.Utils;
using Ixviro.Media.IO;
using System.Threading;
using Timer = System.Windows.Forms.Timer;
using Ixviro.Core;
using Ixviro.Cooltweak.Common;
using Ixviro.Messaging;
using Ixviro.Messaging.Messages;
using Ixviro.Messaging.Transport.WindowsMessaging;
using Ixviro.Messaging.Utils.Serialization;
using Ixviro.Cooltweak.Common.Messaging;
using Ixviro.Cooltweak.Web.Responses;

namespace Ixviro.Cooltweak.UI.Windows
{
    public partial class NotificationWindowVM : BaseVM, INotifyPropertyChanged
    {
        #region Notfication Content ViewModels

        /// <summary>
        /// Base for every notification content. Subclasses return ContentType and ContentSize as
        /// constants. The title and button flags raise change notifications so that bound views
        /// refresh when a subclass sets them, for example from its constructor.
        /// </summary>
        public abstract class NotificationWindowContentBaseVM : BaseVM, INotifyPropertyChanged
        {
            /// <summary>
            /// Notification content type
            /// </summary>
            public abstract NotificationContents ContentType { get; }

            /// <summary>
            /// Content size
            /// </summary>
            public abstract NotificationSizes ContentSize { get; }

            /// <summary>
            /// Gets or sets whether the close button is visible
            /// </summary>
            public bool IsCloseButtonVisible
            {
                get
                {
                    return isCloseButtonVisible;
                }
                set
                {
                    isCloseButtonVisible = value;
                    OnPropertyChanged("IsCloseButtonVisible");
                }
            }

            /// <summary>
            /// Gets or sets whether the setting button is visible
            /// </summary>
            public bool IsSettingsButtonVisible
            {
                get
                {
                    return isSettingsButtonVisible;
                }
                set
                {
                    isSettingsButtonVisible = value;
                    OnPropertyChanged("IsSettingsButtonVisible");
                }
            }
            
            /// <summary>
            /// Gets or sets the title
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
            /// By default the close button is shown and the settings button is hidden, so a
            /// subclass that sets neither flag gets a closable notice without a settings button.
            /// </summary>
            private bool isCloseButtonVisible = true;
            private bool isSettingsButtonVisible = false;
            private string title;
        }

        /// <summary>
        /// Small error notice. Both its title and its description come from fixed translation keys,
        /// so its text is the same for every instance.
        /// </summary>
        public class ErrorNoFileToProcessContentVM : NotificationWindowContentBaseVM
        {
            public override NotificationContents ContentType
            {
                get { return NotificationContents.ErrorNoFileToProcess; }
            }

            public override NotificationSizes ContentSize
            {
                get { return NotificationSizes.Small; }
            }

            public string Description
            {
                get
                {
                    return description;
                }
                set
                {
                    description = value;
                    OnPropertyChanged("Description");
                }
            }

            public ErrorNoFileToProcessContentVM(int fileCount)
            {
                //Set title
                Title = Translator.GetString("NotificationTitleError");

                //Set description
                Description = Translator.GetString("NotificationDescriptionOneParameter");
            }

            private string description;
        }

        /// <summary>
        /// Small notice offering an application update. The view calls OnInstallClick, which
        /// forwards the click to InstallClick subscribers.
        /// </summary>
        public class AppUpdateAvailableContentVM : NotificationWindowContentBaseVM
        {
            /// <summary>
            /// The event starts with an empty delegate, so raising it needs no null check even when
            /// nobody subscribed.
            /// </summary>
            public event EventHandler InstallClick = delegate { };
            public void OnInstallClick()
            {
                InstallClick(this, new EventArgs());
            }

            public override NotificationContents ContentType
            {
                get { return NotificationContents.AppUpdateAvailable; }
            }

            public override NotificationSizes ContentSize
            {
                get { return NotificationSizes.Small; }
            }

            public string LinkLabel
            {
                get
                {
                    return linkLabel;
                }
                set
                {
                    linkLabel = value;
                    OnPropertyChanged("LinkLabel");
                }
            }

            public AppUpdateAvailableContentVM(ShortVersionInfo version)
            {
                Title = Translator.GetString("UpdateAvailableTitle");
                // The translated link text is a format string, and its first placeholder receives
                // the short form of the offered version.
                LinkLabel = string.Format(Translator.GetString("UpdateAvailableLinkText"),  version.ToShortString());
            }

            private string linkLabel;
        }

        /// <summary>
        /// Follows one running processing job. It creates a messenger keyed by the job ID, copies
        /// each reported percentage into Progress and raises ProcessingFinished once the value
        /// reaches 100. DetachMessaging must be called to stop listening.
        /// </summary>
        public class ProcessInProgressContentVM : NotificationWindowContentBaseVM
        {
            public event EventHandler ProcessingFinished = delegate { };
            public void OnProcessingFinished()
            {
                ProcessingFinished(this, new EventArgs());
            }

            public event EventHandler AbortClick = delegate { };
            public void OnAbortClick()
            {
                AbortClick(this, new EventArgs());
            }

            public override NotificationContents ContentType
            {
                get { return NotificationContents.ProcessInProgress; }
            }

            public override NotificationSizes ContentSize
            {
                get { return NotificationSizes.Small; }
            }

            public Guid ProcessingId
            {
                get
                {
                    return processingId;
                }
                // The setter is protected, so the job ID is fixed by the constructor here and a
                // subclass is the only other place that can change it.
                protected set
                {
                    processingId = value;
                    OnPropertyChanged("ProcessingId");
                }
            }

            public int TotalFileCount
            {
                get
                {
                    return totalFileCount;
                }
                set
                {
                    totalFileCount = value;
                    OnPropertyChanged("TotalFileCount");

                    // Picks between the singular and counted title forms. Counts of 0 or 1 use the
                    // plain title. A count of 3 is formatted into the counted title. Because the
                    // title is recomputed on every assignment, changing the count later also
                    // changes the title.
                    if (TotalFileCount < 2)
                    {
                        Title = Translator.GetString("NotificationTitleProcessInProgress");
                    }
                    else
                    {
                        Title = String.Format(Translator.GetString("NotificationTitleProcessInProgressMoreParameters"), TotalFileCount);
                    }
                }
            }

            public int Progress
            {
                get
                {
                    return progress;
                }
                set
                {
                    progress = value;
                    OnPropertyChanged("Progress");
                }
            }

            /// <summary>
            /// Stays null when the job ID is empty and is cleared again by DetachMessaging. This
            /// instance subscribes to it and detaches it.
            /// </summary>
            private EngineProcessingMessenger Messenger;

            public ProcessInProgressContentVM(Guid processingId, int fileCount)
            {
                ProcessingId = processingId;
                TotalFileCount = fileCount;

                // An empty ID means there is no job to follow, so no messenger is created and
                // Progress stays at 0.
                if (ProcessingId != Guid.Empty)
                {
                    Messenger = new EngineProcessingMessenger(ProcessingId);
                    Messenger.MessageReceived += Messenger_MessageReceived;
                    Messenger.AttachMessaging();
                }
            }

            /// <summary>
            /// Unsubscribes before detaching, so no late message updates this instance. A second
            /// call does nothing, because the field is already null.
            /// </summary>
            public void DetachMessaging()
            {
                if (Messenger != null)
                {
                    Messenger.MessageReceived -= Messenger_MessageReceived;
                    Messenger.DetachMessaging();
                    Messenger = null;
                }
            }

            private void Messenger_MessageReceived(object sender, EventArgs<EngineProcessingMessageInfo> e)
            {
                //Check processing id
                if (e.Value.ProcessingId != ProcessingId)
                {
                    return;
                }

                //Notify progress change
                Progress = e.Value.Progress;

                //Check ending
                if (Progress >= 100)
                {
                    OnProcessingFinished();
                }
            }

            private int totalFileCount = 0;
            private int progress = 0;
            private Guid processingId;
        }

        /// <summary>
        /// Summarises a finished run from its ActionResult. The counts and labels are computed from
        /// Results on every read and never raise change notifications. That works because Results
        /// is set only in the constructor.
        /// </summary>
        public class ProcessFinishedContentVM : NotificationWindowContentBaseVM
        {
            public event EventHandler<EventArgs<ActionResult>> ShowDetailsClick = delegate { };
            public void OnShowDetailsClick()
            {
                // Subscribers receive the same ActionResult this content was built with, which may
                // be null.
                ShowDetailsClick(this, new EventArgs<ActionResult>(Results));
            }

            public override NotificationContents ContentType
            {
                get { return NotificationContents.ProcessFinished; }
            }

            public override NotificationSizes ContentSize
            {
                get { return NotificationSizes.Small; }
            }

            public ActionResult Results { get; private set; }
            public int TotalFileCount
            {
                get
                {
                    // The total is the number of commands. A null result gives 0.
                    return (Results == null) ? 0 : Results.Commands.Count;
                }
            }
            public string TotalFileCountLabel
            {
                get
                {
                    // Gives an empty string instead of "0" when there are no commands, for example
                    // with a null result.
                    return (TotalFileCount > 0) ? TotalFileCount + "" : "";
                }
            }
            public int ProcessedFileCount
            {
                get
                {
                    if (Results == null)
                    {
                        return 0;
                    }
                    else if (Results.Commands.All(c => c.ExecutionState == ExecutionStates.Skipped) &&
                        (Results.EventCommandBefore != null && Results.EventCommandBefore.ExecutionState == ExecutionStates.Error ||
                        Results.EventCommandAfter != null && Results.EventCommandAfter.ExecutionState == ExecutionStates.Error))
                    {
                        return TotalFileCount;
                    }

                    // Otherwise only commands that actually ran, ending in Success or Error, are
                    // counted. For example, the states Success, Error and Skipped give 2.
                    return Results.Commands.Count(c => c.ExecutionState == ExecutionStates.Error || c.ExecutionState == ExecutionStates.Success);
                }
            }
            public string ProcessedFileLabel
            {
                get
                {
                    if (Results != null)
                    {
                        // The singular key is used for exactly one processed file. Counts of 0 and
                        // of 2 or more use the plural key.
                        return (ProcessedFileCount == 1) ? Translator.GetString("NotificationLabelFileProcessed") : Translator.GetString("NotificationLabelFilesProcessed");
                    }

                    return "";
                }
            }

            public ProcessFinishedContentVM(ActionResult actionResult)
            {
                Title = Translator.GetString("NotificationTitleProcessCompleted");
                Results = actionResult;
            }
        }

        /// <summary>
        /// Medium-sized notice whose title is one news item's title. A second line speaks of any
        /// further unread items, and the read click hands that item to subscribers.
        /// </summary>
        public class NewsAvailableContentVM : NotificationWindowContentBaseVM
        {
            public event EventHandler<EventArgs<GetNewsListResponseData.NewsData>> ReadNewsClick = delegate { };
            public void OnReadNewsClick()
            {
                ReadNewsClick(this, new EventArgs<GetNewsListResponseData.NewsData>(News));
            }

            public override NotificationContents ContentType
            {
                get { return NotificationContents.NewsAvailable; }
            }

            public override NotificationSizes ContentSize
            {
                get { return NotificationSizes.Medium; }
            }

            public GetNewsListResponseData.NewsData News { get; private set; }
            public int UnreadNewsCount { get; private set; }

            public string UnreadNewsCountTitle
            {
                get
                {
                    // UnreadNewsCount includes the item shown, so the line describes only the
                    // others. A count of 0 or 1 gives no line. A count of 2 uses a fixed text for
                    // one other item. A count of 5 formats 4 into the plural text.
                    if (UnreadNewsCount < 2)
                    {
                        return "";
                    }
                    else if (UnreadNewsCount == 2)
                    {
                        return Translator.GetString("NotificationTitleWasNewsAvailable");
                    }
                    else
                    {
                        return String.Format(Translator.GetString("NotificationTitleNewsAvailable"), UnreadNewsCount-1);
                    }
                }
            }

            public NewsAvailableContentVM(GetNewsListResponseData.NewsData news, int unreadNewsCount)
            {
                News = news;
                UnreadNewsCount = unreadNewsCount;
                // A null news item leaves the title empty. OnReadNewsClick would then pass null to
                // its subscribers.
                Title = (news != null) ? news.Title : "";
            }
        }

        /// <summary>
        /// Small notice reporting the outcome of an update attempt. The success flag chooses the
        /// pair of title and description keys, and the version is formatted into either
        /// description.
        /// </summary>
        public class AppUpdateStatusContentVM : NotificationWindowContentBaseVM
        {
            public override NotificationContents ContentType
            {
                get { return NotificationContents.AppUpdateStatus; }
            }

            public override NotificationSizes ContentSize
            {
                get { return NotificationSizes.Small; }
            }

            public bool IsUpdateSuccess { get; private set; }
            public ShortVersionInfo AppVersion { get; private set; }
            
            public string Description
            {
                get
                {
                    return description;
                }
                set
                {
                    description = value;
                    OnPropertyChanged("Description");
                }
            }

            public AppUpdateStatusContentVM(ShortVersionInfo appVersion, bool isSuccess)
            {
                AppVersion = appVersion;
                IsUpdateSuccess = isSuccess;

                if (IsUpdateSuccess)
                {
                    Title = Translator.GetString("UpdateSuccessTitle");
                    Description = string.Format(Translator.GetString("UpdateSuccessDescription"), appVersion);
                }
                else
                {
                    Title = Translator.GetString("UpdateFailTitle");
                    Description = string.Format(Translator.GetString("UpdateFailDescription"), appVersion);
                }
            }

            private string description;
        }

        #endregion

    }

}

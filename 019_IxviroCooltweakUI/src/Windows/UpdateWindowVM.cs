/*
 * View model for an update window that moves through three content pages: presenting an update in
 * an embedded browser, showing download progress, and reporting that the install is complete. The
 * Show*Step methods switch ContentPage and set the visibility flags and window size that the view
 * binds to, and the property setters raise change notifications through the base class. User
 * actions do no work themselves; they raise events that a host subscribes to. Whether the window
 * may close depends on the current page together with the decline and abort flags.
 */
namespace Ixviro.Cooltweak.UI.Windows
{
    using Ixviro.Cooltweak.Configuration;
    using Ixviro.Cooltweak.Web;
    using Ixviro.Cooltweak.Web.Requests;
    using Ixviro.Core.Utils;

    using Ixviro.Wpf.ViewModels;

    public class UpdateWindowVM
        : BaseVM
    {
        public event System.EventHandler CloseRequest;
        /// <summary>
        /// Does nothing when there is no subscriber or IsWindowClosable is false. IsWindowClosing
        /// is set before the event is raised, so handlers already see the window as closing.
        /// </summary>
        public void OnCloseRequest()
        {
            if (CloseRequest != null && this.IsWindowClosable)
            {
                this.IsWindowClosing = true;
                this.CloseRequest(this, new System.EventArgs());
            }
        }

        /// <summary>
        /// Raised only through CancelDownload, and only while the abort button is visible.
        /// </summary>
        public event System.EventHandler CancelDownloadRequest;
        protected void OnCancelDownloadRequest()
        {
            if (CancelDownloadRequest != null)
            {
                this.CancelDownloadRequest(this, new System.EventArgs());
            }
        }

        public event System.EventHandler InstallRequest;
        protected void OnInstallRequest()
        {
            if (InstallRequest != null)
            {
                this.InstallRequest(this, new System.EventArgs());
            }
        }


        /// <summary>
        /// The bool argument says whether the user chose to ignore this specific update.
        /// </summary>
        public event System.EventHandler<EventArgs<bool>> DeclineInstallRequest;
        protected void OnDeclineInstallRequest()
        {
            // Suppressed unless the decline button is visible, so a non-declinable presentation
            // cannot be declined through DeclineUpdate.
            if (DeclineInstallRequest != null && this.IsDeclineButtonVisible)
            {
                // The ignore choice counts only when its option was shown. A checked
                // IsThisUpdateIgnored with the option hidden still sends false.
                this.DeclineInstallRequest(this, new EventArgs<bool>(this.IsThisUpdateIgnoredVisible && this.IsThisUpdateIgnored));
            }
        }


        /// <summary>
        /// Carries the request data built from the presentation URL so the view can point its
        /// browser at that page.
        /// </summary>
        public event System.EventHandler<EventArgs<InternalPageRequestData>> WebBrowserStartupPageChange;
        protected void OnWebBrowserStartupPageChange(InternalPageRequestData idata)
        {
            if (WebBrowserStartupPageChange != null)
            {
                WebBrowserStartupPageChange(this, new EventArgs<InternalPageRequestData>(idata));
            }
        }


        #region PROPERTIES

        protected bool isVisible = true;
        /// <summary>
        /// Gets or sets a value indicating whether the Window is visible or not.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return this.isVisible;
            }
            set
            {
                // Compares through the getter and notifies only on an actual change, like
                // ContentPage. The other flag setters notify even when the value is unchanged.
                if (this.IsVisible != value)
                {
                    this.isVisible = value;
                    this.OnPropertyChanged("IsVisible");
                }
            }
        }


        /// <summary>
        /// None is the state before any Show*Step method has run. IsWindowClosable treats it like
        /// InstallComplete, so the window is freely closable then.
        /// </summary>
        public enum ContentPages
        {
            None,
            UpdatePresentation,
            DownloadProgress,
            InstallComplete
        }

        
        protected ContentPages contentPage = ContentPages.None;
        /// <summary>
        /// Gets a value indicating which content page on the Window is visible.
        /// </summary>
        public ContentPages ContentPage
        {
            get
            {
                return this.contentPage;
            }
            protected set
            {
                if (this.contentPage != value)
                {
                    this.contentPage = value;
                    this.OnPropertyChanged("ContentPage");
                }
            }
        }


        protected bool isBrowserPanelVisible = true;
        /// <summary>
        /// Gets or sets a value indicating whether the browser panel is visible on the screen or not.
        /// </summary>
        public bool IsBrowserPanelVisible
        {
            get
            {
                return this.isBrowserPanelVisible;
            }
            set
            {
                this.isBrowserPanelVisible = value;
                this.OnPropertyChanged("IsBrowserPanelVisible");
            }
        }

        
        protected bool isDeclineButtonVisible = false;
        /// <summary>
        /// Gets or sets a value indicating whether the decline button is visible or not on the screen.
        /// </summary>
        public bool IsDeclineButtonVisible
        {
            get
            {
                return this.isDeclineButtonVisible;
            }
            set
            {
                this.isDeclineButtonVisible = value;
                this.OnPropertyChanged("IsDeclineButtonVisible");
            }
        }


        protected bool isThisUpdateIgnoredVisible = false;
        /// <summary>
        /// Gets or sets a value indicating whether the option to ignore this update is visible or not.
        /// </summary>
        public bool IsThisUpdateIgnoredVisible
        {
            get
            {
                return this.isThisUpdateIgnoredVisible;
            }
            set
            {
                this.isThisUpdateIgnoredVisible = value;
                this.OnPropertyChanged("IsThisUpdateIgnoredVisible");
            }
        }

        
        protected bool isThisUpdateIgnored = false;
        /// <summary>
        /// Gets or sets a value indicating whether this update will be ignored or not.
        /// </summary>
        public bool IsThisUpdateIgnored
        {
            get
            {
                return this.isThisUpdateIgnored;
            }
            set
            {
                this.isThisUpdateIgnored = value;
                this.OnPropertyChanged("IsThisUpdateIgnored");
            }
        }

        protected bool isAbortDownloadButtonVisible = false;
        /// <summary>
        /// Gets or sets a value indicating whether the abort button is visible or not on the screen.
        /// </summary>
        public bool IsAbortDownloadButtonVisible
        {
            get
            {
                return this.isAbortDownloadButtonVisible;
            }
            set
            {
                this.isAbortDownloadButtonVisible = value;
                this.OnPropertyChanged("IsAbortDownloadButtonVisible");
            }
        }

        
        protected int downloadProgress = 0;
        public int DownloadProgress
        {
            get
            {
                return this.downloadProgress;
            }
            set
            {
                // Clamps the value into 0..100. For example, -5 becomes 0, 150 becomes 100 and 42
                // stays 42.
                this.downloadProgress = value > 0 ? value > 100 ? 100 : value : 0;
                this.OnPropertyChanged("DownloadProgress");
            }
        }


        /// <summary>
        /// Width and Height stay 0 until a step sets them. The values are passed through without
        /// bounds checks.
        /// </summary>
        protected int width = 0;
        public int Width
        {
            get
            {
                return this.width;
            }
            set
            {
                this.width = value;
                this.OnPropertyChanged("Width");
            }
        }


        protected int height = 0;
        public int Height
        {
            get
            {
                return this.height;
            }
            set
            {
                this.height = value;
                this.OnPropertyChanged("Height");
            }
        }


        /// <summary>
        /// Gets a value indicated whether the window can be closed using the X button on the top of the Form.
        /// </summary>
        public bool IsWindowClosable
        {
            // On the presentation page, the window is closable only when declining is allowed. On
            // the download page, it is closable only while abort is offered. For example, a
            // non-declinable presentation gives false, so OnCloseRequest does nothing.
            get
            {
                if (ContentPage == ContentPages.UpdatePresentation)
                {
                    return IsDeclineButtonVisible;
                }
                else if (ContentPage == ContentPages.DownloadProgress)
                {
                    return IsAbortDownloadButtonVisible;
                }
                return true;
            }
        }


        /// <summary>
        /// Gets a value indicating whether the window has started closing or not.
        /// </summary>
        public bool IsWindowClosing { get; protected set; }

        #endregion


        /// <summary>
        /// ContentPage is set first, so IsWindowClosable reflects the presentation page while the
        /// flags below change. The browser page request is built from the URL through the
        /// configured proxy.
        /// </summary>
        public void ShowUpdatePresentationStep(string url, int windowWidth, int windowHeight, bool isDeclinable)
        {
            this.ContentPage = ContentPages.UpdatePresentation;

            CooltweakProxy coolProxy = ConfigurationManager.GetCooltweakProxy();

            InternalPageRequestData idata = coolProxy.BuildInternalPageRequestData(url);

            this.IsBrowserPanelVisible = true;
            this.Width = windowWidth;
            this.Height = windowHeight;
            this.IsDeclineButtonVisible = isDeclinable;
            // The ignore-this-update option is offered only together with the decline button.
            this.IsThisUpdateIgnoredVisible = isDeclinable;
            // Resets the ignore choice so a tick from an earlier presentation does not carry into
            // this one.
            this.IsThisUpdateIgnored = false;


            // Raised last, after size and visibility are set, so the browser is navigated once the
            // panel is laid out for this step.
            this.OnWebBrowserStartupPageChange(idata);
        }

        /// <summary>
        /// Hides the browser and uses a fixed 550x220 size. IsAbortDownloadButtonVisible is left
        /// unchanged, so on this page closing is possible only if that flag is set elsewhere.
        /// </summary>
        public void ShowDownloadProgressStep()
        {
            this.ContentPage = ContentPages.DownloadProgress;
            this.IsBrowserPanelVisible = false;
            this.Width = 550;
            this.Height = 220;
        }

        /// <summary>
        /// Only switches the page. Size and browser visibility remain as the previous step left
        /// them, and the window becomes closable.
        /// </summary>
        public void ShowInstallCompleteStep()
        {
            this.ContentPage = ContentPages.InstallComplete;
        }


        /// <summary>
        /// Raises InstallRequest without changing the page; ShowDownloadProgressStep has to be
        /// called separately.
        /// </summary>
        public void DownloadUpdate()
        {
            this.OnInstallRequest();
        }

        public void DeclineUpdate()
        {
            this.OnDeclineInstallRequest();
        }

        /// <summary>
        /// With abort offered, this asks to cancel the download. Otherwise it falls back to a close
        /// request, which OnCloseRequest still checks against IsWindowClosable. On the download
        /// page with abort hidden, that check fails and nothing happens.
        /// </summary>
        public void CancelDownload()
        {
            if (this.IsAbortDownloadButtonVisible)
            {
                this.OnCancelDownloadRequest();
            }
            else
            {
                this.OnCloseRequest();
            }
        }
    }
}

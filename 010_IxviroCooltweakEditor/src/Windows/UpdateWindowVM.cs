/*
 * Runs the update window, from showing release notes through downloading, checking and installing
 * a new version. The constructor takes an already validated update-check response into Data and
 * sizes the window from it. Initialize first checks that the updates directory is writable, then
 * either asks the view through an event to show the release notes or goes straight to
 * InstallUpdateAsync. InstallUpdateAsync installs a local file that passes the size and MD5
 * checks, or else downloads it on a lazily created BackgroundWorker that reports progress. When
 * the worker finishes, the file is checked again and then installed or the window asks to close.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows;

using Ixviro.Cooltweak.Configuration;
using Ixviro.Core;
using Ixviro.Core.Data;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Utils;
using Ixviro.Wpf.ViewModels;
using System.Threading;

namespace Ixviro.Cooltweak.Editor.Windows
{
    /// <summary>
    /// ViewModel for the update window
    /// </summary>
    public class UpdateWindowVM : BaseVM
    {
        #region Events

        public event EventHandler CloseRequest;
        protected void OnCloseRequest()
        {
            // With no subscriber attached, the close request is silently dropped.
            if (CloseRequest != null)
            {
                CloseRequest(this, new System.EventArgs());
            }
        }

        public event EventHandler<EventArgs<Web.Social.CoolTweak.CooltweakProxy.InternalPageRequestData>> WebBrowserStartupPageChange;
        /// <summary>
        /// Raised only from Initialize when automatic install is off, carrying request data built
        /// from the release notes URL.
        /// </summary>
        protected void OnWebBrowserStartupPageChange(Web.Social.CoolTweak.CooltweakProxy.InternalPageRequestData idata)
        {
            if (WebBrowserStartupPageChange != null)
            {
                WebBrowserStartupPageChange(this, new EventArgs<Web.Social.CoolTweak.CooltweakProxy.InternalPageRequestData>(idata));
            }
        }

        #endregion Events

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether the browser panel is enabled
        /// </summary>
        public bool IsBrowserPanelEnabled
        {
            get
            {
                return this.isBrowserPanelEnabled;
            }
            set
            {
                this.isBrowserPanelEnabled = value;
                OnPropertyChanged("IsBrowserPanelEnabled");
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether the download button is enabled
        /// </summary>
        public bool IsDownloadButtonEnabled
        {
            get
            {
                return this.isDownloadButtonEnabled;
            }
            set
            {
                this.isDownloadButtonEnabled = value;
                OnPropertyChanged("IsDownloadButtonEnabled");
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether the cancel button is enabled
        /// </summary>
        public bool IsCancelButtonEnabled
        {
            get
            {
                return this.isCancelButtonEnabled;
            }
            set
            {
                this.isCancelButtonEnabled = value;
                OnPropertyChanged("IsCancelButtonEnabled");
            }
        }
        /// <summary>
        /// Gets or sets a value indicating the update downloading progression
        /// </summary>
        public int DownloadProgress
        {
            get
            {
                return this.downloadProgress;
            }
            set
            {
                // Clamps to 0..100, e.g. 150 becomes 100, -5 becomes 0, 42 stays 42, so
                // overshooting worker reports stay in range.
                this.downloadProgress = value > 0
                    ? value > 100 ? 100 : value
                    : 0;
                OnPropertyChanged("DownloadProgress");
            }
        }
        public int Width
        {
            get
            {
                return this.width;
            }
            set
            {
                this.width = value;
                OnPropertyChanged("Width");
            }
        }
        public int Height
        {
            get
            {
                return this.height;
            }
            set
            {
                this.height = value;
                OnPropertyChanged("Height");
            }
        }
        /// <summary>
        /// Assigned once in the constructor after validation; every path, size and checksum check
        /// below reads from it.
        /// </summary>
        public Web.Social.CoolTweak.CooltweakProxy.UpdateCheckResponseData Data
        {
            get;
            protected set;
        }

        #endregion Properties

        #region Protected

        /// <summary>
        /// Created on the first download that is needed and then reused, so its handlers are
        /// attached only once.
        /// </summary>
        protected BackgroundWorker AsyncWorker;
        /// <summary>
        /// Initial button state: browser and download enabled, cancel disabled until a download
        /// starts.
        /// </summary>
        protected bool isBrowserPanelEnabled = true;
        protected bool isDownloadButtonEnabled = true;
        protected bool isCancelButtonEnabled = false;
        protected int downloadProgress = 0;
        protected int width = 0;
        protected int height = 0;

        #endregion Protected

        #region Constructors

        public UpdateWindowVM(Web.Social.CoolTweak.CooltweakProxy.UpdateCheckResponseData data)
        {
            // Rejects the data before any state is set; the exception carries the rejected value.
            if (data == null || (!data.IsValid()))
            {
                throw new InvalidArgumentException("UpdateWindowVM_00001", "Aucune données sur la nouvelle version ne sont disponibles ou elles sont incomplètes")
                    { Data = { { "UpdateWindowVM.data", data } } };
            }
            this.Data = data;
            this.Width = data.FormWidth;
            // Width is taken as given but height is capped, e.g. FormHeight 800 gives 600 and 450
            // stays 450.
            this.Height = Math.Min(600, data.FormHeight);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Does all the necessary steps to show the update window
        /// </summary>
        public void Initialize()
        {
            // A failed write probe is recorded in the install history and then thrown, so neither
            // the browser page nor a download starts.
            if (!IsUpdateDirectoryAvailable())
            {
                ConfigurationManager.AddUserAppInstallInfo(
                    ShortVersionInfo.FromVersion(this.Data.LatestVersion),
                    UserAppVersionInstallInfo.InstallStates.DownloadAccessDenied,
                    "Access was denied to CoolTweak update directory");
                throw new Ixviro.Core.Exceptions.InvalidOperationException("UpdateWindowVM_00007", "TRAD: vous n'avez pas les droits d'écriture dans le dossier de mise à jour de CoolTweak.");
            }

            // With automatic install off, InstallUpdateAsync is not called here; only the release
            // notes page is requested.
            if (!ConfigurationManager.Current.User.Preferences.IsAutoUpdateInstallEnabled)
            {
                Web.Social.CoolTweak.CooltweakProxy cooltweakProxy = ConfigurationManager.GetCooltweakProxy();
                Web.Social.CoolTweak.CooltweakProxy.InternalPageRequestData idata = cooltweakProxy.BuildInternalPageRequestData(this.Data.ReleaseNotesUrl);
                this.IsBrowserPanelEnabled = true;
                this.OnWebBrowserStartupPageChange(idata);
            }
            else
            {
                this.InstallUpdateAsync();
            }
        }

        /// <summary>
        /// Start to download and install the new version asynchornously
        /// </summary>
        public void InstallUpdateAsync()
        {
            // The window switches to a fixed 550x250 download layout and hides the browser,
            // whichever branch follows.
            const int downloadWidth = 550;
            const int downloadHeight = 250;
            IsBrowserPanelEnabled = false;
            this.Width = downloadWidth;
            this.Height = downloadHeight;
            // IsUpdateFileAvailable deletes a file with the wrong size or checksum, so a corrupt
            // leftover leads to a fresh download here.
            if (!IsUpdateFileAvailable())
            {
                IsCancelButtonEnabled = true;
                IsDownloadButtonEnabled = false;
                // Handlers are subscribed only when the worker is created; a busy worker causes a
                // return, because RunWorkerAsync on a busy BackgroundWorker throws.
                if (AsyncWorker == null)
                {
                    AsyncWorker = new BackgroundWorker() { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
                    AsyncWorker.DoWork += new DoWorkEventHandler(AsyncWorker_DoWork);
                    AsyncWorker.ProgressChanged += new ProgressChangedEventHandler(AsyncWorker_ProgressChanged);
                    AsyncWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(AsyncWorker_RunWorkerCompleted);
                    AsyncWorker.RunWorkerAsync();
                }
                else
                {
                    if (AsyncWorker.IsBusy)
                    {
                        return;
                    }
                    AsyncWorker.RunWorkerAsync();
                }
            }
            else
            {
                InstallLocalUpdate();
            }
        }

        private void InstallLocalUpdate()
        {
            // If the running application does not implement the interface, nothing is installed
            // but the close request is still raised.
            IUpgradableApplication application = Application.Current as IUpgradableApplication;
            if (application != null)
            {
                application.InstallUpdate(GetLocalUpdateFilePath());
            }

            OnCloseRequest();
        }

        /// <summary>
        /// Cancel the downloading of the new update file
        /// </summary>
        public void CancelDownload()
        {
            // CancelAsync only sets CancellationPending; the download loop checks it between
            // chunks.
            if (AsyncWorker != null && AsyncWorker.IsBusy)
            {
                AsyncWorker.CancelAsync();
            }
        }

        private void AsyncWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // BackgroundWorker threads don't use the same culture as our application threads, we need to update that
                Thread.CurrentThread.CurrentUICulture = ConfigurationManager.Current.User.Preferences.Culture;
                Thread.CurrentThread.CurrentCulture = ConfigurationManager.Current.User.Preferences.Culture;

                // Resets the bar to zero before the connection is opened.
                AsyncWorker.ReportProgress(0);
                string localUpdatePath = GetLocalUpdateFilePath();
                long numBytes = 0;

                // A failure to delete the old file lands in the outer catch and is recorded as a
                // download error.
                if (File.Exists(localUpdatePath))
                {
                    File.Delete(localUpdatePath);
                }

                using (WebClient webClient = new WebClient())
                {
                    using (Stream inputStream = webClient.OpenRead(new Uri(Data.LatestVersionDownloadUrl)))
                    {
                        using (Stream fileOut = new FileStream(localUpdatePath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            int tmpRead = 0;
                            // Reads up to 204800 bytes (200 KiB) per iteration.
                            int bufferSize = 204800;
                            byte[] buffer = new byte[bufferSize];

                            while ((tmpRead = inputStream.Read(buffer, 0, bufferSize)) > 0)
                            {
                                // Checked after a read, so the chunk just read is dropped on
                                // cancel and the partial file is removed further down.
                                if (AsyncWorker.CancellationPending) break;

                                fileOut.Write(buffer, 0, tmpRead);

                                numBytes += tmpRead;

                                // Percentage of the expected size, e.g. 1,024,000 bytes of
                                // 4,096,000 gives 25; values above 100 are clamped by the
                                // DownloadProgress setter.
                                int progress = (int)Math.Floor(numBytes * 100.0 / this.Data.LatestVersionFileSize);
                                AsyncWorker.ReportProgress(progress);
                            }
                        }
                    }
                }

                // Sent even after a cancel or a short stream, so the bar always ends full.
                AsyncWorker.ReportProgress(100);

                // On cancel the partial file is deleted; a failed deletion is traced but does not
                // rethrow.
                if (AsyncWorker.CancellationPending)
                {
                    try
                    {
                        File.Delete(localUpdatePath);
                    }
                    catch (Exception exDel)
                    {
                        ErrorManager.TraceErrorAsync(exDel, "UpdateWindowVM_00003", "Impossible de supprimer le fichier temporaire de mise à jour: " + localUpdatePath,
                            ErrorGravities.Error
                            );
                    }
                }
            }
            catch (Exception ex)
            {
                ConfigurationManager.AddUserAppInstallInfo(
                    ShortVersionInfo.FromVersion(this.Data.LatestVersion),
                    UserAppVersionInstallInfo.InstallStates.DownloadError,
                    "Error while downloading application upgrade file");
                ErrorManager.TraceErrorAsync(ex,"UpdateWindowVM_00002","Erreur lors du téléchargement du fichier de mise à jour", 
                    ErrorGravities.ErrorToNotify
                    );
            }
        }

        private void AsyncWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Raised through the worker's synchronization context, so the bound property is
            // updated from the thread that started the worker.
            DownloadProgress = e.ProgressPercentage;
        }

        private void AsyncWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The file is checked again here, so a cancelled, failed or corrupt download closes
            // the window without installing.
            IsCancelButtonEnabled = false;
            if (!IsUpdateFileAvailable())
            {
                OnCloseRequest();
                return;
            }

            InstallLocalUpdate();            
        }

        private string GetLocalUpdateFilePath()
        {
            // Joined without a separator, so UpdatesDirectory must end with one; Path.GetFileName
            // keeps only the name, e.g. "dl/setup.exe" gives "setup.exe".
            return ConfigurationManager.Current.User.Preferences.UpdatesDirectory + Path.GetFileName(this.Data.FileName);
        }

        private bool IsUpdateDirectoryAvailable()
        {
            // The probe uses a random GUID name so it cannot overwrite a real update file; it is
            // joined to the directory in the same way as the update path.
            string filePath = ConfigurationManager.Current.User.Preferences.UpdatesDirectory + Guid.NewGuid().ToString() + ".txt";
            try
            {
                using (StreamWriter sw = File.CreateText(filePath))
                {
                    sw.WriteLine("CoolTweak");                    
                }
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                // Deletion runs on both success and failure, and its own errors are ignored so
                // they cannot change the result.
                try
                {
                    File.Delete(filePath);
                }
                catch
                {
                }
            }
        }

        private bool IsUpdateFileAvailable()
        {
            string filePath = GetLocalUpdateFilePath();
            // A missing file is normal, not an error: it returns false without logging or
            // recording anything.
            if (!File.Exists(filePath))
            {
                return false;
            }

            try
            {
                FileInfo fileInfo = new FileInfo(filePath);
                // Size is checked before the MD5 hash because it is cheaper and catches truncated
                // downloads.
                if (fileInfo.Length != this.Data.LatestVersionFileSize)
                {
                    ConfigurationManager.AddUserAppInstallInfo(
                    ShortVersionInfo.FromVersion(this.Data.LatestVersion),
                    UserAppVersionInstallInfo.InstallStates.CheckumMismatch,
                    "Update file has an incorrect size");
                    throw new InvalidFileFormatException("UpdateWindowVM_00005", 
                        string.Format("Le fichier d'update existe mais il n'a pas la taille attendue. Réelle: {0}, attendue: {1}",
                            fileInfo.Length, this.Data.LatestVersionFileSize)
                        ) { Data = { { "UpdateWindowVM.FilePath", filePath } } };
                }

                string checkSum = CryptographyUtils.GetFileMD5(filePath);
                // The strings are compared exactly and case-sensitively, so Data.CheckSum must use
                // the same format that GetFileMD5 returns.
                if (checkSum != this.Data.CheckSum)
                {
                    ConfigurationManager.AddUserAppInstallInfo(
                    ShortVersionInfo.FromVersion(this.Data.LatestVersion),
                    UserAppVersionInstallInfo.InstallStates.CheckumMismatch,
                    "Update file has an incorrect checksum");
                    throw new InvalidFileFormatException("UpdateWindowVM_00006",
                        string.Format("Le fichier d'update n'a pas la checksum attendue. Réel: {0}, attendue: {1}",
                            checkSum, this.Data.CheckSum)
                        ) { Data = { { "UpdateWindowVM.FilePath", filePath } } };
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including the two mismatches thrown above, deletes the file so the
                // next attempt downloads it again.
                try
                {
                    File.Delete(filePath);                    
                }
                catch
                {
                }
                
                // Exceptions that are not BaseException are wrapped with the file path before
                // tracing, and false is returned instead of throwing.
                BaseException bex = ex as BaseException;
                if (bex == null)
                {
                    bex = new WrappedErrorException(ex, "Erreur lors de l'accès au fichier d'update de l'application");
                    bex.Data.Add("UpdateWindowVM.FilePath", filePath);
                }
                ErrorManager.TraceErrorAsync(bex, ErrorGravities.Error);
                return false;
            }
        }

        #endregion Methods
    }
}

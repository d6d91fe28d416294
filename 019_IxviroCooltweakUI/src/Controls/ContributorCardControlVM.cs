/*
 * Backs one contributor card: it holds a contributor's name, profile link and translation figures,
 * builds a stats label from them, and resolves the profile picture to a local file. Picture
 * loading is lazy: the first read of ProfileImageUrl while IsInitialized is true calls
 * LoadProfilePicture. That method either uses a non-web path directly, shows a cached copy from
 * the locale directory, or downloads the image through LoadProfileFromUrlAsync. Each result comes
 * back through SetProfilePicture, which stores the local path and raises a change for
 * ProfileImageUrl so bound views read it again. The remote address (profileImageUrl) and the
 * resolved path (profileImagePath) are kept in separate fields.
 */
using Ixviro.Core;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Common.Data;
using Ixviro.Wpf.ViewModels;
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Ixviro.Cooltweak.Configuration;

namespace Ixviro.Cooltweak.UI.Controls
{
    /// <summary>
    /// the view model class for the contributor card control ui component
    /// </summary>
    public class ContributorCardControlVM : BaseVM
    {
        #region properties & variables.
        /// <summary>
        /// Gates the profile picture download: while false, reading ProfileImageUrl never starts a
        /// load. Changing it also raises ProfileImageUrl and TranslationStatsLabel so bindings refresh
        /// once the card is shown.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                return this.isInitialized;
            }
            set
            {
                if (this.isInitialized != value)
                {
                    this.isInitialized = value;
                    this.OnPropertyChanged(nameof(IsInitialized));
                    this.OnPropertyChanged(nameof(ProfileImageUrl));
                    this.OnPropertyChanged(nameof(TranslationStatsLabel));
                }
            }
        }
        public string FullName
        {
            get
            {
                return this.fullName;
            }
            set
            {
                this.fullName = value;
                this.OnPropertyChanged(nameof(FullName));
            }
        }
        /// <summary>
        /// The setter stores the remote address, but the getter returns the resolved local path.
        /// The first read after initialization triggers the load once; a failed load leaves the
        /// path empty and is not started again.
        /// </summary>
        public string ProfileImageUrl
        {
            get
            {
                if (this.IsInitialized)
                {
                    if (this.profileImagePath == null)
                    {
                        // The path is set to "" before loading, so later reads of this property
                        // do not start another load.
                        this.profileImagePath = "";
                        this.LoadProfilePicture(this.profileImageUrl);
                    }
                }
                return this.profileImagePath;
            }
            set
            {
                this.profileImageUrl = value;
                this.OnPropertyChanged(nameof(ProfileImageUrl));
            }
        }
        public string ProfileUrl
        {
            get
            {
                return this.profileUrl;
            }
            set
            {
                this.profileUrl = value;
                this.OnPropertyChanged(nameof(ProfileUrl));
            }
        }
        public int TranslatedStringCount
        {
            get
            {
                return this.translatedStringCount;
            }
            set
            {
                this.translatedStringCount = value;
                this.OnPropertyChanged(nameof(TranslatedStringCount));
                this.OnPropertyChanged(nameof(TranslationStatsLabel));
            }
        }
        public int TranslatedStringPercent
        {
            get
            {
                return this.translatedStringPercent;
            }
            set
            {
                this.translatedStringPercent = value;
                this.OnPropertyChanged(nameof(TranslatedStringPercent));
                this.OnPropertyChanged(nameof(TranslationStatsLabel));
            }
        }
        /// <summary>
        /// The count part is dropped only when the count is 0 and the percent is above 0, and the
        /// percent part is dropped when the percent is 0. With count 120 and percent 45 it gives
        /// "120 (label)45 %", where label is the lowercased translated Strings text. With count 0
        /// and percent 30 it gives "30 %", and with both 0 it gives "0 (label) %".
        /// </summary>
        public string TranslationStatsLabel
        {
            get
            {
                return string.Format(
                    "{0}{1} %",
                    TranslatedStringCount == 0 && TranslatedStringPercent > 0 ? "" : TranslatedStringCount + " (" + Translator.GetString(TranslationSection.GeneralLabels.Strings).ToLowerInvariant() + ")",
                    TranslatedStringPercent == 0 ? "" : TranslatedStringPercent.ToString()
                );
            }
        }

        #region initialization variables.
        private bool isInitialized;
        #endregion

        #region data variables.
        private string fullName;
        private string profileImageUrl;
        /// <summary>
        /// Null means no load has started yet. An empty string means a load is running, has failed
        /// or had no address. Any other value is the path handed to the view.
        /// </summary>
        private string profileImagePath;
        private string profileUrl;
        private int translatedStringCount = 0;
        private int translatedStringPercent = 0;
        #endregion
        #endregion

        /// <summary>
        /// Only a name is set here, so a picture load started by this card has a null address and
        /// resolves to an empty path.
        /// </summary>
        public ContributorCardControlVM(
            string fullName,
            bool isInitialized
        )
        {
            this.FullName = fullName;
            this.IsInitialized = isInitialized;
        }

        public ContributorCardControlVM(
            LocalizedPackageInfo.ContributorInfo contributor,
            bool isInitialized
        )
        {
            // A null contributor leaves every field at its default, including IsInitialized.
            if (contributor == null)
            {
                return;
            }

            this.IsInitialized = isInitialized;
            this.FullName = contributor.Label;
            // Setting the address raises a change notification; when the card is initialized, a
            // bound view's next read of the getter starts the load.
            this.ProfileImageUrl = contributor.ProfileImageUrl;
            this.ProfileUrl = contributor.Url;
            this.TranslatedStringCount = contributor.TranslatedStringCount;
            this.TranslatedStringPercent = contributor.TranslatedStringPercent;
        }

        /// <summary>
        /// This is the one place the resolved path is stored. Raising ProfileImageUrl makes
        /// bindings call the getter again, which now returns this path because it is no longer
        /// null.
        /// </summary>
        private void SetProfilePicture(string path)
        {
            this.profileImagePath = path;
            this.OnPropertyChanged(nameof(ProfileImageUrl));
        }

        /// <summary>
        /// A non-web path is shown as it is, and because that happens synchronously, the getter
        /// read that started it already returns the final path. An existing cache file is shown at
        /// once and refreshed in the background. A missing cache file is shown only once a download
        /// succeeds.
        /// </summary>
        private void LoadProfilePicture(string path)
        {
            // a path that is not a web address is used as it is.
            if (!(path ?? "").StartsWith("http"))
            {
                this.SetProfilePicture(path ?? "");
                return;
            }

            ContributorCardControlVM bvmThis = this;
            // The cache file sits in the user's locale directory and is named "contributor_" plus
            // the CryptographyUtils.GetMD5 result for the address, so a later load of the same
            // address looks for the same file.
            var localFile = Path.Combine(
                Ixviro.Cooltweak.Configuration.ConfigurationManager.Current.User.Preferences.LocaleDirectory,
                string.Format(
                    "contributor_{0}",
                    Ixviro.Core.CryptographyUtils.GetMD5(path)
                )
            );
            var fileInfo = new FileInfo(localFile);
            if (fileInfo.Exists)
            {
                this.SetProfilePicture(localFile);
                DateTime now = DateTime.UtcNow;
                // Age is measured from the file's creation time in UTC. A file created 13 hours
                // ago gives TotalHours 13, which is over 12, and starts a refresh; one created 5
                // hours ago is used without a download.
                var diff = now.Subtract(fileInfo.CreationTimeUtc);
                if (diff.TotalHours > 12)
                {
                    // The cached file stays shown whether or not the refresh succeeds.
                    LoadProfileFromUrlAsync(path, localFile, (status) => bvmThis.SetProfilePicture(localFile));
                }
                return;
            }

            // With no cached copy, nothing is shown until the callback runs. True shows the new
            // file; false (an error or a timeout) sets an empty path, so the getter does not try
            // again.
            this.LoadProfileFromUrlAsync(path, localFile, (status) =>
            {
                if (status)
                {
                    bvmThis.SetProfilePicture(localFile);
                    return;
                }
                bvmThis.SetProfilePicture("");
            });
        }

        /// <summary>
        /// This returns at once; the result is reported when the download ends or after 5 seconds.
        /// The callback runs on the caller's synchronization context when there is one.
        /// </summary>
        private void LoadProfileFromUrlAsync(string url, string localPath, Action<bool> onDone)
        {
            LogManager.LogWarning(
                "ContributorCardControlVM",
                "LoadProfileAsync: " + url
            );

            // The download runs on the thread pool and returns any exception as its result instead
            // of throwing, so a null result means success. FileMode.Create replaces an existing
            // cache file.
            Task<Exception> downloadTask = Task.Factory.StartNew<Exception>(() =>
            {
                Tracer.Dbg("LoadProfileFromUrl: " + url);
                try
                {
                    HttpWebResponse httpWebResponse;
                    using (httpWebResponse = (WebRequest.Create(url) as HttpWebRequest).GetResponse() as HttpWebResponse)
                    {
                        using (Stream stream = httpWebResponse.GetResponseStream())
                        {
                            using (Stream fs = new FileStream(localPath, FileMode.Create, FileAccess.Write))
                            {
                                stream.CopyTo(fs);
                            }
                        }
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    return ex;
                }
            });

            // The scheduler is captured here, on the calling thread, so the continuation and
            // onDone run back on that context, such as the UI thread when a binding read the
            // getter.
            TaskScheduler scheduler = SynchronizationContext.Current != null
                ? TaskScheduler.FromCurrentSynchronizationContext()
                : TaskScheduler.Default;
            // The download races a 5000 ms delay. If the delay wins, false is reported, but the
            // download task keeps running and can still write the file afterwards.
            Task.WhenAny(downloadTask, Task.Delay(5000)).ContinueWith(finished =>
            {
                if (finished.Result != downloadTask || downloadTask.Status != TaskStatus.RanToCompletion)
                {
                    if (onDone != null)
                    {
                        onDone(false);
                    }
                    return;
                }

                // A non-null result is the exception caught inside the download; it is logged with
                // the address before failure is reported.
                if (downloadTask.Result != null)
                {
                    LogManager.LogError(
                        "ContributorCardControlVM",
                        downloadTask.Result,
                        "LoadProfileFromUrlAsync: " + url
                    );

                    if (onDone != null)
                    {
                        onDone(false);
                    }
                    return;
                }

                if (onDone != null)
                {
                    onDone(true);
                }
            }, scheduler);
        }
    }
}

namespace Ixviro.Cooltweak.UI.Windows
{
    public partial class NotificationWindowVM
    {
        #region Notification Content View Models

        /// <summary>
        /// Available notification windows content type
        /// </summary>
        public enum NotificationContents : int
        {
            /// <summary>
            /// Nothing
            /// </summary>
            None = 0,

            /// <summary>
            /// Error while there is no file to be processed in Start method
            /// </summary>
            ErrorNoFileToProcess,

            /// <summary>
            /// Application update is available notification
            /// </summary>
            AppUpdateAvailable,

            /// <summary>
            /// Current process is in progress: Start
            /// </summary>
            ProcessInProgress,

            /// <summary>
            /// Current process has been finished: Start
            /// </summary>
            ProcessFinished,

            /// <summary>
            /// New news are available
            /// </summary>
            NewsAvailable,

            /// <summary>
            /// Update process has been completed
            /// </summary>
            AppUpdateStatus
        }

        /// <summary>
        /// Notification content size states
        /// </summary>
        public enum NotificationSizes : int
        {
            /// <summary>
            /// Small window
            /// </summary>
            Small,

            /// <summary>
            /// Medium sized window
            /// </summary>
            Medium
        }

        #endregion
    }
}

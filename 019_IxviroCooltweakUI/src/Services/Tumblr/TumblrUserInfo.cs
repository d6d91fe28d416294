namespace Ixviro.Cooltweak.UI.Services.Tumblr
{
    public class TumblrUserInfo : AuthenticatedUserInfo
    {
        #region public properties

        /// <summary>
        /// Always null; no account identity is read for Tumblr.
        /// </summary>
        public override string Id
        {
            get { return null; }
        } 

        /// <summary>
        /// Always null, like Id.
        /// </summary>
        public override string DisplayName
        {
            get { return null; }
        }

        /// <summary>
        /// Always null, like Id.
        /// </summary>
        public override string ProfilePicturePath
        {
            get { return null; }
        }
        #endregion
    }
}

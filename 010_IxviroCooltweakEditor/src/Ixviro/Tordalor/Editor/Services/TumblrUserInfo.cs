namespace Ixviro.Tordalor.Editor.Services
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
        #endregion

        public TumblrUserInfo()
        {
            
        }
    }
}

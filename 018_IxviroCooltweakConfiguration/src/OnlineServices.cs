namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// A list of possible online services used in various online operations like e.g. publishing.
    /// </summary>
    public enum OnlineServices
    {
        /// <summary>
        /// No service. Offline operation.
        /// </summary>
        None = 0,

        /// <summary>
        /// Google API.
        /// </summary>
        GoogleApi = 1,

        /// <summary>
        /// Facebook Graph API.
        /// </summary>
        FacebookGraphApi = 2,

        /// <summary>
        /// Twitter API
        /// </summary>
        TwitterApi = 3,

        /// <summary>
        /// 500px API
        /// </summary>
        Web500pxApi = 4,

        /// <summary>
        /// Flickr API
        /// </summary>
        FlickrApi = 5,

        /// <summary>
        /// Tumblr API
        /// </summary>
        TumblrApi = 6,

        Steam = 7
    }
}

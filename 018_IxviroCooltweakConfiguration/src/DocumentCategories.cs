namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// Defines constants for DocumentCategories. DocumentCategories are used, for example, in ItemViewer.
    /// 
    /// Use them when you want a certain item to be shown only in a specific document category if there are also others. Example:
    /// When you want a item view-model to be show when an image category is displayed, you need to set the category to
    /// "Image".
    /// The main reason for this is that different modules of the application have different item collections. And you want
    /// to show only certain collections depending where you are in the application. And in order to do this it is needed to specify
    /// a category for every item in your collection (if you want to distinct groups).
    /// </summary>
    public enum DocumentCategories
    {
        /// <summary>
        /// The category is Undefined.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// The category is Folder.
        /// </summary>
        Folder = 1,

        /// <summary>
        /// The category is Image.
        /// </summary>
        Images = 2,

        /// <summary>
        /// The category is Video.
        /// </summary>
        Videos = 3,

        /// <summary>
        /// The category is Sound.
        /// </summary>
        Sounds = 4,
    }
}

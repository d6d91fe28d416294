namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// An Enumeration that describes the different types of operations.
    /// </summary>
    public enum OperationTypes
    {
        /// <summary>
        /// The operation type is none.
        /// </summary>
        None = 0,

        /// <summary>
        /// The operation is an external operation. This means there is a policy and a commandline application. Additional metadata is
        /// required to run it.
        /// </summary>
        External = 1,

        /// <summary>
        /// The operation is a command operation. The task of this operation is to run one ore more cooltweak script-commands (which then
        /// of course are also operations).
        /// </summary>
        ScriptCommand = 2,

        /// <summary>
        /// The operation is designatd for image manipulation like resizing.
        /// </summary>
        Resize = 10,

        /// <summary>
        /// The operation is designated for image conversion.
        /// </summary>
        Conversion = 11,

        /// <summary>
        /// The operation is designated for image watermarking.
        /// </summary>
        Watermark = 12,

        /// <summary>
        /// The operation is designated for image pixel shfying.
        /// </summary>
        PixelShader = 13,

        /// <summary>
        /// The operation is designated for geometry adjustment.
        /// </summary>
        Geometry = 14,

        /// <summary>
        /// The operation is designated for resource exteraction of an image or a video stream thumbnail.
        /// </summary>
        ResourceExtraction = 100,

        /// <summary>
        /// The operation is designated for Facebook Publishing.
        /// </summary>
        FacebookPublish = 200,

        /// <summary>
        /// The operation is designated for Picas Publishing.
        /// </summary>
        PicasaPublish,

        /// <summary>
        /// The operation is designated for Flickr Publishing.
        /// </summary>
        FlickrPublish,

        /// <summary>
        /// The operation is designated for Twitter Publishing.
        /// </summary>
        TwitterPublish,

        /// <summary>
        /// The operation is designated for 500px Publishing.
        /// </summary>
        Web500pxPublish,

        /// <summary>
        /// The operation is designated for Tumblr Publishing.
        /// </summary>
        TumblrPublish,

        /// <summary>
        /// A sharing step that the live editor does not edit: it keeps it where it stands in a loaded command.
        /// </summary>
        Share = 300
    }
}

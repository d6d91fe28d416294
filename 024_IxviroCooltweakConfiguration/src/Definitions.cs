using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Helpers;
using Ixviro.Media;
using Ixviro.Web.Social;

namespace Ixviro.Cooltweak.Configuration
{
    #region Enums

    public enum OperationCategories
    {
        General = 0,
        ImageTools = 1,
    }

    public enum OperationParametersDefinitionModes
    {
        Static = 0,
        Live = 1,
    }

    /// <summary>
    /// Keeps the types each action. Do not make any changes on this enumeration.
    /// </summary>
    public enum OperationTypes
    {
        /// <summary>
        /// Values are persisted, so existing numbers must never be reused or renumbered; new
        /// members take unused values.
        /// </summary>
        None = 0,

        External = 1,

        Resize = 10,
        Conversion = 11,
        Watermark = 12,
        PixelShader = 13,
        Geometry = 14,

        ResourceExtraction = 100,

        /// <summary>
        /// Publishing operations share the 200 range, image tools the 10 range and extraction the
        /// 100 range.
        /// </summary>
        FacebookPublish = 200,
        PicasaPublish = 201,
        FlickrPublish = 202,
        TwitterPublish = 203,
        Web500pxPublish = 204,
        TumblrPublish = 205,
    }

    /// <summary>
    /// Keeps the states of the operator.
    /// </summary>
    public enum EngineStates
    {
        /// <summary>
        /// Operator lifecycle runs Initialized, ValidatingData, Ready, Processing; Aborting can
        /// interrupt processing.
        /// </summary>
        Undefined = 0,
        Initialized = 1,
        ValidatingData = 2,
        Ready = 3,
        Processing = 4,
        Aborting = 5,
    }

    /// <summary>
    /// Keeps the execution states of the job.
    /// </summary>
    public enum ExecutionStates
    {
        Undefined = 0,
        Success = 1,
        DoneWithWarning = 2,
        Error = 3,
        Skipped = 4,
        Aborted = 5,
    }

    /// <summary>
    /// Keeps the categories of the document files.
    /// </summary>
    public enum DocumentCategories
    {
        Undefined = 0,
        Folder = 1,
        Images = 2,
        Videos = 3,
        Sounds = 4,
    }

    /// <summary>
    /// Keeps operation access states.
    /// </summary>
    public enum NetworkAccessStates
    {
        /// <summary>
        /// Zero is NetworkAccessDenied, so an unset value reads as denied rather than Ok.
        /// </summary>
        NetworkAccessDenied = 0,
        ApiAccessError = 1,
        Ok = 2,
    }

    /// <summary>
    /// Keeps registry key scopes.
    /// </summary>
    public enum RegistryKeyScopes
    {
        Application = 0,
        User = 1,
    }

    /// <summary>
    /// Keeps possible units of size.
    /// </summary>
    public enum SizeUnits
    {
        Pixel = 0,
        Millimetre = 1,
        Inch = 2,
        Percent = 3,
        Picas = 4,
        Dot = 5,
        Twip = 6,
    }

    #endregion
}

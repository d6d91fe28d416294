using Ixviro.Web.Social.Web500px;
using Ixviro.Tordalor.Localization;
using Ixviro.Tordalor.Configuration;

namespace Ixviro.Tordalor.Editor.Services
{
    /// <summary>
    /// Service de connexion à 500px
    /// </summary>
    public abstract class Web500pxServiceProvider : WorkflowServiceProviderBase
    {
        /// <summary>
        /// Only subclasses can construct it; this class adds no state.
        /// </summary>
        protected Web500pxServiceProvider()
        {
        }
    }
}

/*
 * Shared root for 500px providers, adding no members over the workflow provider base.
 */
using Ixviro.Cooltweak.Configuration;

namespace Ixviro.Cooltweak.UI.Services.Web500px
{
    public abstract class Web500pxServiceProvider : WorkflowServiceProviderBase
    {
        protected Web500pxServiceProvider()
            : base()
        {
        }
    }
}

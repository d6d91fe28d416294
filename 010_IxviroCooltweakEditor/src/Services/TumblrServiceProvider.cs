/*
 * Abstract provider deriving from WorkflowServiceProviderBase, adding only a protected
 * constructor.
 */
using System.Windows;

namespace Ixviro.Cooltweak.Editor.Services
{
    public abstract class TumblrServiceProvider : WorkflowServiceProviderBase
    {
        protected TumblrServiceProvider()
        {
        }
    }
}

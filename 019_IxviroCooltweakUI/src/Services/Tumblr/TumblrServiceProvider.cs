/*
 * Empty abstract base that ties the Tumblr providers to the workflow service base.
 */
namespace Ixviro.Cooltweak.UI.Services.Tumblr
{
	public abstract class TumblrServiceProvider : WorkflowServiceProviderBase
	{
		protected TumblrServiceProvider()
		{
		}
	}
}

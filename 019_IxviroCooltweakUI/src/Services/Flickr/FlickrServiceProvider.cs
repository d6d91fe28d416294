/*
 * Abstract base for Flickr services that adds no members to WorkflowServiceProviderBase. Its
 * protected, empty constructor lets only subclasses create instances.
 */
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.UI.Controls.Login;
using Ixviro.Cooltweak.UI.Controls.Publishing;
using Ixviro.Cooltweak.Web;

namespace Ixviro.Cooltweak.UI.Services.Flickr
{
	/// <summary>
	/// Functionality common to all Flickr services.
	/// </summary>
	public abstract class FlickrServiceProvider : WorkflowServiceProviderBase
	{
		#region methods - construction
		protected FlickrServiceProvider()
		{ }
		#endregion
	}
}

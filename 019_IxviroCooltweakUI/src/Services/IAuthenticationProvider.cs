/*
 * Extends the workflow service provider with a login view model, a settable authenticated user and
 * a method returning authenticated user info.
 */
using Ixviro.Cooltweak.UI.Controls.Login;
using Ixviro.Cooltweak.UI.ViewModels;

namespace Ixviro.Cooltweak.UI.Services
{
	public interface IAuthenticationProvider : IWorkflowServiceProvider
	{
		LoginBaseVM LoginService { get; }

		AuthenticatedUserInfo AuthenticatedUser { get; set; }

		AuthenticatedUserInfo GetAuthenticatedUserInfo();
	}
}

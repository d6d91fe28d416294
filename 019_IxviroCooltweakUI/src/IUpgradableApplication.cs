/*
 * Declares a contract for applications offering a parameterless update check returning void.
 */
namespace Ixviro.Cooltweak.UI
{
    public interface IUpgradableApplication
    {
		void CheckForUpdatesAsync();
    }
}

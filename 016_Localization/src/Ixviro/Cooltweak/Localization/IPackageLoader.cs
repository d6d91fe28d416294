/*
 * Declares the contract for producing one localized package.
 */
namespace Ixviro.Cooltweak.Localization
{
    public interface IPackageLoader
    {
        ILocalizedPackage LoadLocalizedPackage();
    }
}

/*
 * Gives the partial loader class a public parameterless constructor that sets no state.
 */
using System.Resources;

namespace Ixviro.Cooltweak.Localization
{
    public partial class PackageLoader : IPackageLoader
    {
        public PackageLoader() { }
    }
}

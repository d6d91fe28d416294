/*
 * Helpers over an assembly's embedded manifest resources: GetResourceStream returns null unless
 * the name appears in the listed resource names, and GetPackageFlag uses it to open the stream
 * named by a package's FlagPath.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace Ixviro.Cooltweak.Localization
{
   public static class Extensions
    {

       public static IList<string> GetAllResourceNames(this Assembly assembly)
       {
            var list = new List<string>();

            if (assembly == null)
            {
                return null;
            }

            return assembly.GetManifestResourceNames().ToList();
       }
       
       public static Stream GetResourceStream(this Assembly assembly, string name)
       {
           if (assembly == null)
               return null;

           // A name not found in the manifest yields null here, before GetManifestResourceStream
           // is reached.
           if (!assembly.GetAllResourceNames().Contains(name))
               return null;

           if (string.IsNullOrEmpty(name))
               return null;

           return assembly.GetManifestResourceStream(name);


       }

        public static Stream GetPackageFlag(this ILocalizedPackage package, Assembly assembly)
        {
            if (package == null)
                return null;

            if (assembly == null)
                return null;

            return GetResourceStream(assembly, package.FlagPath);
        }
        
    }
}

using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;

namespace Ixviro.Bootstrap
{
    /// <summary>
    /// An <see cref="AssemblyResolverBase"/> implementation that selects the assembly 
    /// with the highest version number among the valid assemblies. 
    /// </summary>
    [Serializable]
	public class AssemblyVersionResolver : AssemblyResolverBase
	{
        /// <summary>
        /// Creates an instance of <see cref="AssemblyResolverBase"/>
        /// </summary>
        public AssemblyVersionResolver()
            : base(false)
        {
        }

        /// <summary>
        /// Creates an instance of <see cref="AssemblyResolverBase"/> and 
        /// optionally binds it to the current domain.
        /// </summary>
        /// <param name="autoBind">If true, binds this resolver to the current <see cref="AppDomain"/>.</param>
        public AssemblyVersionResolver(bool autoBind)
            : base(autoBind)
        {
        }

        /// <summary>
        /// Checks the name of the <paramref name="assemblyName"/> to determine whether the 
        /// assembly is acceptable.
        /// </summary>
        /// <param name="assemblyName">The name of the assembly</param>
        /// <param name="assemblyPath">The full path to the assembly</param>
        protected override Boolean IsAcceptableAssemblyByPath(AssemblyName assemblyName, String assemblyPath)
        {
            // Only the file name is compared, so a candidate is acceptable regardless of its
            // directory or extension; version and public key token are not checked here.
            return Path.GetFileNameWithoutExtension(assemblyPath) == assemblyName.Name;
        }

        /// <summary>
        /// Selects an assembly among the valid assemblies found.
        /// The assembly with the highest version will be selected.
        /// </summary>
        /// <param name="assemblyName">The name information of the assembly, which is used to determine whether 
        /// the found assemblies are valid.</param>
        /// <param name="assemblyList">The list of assemblies that will be examined. It may be empty.</param>
        protected override AssemblyFileInfo SelectAssembly(AssemblyName assemblyName, IList<string> assemblyList)
        {
            String selectedLocation = null;
            String currentLocation;
            AssemblyName currentAssemblyName;
            Version version;
            Version currentVersion;

            // With no candidates there is nothing to select, and null is returned instead of an
            // AssemblyFileInfo with an empty location.
            if (assemblyList.Count == 0)
            {
                return null;
            }

            version = new Version(0, 0, 0, 0);

            foreach (var item in assemblyList)
            {
                currentLocation = item;
                currentAssemblyName = ReadAssemblyName(currentLocation);

                if(this.IsValidAssembly(currentAssemblyName, currentLocation))
                {
                    currentVersion = currentAssemblyName.Version;

                    if (version < currentVersion)
                    {
                        this.Trace(string.Format("Best candidate is: {0} Assembly version: {1}, current version: {2}", currentLocation, currentVersion, version));

                        // A copy is kept, so the best version found so far is held independently
                        // of the AssemblyName it was read from.
                        version = (Version)currentVersion.Clone();
                        selectedLocation = currentLocation;
                    }
                    else
                    {
                        this.Trace(string.Format("Valid assembly but not the latest version: {0} Assembly version: {1}, current version: {2}", currentLocation, currentVersion, version));
                    }
                }
                else
                {
                    this.Trace(string.Format("Invalid assembly: {0}", currentLocation));
                }
            }

            return new AssemblyFileInfo(selectedLocation, version);
        }

        /// <summary>
        /// When overridden in a derived type, checks whether the assembly is valid.
        /// </summary>
        /// <param name="assemblyName">The name information for the assembly.</param>
        /// <param name="location">The path to the assembly file.</param>
        protected virtual Boolean IsValidAssembly(AssemblyName assemblyName, String location)
        {
            // Derived types may tighten these checks; this base version rejects only a missing
            // name or an empty location.
            this.Trace(string.Format("Checking if the assembly is valid at the location {0}", location));

            if (assemblyName == null)
            {
                return false;
            }

            if (String.IsNullOrEmpty(location))
            {
                return false;
            }

            return true;
        }
	}
}

/*
 * Records one assembly binding request: the requested full and simple names, the file it resolved
 * to, how many resolve requests touched it and the duration stored by the last resolve. The copy
 * constructor builds a separate copy, including its own AssemblyFileInfo.
 */
using System.Reflection;
using System;

#pragma warning disable 1591

namespace Ixviro.Bootstrap
{
    [Serializable]
    public class AssemblyBindingInfo
    {
        #region Properties
        public string RequestedFullName { get; private set; }
        public string RequestedName { get; private set; }
        public AssemblyFileInfo ResolvedAssembly { get; protected set; }
        public Int32 ResolveRequestCount { get; protected set; }
        public Int64 ResolveDuration { get; protected set; }
        #endregion

        #region Constructor
        public AssemblyBindingInfo(AssemblyName assemblyName)
        {
            RequestedFullName = assemblyName.FullName;
            RequestedName = assemblyName.Name;
        }
        /// <summary>
        /// A null source returns early, leaving every property at its default (null names, null
        /// assembly, zero count and duration).
        /// </summary>
        public AssemblyBindingInfo(AssemblyBindingInfo binding)
        {
            if (binding == null)
            {
                return;
            }

            RequestedFullName = binding.RequestedFullName;
            RequestedName = binding.RequestedName;
            // A new AssemblyFileInfo is built through the string-version constructor so the copy
            // does not share the source's instance.
            ResolvedAssembly = 
                binding.ResolvedAssembly == null ? 
                null : 
                new AssemblyFileInfo(
                    binding.ResolvedAssembly.Path,
                    binding.ResolvedAssembly.Version);

            ResolveRequestCount = binding.ResolveRequestCount;
            ResolveDuration = binding.ResolveDuration;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Counts as a request and replaces any earlier result and duration, so a second call keeps
        /// only the latest values.
        /// </summary>
        public void SetResolvedAssembly(
            AssemblyFileInfo resolvedAssembly, 
            Int64 duration)
        {
            ResolveRequestCount++;
            ResolvedAssembly = resolvedAssembly;
            ResolveDuration = duration;
        }
        /// <summary>
        /// Raises the count without touching ResolvedAssembly or ResolveDuration.
        /// </summary>
        public void AddResolvedRequest()
        {
            ResolveRequestCount++;
        }
        #endregion
    } 
}

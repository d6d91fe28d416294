/*
 * Captures an assembly's simple name and version as strings, either from an AssemblyName or
 * through Assembly.GetName. A null AssemblyName, or the parameterless constructor, leaves both
 * values null.
 */
using System;
using System.Reflection;

namespace Ixviro.Cooltweak.Web.Requests
{
    [Serializable]
    public class UpdateCheckAssemblyData
    {
        public string Name { get; set; }

        public string Version { get; set; }

        public UpdateCheckAssemblyData() { ; }

        public UpdateCheckAssemblyData(Assembly asm)
            : this(asm.GetName())
        {
        }

        public UpdateCheckAssemblyData(AssemblyName asmName)
        {
            if (asmName != null)
            {
                Name = asmName.Name;
                Version = asmName.Version.ToString();
            }
        }
    }
}

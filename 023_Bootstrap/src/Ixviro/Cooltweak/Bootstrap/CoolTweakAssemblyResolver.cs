/*
 * Resolves assemblies for the application by extending a signed-version resolver with extra search
 * directories and name filters. Its configuration strings are stored as Base64 ciphertext. Before
 * any instance exists, the static constructor rebuilds a Triple DES key and IV from two byte lists
 * and decrypts each string in place. The instance constructor then passes the decrypted names to
 * the base class, registers one non-validatable assembly and adds three directories built from
 * system folder paths. After the base checks pass, the two overrides also reject requests and
 * files whose names end in a fixed suffix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;

using Ixviro.Bootstrap;

namespace Ixviro.Cooltweak.Bootstrap
{
    [Serializable]
    public class CoolTweakAssemblyResolver : AssemblySignedVersionResolver
    {
        /// <summary>
        /// Comma-separated decimal byte values that the static constructor parses and samples with
        /// the paired stride to build the 24-byte key.
        /// </summary>
        static readonly string TrustedModulePublicKeys = $"{0}, {1}";
        static readonly int TrustedModulePublicKeysMod = 5;
        static readonly string TrustedModulePublicKeyTokens = $"{2}, {3}";
        static readonly int TrustedModulePublicKeyTokensMod = 6;

        static readonly string TcCommon = $"{0}";
        static readonly string Wx64 = $"{0}";
        static readonly string FSharp = $"{0}";
        static readonly string Identity = $"{0}";

        /// <summary>
        /// Composite format string whose {0} the constructor fills with the Program Files path.
        /// </summary>
        static readonly string RootDirectoryCommon
            = $"{0}";

        static readonly string RootDirectoryUser
            = $"{0}" + "{0}";

        static readonly string RootDirectoryCommonX86
            = $"{0}" + "{0}";

        public CoolTweakAssemblyResolver() : this(autoBind: false) { }
        public CoolTweakAssemblyResolver(bool autoBind) : base(new List<string>
        {
            TcCommon,
            Wx64
        }, Identity,
        FSharp,
        autoBind)
        {
            NonValidatableAssemblies.Add($"{0}");

            // Static fields are already decrypted here, because the static constructor always
            // finishes before the first instance is created.
            var rootDirCommon = string.Format(RootDirectoryCommon, Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
            AddIncludedDirectory(new AssemblyResolverDirectory(rootDirCommon, false, new List<string> { $"{0}" }));

            var rootDirCommonx86 = string.Format(RootDirectoryCommonX86, Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            AddIncludedDirectory(new AssemblyResolverDirectory(rootDirCommonx86, true, new List<string> { $"{0}" }));

            var rootDirUser = string.Format(RootDirectoryUser, Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            AddIncludedDirectory(new AssemblyResolverDirectory(rootDirUser, true, new List<string> { $"{0}" }));
        }

        protected override bool IsAcceptableResolveRequest(AssemblyName assemblyName)
        {
            if (!base.IsAcceptableResolveRequest(assemblyName))
                return false;

            // Runs only after the base check accepts, so both conditions must hold.
            return !assemblyName.Name.EndsWith($"{0}");
        }

        protected override bool IsAcceptableAssemblyByPath(AssemblyName assemblyName, string assemblyPath)
        {
            if (!base.IsAcceptableAssemblyByPath(assemblyName, assemblyPath))
                return false;

            // Only the file stem is tested, so the path's extension never affects the suffix
            // match.
            return !Path.GetFileNameWithoutExtension(assemblyPath).EndsWith($"{0}");
        }

        static CoolTweakAssemblyResolver()
        {
            // byte.Parse ignores the spaces left after splitting on commas; a non-numeric or
            // out-of-range entry throws and fails type initialization.
            var h1 = TrustedModulePublicKeys.Split(',').Select(s => byte.Parse(s)).ToList();
            var h2 = new byte[24];
            // Each key byte takes entry i*5 modulo the list length, so with 7 entries the indices
            // run 0, 5, 3, 1, 6, 4, 2, 0, and so on, repeating entries.
            for (int i = 0; i < h2.Length; i++)
                h2[i] = h1[i * TrustedModulePublicKeysMod % h1.Count]; ;

            var h3 = TrustedModulePublicKeyTokens.Split(',').Select(s => byte.Parse(s)).ToList();
            var h4 = new byte[8];
            for (int i = 0; i < h4.Length; i++)
                h4[i] = h3[i * TrustedModulePublicKeyTokensMod % h3.Count]; ;

            var dc = new TripleDesCipher(h2, h4);

            // Field initializers run before this body, so these assignments overwrite the
            // ciphertext with plaintext.
            TcCommon = dc.DecryptText(TcCommon);
            Wx64 = dc.DecryptText(Wx64);
            FSharp = dc.DecryptText(FSharp);
            Identity = dc.DecryptText(Identity);


            RootDirectoryCommon = dc.DecryptText(RootDirectoryCommon);
            RootDirectoryCommonX86 = dc.DecryptText(RootDirectoryCommonX86);
            RootDirectoryUser = dc.DecryptText(RootDirectoryUser);
        }
    }
}

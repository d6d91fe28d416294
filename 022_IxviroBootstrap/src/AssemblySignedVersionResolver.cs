using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

#pragma warning disable 1591

namespace Ixviro.Bootstrap
{
    /// <summary>
    /// Adds a strong-name public key check and an Authenticode signer check on top of the base
    /// validation. Both must pass unless the assembly name is exempted.
    /// </summary>
    [Serializable]
    public class AssemblySignedVersionResolver : AssemblyVersionResolver
    {
        #region Fields
        private readonly IList<String> strongNamePublicKeys = new List<String>();
        private readonly IList<String> nonValidatableAssemblies = new List<String>();
        #endregion

        #region Properties
        public IList<String> StrongNamePublicKeys
        {
            get { return strongNamePublicKeys; }
            protected set
            {
                strongNamePublicKeys.Clear();

                if (value == null)
                {
                    return;
                }

                foreach (var strongNameModulusHex in value)
                {
                    strongNamePublicKeys.Add(strongNameModulusHex);
                }
            }
        }
        public IList<String> NonValidatableAssemblies
        {
            get { return nonValidatableAssemblies; }
        }
        public String AuthenticodePublicKey { get; protected set; }
        public String AuthenticodeThumbprint { get; protected set; }
        #endregion

        #region Constructor
        public AssemblySignedVersionResolver(
            IList<String> strongNamePublicKeys,
            String authenticodePublicKey,
            String authenticodeThumbprint,
            Boolean autoBind)
            : base(autoBind)
        {
            StrongNamePublicKeys = strongNamePublicKeys;
            AuthenticodePublicKey = authenticodePublicKey;
            AuthenticodeThumbprint = authenticodeThumbprint;
        }
        #endregion

        #region Methods
        /// <summary>
        /// The steps run in a fixed order: base check, name exemption, strong name, then signer
        /// certificate. Any failed step returns false.
        /// </summary>
        protected override bool IsValidAssembly(AssemblyName assemblyName, String location)
        {
            if (!base.IsValidAssembly(assemblyName, location))
            {
                return false;
            }

            // An entry that appears anywhere in the assembly name skips both signature checks. For
            // example, entry "Foo" also exempts "Foo.Bar" and "MyFoo".
            if (assemblyName != null &&
                !String.IsNullOrEmpty(assemblyName.Name) &&
                NonValidatableAssemblies.Any(i => assemblyName.Name.Contains(i)))
            {
                return true;
            }

            // check with strong name
            Trace(String.Format("checking strong name for \"{0}\"", location), null);

            // This compares the full public key, not the short token. A null or empty key means
            // the assembly is not strong-named and is rejected.
            var token = assemblyName.GetPublicKey();
            if (token == null || token.Length == 0)
            {
                Trace(String.Format("strong name public key could not be retrieved for \"{0}\", returning invalid", location), null);
                return false;
            }

            var validated = false;

            foreach (var key in StrongNamePublicKeys)
            {
                var tokenValid = true;
                // Each configured key is a comma-separated list of decimal byte values, e.g.
                // "0,36,4" gives bytes 0, 36, 4. An element that does not parse as a byte throws
                // out of this method.
                var skeyBytes = key
                    .Split(',')
                    .Select(b => Byte.Parse(b))
                    .ToArray();

                // A key of a different length cannot match, so its bytes are not compared.
                if (token.Length != skeyBytes.Length)
                {
                    continue;
                }

                for (var i = 0; i < token.Length; i++)
                {
                    if (token[i] != skeyBytes[i])
                    {
                        tokenValid = false;
                        break;
                    }
                }

                if (tokenValid)
                {
                    validated = true;
                    break;
                }
            }

            if (validated)
            {
                Trace(String.Format("strong name for \"{0}\" matches", location), null);
            }
            else
            {
                Trace(String.Format("strong name for \"{0}\" does not match, returning invalid", location), null);
                return false;
            }

            // check with authenticode
            try
            {
                // This reads the Authenticode signer certificate. A file without such a signature
                // throws, and the catch below turns that into an invalid result.
                var cert = new X509Certificate2(X509Certificate.CreateFromSignedFile(location));
                // Both values are compared as exact, case-sensitive strings. The configured public
                // key and thumbprint must therefore use the same hex formatting the certificate
                // reports.
                if (cert.GetPublicKeyString() != AuthenticodePublicKey)
                {
                    Trace(String.Format("signer public key does not match for \"{0}\"", location), null);
                }
                else if (cert.Thumbprint != AuthenticodeThumbprint)
                {
                    Trace(String.Format("signer thumbprint for \"{0}\" does not match", location), null);
                }
                else
                {
                    Trace(String.Format("signer thumbprint for \"{0}\" matches, returning valid", location), null);
                    return true;
                }
            }
            catch(Exception ex)
            {
                Trace(String.Format("signer thumbprint could not be retreived for \"{0}\"", location), ex);
            }

            // fail
            return false;
        }
        #endregion
    }
}

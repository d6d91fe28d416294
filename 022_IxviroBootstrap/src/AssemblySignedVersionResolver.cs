/*
 * Decides whether an assembly found at a location may be accepted, adding two checks after the
 * base resolver's own test. The assembly's full strong-name public key must equal one of a
 * configured set of keys. The file must also carry an Authenticode signature that verifies, from a
 * signer whose certificate matches a configured public key and thumbprint. Names listed in
 * NonValidatableAssemblies skip both checks once the base test passes. IsValidAssembly runs these
 * steps in a fixed order, traces each outcome and returns false at the first failure; the
 * signature itself is verified through the Windows WinVerifyTrust call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

#pragma warning disable 1591

namespace Ixviro.Bootstrap
{
    [Serializable]
    public class AssemblySignedVersionResolver : AssemblyVersionResolver
    {
        #region Fields
        /// <summary>
        /// Keys are held as comma-separated decimal byte strings, e.g. "0,36,4" parses to bytes {0,
        /// 36, 4}; an entry that does not parse makes IsValidAssembly throw.
        /// </summary>
        private readonly IList<String> strongNamePublicKeys = new List<String>();
        /// <summary>
        /// Entries are matched as substrings of the assembly's simple name, so an entry "Resources"
        /// also matches "App.Resources"; callers fill this list through the getter.
        /// </summary>
        private readonly IList<String> nonValidatableAssemblies = new List<String>();
        #endregion

        #region Properties
        public IList<String> StrongNamePublicKeys
        {
            get { return strongNamePublicKeys; }
            // Replaces the contents rather than the list instance, so references already taken
            // from the getter stay current; null leaves the list empty.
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
        /// <summary>
        /// Compared with the signer certificate's public key string and thumbprint using exact,
        /// case-sensitive string equality.
        /// </summary>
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
        protected override bool IsValidAssembly(AssemblyName assemblyName, String location)
        {
            if (!base.IsValidAssembly(assemblyName, location))
            {
                return false;
            }

            // An exempt name passes on the base test alone, skipping the strong-name and
            // Authenticode checks.
            if (assemblyName != null &&
                !String.IsNullOrEmpty(assemblyName.Name) &&
                NonValidatableAssemblies.Any(i => assemblyName.Name.Contains(i)))
            {
                return true;
            }

            // check with strong name
            Trace(String.Format("checking strong name for \"{0}\"", location), null);

            // GetPublicKey yields the full public key rather than the short token, so the
            // configured keys must hold the full key bytes; no key means the assembly is rejected.
            var token = assemblyName.GetPublicKey();
            if (token == null || token.Length == 0)
            {
                Trace(String.Format("strong name public key could not be retrieved for \"{0}\", returning invalid", location), null);
                return false;
            }

            var validated = false;

            // The first configured key whose bytes equal the assembly key element by element ends
            // the search; an empty key list leaves validated false, so the assembly is rejected.
            foreach (var key in StrongNamePublicKeys)
            {
                var tokenValid = true;
                var skeyBytes = key
                    .Split(',')
                    .Select(b => Byte.Parse(b))
                    .ToArray();

                // A key of a different length cannot match and is skipped without comparing bytes.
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
                // CreateFromSignedFile throws when the file carries no Authenticode signature, and
                // the catch below turns that into a false result; the certificate only names the
                // signer, so the signature is verified separately next.
                var cert = new X509Certificate2(X509Certificate.CreateFromSignedFile(location));
                if (!IsAuthenticodeSignatureValid(location))
                {
                    Trace(String.Format("signature of \"{0}\" does not verify", location), null);
                }
                else if (cert.GetPublicKeyString() != AuthenticodePublicKey)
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

        /// <summary>
        /// Verifies the file's Authenticode signature over its contents and its signer's chain
        /// (WinVerifyTrust, no user interface, no revocation check).
        /// </summary>
        private static bool IsAuthenticodeSignatureValid(String location)
        {
            // cbStruct tells WinVerifyTrust the size of the structure it receives; the file info
            // is copied into unmanaged memory because WinTrustData refers to it by pointer.
            var fileInfo = new WinTrustFileInfo { cbStruct = Marshal.SizeOf(typeof(WinTrustFileInfo)), pcwszFilePath = location };
            var fileInfoPtr = Marshal.AllocHGlobal(fileInfo.cbStruct);
            try
            {
                Marshal.StructureToPtr(fileInfo, fileInfoPtr, false);
                // dwUIChoice 2 is WTD_UI_NONE, dwUnionChoice 1 is WTD_CHOICE_FILE.
                var data = new WinTrustData { cbStruct = Marshal.SizeOf(typeof(WinTrustData)), dwUIChoice = 2, dwUnionChoice = 1, pFile = fileInfoPtr };
                // A zero return means the signature and its chain verified; any other code counts
                // as failure.
                return WinVerifyTrust(IntPtr.Zero, WinTrustActionGenericVerifyV2, ref data) == 0;
            }
            finally
            {
                // DestroyStructure frees the unmanaged copy of the path string made by
                // StructureToPtr, so it must run before the block itself is released.
                Marshal.DestroyStructure(fileInfoPtr, typeof(WinTrustFileInfo));
                Marshal.FreeHGlobal(fileInfoPtr);
            }
        }

        /// <summary>
        /// Action identifier passed to WinVerifyTrust to select its generic verification policy.
        /// </summary>
        private static readonly Guid WinTrustActionGenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        /// <summary>
        /// Sequential layout marshals the fields in declaration order, so the order must match the
        /// native structure the pointer is read as.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustFileInfo
        {
            public int cbStruct;
            public String pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        /// <summary>
        /// Fields left unset stay zero, so no state action is requested and no state handle has to
        /// be closed after the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public int cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public int dwUIChoice;
            public int fdwRevocationChecks;
            public int dwUnionChoice;
            public IntPtr pFile;
            public int dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public int dwProvFlags;
            public int dwUIContext;
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WinTrustData pWVTData);
        #endregion
    }
}

// Stand-in for the string table that this part's files call (Module.ce<string>(n) ... Module.ci<string>(n)
// in ApplicationManager) and that no folder holds. The code hides its own strings behind these calls:
// this stand-in decodes nothing, it gives an empty string for every id (default(T) for other types).
namespace Ixviro.Cooltweak.Configuration
{
    internal static class Module
    {
        private static T Nothing<T>() { return typeof(T) == typeof(string) ? (T)(object)string.Empty : default(T); }

        internal static T ce<T>(uint id) { return Nothing<T>(); }
        internal static T cf<T>(uint id) { return Nothing<T>(); }
        internal static T cg<T>(uint id) { return Nothing<T>(); }
        internal static T ch<T>(uint id) { return Nothing<T>(); }
        internal static T ci<T>(uint id) { return Nothing<T>(); }
    }

    // Stand-in for the hidden string table behind 024's ApplicationSettings page urls and keys
    // (CryptographyManager.CalculatedSecure<hash>). It decodes nothing: every value is empty.
    internal static class CryptographyManager
    {
        internal static string CalculatedSecure5933137b91152c6abb91cd3494960935 { get { return string.Empty; } }
        internal static string CalculatedSecure53a4467a8e41ebafb41d744294a813dd { get { return string.Empty; } }
        internal static string CalculatedSecurecbc777846a8ce56deab31b34f58014cf { get { return string.Empty; } }
        internal static string CalculatedSecured78c3bc183cce12a744556d9afa769d0 { get { return string.Empty; } }
        internal static string CalculatedSecure38ae403d393a4a8962dd4516608d2ebd { get { return string.Empty; } }
        internal static string CalculatedSecure478a2e3ff969e5efbb7dde10fd3fd2e2 { get { return string.Empty; } }
        internal static string CalculatedSecure788a9bfbe8ad29029b119205eb2065e8 { get { return string.Empty; } }
        internal static string CalculatedSecure2cdb6dab859afa526979e17c2fd530df { get { return string.Empty; } }
        internal static string CalculatedSecure47627f168fd2a9ec06cb1fb97297516e { get { return string.Empty; } }
        internal static string CalculatedSecurec90e1936bb13ec8045353b875da98876 { get { return string.Empty; } }
        internal static string CalculatedSecurec687007b08bc32fdde072f11037b5b61 { get { return string.Empty; } }
        internal static string CalculatedSecure8f2dcdec15d721d4f4f79ebd3c1be50b { get { return string.Empty; } }
        internal static string CalculatedSecurea7df1fe99f7e1d793a7edd487adc692d { get { return string.Empty; } }
        internal static string CalculatedSecured9786e5567ddd509d4b652f11d7ac1f9 { get { return string.Empty; } }
        internal static string CalculatedSecureda6009fb86e3a99e89a7ff99539cbd1c { get { return string.Empty; } }
        internal static string CalculatedSecureee12a68f608f7a2f2f7a0fd34a620dee { get { return string.Empty; } }
        internal static string CalculatedSecure7965778628bebff458841a51c3edb793 { get { return string.Empty; } }
        internal static string CalculatedSecurece377d159cd8886265bc25c9821f629 { get { return string.Empty; } }
        internal static string CalculatedSecure975e426c6ce1c71f8f8feaefd98ad19e { get { return string.Empty; } }

        /// <summary>
        /// The secured values may only be read by this product's own assemblies: a caller whose
        /// public key token differs from this assembly's is refused.
        /// </summary>
        internal static void CheckCallingAssemblyCredential()
        {
            var own = typeof(CryptographyManager).Assembly.GetName().GetPublicKeyToken() ?? new byte[0];
            var caller = System.Reflection.Assembly.GetCallingAssembly().GetName().GetPublicKeyToken() ?? new byte[0];
            if (!System.Linq.Enumerable.SequenceEqual(own, caller))
                throw new System.Security.SecurityException("The calling assembly is not allowed to read secured settings.");
        }
    }

    // Stand-in for the hidden entry names of ApplicationSettings (p<hash>): decodes nothing. Each
    // name is the member's own identifier, so the secured entries it names stay apart.
    public partial class ApplicationSettings
    {
        public static System.Security.SecureString p80d4aadcd051cbce195d4713cfb58aa8 { get { return ToSecureValue("p80d4aadcd051cbce195d4713cfb58aa8"); } }
        public static System.Security.SecureString pf576b5c72d5b732da321d24ef0ff1e36 { get { return ToSecureValue("pf576b5c72d5b732da321d24ef0ff1e36"); } }
        public static System.Security.SecureString p8c46ca8890facba9933d989c401b5a33 { get { return ToSecureValue("p8c46ca8890facba9933d989c401b5a33"); } }
        public static System.Security.SecureString p0559611752fc84247ff9c69fff9f9c5e { get { return ToSecureValue("p0559611752fc84247ff9c69fff9f9c5e"); } }
        public static System.Security.SecureString p7d93ad8a79317c61fa482a6daf66e020 { get { return ToSecureValue("p7d93ad8a79317c61fa482a6daf66e020"); } }
        public static System.Security.SecureString p7d6bea235e698c9d07a471594eb019d4 { get { return ToSecureValue("p7d6bea235e698c9d07a471594eb019d4"); } }
        public static System.Security.SecureString p3c6c7e89100fa29242dcac73d38dd680 { get { return ToSecureValue("p3c6c7e89100fa29242dcac73d38dd680"); } }
        public static System.Security.SecureString pac3f5eeb3a174fcd3ddbe0de92f00363 { get { return ToSecureValue("pac3f5eeb3a174fcd3ddbe0de92f00363"); } }
        public static System.Security.SecureString pc41cc0a6ff654f1c0e1fcee7ca84be5d { get { return ToSecureValue("pc41cc0a6ff654f1c0e1fcee7ca84be5d"); } }
    }
}

namespace Ixviro.Cooltweak.Configuration.Tools
{
    // Stand-in for the hidden feature name (Perf.p<hash>) that the multiple-file editor asks to
    // unlock: decodes nothing. The name is the member's own identifier.
    public static partial class Perf
    {
        public static string p78c391e6bf52e9379ef31ccc12df139c { get { return "p78c391e6bf52e9379ef31ccc12df139c"; } }
    }
}

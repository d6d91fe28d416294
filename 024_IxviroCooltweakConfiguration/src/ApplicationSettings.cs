/*
 * Keeps application-wide string values (third-party service keys, a registry key path and name,
 * and site page addresses) in static read-only fields that are filled once from
 * CryptographyManager members when the type is first initialized. Every value is read through a
 * static property whose getter first calls CryptographyManager.CheckCallingAssemblyCredential and
 * returns the stored field only if that call completes without throwing. The registry path alone
 * is built by formatting a CryptographyManager pattern with InstallSettings.ProductName. No
 * instance state is involved, so all callers share the same values.
 */
namespace Ixviro.Cooltweak.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;
    using Ixviro.Core;
    using Ixviro.Core.Data;
    using Ixviro.Core.Exceptions;
    using Ixviro.Cooltweak.Configuration.Properties;
    using Ixviro.Cooltweak.Configuration.Tools;
    using System.IO;

    /// <summary>
    /// Configuration settings for application.
    /// </summary>
    /// <CreatedOn>30/10/2012</CreatedOn>
    public partial class ApplicationSettings
    {
        #region Security Properties

        /// <summary>
        /// KEEP PRIVATE - Public proterty signature has been obfuscated.
        /// </summary>
        private static readonly String _FacebookApplicationId = CryptographyManager.CalculatedSecure5933137b91152c6abb91cd3494960935;

        /// <summary>
        /// Exposes the value stored in the field above; the field is read-only and static, so every
        /// call returns the same string, computed once at type initialization.
        /// </summary>
        public static String Secured064bafd763c93ea73d3ea582646ce157
        {
            get
            {
                // The check runs on every read rather than once, so a caller that fails it is
                // stopped even if another caller already read the value.
                CryptographyManager.CheckCallingAssemblyCredential();
                // Reached only when the check above returns normally; if it throws, no value is
                // handed out.
                return ApplicationSettings._FacebookApplicationId;
            }
        }

        /// <summary>
        /// KEEP PRIVATE - Public proterty signature has been obfuscated.
        /// </summary>
        private static readonly String _FlickrApiKey = CryptographyManager.CalculatedSecure53a4467a8e41ebafb41d744294a813dd;

        public static String Secured72a8e525e7b35519dc0c3dc6a89d4050
        {
            get
            {
                // Same guard-then-return order as the other getters in this class; the check must
                // stay before the return for the guard to apply.
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._FlickrApiKey;
            }
        }

        /// <summary>
        /// KEEP PRIVATE - Public proterty signature has been obfuscated.
        /// </summary>
        private static readonly String _FlickrSKey = CryptographyManager.CalculatedSecurecbc777846a8ce56deab31b34f58014cf;

        public static String Secured797ecbf30e231a463a983b356c14c644
        {
            get
            {
                // Runs before the stored field is read, so the field is never returned to a caller
                // that fails the check.
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._FlickrSKey;
            }
        }

        /// <summary>
        /// KEEP PRIVATE - Public proterty signature has been obfuscated.
        /// </summary>
        private static readonly String _TwitterConsumerKey = CryptographyManager.CalculatedSecured78c3bc183cce12a744556d9afa769d0;

        public static String Secured3d12ba824c627684bbb325a3abd08264
        {
            get
            {
                // The check call is repeated on each access; nothing here caches its result.
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._TwitterConsumerKey;
            }
        }

        /// <summary>
        /// KEEP PRIVATE - Public proterty signature has been obfuscated.
        /// </summary>
        private static readonly String _TwitterConsumerSKey = CryptographyManager.CalculatedSecure38ae403d393a4a8962dd4516608d2ebd;

        public static String Secureda538197fdeb28b5d8f4b8f0b39fd953c
        {
            get
            {
                // The check comes first, so a failure here stops the read before any value is
                // returned.
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._TwitterConsumerSKey;
            }
        }

        /// <summary>
        /// KEEP PRIVATE - Public proterty signature has been obfuscated.
        /// </summary>
        private static readonly String _Web500pxConsumerKey = CryptographyManager.CalculatedSecure478a2e3ff969e5efbb7dde10fd3fd2e2;

        public static String Securedf94e36b25bc5deaa1f0473498f1797ac
        {
            get
            {
                // Guard call identical to the other getters; the returned field is fixed after
                // type initialization.
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._Web500pxConsumerKey;
            }
        }

        /// <summary>
        /// KEEP PRIVATE - Public proterty signature has been obfuscated.
        /// </summary>
        private static readonly String _Web500pxConsumerSKey = CryptographyManager.CalculatedSecure788a9bfbe8ad29029b119205eb2065e8;

        public static String Secured56fb6746227a77035436c9ac6cc73562
        {
            get
            {
                // The check comes first, so a failure here stops the read before any value is
                // returned.
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._Web500pxConsumerSKey;
            }
        }

        /// <summary>
        /// KEEP PRIVATE - Public proterty signature has been obfuscated.
        /// </summary>
        private static readonly String _TumblrConsumerKey = CryptographyManager.CalculatedSecure2cdb6dab859afa526979e17c2fd530df;

        public static String Secured1a82f68e1de050c5ead8d3bc3a61de13
        {
            get
            {
                // Runs before the stored field is read, so the field is never returned to a caller
                // that fails the check.
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._TumblrConsumerKey;
            }
        }

        /// <summary>
        /// KEEP PRIVATE - Public proterty signature has been obfuscated.
        /// </summary>
        private static readonly String _TumblrConsumerSKey = CryptographyManager.CalculatedSecure47627f168fd2a9ec06cb1fb97297516e;

        public static String Secured5f956ecc4360fc23ad79e045b4d8211c
        {
            get
            {
                // The check call is repeated on each access; nothing here caches its result.
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._TumblrConsumerSKey;
            }
        }

        /// <summary>
        /// Built once, when the type is initialized, by inserting InstallSettings.ProductName into
        /// a format pattern from CryptographyManager, so later changes to the product name are not
        /// reflected. String.Format throws if the pattern refers to any placeholder index above 0,
        /// and an exception in any static initializer makes every later access to this class fail
        /// with a TypeInitializationException.
        /// </summary>
        private static readonly String _ApplicationBaseRegistryKeyPath = String.Format(CryptographyManager.CalculatedSecurec90e1936bb13ec8045353b875da98876, InstallSettings.ProductName);

        /// <summary>
        /// Returns the formatted registry path from the field above, after the same credential
        /// check as the other getters.
        /// </summary>
        public static String Secured456fa8d63c8bca328a4d956fac4a6c4e
        {
            get
            {
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._ApplicationBaseRegistryKeyPath;
            }
        }

        /// <summary>
        /// Used alone, unlike the path above: the stored value is not formatted with the product
        /// name.
        /// </summary>
        private static readonly String _ApplicationStateRegistryKeyName = CryptographyManager.CalculatedSecurec687007b08bc32fdde072f11037b5b61;

        /// <summary>
        /// Returns the registry name after the credential check.
        /// </summary>
        public static String Secured456fa8d63c8bca328a4d956fac4a6c4f
        {
            get
            {
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._ApplicationStateRegistryKeyName;
            }
        }
        #endregion

        #region Other Public Properties

        /// <summary>
        /// The site addresses below follow the same pattern as the keys above: each is read once
        /// from CryptographyManager into a static read-only field and returned only after the
        /// caller check.
        /// </summary>
        private static readonly String _CompanySiteUrl = CryptographyManager.CalculatedSecure8f2dcdec15d721d4f4f79ebd3c1be50b;

        public static String CompanySiteUrl
        {
            get
            {
                // The check comes first, so a failure here stops the read before any value is
                // returned.
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._CompanySiteUrl;
            }
        }

        private static readonly String _ProductSiteUrl = CryptographyManager.CalculatedSecurea7df1fe99f7e1d793a7edd487adc692d;

        public static String ProductSiteUrl
        {
            get
            {
                // Runs before the stored field is read, so the field is never returned to a caller
                // that fails the check.
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._ProductSiteUrl;
            }
        }

        private static readonly String _TranslateProjectPageUrl = CryptographyManager.CalculatedSecured9786e5567ddd509d4b652f11d7ac1f9;

        public static String TranslateProjectPageUrl
        {
            get
            {
                // The check call is repeated on each access; nothing here caches its result.
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._TranslateProjectPageUrl;
            }
        }

        private static readonly String _DonationPageUrl = CryptographyManager.CalculatedSecureda6009fb86e3a99e89a7ff99539cbd1c;

        public static String DonationPageUrl
        {
            get
            {
                // Guard call identical to the other getters; the returned field is fixed after
                // type initialization.
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._DonationPageUrl;
            }
        }

        public static readonly String _ContactPageUrl = CryptographyManager.CalculatedSecureee12a68f608f7a2f2f7a0fd34a620dee;

        public static String ContactPageUrl
        {
            get
            {
                // The check comes first, so a failure here stops the read before any value is
                // returned.
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._ContactPageUrl;
            }
        }

        private static readonly String _TumblrPageUrl = CryptographyManager.CalculatedSecure7965778628bebff458841a51c3edb793;

        public static String TumblrPageUrl
        {
            get
            {
                // Runs before the stored field is read, so the field is never returned to a caller
                // that fails the check.
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._TumblrPageUrl;
            }
        }

        private static readonly String _FacebookPageUrl = CryptographyManager.CalculatedSecurece377d159cd8886265bc25c9821f629;

        public static String FacebookPageUrl
        {
            get
            {
                // The check call is repeated on each access; nothing here caches its result.
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._FacebookPageUrl;
            }
        }

        public static readonly String _TwitterPageUrl = CryptographyManager.CalculatedSecure975e426c6ce1c71f8f8feaefd98ad19e;

        public static String TwitterPageUrl
        {
            get
            {
                // Last getter of the class; it keeps the same check-then-return order as all the
                // others.
                CryptographyManager.CheckCallingAssemblyCredential();
                return ApplicationSettings._TwitterPageUrl;
            }
        }
        #endregion
    }
}

/*
 * Builds, saves and reloads a signature that describes the calling application, its user and its
 * machine. The parameterless constructor fills the properties from the API request data returned
 * by the Cooltweak proxy, from the current Windows identity, and from Perf's machine and system
 * ids. The (node, version) constructor goes through BaseXmlObject instead, which calls
 * LoadFromXmlNodeInternal to read an "AppSig" element. SaveToXmlNodeInternal writes that same
 * element, with one CDATA child per property, so a saved signature can be read back by element
 * name. IsValid checks that a subset of the identifying fields is set.
 */
using System;
using System.Linq;
using System.Web;
using System.Security.Principal;
using System.Xml.Linq;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Data;
using Ixviro.Cooltweak.Web;
using Ixviro.Cooltweak.Web.Api;
using Ixviro.Cooltweak.Web.Requests;
using Ixviro.Cooltweak.Configuration.Tools;
using System.Globalization;
using Ixviro.Core;


namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// Object containts some specific data about the application requests from where
    /// it called.
    /// </summary>
    [Serializable]
    public class AppSignatureXmlObject : BaseXmlObject
    {
        #region Properties

        public string ApplicationToken { get; set; }

        public Guid ApplicationId { get; set; }

        /// <summary>
        /// A guid to specified the current session ID of the calling application.
        /// Note that program can use diffrent session ID for diffrent running session.
        /// </summary>
        public Guid ApplicationSessionId { get; set; }

        public ShortVersionInfo ApplicationVersion { get; set; }

        public CultureInfo UserCulture { get; set; }

        public CultureInfo SystemCulture { get; set; }

        public DeviceTypes Device { get; set; }

        public byte Architecture { get; set; }

        public long Ticks { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// When the parameterless constructor builds the object, this is not the raw SID but the
        /// result of CryptographyUtils.GetMD5 applied to the current Windows user's SID string;
        /// when the object is loaded from XML, it is taken exactly as written.
        /// </summary>
        public string UserSID { get; set; }

        public bool IsSystem { get; set; }

        public string MachineName { get; set; }

        public string MachineSID { get; set; }

        public string SystemName { get; set; }

        public string SystemSID { get; set; }

        public Int32 ProcessorCount { get; set; }

        public UInt64 MemorySize { get; set; }

        #endregion

        #region Constructor
        /// <summary>
        /// Guids and cultures are parsed here, so a malformed or null id, or an unknown culture
        /// name in the request data, throws from the constructor before the remaining fields are
        /// set.
        /// </summary>
        public AppSignatureXmlObject() : base()
        {
            var request = ConfigurationManager.GetCooltweakProxy().GetApiRequestData();

            this.ApplicationToken = GetApplicationToken(request);
            this.ApplicationId = new Guid(request.ApplicationId);
            this.ApplicationSessionId = new Guid(request.ApplicationSessionId);
            this.ApplicationVersion = ShortVersionInfo.FromVersion(request.ApplicationVersion);
            this.UserCulture = new CultureInfo(request.UserCulture);
            this.SystemCulture = new CultureInfo(request.SystemCulture);

            // Device is always Desktop on this path, whatever the request holds; only loading from
            // XML can set another value.
            this.Device = DeviceTypes.Desktop;
            this.Architecture = (byte)request.Architecture;
            this.Ticks = request.Ticks;
            this.UserName = request.UserName;
            // The user SID and IsSystem come from the process's Windows identity, not from the
            // request, while UserName comes from the request.
            this.UserSID = CryptographyUtils.GetMD5(WindowsIdentity.GetCurrent().User.Value);
            this.IsSystem = WindowsIdentity.GetCurrent().IsSystem;
            this.MachineName = request.MachineName;
            // The machine and system names come from the request, but their SID fields come from
            // Perf.
            this.MachineSID = Perf.GetMachineId();
            
            this.SystemName = request.SystemName;
            this.SystemSID = Perf.GetSystemId();

            this.ProcessorCount = request.ProcessorCount;
            this.MemorySize = request.MemorySize;
        }

        /// <summary>
        /// Properties start at their defaults (null, Guid.Empty, zero, false) and only those whose
        /// elements appear in the node are filled; a null node leaves all of them at their defaults
        /// because the base skips loading.
        /// </summary>
        public AppSignatureXmlObject(XElement node, int version) : base(node, version) { }

        #endregion

        /// <summary>
        /// The request's application token; a build with none (not signed) is named by its module
        /// id. The licence check doesn't read it: it compares licences with Perf's public token.
        /// </summary>
        internal static string GetApplicationToken(ApiRequestData request)
        {
            // When the request has no token, this falls back to this assembly's manifest module
            // version id formatted with "N" (32 hex digits, no hyphens), so the result is never
            // null.
            return request.ApplicationToken ?? typeof(AppSignatureXmlObject).Assembly.ManifestModule.ModuleVersionId.ToString("N");
        }

        /// <summary>
        /// Returns true only when the token, a non-empty ApplicationId, ApplicationVersion,
        /// UserName, UserSID, MachineName and MachineSID are all present; the session id, cultures,
        /// device, system fields and hardware fields are not checked. For example, XML that has no
        /// MachineSID element leaves that property null, so IsValid returns false.
        /// </summary>
        public bool IsValid()
        {
            if (!string.IsNullOrEmpty(this.ApplicationToken) && 
                this.ApplicationId != Guid.Empty &&
                this.ApplicationVersion != null &&
                !String.IsNullOrEmpty(this.UserName) &&
                !string.IsNullOrEmpty(this.UserSID) &&
                !String.IsNullOrEmpty(this.MachineName) &&
                !string.IsNullOrEmpty(this.MachineSID))
                return true;

            return false;
        }

        #region Internal Methods

        /// <summary>
        /// Only version 1 is understood here; the base class has already raised any version below 1
        /// to 1 and wraps any exception thrown here in a WrappedErrorException.
        /// </summary>
        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            switch (version)
            {
                case 1:
                    // The root must be named exactly AppSig, with no namespace, which matches what
                    // SaveToXmlNodeInternal writes.
                    if (node.Name != XName.Get("AppSig"))
                        throw new InvalidArgumentException("node", string.Format("{0} is not a valid application signature node.", node.Name));

                    // Children are looked up by name, so their order does not matter; save writes
                    // ProcessorCount before MemorySize.
                    var xAppToken = node.Element(XName.Get("ApplicationToken"));
                    var xAppId = node.Element(XName.Get("ApplicationId"));
                    var xAppSessionId = node.Element(XName.Get("ApplicationSessionId"));
                    var xAppVersion = node.Element(XName.Get("ApplicationVersion"));
                    var xUserCulture = node.Element(XName.Get("UserCulture"));
                    var xSystemCulture = node.Element(XName.Get("SystemCulture"));
                    var xDeviceType = node.Element(XName.Get("Device"));
                    var xArchitecture = node.Element(XName.Get("Architecture"));
                    var xTicks = node.Element(XName.Get("Ticks"));
                    var xUserName = node.Element(XName.Get("UserName"));
                    var xUserSID = node.Element(XName.Get("UserSID"));
                    var xIsSystem = node.Element(XName.Get("IsSystem"));
                    var xMachineName = node.Element(XName.Get("MachineName"));
                    var xMachineSID = node.Element(XName.Get("MachineSID"));
                    var xSystemName = node.Element(XName.Get("SystemName"));
                    var xSystemSID = node.Element(XName.Get("SystemSID"));
                    var xMemSize = node.Element(XName.Get("MemorySize"));
                    var xProcessorCount = node.Element(XName.Get("ProcessorCount"));

                    // Every element is optional, and a missing one leaves its property unchanged.
                    // Elements that are present are parsed strictly, so empty or malformed Guid,
                    // number or bool text throws and stops the load, and properties assigned
                    // before that point keep their new values.
                    if (xAppToken != null)
                        this.ApplicationToken = xAppToken.Value;

                    if (xAppId != null)
                        this.ApplicationId = new Guid(xAppId.Value);

                    if (xAppSessionId != null)
                        this.ApplicationSessionId = new Guid(xAppSessionId.Value);

                    if (xAppVersion != null)
                        this.ApplicationVersion = ShortVersionInfo.FromVersion(xAppVersion.Value);

                    // Names saved through CultureInfo.ToString, such as "en-US", are accepted back
                    // by the constructor; an empty value yields the invariant culture.
                    if (xUserCulture != null)
                        this.UserCulture = new CultureInfo(xUserCulture.Value);

                    if (xSystemCulture != null)
                        this.SystemCulture = new CultureInfo(xSystemCulture.Value);

                    if (xDeviceType != null)
                        this.Device = xDeviceType.Value.ConvertTo<DeviceTypes>();

                    if (xArchitecture != null)
                        this.Architecture = byte.Parse(xArchitecture.Value);

                    if (xTicks != null)
                        this.Ticks = long.Parse(xTicks.Value);

                    if (xUserName != null)
                        this.UserName = xUserName.Value;

                    if (xUserSID != null)
                        this.UserSID = xUserSID.Value;

                    if (xIsSystem != null)
                        this.IsSystem = bool.Parse(xIsSystem.Value);

                    if (xMachineName != null)
                        this.MachineName = xMachineName.Value;

                    if (xMachineSID != null)
                        this.MachineSID = xMachineSID.Value;

                    if (xSystemName != null)
                        this.SystemName = xSystemName.Value;

                    if (xSystemSID != null)
                        this.SystemSID = xSystemSID.Value;

                    if (xProcessorCount != null)
                        this.ProcessorCount = Int32.Parse(xProcessorCount.Value);

                    if (xMemSize != null)
                        this.MemorySize = UInt64.Parse(xMemSize.Value);

                    break;
                default:
                    throw new InvalidArgumentException("version", string.Format("{0} is not a valid request data version.", version));
            }

        }

        protected override XElement SaveToXmlNodeInternal(int version)
        {
            switch (version)
            {
                case 1:
                    // Null strings are written as empty text, and "" + ApplicationVersion gives
                    // empty text for a null version. On reload these become empty strings rather
                    // than null, so IsValid still rejects them.
                    return new XElement(XName.Get("AppSig"), // Application Signature to check if application sending legit request or not.
                        new XElement(XName.Get("ApplicationToken"), new XCData(this.ApplicationToken)),
                        new XElement(XName.Get("ApplicationId"), new XCData(this.ApplicationId.ToString())),
                        new XElement(XName.Get("ApplicationSessionId"), new XCData(this.ApplicationSessionId.ToString())),
                        new XElement(XName.Get("ApplicationVersion"), new XCData("" + this.ApplicationVersion)),
                        new XElement(XName.Get("UserCulture"), new XCData(this.UserCulture.ToString())),
                        new XElement(XName.Get("SystemCulture"), new XCData(this.SystemCulture.ToString())),
                        new XElement(XName.Get("Device"), new XCData(this.Device.ToString("F"))),
                        new XElement(XName.Get("Architecture"), new XCData("" + this.Architecture)),
                        new XElement(XName.Get("Ticks"), new XCData("" + this.Ticks)),
                        new XElement(XName.Get("UserName"), new XCData(this.UserName ?? "")),
                        new XElement(XName.Get("UserSID"), new XCData(this.UserSID ?? "")),
                        new XElement(XName.Get("IsSystem"), new XCData(this.IsSystem.ToString() ?? "")),
                        new XElement(XName.Get("MachineName"), new XCData(this.MachineName ?? "")),
                        new XElement(XName.Get("MachineSID"), new XCData(this.MachineSID ?? "")),
                        new XElement(XName.Get("SystemName"), new XCData(this.SystemName ?? "")),
                        new XElement(XName.Get("SystemSID"), new XCData(this.SystemSID ?? "")),
                        new XElement(XName.Get("ProcessorCount"), new XCData(this.ProcessorCount.ToString())),
                        new XElement(XName.Get("MemorySize"), new XCData(this.MemorySize.ToString())));
                default:
                    throw new InvalidArgumentException("SaveToXmlNode", string.Format("Version {0} is not implemented for SaveToXmlNode in AppSignatureXmlObject.", version));
            }
        }

        #endregion

    }
}

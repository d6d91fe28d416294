/*
 * Keeps the application's licence state in static fields and answers licence, feature and validity
 * questions from it. ImportLicence parses a document into the cached slot and checks it with
 * GetLicenceStatus. If it is valid, the document is saved to the user's licence directory, the
 * path goes into user settings, and ReloadLicence reads it back into the base slot, which raises
 * Loaded. Feature queries go through GetFeatureStatus, which needs an application id, a licence
 * and a Valid status before looking in the licence's feature list, and falls back to
 * _errorAppFeatures when that lookup throws. Encryption helpers and assembly enumeration sit
 * alongside.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Web.Api;

namespace Ixviro.Cooltweak.Configuration.Tools
{
    public static class ApplicationManager
    {
        #region Events

        /// <summary>
        /// Backing delegate for FeatureLockedNotification. The add and remove accessors below build
        /// a new delegate with Delegate.Combine and Delegate.Remove; Combine with a null field
        /// simply returns the new handler, so the first subscription needs no special case.
        /// </summary>
        private static EventHandler<FeatureEventArgs> _featureLockedNotification;
        /// <summary>
        /// Occurs when there is notification that the feature is being accessed when it is locked. The feature name is passed as a parameter.
        /// </summary>
        public static event EventHandler<FeatureEventArgs> FeatureLockedNotification
        {
            add { _featureLockedNotification = (EventHandler<FeatureEventArgs>)Delegate.Combine(_featureLockedNotification, value); }
            remove { _featureLockedNotification = (EventHandler<FeatureEventArgs>)Delegate.Remove(_featureLockedNotification, value); }
        }

        /// <summary>
        /// Notifies the lock feature event handler
        /// </summary>
        /// <param name="feature"></param>
        private static void OnLockFeatureNotification(string feature)
        {
            // With no subscribers nothing is raised. The sender is null because the class is
            // static, and the feature name travels in FeatureEventArgs.
            if (_featureLockedNotification != null)
                _featureLockedNotification(null, new FeatureEventArgs(feature));
        }

        /// <summary>
        /// Backing delegate for Loaded, maintained the same way as _featureLockedNotification.
        /// </summary>
        private static EventHandler _loaded;
        /// <summary>
        /// Occurs when the licence was changed and loaded
        /// </summary>
        public static event EventHandler Loaded
        {
            add { _loaded = (EventHandler)Delegate.Combine(_loaded, value); }
            remove { _loaded = (EventHandler)Delegate.Remove(_loaded, value); }
        }

        /// <summary>
        /// Notifies the loaded event handler
        /// </summary>
        private static void OnLoaded()
        {
            if (_loaded != null)
                _loaded(null, EventArgs.Empty);
        }

        #endregion


        #region Constructors

        /// <summary>
        /// Filled by non-cached loads, that is ReloadLicence, and used by GetLicenceStatus when no
        /// licence is passed.
        /// </summary>
        private static AppLicenceXmlObject _baseLicence;
        /// <summary>
        /// Set only while it is null or has LicenceId 0, built straight from the document root.
        /// GetActualLicence prefers it over _baseLicence, and the feature lookups read it directly.
        /// </summary>
        private static AppLicenceXmlObject _licence;
        /// <summary>
        /// Target of cached loads from ImportLicence. Every LoadBaseLicence(XDocument) call resets
        /// it to null first, so after a failed import it stays null.
        /// </summary>
        private static AppLicenceXmlObject _cachedLicence;
        /// <summary>
        /// Four feature names used as the keys of _appFeatures and of the dictionary built by
        /// GetLicenceFeatures; nothing outside this list is ever reported there.
        /// </summary>
        private static readonly IList<string> _appLimitations = new List<string>
                                                                    {
                                                                        Module.cf<string>(1172749855u),
                                                                        Module.ci<string>(2704042932u),
                                                                        Module.cg<string>(3283029478u),
                                                                        Module.ce<string>(735649183u)
                                                                    };

        /// <summary>
        /// Updated by the Loaded handler in LoadBaseLicence, cached or not, so it reflects
        /// whichever licence was parsed most recently.
        /// </summary>
        private static readonly IDictionary<string, bool> _appFeatures;
        /// <summary>
        /// Passed to Perf.TraceFeaturesError and read as the fallback answer whenever a feature
        /// lookup throws.
        /// </summary>
        private static readonly IDictionary<string, bool> _errorAppFeatures;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationManager" /> class.
        /// </summary>
        static ApplicationManager()
        {
            _appFeatures = new Dictionary<string, bool>();
            _errorAppFeatures = new Dictionary<string, bool>();
        }

        #endregion


        #region Licence

        /// <summary>
        /// Imports the licence.
        /// </summary>
        /// <param name="licence">The licence.</param>
        /// <returns></returns>
        public static bool ImportLicence(XDocument licence)
        {
            // Stays false unless the imported licence validates and the whole save-and-reload
            // sequence completes without an exception.
            var returnValue = false;

            var context = Perf.StartTimer(Module.cg<string>(2391299829u));
            Perf.TraceFeature(Module.ci<string>(3044794779u), Module.cf<string>(3675618690u));

            // Error path
            var newLicencePath = default(string);

            // Load the licence and check status
            try
            {
                // A cached load fills only _cachedLicence and raises no Loaded event, so a
                // rejected document leaves _baseLicence as it was.
                LoadBaseLicence(licence, true);

                // A null _cachedLicence means parsing failed. Both that case and any non-Valid
                // status return false without writing a file.
                if ((_cachedLicence != null) && (ApplicationManager.GetLicenceStatus(_cachedLicence) == LicenceValidationStatus.Valid))
                {
                    // Licence file
                    var fileName = CryptographyUtils.GetMD5(licence.ToString());
                    // The name is the MD5 of the document text plus a separator and the licence
                    // extension, so importing the same document twice targets the same file.
                    var path = fileName + Module.cf<string>(722011589u) + InstallSettings.DefaultLicenceFileExtension;
                    newLicencePath = Path.Combine(ConfigurationManager.Current.User.Preferences.LicenceDirectory, path);

                    // Path
                    if (!Directory.Exists(ConfigurationManager.Current.User.Preferences.LicenceDirectory))
                        Directory.CreateDirectory(ConfigurationManager.Current.User.Preferences.LicenceDirectory);

                    // Any earlier copy under the same name is removed before the save.
                    if (File.Exists(newLicencePath))
                        File.Delete(newLicencePath);

                    // Written as UTF-16 text through Encoding.Unicode.
                    licence.Save(newLicencePath, Encoding.Unicode);

                    // Update settings
                    ConfigurationManager.Current.User.UserApplication.LicencePath = newLicencePath;
                    // The in-memory setting is assigned first because ReloadLicence reads
                    // ConfigurationManager.Current. The file update then persists the same path.
                    ConfigurationManager.UpdateUserSettingsFile(userSettings => userSettings.UserApplication.LicencePath = newLicencePath, true, false, Module.ch<string>(3339614287u));

                    // Re-reads the file just saved as a non-cached load, which fills _baseLicence
                    // and raises Loaded.
                    ApplicationManager.ReloadLicence();
                    returnValue = true;
                }
            }
            catch (Exception ex)
            {
                // newLicencePath is still null here if the failure came before the path was built.
                ErrorManager.TraceErrorAsync(ex, Module.ci<string>(1572810998u), (Module.cf<string>(3746216595u) + newLicencePath), ErrorGravities.Error);
                returnValue = false;
            }
            finally
            {
                // Runs on both the success and the exception path.
                Perf.EndTimer(context);
            }

            return returnValue;
        }

        /// <summary>
        /// Reloads the licence.
        /// </summary>
        public static void ReloadLicence()
        {
            LoadBaseLicence(ConfigurationManager.Current.User.UserApplication.LicencePath, false);
        }

        #endregion


        /// <summary>
        /// Gets the id of the current licence.
        /// </summary>
        /// <returns>Null or the id of the licence.</returns>
        public static long? GetLicenceId()
        {
            // Null when neither _licence nor _baseLicence is set.
            var returnValue = (long?)null;

            var appLicence = ApplicationManager.GetActualLicence();
            if (appLicence != null)
                returnValue = appLicence.LicenceId;

            return returnValue;
        }

        /// <summary>
        /// Gets the licence user info.
        /// </summary>
        /// <returns>Null or licence user info.</returns>
        public static string GetLicenceInfo()
        {
            var appLicence = ApplicationManager.GetActualLicence();
            if (appLicence == null)
                return null;

            // Only the licence Label is inserted into the format string.
            return string.Format(Module.ci<string>(4212957182u), appLicence.Label);
        }

        /// <summary>
        /// Runs the checks in a fixed order and returns the first failure; Valid is returned only
        /// when every check passes. With no argument it validates _baseLicence, not _licence.
        /// </summary>
        public static LicenceValidationStatus GetLicenceStatus(AppLicenceXmlObject licence = null)
        {
            var context = Perf.StartTimer(Module.ce<string>(120475659u));
            Perf.TraceFeature(Module.ci<string>(2132423138u), context.Context);

            // Licence

            if (licence == null)
                licence = _baseLicence;

            // Reached when both the argument and _baseLicence are null.
            if (licence == null)
                return LicenceValidationStatus.NoLicence;

            if (!licence.IsValid())
                return LicenceValidationStatus.InvalidData;

            // App id

            if (licence.ApplicationToken != Perf.GetInstancePublicToken())
                return LicenceValidationStatus.InvalidAppToken;

            if (licence.Limitations == null)
                return LicenceValidationStatus.InvalidData;

            // Version

            var version = ConfigurationManager.GetActualApplicationVersion();
            // The version window is Min inclusive and Max exclusive: with Min 2.0 and Max 3.0,
            // version 2.0 and 2.5 pass while 3.0 gives InvalidVersion. A null bound is not
            // checked.
            if ((licence.Limitations.MinAppVersion != null) && (version < licence.Limitations.MinAppVersion))
                return LicenceValidationStatus.InvalidVersion;

            if ((licence.Limitations.MaxAppVersion != null) && (version >= licence.Limitations.MaxAppVersion))
                return LicenceValidationStatus.InvalidVersion;

            // Expire date
            if (licence.Limitations.StartDate != null)
            {
                // Compared against local DateTime.Now. Both date bounds are inclusive, and a null
                // bound is open.
                if (DateTime.Now < licence.Limitations.StartDate)
                    return LicenceValidationStatus.InvalidPeriod;
            }

            if (licence.Limitations.EndDate != null)
            {
                if (DateTime.Now > licence.Limitations.EndDate)
                    return LicenceValidationStatus.InvalidPeriod;
            }

            // Device type

            var deviceType = licence.Limitations.Devices;
            if (deviceType != null)
            {
                // A null device value means no restriction. Any set value other than exactly
                // Mobile or Desktop is rejected.
                if ((deviceType != DeviceTypes.Mobile) && (deviceType != DeviceTypes.Desktop))
                    return LicenceValidationStatus.InvalidDevice;
            }

            // Engine use count

            if (licence.Limitations.MaxEngineUseCount != null)
            {
                // GetSessionCountEx returns -1 when nothing is stored or reading fails, so it
                // never exceeds a non-negative maximum.
                long sesionCount = ApplicationManager.GetSessionCountEx();
                // The comparison is strict: with a maximum of 10, a stored count of 10 passes and
                // 11 gives MaxEngineUseReached.
                if (sesionCount > licence.Limitations.MaxEngineUseCount)
                    return LicenceValidationStatus.MaxEngineUseReached;
            }

            // Engine file processed count

            if (licence.Limitations.MaxEngineFileProcessedCount != null)
            {
                // Same rule as the session count: -1 on a missing or unreadable value, strict
                // greater-than against the maximum.
                long filesProcessedCount = ApplicationManager.GetFileProcessedCountEx();
                if (filesProcessedCount > licence.Limitations.MaxEngineFileProcessedCount)
                    return LicenceValidationStatus.MaxProcessedFileUseReached;
            }

            //
            // Server status
            //

            using (var securedValue = ConfigurationManager.GetUserSecuredEntry(CryptographyUtils.GetValue(ApplicationSettings.p80d4aadcd051cbce195d4713cfb58aa8), UserEntryScopes.Application))
            {
                // The stored value is expected as a licence id and a web API status joined by '*'.
                var rawServerResponse = CryptographyUtils.GetValue(securedValue);
                if (!string.IsNullOrEmpty(rawServerResponse))
                {
                    try
                    {
                        var parts = rawServerResponse.Split('*');
                        // Anything other than exactly two parts is ignored and the licence stays
                        // Valid.
                        if (parts.Length == 2)
                        {
                            var id = long.Parse(parts[0]);
                            var status = parts[1].ConvertTo<Ixviro.Cooltweak.Web.Api.LicenceValidationStatus>();

                            // A response for another licence id is ignored. For a matching id,
                            // only Deactivated and InvalidId change the result; every other status
                            // falls through to Valid.
                            if (id == licence.LicenceId)
                            {
                                if (status != (Ixviro.Cooltweak.Web.Api.LicenceValidationStatus.Deactivated))
                                {
                                    if (status == (Ixviro.Cooltweak.Web.Api.LicenceValidationStatus.InvalidId))
                                        return LicenceValidationStatus.InvalidId;
                                }
                                else
                                    return LicenceValidationStatus.Deactivated;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A parse or conversion failure is logged and does not change the result,
                        // which remains Valid.
                        ErrorManager.TraceErrorAsync(ex, Module.ce<string>(873929209u), (Module.ci<string>(3275662726u) + rawServerResponse), ErrorGravities.Error);
                    }
                }
            }

            Perf.EndTimer(context);

            return LicenceValidationStatus.Valid;
        }

        /// <summary>
        /// Silently does nothing for an empty path or a missing file, so neither slot changes and
        /// Loaded is not raised.
        /// </summary>
        private static void LoadBaseLicence(string path, bool cache)
        {
            if (string.IsNullOrEmpty(path))
                return;

            if (!File.Exists(path))
                return;

            try
            {
                // The overload for documents catches its own parsing errors, so this catch mainly
                // sees failures from XDocument.Load itself, such as unreadable files or malformed
                // XML.
                LoadBaseLicence(XDocument.Load(path), cache);
            }
            catch (Exception ex)
            {
                // The slot handed to the trace is the one this load was aimed at. The last
                // argument is true only for non-cached loads.
                if (cache)
                    Perf.TraceLicenceError(_cachedLicence, null, ex, !cache);
                else
                    Perf.TraceLicenceError(_baseLicence, null, ex, !cache);
            }
        }

        private static void LoadBaseLicence(XDocument licence, bool cache)
        {
            // Check if we load a valid document
            if (licence == null)
                return;

            var context = Perf.StartTimer(Module.ci<string>(1888640030u));

            Perf.TraceFeature(Module.ci<string>(1885917509u), Module.ci<string>(294764695u));
            // Cleared on every call, including non-cached ones, so a stale cached licence never
            // outlives a later load.
            _cachedLicence = null;

            // Parse document and create application licence object
            try
            {
                // Loading raises Loaded, so the document is loaded once the handler is attached.
                var documentObject = new AppLicenceXmlDocumentObject(null);
                documentObject.Loaded +=
                    (sender, e) =>
                    {
                        // The slot is assigned before features are read, so it is set even if the
                        // feature loop below throws.
                        var loadedLicence = e.Value as AppLicenceXmlObject;
                        if (cache)
                            _cachedLicence = loadedLicence;
                        else
                            _baseLicence = loadedLicence;

                        // Load properties from the list
                        foreach (var feature in ApplicationManager._appLimitations)
                            ApplicationManager._appFeatures[feature] = loadedLicence.Limitations.Features.Contains(feature);
                    };
                documentObject.LoadFromXmlDocument(licence);

                // Applied in both cached and non-cached mode. Once _licence holds a non-zero id,
                // later loads leave it unchanged.
                if ((_licence == null) || (_licence.LicenceId == 0L))
                    _licence = new AppLicenceXmlObject(licence.Root, 1);
            }
            catch (Exception ex)
            {
                // Parsing errors are traced against the slot this load targeted, together with the
                // source document.
                Perf.TraceLicenceError(cache ? _cachedLicence : _baseLicence, licence, ex, !cache);
            }

            Perf.EndTimer(context);

            // Notify
            if (!cache)
                OnLoaded();
        }

        private static AppLicenceXmlObject GetActualLicence()
        {
            // _licence wins whenever it is set; _baseLicence is used only as the fallback.
            return (_licence ?? _baseLicence);
        }

        /// <summary>
        /// Gets a features list where include all possible features, including not available and errored ones.
        /// </summary>
        /// <returns></returns>
        public static IDictionary<string, bool> GetAppFeatures()
        {
            var context = Perf.StartTimer(Module.cf<string>(1962103674u));
            Perf.TraceFeature(Module.cf<string>(4180983781u), Module.ce<string>(3586079928u));

            // Wrapped only to add timing and tracing around GetLicenceFeatures.
            var returnValue = ApplicationManager.GetLicenceFeatures();
            Perf.EndTimer(context);

            return returnValue;
        }

        /// <summary>
        /// Gets the status of the feature with the given name.
        /// </summary>
        /// <param name="feature">The feature.</param>
        /// <returns></returns>
        public static bool GetFeature(string feature)
        {
            // Plain query: no notification is raised when the feature is denied.
            return GetFeatureStatus(feature);
        }

        /// <summary>
        /// Gets the status of the feature with the given name and notifies the lock event handler.
        /// </summary>
        /// <param name="feature">The feature.</param>
        /// <returns></returns>
        public static bool CheckFeatureAccessWithNotification(string feature)
        {
            // FeatureLockedNotification is raised only when access is denied.
            if (GetFeatureStatus(feature))
                return true;

            OnLockFeatureNotification(feature);
            return false;
        }

        /// <summary>
        /// Returns false for an empty name, a missing application id, no licence or a non-Valid
        /// status, in that order.
        /// </summary>
        private static bool GetFeatureStatus(string feature)
        {
            if (string.IsNullOrEmpty(feature))
                return false;

            if (!ApplicationManager.CheckServerIdentityValid())
                return false;

            var licence = ApplicationManager.GetActualLicence();
            if (licence == null)
                return false;

            if (ApplicationManager.GetLicenceStatus(licence) != LicenceValidationStatus.Valid)
                return false;

            try
            {
                // The lookup reads _licence directly. If that throws, for example when _licence is
                // null, the answer comes from _errorAppFeatures instead.
                return _licence.Limitations.Features.Any(str => str == feature);
            }
            catch (Exception ex)
            {
                Perf.TraceFeaturesError(_errorAppFeatures, ex, feature);

                // Names absent from the fallback dictionary count as unavailable.
                return _errorAppFeatures.ContainsKey(feature) && _errorAppFeatures[feature];
            }
        }

        private static IDictionary<string, bool> GetLicenceFeatures()
        {
            IDictionary<string, bool> returnValue = null;

            try
            {
                // Builds a fresh dictionary holding each of the four names, true where _licence
                // lists the feature.
                var features = new Dictionary<string, bool>();
                foreach (var appLimitation in ApplicationManager._appLimitations)
                    features.Add(appLimitation, _licence.Limitations.Features.Contains(appLimitation));

                returnValue = features;
            }
            catch (Exception ex)
            {
                Perf.TraceFeaturesError(_errorAppFeatures, ex, null);
            }

            // On failure the shared _errorAppFeatures instance itself is returned, not a copy.
            return returnValue ?? _errorAppFeatures;
        }

        private static bool CheckServerIdentityValid()
        {
            try
            {
                // Requires a non-empty application id on _licence. If reading it throws, the
                // application GUID from Perf is checked instead.
                return (_licence.ApplicationId != Guid.Empty);
            }
            catch
            {
                return (Perf.GetAppGuid() != Guid.Empty);
            }
        }

        #region Data Serialization

        public static string SerializeData(string data, bool isUserSpecific)
        {
            // Encrypts with the encoder Perf.GetEncoder selects for isUserSpecific.
            // DeserializeData reverses this through the same call with the same flag.
            return Perf.GetEncoder(isUserSpecific).Encrypt(data);
        }

        public static string DeserializeData(string data, bool isUserSpecific)
        {
            return Perf.GetEncoder(isUserSpecific).Decrypt(data);
        }

        #endregion


        /// <summary>
        /// Gets all the loaded assemblies in the application domain.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <returns></returns>
        public static IList<Assembly> GetAppDomainLoadedAssemblies(Predicate<Assembly> filter = null)
        {
            // On an exception, the assemblies already collected are still returned, so the result
            // may be partial or empty.
            var returnValue = new List<Assembly>();

            try
            {
                // Load all assemblies
                var allAssemblies = AppDomain.CurrentDomain.GetAssemblies();

                // Check
                for (var i = 0; i < allAssemblies.Length; i++)
                {
                    Assembly assembly = allAssemblies[i];

                    // With a null filter every loaded assembly is included.
                    if ((filter != null) && (!filter(assembly)))
                        continue;

                    returnValue.Add(assembly);
                }
            }
            catch (Exception ex)
            {
                ErrorManager.TraceErrorAsync(ex, Module.ce<string>(1928482118u), Module.cf<string>(2891056195u), ErrorGravities.Error);
            }

            return returnValue;
        }

        /// <summary>
        /// Rejects null and GAC assemblies. Otherwise an assembly matches when its lower-cased name
        /// starts with one fixed string or its lower-cased CodeBase contains another; any exception
        /// while reading these counts as no match.
        /// </summary>
        public static readonly Predicate<Assembly> OnlyCoolTweakAssembliesFilter = (assembly =>
        {
            if (assembly == null)
                return false;

            // Check for GAC asseblies
            if (assembly.GlobalAssemblyCache)
                return false;

            try
            {
                // Get the name
                var assemblyName = assembly.GetName();
                if (assemblyName.Name.ToLowerInvariant().StartsWith(Module.cg<string>(3857904991u)))
                    return true;

                if (!string.IsNullOrEmpty(assemblyName.CodeBase) && assemblyName.CodeBase.ToLowerInvariant().Contains(Module.cf<string>(403833287u)))
                    return true;
            }
            catch
            {
            }

            return false;
        });


        /// <summary>
        /// Gets the loading session count.
        /// </summary>
        /// <returns></returns>
        private static long GetSessionCountEx()
        {
            // Reads the stored session count from a secured application-scope entry and returns -1
            // when the value is missing or empty, or when reading or parsing fails.
            var context = Perf.StartTimer(Module.cg<string>(871115789u));
            Perf.TraceFeature(Module.cf<string>(1888311553u), context.Context);

            try
            {
                using (var securedValue = ConfigurationManager.GetUserSecuredEntry(CryptographyUtils.GetValue(ApplicationSettings.pf576b5c72d5b732da321d24ef0ff1e36), UserEntryScopes.Application))
                {
                    var rawServerResponse = CryptographyUtils.GetValue(securedValue);
                    if (!string.IsNullOrEmpty(rawServerResponse))
                        return long.Parse(rawServerResponse);
                }
            }
            catch (Exception ex)
            {
                ErrorManager.TraceErrorAsync(ex, Module.ce<string>(948428381u), Module.ce<string>(1475845866u), ErrorGravities.Error);
            }
            finally
            {
                Perf.EndTimer(context);
            }

            return -1;
        }

        /// <summary>
        /// Gets the engine file processed count.
        /// </summary>
        /// <returns></returns>
        private static long GetFileProcessedCountEx()
        {
            // Same pattern as GetSessionCountEx, but for the processed-file count kept under its
            // own settings key.
            var context = Perf.StartTimer(Module.cf<string>(1459932799u));
            Perf.TraceFeature(Module.ch<string>(1738432779u), context.Context);

            try
            {
                using (var securedValue = ConfigurationManager.GetUserSecuredEntry(CryptographyUtils.GetValue(ApplicationSettings.p8c46ca8890facba9933d989c401b5a33), UserEntryScopes.Application))
                {
                    var rawServerResponse = CryptographyUtils.GetValue(securedValue);
                    if (!string.IsNullOrEmpty(rawServerResponse))
                        return long.Parse(rawServerResponse);
                }
            }
            catch (Exception ex)
            {
                ErrorManager.TraceErrorAsync(ex, Module.cf<string>(3248837044u), Module.ch<string>(1530574772u), ErrorGravities.Error);
            }
            finally
            {
                Perf.EndTimer(context);
            }

            return -1;
        }
    }
}

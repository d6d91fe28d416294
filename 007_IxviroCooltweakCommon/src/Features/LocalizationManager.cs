/*
 * Discovers the application's language packs, keeps a catalogue of them keyed by culture name, and
 * swaps the matching string dictionary into the WPF application resources.
 * LoadLocalizedPackagesList builds the catalogue from two built-in packs (English and French,
 * whose strings are XAML dictionaries and whose flags are embedded images) plus external ".locale"
 * assemblies found in the configured application and user directories, and it also rewrites the
 * configuration's supported UI cultures. LoadLocalizedDictionaries then uses GetPackage to pick a
 * pack, builds a ResourceDictionary from either the XAML file or the pack assembly, and replaces
 * the previous locale dictionary. ImportExternalLocalizedPackage writes a downloaded pack into the
 * user locale directory, checks its hash and reloads the catalogue. All state lives in one shared
 * instance reached through Current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Reflection;
using Ixviro.Cooltweak.Localization;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Common.Data;
using Ixviro.Core;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Enums;
using Ixviro.Cooltweak.Web.Responses;


namespace Ixviro.Cooltweak.Common.Features
{
    /// <summary>
    /// Single shared catalogue of language packs. Every public member reads or rewrites the same
    /// localizedPackages dictionary, so the list must be loaded before packages are looked up or
    /// dictionaries are applied.
    /// </summary>
    [Serializable]
    public class LocalizationManager
    {
        #region Singleton implementation

            /// <summary>
            /// Created eagerly when the type is first used. The private constructor does nothing,
            /// so no configuration or files are touched until LoadLocalizedPackagesList is called.
            /// </summary>
            private static readonly LocalizationManager Instance = new LocalizationManager();

            public static LocalizationManager Current
            {
                get { return Instance; }
            }

        #endregion


        #region Private Classes

            /// <summary>
            /// Intermediate result of loading a pack assembly: the package object with all its
            /// strings, whether its public key token matches this product's, and the raw bytes of
            /// its flag image.
            /// </summary>
            class LocalizedPackageLoadInfo
            {
                public ILocalizedPackage Package { get; set; }
                public bool IsOfficial { get; set; }
                public byte[] FlagData { get; set; }
            }

        #endregion


        #region Public Properties

            /// <summary>
            /// Live dictionary, not a copy, keyed by CultureInfo.ToString() (for example "fr-FR").
            /// LoadLocalizedPackagesList clears and refills it, and GetPackage treats its first
            /// value as the fallback pack.
            /// </summary>
            public IDictionary<string, LocalizedPackageInfo> LocalizedPackages
            {
                get { return localizedPackages; }
            }
            private readonly IDictionary<string, LocalizedPackageInfo> localizedPackages = new Dictionary<string, LocalizedPackageInfo>();

        #endregion


        #region Constructor

            private LocalizationManager()
            {}

        #endregion


        #region Private Methods

            /// <summary>
            /// Builds the full pack list in priority order: built-in English, built-in French, then
            /// external packs. An external pack whose culture string equals one already in the list
            /// is dropped, so built-ins win over files for the same culture.
            /// </summary>
            private IList<LocalizedPackageInfo> LoadLocalizedPackagesListInternal()
            {
                IList<LocalizedPackageInfo> result = new List<LocalizedPackageInfo>();

                // The English culture and its flag follow the native system culture. A US country
                // code selects en-US; anything else, or no native culture, selects en-GB.
                bool isAmericanCulture = false;
                if(ConfigurationManager.NativeSystemCulture != null && string.Compare(LocalizationUtils.GetCountryCode(ConfigurationManager.NativeSystemCulture), "US", true) == 0)
                {
                    isAmericanCulture = true;
                }

                LocalizedPackageInfo enCulturePackage = new LocalizedPackageInfo
                {
                    PackageId = "Reference.en",
                    Culture = new CultureInfo(isAmericanCulture ? "en-US" : "en-GB"),
                    CultureLabel = "English",
                    IsOfficialPackage = true
                };
                enCulturePackage.Contributors.Add(new LocalizedPackageInfo.ContributorInfo("Alex Martin", "http://www.translator.example"));
                // The flag image name is the culture's country code in lower case. The whole image
                // is read into a byte array, and the stream is disposed once it has been read.
                Uri enCultureFlagUri = new Uri("pack://application:,,,/Ixviro.Cooltweak.Editor;component/Resources/images/flags/" + LocalizationUtils.GetCountryCode(enCulturePackage.Culture).ToLowerInvariant() + ".png", UriKind.RelativeOrAbsolute);
                var enCultureFlagResource = Application.GetResourceStream(enCultureFlagUri);
                using (var enCultureFlagStream = enCultureFlagResource.Stream)
                {
                    enCulturePackage.Flag = new byte[enCultureFlagStream.Length];
                    enCultureFlagStream.Read(enCulturePackage.Flag, 0, enCulturePackage.Flag.Length);
                }
                enCultureFlagResource = null;
                result.Add(enCulturePackage);

                LocalizedPackageInfo frCulturePackage = new LocalizedPackageInfo
                {
                    PackageId = "Reference.fr",
                    Culture = new CultureInfo("fr-FR"),
                    CultureLabel = "Français",
                    IsOfficialPackage = true
                };
                frCulturePackage.Contributors.Add(new LocalizedPackageInfo.ContributorInfo("Alex Martin", "http://www.translator.example"));
                Uri frCultureFlagUri = new Uri("pack://application:,,,/Ixviro.Cooltweak.Editor;component/Resources/images/flags/" + LocalizationUtils.GetCountryCode(frCulturePackage.Culture).ToLowerInvariant() + ".png", UriKind.RelativeOrAbsolute);
                var frCultureFlagResource = Application.GetResourceStream(frCultureFlagUri);
                using (var frCultureFlagStream = frCultureFlagResource.Stream)
                {
                    frCulturePackage.Flag = new byte[frCultureFlagStream.Length];
                    frCultureFlagStream.Read(frCulturePackage.Flag, 0, frCulturePackage.Flag.Length);
                }
                frCultureFlagResource = null;
                result.Add(frCulturePackage);

                // The application-wide directory is scanned before the user directory. Null, empty
                // or missing directories are skipped.
                IList<string> potentialPackageDirectories = new List<string>() {
                                                                                 ConfigurationManager.Current.Application.Application.LocalizedPackagesDirectory,
                                                                                 ConfigurationManager.Current.User.Preferences.LocaleDirectory
                                                                                };


                // Maps each culture string to the single .locale file kept for that culture across
                // both directories.
                IDictionary<string, string> foundLocalizedPackages = new Dictionary<string, string>();
                foreach(string packageDirectory in potentialPackageDirectories)
                {
                    if(string.IsNullOrEmpty(packageDirectory)) continue;
                    if(!Directory.Exists(packageDirectory)) continue;

                    IList<string> localePackageFiles = (from string filePath in Directory.GetFiles(packageDirectory, "*.locale") select filePath).ToList();

                    foreach(string localePackageFile in localePackageFiles)
                    {
                        try
                        {
                            // The culture is the last dot-separated part of the name. For
                            // "cooltweak.pack1.fr-FR.locale", removing ".locale" leaves
                            // "cooltweak.pack1.fr-FR", GetExtension then yields ".fr-FR", and
                            // dropping the dot leaves "fr-FR". A name without such a part is
                            // ignored.
                            var fileName        = Path.GetFileNameWithoutExtension(localePackageFile);
                            string cultureName  = (Path.GetExtension(fileName) ?? "").Replace(".", "");
                            if(!string.IsNullOrEmpty(cultureName))
                            {
                                // An unknown culture name throws here. The empty catch below then
                                // skips that file silently, as it does for any I/O error in this
                                // loop.
                                CultureInfo culture = new CultureInfo(cultureName);
                                string cultureCode  = culture.ToString();

                                if(!foundLocalizedPackages.ContainsKey(cultureCode))
                                {
                                    foundLocalizedPackages.Add(cultureCode, localePackageFile);
                                    continue;
                                }

                                // If this path matches the file already recorded for the culture,
                                // it is not treated as a duplicate and nothing is deleted.
                                if(localePackageFile.CompareInvariantCultureIgnoreCase(foundLocalizedPackages[cultureCode])) continue;

                                // For two different files with one culture, the one with the newer
                                // UTC write time is kept and the other is deleted from disk. When
                                // the times are equal, the file just found is deleted and the
                                // first one stays.
                                string toDeleteFile = localePackageFile;

                                DateTime previousLocaleWriteTime = new FileInfo(foundLocalizedPackages[cultureCode]).LastWriteTimeUtc;
                                DateTime currentLocaleWriteTime  = new FileInfo(localePackageFile).LastWriteTimeUtc;
                                if(currentLocaleWriteTime.CompareTo(previousLocaleWriteTime) > 0)
                                {
                                    toDeleteFile = foundLocalizedPackages[cultureCode];
                                    foundLocalizedPackages[cultureCode] = localePackageFile;
                                }
                                File.Delete(toDeleteFile);
                            }
                        }
                        catch
                        {}
                    }
                }

                // Each surviving file is loaded as an assembly. A failure is traced with the file
                // path, and only that pack is skipped.
                foreach(var foundLocalizedPackage in foundLocalizedPackages.Values)
                {
                    try
                    {
                        var packageInfo = LoadPackageInfoFromFile(foundLocalizedPackage);
                        if(packageInfo != null && !result.Any(p => p.Culture.ToString() == packageInfo.Culture.ToString()))
                        {
                            result.Add(packageInfo);
                        }
                    }
                    catch(Exception e)
                    {
                        ErrorManager.TraceErrorAsync(new WrappedErrorException("LocalizationManager_00001", "Erreur lors du chargement du pack de langue", e) { Data = { { "LocalizationManager.LoadLocalizedPackagesListInternal.file", foundLocalizedPackage } } }, ErrorGravities.Error);
                    }
                }

                return result;
            }

            /// <summary>
            /// Turns a pack assembly into catalogue metadata only: id, culture, label, official
            /// flag, flag image and contributors. AssemblyPath is kept so GetResourceDictionary can
            /// reload the strings later. Returns null when loading yields no package.
            /// </summary>
            private LocalizedPackageInfo LoadPackageInfoFromFile(string filePath)
            {
                var loadedPackageInfo = LoadPackageFromFile(filePath);
                if(loadedPackageInfo == null || loadedPackageInfo.Package == null) return null;

                LocalizedPackageInfo result = new LocalizedPackageInfo
                {
                    PackageId           = loadedPackageInfo.Package.Id,
                    AssemblyPath        = filePath,
                    Culture             = loadedPackageInfo.Package.Culture,
                    CultureLabel        = loadedPackageInfo.Package.CultureLabel,
                    IsExternalPackage   = true,
                    IsOfficialPackage   = loadedPackageInfo.IsOfficial,
                    Flag                = loadedPackageInfo.FlagData
                };
                
                if(loadedPackageInfo.Package.Contributors != null)
                {
                    foreach(IContributor contributor in loadedPackageInfo.Package.Contributors.Values)
                        result.Contributors.Add(new LocalizedPackageInfo.ContributorInfo(contributor.Label, contributor.Url));
                }

                // The strings are cleared once the metadata is copied, so the catalogue does not
                // hold every pack's strings. They are loaded again only for the culture being
                // applied.
                loadedPackageInfo.Package.Values.Clear();
                loadedPackageInfo.Package = null;
                loadedPackageInfo = null;

                return result;
            }

            /// <summary>
            /// Loads the file as an assembly by its path. Despite the .locale extension, the file
            /// must be a .NET assembly or this throws. The list builder traces that error, and
            /// GetResourceDictionary passes it on to LoadLocalizedDictionaries.
            /// </summary>
            private LocalizedPackageLoadInfo LoadPackageFromFile(string filePath)
            {
                var asm = Assembly.LoadFile(filePath);
                return LoadPackageFromAssembly(asm);
            }

            private LocalizedPackageLoadInfo LoadPackageFromAssembly(Assembly asm)
            {
                LocalizedPackageLoadInfo result = new LocalizedPackageLoadInfo();

                if (asm == null) return null;

                // Index 0 decides whether loading goes on, and index 1 becomes IsOfficial.
                var credentialCheck = CheckLocalizedPackageCredential(asm);
                if (!credentialCheck[0]) return null;

                result.IsOfficial = credentialCheck[1];

                Type loaderType = null;
                // Takes the first public type implementing the IPackageLoader interface, matched
                // by its full name. If there is none, the result is returned with a null Package.
                foreach (Type type in asm.GetExportedTypes())
                {
                    if (type.GetInterface("Ixviro.Cooltweak.Localization.IPackageLoader") != null)
                    {
                        if (type != null)
                        {
                            loaderType = type;
                            break;
                        }
                    }
                }

                if (loaderType != null)
                {
                    // The loader is created by type name through a parameterless constructor. Its
                    // package then supplies the flag image as a stream from the same assembly.
                    var loader = asm.CreateInstance(loaderType.FullName) as IPackageLoader;
                    result.Package = loader.LoadLocalizedPackage();

                    using (Stream flagResourceStream = result.Package.GetPackageFlag(asm))
                    {
                        result.FlagData = new byte[flagResourceStream.Length];
                        flagResourceStream.Read(result.FlagData, 0, (int)flagResourceStream.Length);
                    }
                }
                return result;
            }

            /// <summary>
            /// [0]: the pack can be loaded (it has an assembly name); [1]: the pack is official,
            /// i.e. signed with the same public key as this product's own assembly. An unsigned
            /// pack, or any pack while this product is unsigned, is never official.
            /// </summary>
            private static bool[] CheckLocalizedPackageCredential(Assembly asm)
            {
                // A missing token is replaced by an empty array, so SequenceEqual never receives
                // null.
                var own = typeof(LocalizationManager).Assembly.GetName().GetPublicKeyToken() ?? new byte[0];
                var pack = asm.GetName().GetPublicKeyToken() ?? new byte[0];
                return new[] { true, own.Length > 0 && own.SequenceEqual(pack) };
            }

            /// <summary>
            /// Copies each key and the inner Value of each localized entry into a new dictionary. A
            /// null package yields an empty dictionary.
            /// </summary>
            private ResourceDictionary GetResourceDictionary(ILocalizedPackage package)
            {
                ResourceDictionary result = new ResourceDictionary();
                if (package == null) return result;

                foreach (var localizedValue in package.Values)
                {
                    result.Add(localizedValue.Key, localizedValue.Value.Value);
                }

                return result;
            }

            /// <summary>
            /// Resolves the culture through GetPackage, so an unknown culture silently gets the
            /// first pack's strings. External packs are reloaded from their assembly file.
            /// Built-ins come from a XAML dictionary chosen by two-letter language, so en-US and
            /// en-GB both load "LocalizedStrings.en.xaml".
            /// </summary>
            private ResourceDictionary GetResourceDictionary(CultureInfo culture)
            {
                ResourceDictionary result;

                var package = GetPackage(culture);
                if (package.IsExternalPackage)
                {
                    var loadedPackage = LoadPackageFromFile(package.AssemblyPath).Package;
                    result = GetResourceDictionary(loadedPackage);
                }
                else
                {
                    string dcUrl = "/Ixviro.Cooltweak.Editor;component/Dictionaries/LocalizedStrings." + package.Culture.TwoLetterISOLanguageName + ".xaml";
                    result = (ResourceDictionary)Application.LoadComponent(new Uri(dcUrl, UriKind.RelativeOrAbsolute));
                    result.Source = new Uri(dcUrl, UriKind.RelativeOrAbsolute);
                }

                // Marker entry holding the pack's culture string. LoadLocalizedDictionaries finds
                // merged dictionaries by this key to replace them, and reads it back to learn
                // which culture was actually loaded.
                result.Add("Ixviro.Cooltweak.Locale", package.Culture.ToString());

                return result;
            }

        #endregion


        #region Public Methods

            /// <summary>
            /// Rebuilds the catalogue and the configuration's SupportedUICultures together, in list
            /// order, so both stay in step. Two packs with the same culture string would make the
            /// dictionary Add throw, but the internal list already drops such duplicates.
            /// </summary>
            public void LoadLocalizedPackagesList()
            {
                LocalizedPackages.Clear();

                ConfigurationManager.Current.Application.Application.SupportedUICultures.Clear();

                var packages = LoadLocalizedPackagesListInternal();
                foreach(LocalizedPackageInfo packageInfo in packages)
                {
                    ConfigurationManager.Current.Application.Application.SupportedUICultures.Add(packageInfo.Culture);
                    LocalizedPackages.Add(packageInfo.Culture.ToString(), packageInfo);
                }
            }

            /// <summary>
            /// Matches exactly on CultureInfo.ToString(). A null or unmatched culture falls back to
            /// the first catalogue entry. First() throws if the catalogue is empty, so
            /// LoadLocalizedPackagesList must have run.
            /// </summary>
            public LocalizedPackageInfo GetPackage(CultureInfo culture)
            {
                if (culture == null) return LocalizedPackages.Values.First();

                var result = (from p in LocalizedPackages
                              where p.Key == culture.ToString()
                              select p.Value
                             ).FirstOrDefault();
                if (result == null)
                    result = LocalizedPackages.Values.First();

                return result;
            }

            public void LoadLocalizedDictionaries(CultureInfo culture, bool isForcedRefresh = false)
            {
                // Removes every merged dictionary that carries the locale marker. The index is
                // decremented after RemoveAt so the element shifted into that slot is not skipped.
                // If one already holds the requested culture and no refresh is forced, the method
                // returns without further changes.
                for (int i = 0; i < Application.Current.Resources.MergedDictionaries.Count; i++)
                {
                    ResourceDictionary dictionary = Application.Current.Resources.MergedDictionaries[i];
                    if (!dictionary.Contains("Ixviro.Cooltweak.Locale")) continue;

                    string currentCultureCode = dictionary["Ixviro.Cooltweak.Locale"] + "";
                    if (currentCultureCode == culture.ToString() && !isForcedRefresh)
                    {
                        return;
                    }
                    Application.Current.Resources.MergedDictionaries.RemoveAt(i--);
                }
                ResourceDictionary culturedResourceDictionary = null;
                // If building the dictionary fails, for example because a pack assembly no longer
                // loads, the error is traced and en-US is used instead. A failure in that fallback
                // is not caught.
                try
                {
                    culturedResourceDictionary = GetResourceDictionary(culture);
                }
                catch (Exception e)
                {
                    ErrorManager.TraceErrorAsync(new WrappedErrorException("LocalizationManager_00002", "Erreur lors du chargement du contenu pack de langue", e) { Data = { { "LocalizationManager.LoadLocalizedDictionaries.culture", culture } } }, ErrorGravities.Error);
                    culture = new CultureInfo("en-US");
                    culturedResourceDictionary = GetResourceDictionary(culture);
                }
                Application.Current.Resources.MergedDictionaries.Add(culturedResourceDictionary);

                // The loaded dictionary may belong to another culture when GetPackage fell back.
                // For example, requesting de-DE with no German pack loads the first pack, and the
                // thread cultures are then set to that pack's culture so formatting matches the
                // strings shown.
                if ((culturedResourceDictionary["Ixviro.Cooltweak.Locale"] + "") != (culture.ToString()))
                {
                    culture = new CultureInfo(culturedResourceDictionary["Ixviro.Cooltweak.Locale"] + "");
                }

                // Both the UI culture and the formatting culture are set on the calling thread
                // only.
                Thread.CurrentThread.CurrentUICulture = culture;
                Thread.CurrentThread.CurrentCulture = culture;
            }

            /// <summary>
            /// Accepts a downloaded pack only if the response is complete and consistent: a
            /// positive DataLength equal to the data array length, a non-empty hash and id, an id
            /// not already in the catalogue, and a file name with no invalid characters. Returns
            /// true only after the written file's hash matches and the catalogue is reloaded.
            /// </summary>
            public bool ImportExternalLocalizedPackage(DownloadLanguagePackResponseData response)
            {
                if (response == null) return false;
                if (response.DataLength <= 0) return false;
                if (string.IsNullOrEmpty(response.DataHash)) return false;
                if (string.IsNullOrEmpty(response.PackageId)) return false;
                if (response.Data == null || response.Data.Length == 0 || response.Data.Length != response.DataLength) return false;

                var testPackage = (from p in LocalizedPackages.Values where p.PackageId == response.PackageId select p).FirstOrDefault();
                if (testPackage != null) return false;

                // The name ends in ".{culture}.locale" so the directory scan can read the culture
                // back from it. For example, id "pack1" and culture "de-DE" give
                // "cooltweak.pack1.de-DE.locale".
                string localeFileName = string.Format(
                                                      "cooltweak.{0}.{1}.locale",
                                                      response.PackageId,
                                                      response.Culture
                                                     );
                if (localeFileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) return false;

                try
                {
                    // The directory and file name are joined without a separator, so
                    // LocaleDirectory must already end with one. An existing file of the same name
                    // is overwritten.
                    string testFile = string.Format(
                                                    "{0}{1}",
                                                    ConfigurationManager.Current.User.Preferences.LocaleDirectory,
                                                    localeFileName
                                                   );
                    using (FileStream fs = new FileStream(testFile, FileMode.Create, FileAccess.Write))
                    {
                        using (BinaryWriter writer = new BinaryWriter(fs))
                        {
                            writer.Write(response.Data);
                        }
                    }

                    // The hash is computed from the file on disk, not from the received bytes, and
                    // compared to DataHash as an exact string. On a mismatch the file is deleted
                    // and the import fails.
                    string testFileHash = testFile.GetFileMD5();
                    if (testFileHash != response.DataHash)
                    {
                        File.Delete(testFile);
                        return false;
                    }

                    // Reloading re-scans both directories. For one culture the scan keeps only the
                    // newer of two files, and an external pack whose culture matches a built-in
                    // one is not listed.
                    LoadLocalizedPackagesList();

                    return true;
                }
                catch(Exception e)
                {
                    WrappedErrorException wrappedException = new WrappedErrorException("LocalizationManager_00003", "Erreur lors de l'importation du pack de langue", e);
                    // Data is replaced with a one-byte array before the response is serialized
                    // into the trace, which keeps the pack payload out of the error record. As a
                    // result, the caller's response object is changed.
                    response.Data = new byte[1];
                    wrappedException.Data.Add("LocalizationManager.ImportExternalLocalizedPackage.response",
                                              response.JSonSerialize(Ixviro.Core.Serializers.JSonSerializeOptions.NoMeta)
                                              );
                    ErrorManager.TraceErrorAsync(wrappedException, ErrorGravities.Error);
                }
                return false;
            }

        #endregion
    }
}

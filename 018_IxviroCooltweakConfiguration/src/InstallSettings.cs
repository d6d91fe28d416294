using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Media;

namespace Ixviro.Cooltweak.Configuration
{
	/// <summary>
	/// An object representing the install settings.
	/// </summary>
	[Serializable]
	public class InstallSettings
	{
		#region Static Fields

		/// <summary>
		/// Represents fallback format encoding mappings.
		/// </summary>
		private static readonly IDictionary<FileFormats, FileFormats> _FileFormatEncoderFallbackMapping = new Dictionary<FileFormats, FileFormats>();

		/// <summary>
		/// Represents the supported WIC codec file extensions.
		/// </summary>
		private static readonly IList<string> _WICSupportedFileExtensions = new List<string>();

		/// <summary>
		/// Represents the available cultures.
		/// </summary>
		private static readonly IList<CultureInfo> _SupportedCultures = new List<CultureInfo>
		{
			new CultureInfo( "en" ),
			new CultureInfo( "tr" ),
			new CultureInfo( "de" ),
			new CultureInfo( "fr" )
		};

		/// <summary>
		/// Represents available operators.
		/// </summary>
		private static readonly IList<OperationTypes> _AvailableOperators = new List<OperationTypes>
		{
			OperationTypes.Resize,
			OperationTypes.Watermark,
			OperationTypes.FacebookPublish,
			OperationTypes.PicasaPublish,
			OperationTypes.TwitterPublish,
			OperationTypes.FlickrPublish,
			OperationTypes.Web500pxPublish,
			OperationTypes.ScriptCommand
		};

		/// <summary>
		/// Represents available operator online services mappings.
		/// </summary>
		private static readonly IDictionary<OperationTypes, OnlineServices> _OperatorOnlineServiceMapping =
			new Dictionary<OperationTypes, OnlineServices>
			{
				{ OperationTypes.FacebookPublish, OnlineServices.FacebookGraphApi },
				{ OperationTypes.PicasaPublish, OnlineServices.GoogleApi },
				{ OperationTypes.TwitterPublish, OnlineServices.TwitterApi },
				{ OperationTypes.FlickrPublish, OnlineServices.FlickrApi },
				{ OperationTypes.Web500pxPublish, OnlineServices.Web500pxApi }
			};

		/// <summary>
		/// Represents a list which contains supported image encoding file formats.
		/// </summary>
		private static readonly IList<FileFormats> _SupportedImageProcessingFileFormats = PopulateSupportedProcessingImageFileFormats();

		#endregion

		#region Public Static Fields

		/// <summary>
		/// Represents maximum configuration file backup count. (Default: 20)
		/// </summary>
		public static readonly int MaxUserConfigFileBackupCount = 20;

		/// <summary>
		/// Represents the product name.
		/// </summary>
		public static readonly string ProductName = "Picture Tune";

		/// <summary>
		/// Represents the product version.
		/// </summary>
		public static readonly string ProductVersion = "3.0.0.0";

		/// <summary>
		/// Represents whether the current build is a beta version.
		/// </summary>
		public static readonly bool IsBetaVersion = false;

		/// <summary>
		/// Represents whether to enable bootstrap feature.
		/// </summary>
		public static readonly bool IsBootstrapEnabled = false;

		/// <summary>
		/// Represents whether to enable sqlite database metadata.
		/// </summary>
		public static readonly bool IsSQLiteDatabaseEnabled = false;

		/// <summary>
		/// Represents product install code.
		/// </summary>
		public static readonly Guid ProductInstallCode = new Guid( "DBED4839-89BD-472E-BB45-F4714EBAE61E" );

		/// <summary>
		/// Represents the shell handler class id (the COM class id of the context menu Handler).
		/// </summary>
		public static readonly Guid ShellHandlerId = new Guid( "33E12C16-0003-0003-0000-FF4694A6914B" );

		/// <summary>
		/// Represents the live editor command id.
		/// </summary>
		public static readonly Guid LiveEditorCommandId = new Guid( "547AB8CD-6375-49B7-B1B7-579A32CF0E21" );

		#endregion

		#region Public Static Properties

		/// <summary>
		/// Gets supported cultures by application.
		/// </summary>
		/// <returns>Returns an enumerable list of <see cref="CultureInfo"/> that contains supported cultures.</returns>
		public static IList<CultureInfo> SupportedCultures
		{
			// Returns the shared list itself on every call, so a change made through it is seen by
			// every caller.
			get { return _SupportedCultures; }
		}

		/// <summary>
		/// Gets available operation types mappings.
		/// </summary>
		public static IList<OperationTypes> AvailableOperators
		{
			// Returns the shared list itself. Only the publish entries in this list have an entry
			// in OperatorOnlineServiceMapping; Resize, Watermark and ScriptCommand do not.
			get { return _AvailableOperators; }
		}

		/// <summary>
		/// Gets available operator online services mappings.
		/// </summary>
		public static IDictionary<OperationTypes, OnlineServices> OperatorOnlineServiceMapping
		{
			// Returns the shared dictionary itself. Looking up an operation that is not a publish
			// operation with the indexer throws, so use TryGetValue for those.
			get { return _OperatorOnlineServiceMapping; }
		}

		/// <summary>
		/// Gets supported image encoding file formats.
		/// </summary>
		public static IList<FileFormats> SupportedProcessingImageFileFormats
		{
			// Reading this property never triggers the codec scan; the scan has already run when
			// the type was initialized.
			get { return _SupportedImageProcessingFileFormats; }
		}

		/// <summary>
		/// Gets the global installer temporary path.
		/// </summary>
		/// <returns>Returns the path of the global installer temporary.</returns>
		public static string GlobalInstallerTemporaryPath
		{
			get
			{
				// Produces "<ProgramData>\Picture Tune\temp". The path is shared by all users of
				// the machine.
				return String.Format(
					"{0}\\{1}\\temp",
					Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ),
					ProductName
				);
			}
		}

		/// <summary>
		/// Gets the global application path.
		/// </summary>
		/// <returns>Returns the path of the application global directory.</returns>
		public static string GlobalApplicationPath
		{
			get
			{
				return String.Format(
					"{0}\\{1}",
					Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ),
					ProductName
				);
			}
		}

		/// <summary>
		/// Gets the global application update path.
		/// </summary>
		/// <returns>Returns the path of the application global update directory.</returns>
		public static string GlobalApplicationUpdatePath
		{
			get
			{
				return String.Format(
					"{0}\\updates",
					GlobalApplicationPath,
					ConfigurationManager.GetInstalledApplicationVersion()
				);
			}
		}

		/// <summary>
		/// Gets the global application patch path.
		/// </summary>
		/// <returns>Returns the path of the application global patch directory.</returns>
		public static string GlobalApplicationPatchPath
		{
			get
			{
				return String.Format(
					"{0}\\patches",
					GlobalApplicationPath,
					ConfigurationManager.GetInstalledApplicationVersion()
				);
			}
		}

		/// <summary>
		/// Gets the global application config path.
		/// </summary>
		/// <returns>Returns the path of the application global config directory.</returns>
		public static string GlobalApplicationConfigPath
		{
			get
			{
				// Produces "<ProgramData>\Picture Tune\config.xml". The file sits directly in the
				// global folder and not under a version folder.
				return String.Format(
					"{0}\\{1}",
					GlobalApplicationPath,
					GlobalApplicationConfigFileName
				);
			}
		}

		/// <summary>
		/// Gets the default install application config path.
		/// </summary>
		/// <returns>Returns the path of the default install application config directory.</returns>
		public static string DefaultInstallApplicationConfigPath
		{
			get
			{
				// Produces "<ProgramData>\Picture Tune\<installed version>\application.conf". This
				// calls ConfigurationManager every time the property is read.
				return String.Format(
					"{0}\\{1}\\{2}",
					GlobalApplicationPath,
					ConfigurationManager.GetInstalledApplicationVersion(),
					ApplicationConfigFileName
				);
			}
		}

		#endregion

		#region Public Static Method

		/// <summary>
		/// Gets the name of the shell handler assembly class.
		/// </summary>
		/// <param name="is64bitOperatingSystem">Determines whether the current process has a 64-bit operating system.</param>
		public static string GetShellHandlerAssemblyName( bool is64bitOperatingSystem )
		{
			// Returns the same name whatever the value of is64bitOperatingSystem.
			return "Ixviro.Tordalor.ShellHandler.dll";
		}

		#endregion

		#region Public Static Properties

		/// <summary>
		/// Gets the editor assembly name.
		/// </summary>
		public static string EditorAssemblyName
		{
			get { return "pictune_ui.exe"; }
		}

		/// <summary>
		/// Gets the engine assembly name.
		/// </summary>
		public static string EngineAssemblyName
		{
			get { return "pictune_engine.exe"; }
		}

		/// <summary>
		/// Gets the editor bootstrap assembly name.
		/// </summary>
		public static string EditorBootstrapAssemblyName
		{
			get { return "pictune_bootstrap_ui.exe"; }
		}

		/// <summary>
		/// Gets the engine bootstrap assembly name.
		/// </summary>
		public static string EngineBootstrapAssemblyName
		{
			get { return "pictune_bootstrap_engine.exe"; }
		}

		/// <summary>
		/// Gets the uninstall process name.
		/// </summary>
		public static string UninstallProcessExeName
		{
			get { return "pictune_uninstaller.exe"; }
		}

		/// <summary>
		/// Gets the default application icon.
		/// </summary>
		public static string DefaultApplicationIcon
		{
			get { return "default.ico"; }
		}

		/// <summary>
		/// Gets the global application config file name.
		/// </summary>
		/// <returns>Returns the global application config file name.</returns>
		public static string GlobalApplicationConfigFileName
		{
			get { return "config.xml"; }
		}

		/// <summary>
		/// Gets the application config file name.
		/// </summary>
		/// <returns>Returns the name of the application config file.</returns>
		public static string ApplicationConfigFileName
		{
			get { return "application.conf"; }
		}

		/// <summary>
		/// Gets the user configuration file name.
		/// </summary>
		public static string UserConfigFileName
		{
			get { return "user.conf"; }
		}

		/// <summary>
		/// Gets the application default resources file name.
		/// </summary>
		public static string ApplicationDefaultResourcesDirectoryName
		{
			get { return "resources"; }
		}

		/// <summary>
		/// Gets the bootstrap directory name.
		/// </summary>
		public static string BootstrapDirectoryName
		{
			get { return "reserve"; }
		}

		/// <summary>
		/// Gets the application default temporary file name.
		/// </summary>
		public static string ApplicationDefaultTempDirectoryName
		{
			get { return "temp"; }
		}

		/// <summary>
		/// Gets the application default help file name.
		/// </summary>
		public static string ApplicationDefaultHelpDirectoryName
		{
			get { return "help"; }
		}

		/// <summary>
		/// Gets the application default updates file name.
		/// </summary>
		public static string ApplicationDefaultUpdatesDirectoryName
		{
			get { return "updates"; }
		}

		/// <summary>
		/// Gets the application default locales file name.
		/// </summary>
		public static string ApplicationDefaultLocalesDirectoryName
		{
			get { return "locales"; }
		}

		/// <summary>
		/// Gets the user default backup file name.
		/// </summary>
		public static string UserDefaultBackupDirectoryName
		{
			get { return "backups"; }
		}

		/// <summary>
		/// Gets the user default licence file name.
		/// </summary>
		public static string UserDefaultLicenceDirectoryName
		{
			get { return "licences"; }
		}

		/// <summary>
		/// Gets the user default resources file name.
		/// </summary>
		public static string UserDefaultResourcesDirectoryName
		{
			get { return "resources"; }
		}

		/// <summary>
		/// Gets the user default locale file name.
		/// </summary>
		public static string UserDefaultLocaleDirectoryName
		{
			get { return "locales"; }
		}

		/// <summary>
		/// Gets the user default updates file name.
		/// </summary>
		public static string UserDefaultUpdatesDirectoryName
		{
			get { return "updates"; }
		}

		/// <summary>
		/// Gets the user default scripts file name.
		/// </summary>
		public static string UserDefaultScriptsDirectoryName
		{
			get { return "scripts"; }
		}

		/// <summary>
		/// Gets the user default icon file name.
		/// </summary>
		public static string UserDefaultResourcesIconDirectoryName
		{
			get { return "icons"; }
		}

		/// <summary>
		/// Gets the user default working directory.
		/// </summary>
		public static string UserDefaultWorkingDirectoryName
		{
			get { return "temp"; }
		}

		/// <summary>
		/// Gets the user default metadata database name. (Default: metadata.db)
		/// </summary>
		public static string UserMetadataDatabaseName
		{
			get { return "metadata.db"; }
		}

		/// <summary>
		/// Gets the default licence file extension.
		/// </summary>
		public static string DefaultLicenceFileExtension
		{
			get { return ".licn"; }
		}

		/// <summary>
		/// Gets the default signature file extension.
		/// </summary>
		public static string DefaultSignatureFileExtension
		{
			get { return ".sgnt"; }
		}

		#endregion

		#region Public Static Methods

		/// <summary>
		/// Gets the current roaming user config path.
		/// </summary>
		/// <param name="userId">Represents the user id. If Null or Empty, a default user id is used.</param>
		/// <returns>Returns the path of the user config by user id.</returns>
		public static string GetCurrentRoamingUserConfigPath( string userId )
		{
			if ( String.IsNullOrEmpty( userId ) )
			{
				userId = "default";
			}

			return GetCutomUserConfigPath(
				Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ),
				userId
			);
		}

		/// <summary>
		/// Gets the current local user config path.
		/// </summary>
		/// <param name="userId">Represents the user id. If Null or Empty, a default user id is used.</param>
		/// <returns>Returns the path of the user config by user id.</returns>
		public static string GetCurrentLocalUserConfigPath( string userId )
		{
			if ( String.IsNullOrEmpty( userId ) )
			{
				userId = "default";
			}

			return GetCutomUserConfigPath(
				Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ),
				userId
			);
		}

		/// <summary>
		/// Gets a custom user configuration file path.
		/// </summary>
		/// <param name="userApplicationData">Represents the user application data path.</param>
		/// <param name="userId">Represents the user id. If Null or Empty, a default user id is used.</param>
		/// <returns>Returns the path of the user configuration file.</returns>
		public static string GetCutomUserConfigPath( string userApplicationData, string userId )
		{
			// Also checked here because this method is public and can be called directly with a
			// null or empty id.
			if ( String.IsNullOrEmpty( userId ) )
			{
				userId = "default";
			}

			return String.Format(
				"{0}\\{1}\\account\\{2}",
				userApplicationData,
				GetUserIdLocaleDirectoryName( userId ),
				UserConfigFileName
			);
		}

		/// <summary>
		/// Gets the current local user directory.
		/// </summary>
		/// <param name="userId">Represents the user id. If Null or Empty, a default user id is used.</param>
		/// <returns>Returns the directory of the user.</returns>
		public static string GetCurrentLocalUserDirectory( string userId )
		{
			if ( String.IsNullOrEmpty( userId ) )
			{
				userId = "default";
			}

			// Produces, for example, "<local AppData>\Picture Tune\locale\default" for an empty
			// id. This is the parent folder of the "account" folder used by
			// GetCurrentLocalUserConfigPath.
			return String.Format(
				"{0}\\{1}",
				Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ),
				GetUserIdLocaleDirectoryName( userId )
			);
		}

		private static string GetUserIdLocaleDirectoryName( string userId )
		{
			// The product name is included, so every per-user path sits under its own "Picture
			// Tune" folder.
			return String.Format( "{0}\\locale\\{1}", ProductName, userId );
		}

		#endregion

		#region Private Static Methods

		/// <summary>
		/// Runs once, from the static initializer of _SupportedImageProcessingFileFormats. C# runs
		/// static field initializers in textual order, so _FileFormatEncoderFallbackMapping and
		/// _WICSupportedFileExtensions must stay declared above that field; moved below it, they
		/// would still be null when this method writes to them.
		/// </summary>
		private static IList<FileFormats> PopulateSupportedProcessingImageFileFormats()
		{
			try
			{
				IList<WICDetector.WicCodecInfo> codecs;

				// The codec list is read inside the using block and walked after the detector has
				// been disposed.
				using ( var codecDetector = new WICDetector() )
				{
					codecs = codecDetector.AdditionalCodecs;
				}

				foreach ( WICDetector.WicCodecInfo codec in codecs )
				{
					foreach ( string extension in codec.FileExtensions )
					{
						// Every extension a codec reports is recorded before any filtering, so
						// GetWICSupportedFileExtensions also returns extensions that map to no
						// known format or to non-image media, and an extension shared by two
						// codecs appears twice.
						_WICSupportedFileExtensions.Add( extension );

						FileFormat format = FileFormat.GetFromFileExtension( extension );

						if ( format.Format == FileFormats.Undefined )
						{
							continue;
						}

						if ( format.MediaType != MediaTypes.Image )
						{
							continue;
						}

						// Marks the format as decodable and displayable through WPF. A codec
						// without a container GUID leaves any container format already set on the
						// format unchanged.
						FileFormat.UpdateFormat(
							format.Format,
							f =>
							{
								f.IsWPFSupported = true;
								f.IsWPFDisplaySupported = true;

								if ( codec.ContainerFormat != Guid.Empty )
								{
									f.WicCodecContainerFormat = codec.ContainerFormat;
								}
							}
						);

						// Each codec-backed image format falls back to Bmp when it is encoded. For
						// Bmp itself this call does nothing, because a format is never mapped to
						// itself.
						SetFileFormatEncoderFallbackMapping( format.Format, FileFormats.Bitmap );
					}
				}
			}
			catch ( Exception ex )
			{
				// A failure while enumerating codecs is only traced. Formats updated before the
				// failure keep their flags, and the list below is still built from whatever
				// FileFormat.SupportedFormats holds at that point.
				ErrorManager.TraceErrorAsync( ex, "Managed WIC", "WIC can not able to retrieve codecs.", ErrorGravities.Error );
			}

			// The result keeps image formats with IsWPFSupported set, plus Custom whatever its
			// media type. It is a snapshot taken once, so flags changed on FileFormat later are
			// not reflected in it.
			return FileFormat.SupportedFormats
				.Where( f => ( f.MediaType == MediaTypes.Image && f.IsWPFSupported ) || ( f.Format == FileFormats.Custom ) )
				.Select( f => f.Format ).ToList();
		}

		#endregion

		#region Public Static Methods

		/// <summary>
		/// Gets a list of the file extensions for the WIC supported codecs.
		/// </summary>
		/// <returns>
		/// Returns an enumerable list of the extensions that contains the file extensions of the WIC supported codecs. If the <see cref="_WICSupportedFileExtensions"/>
		/// has a count of 0, returns an empty list instead of an exception.
		/// </returns>
		public static IList<string> GetWICSupportedFileExtensions()
		{
			// Returns a copy, so callers can change the result without touching the shared list.
			return _WICSupportedFileExtensions.ToList();
		}

		/// <summary>
		/// Sets the encoder fallback format mapping.
		/// </summary>
		/// <param name="format">Represents the actual encoding supported file format.</param>
		/// <param name="fallbackFormat">Represents the encoder fallback file format.</param>
		/// <remarks>
		/// <para>
		/// This method performs a safe data storage in type of dictionary by the parameters entered by the user. Before inserting the new value into the 
		/// dictionary, performs some checks on it, and if there is a value that is entered previously, it will modify this value without creating a new 
		/// one in the dictionary. Since the data is a structure of the type of <see cref="FileFormats"/>, it performs all operations on this basis.
		/// </para>
		/// </remarks>
		public static void SetFileFormatEncoderFallbackMapping( FileFormats format, FileFormats fallbackFormat )
		{
			// Undefined is never stored as a source format, so GetFileFormatEncoderFallbackMapping
			// can use Undefined to mean "no mapping".
			if ( format == FileFormats.Undefined )
			{
				return;
			}

			// A self-mapping is dropped, so a format is never its own fallback.
			if ( format == fallbackFormat )
			{
				return;
			}

			// The first call adds the entry and later calls replace it, so the last fallback set
			// for a format wins.
			if ( !_FileFormatEncoderFallbackMapping.ContainsKey( format ) )
			{
				_FileFormatEncoderFallbackMapping.Add( format, fallbackFormat );
			}
			else
			{
				_FileFormatEncoderFallbackMapping[format] = fallbackFormat;
			}
		}

		/// <summary>
		/// Gets the encoder fallback format mapping.
		/// </summary>
		/// <param name="format">Represents the actual encoding supported file format.</param>
		/// <returns>Returns the fallback file format. If <paramref name="format"/> is Undefined, returns FileFormats.Undefined instead of an exception.</returns>
		public static FileFormats GetFileFormatEncoderFallbackMapping( FileFormats format )
		{
			if ( format == FileFormats.Undefined )
			{
				return FileFormats.Undefined;
			}

			// A format that was never mapped returns Undefined instead of throwing, the same value
			// returned for Undefined input.
			if ( !_FileFormatEncoderFallbackMapping.ContainsKey( format ) )
			{
				return FileFormats.Undefined;
			}

			return _FileFormatEncoderFallbackMapping[format];
		}

		/// <summary>
		/// Gets the service key from specified <see cref="OnlineServices"/>.
		/// </summary>
		/// <param name="service">Represents the key id of the service.</param>
		/// <param name="useLegacy">Indicates whether to enable legacy key retrieval.</param>
		/// <returns>Returns an actual key of the specified service.</returns>
		/// <exception cref="Ixviro.Core.Exceptions.InvalidOperationException"><paramref name="service"/> has invalid value.</exception>
		public static string GetKeyFromService( OnlineServices service, bool useLegacy = false )
		{
			string serviceIdentity = null;

			switch ( service )
			{
				case OnlineServices.GoogleApi:
					serviceIdentity = "www.tordalor.com::GOOGLE_API";
					break;

				case OnlineServices.Web500pxApi:
					serviceIdentity = "www.tordalor.com::WEB_500px";
					break;

				case OnlineServices.FacebookGraphApi:
					serviceIdentity = "www.tordalor.com::FACEBOOK_GRAPH";
					break;

				case OnlineServices.TumblrApi:
					serviceIdentity = "www.tordalor.com::TUMBLR_API";
					break;

				case OnlineServices.FlickrApi:
					serviceIdentity = "www.tordalor.com::FLICKR_API";
					break;

				case OnlineServices.TwitterApi:
					serviceIdentity = "www.tordalor.com::TWITTER_API";
					break;

				// The switch has no case for any other OnlineServices value, so such a value
				// throws instead of producing a key.
				default:
					throw new Ixviro.Core.Exceptions.InvalidOperationException(
						"GetKeyFromService",
						"Invalid product feature: " + service
					);
			}

			// The result starts with "Base64;;" followed by one value. With useLegacy that value
			// is the plain service identity; otherwise it is the 10 characters starting at index 3
			// of the MD5 string of the identity.
			return String.Format(
				"Base64;;{0}",
				useLegacy
					? serviceIdentity
					: CryptographyUtils.GetMD5( serviceIdentity ).Substring( 3, 10 ),
				useLegacy && ( service != OnlineServices.GoogleApi )
					? "0FFEB26C5B3AE3FBF6FAC1F3930EFA9C"
					: "",
				useLegacy
					? "55EF16CC9A9453E858D4E6770568839D"
					: "B23E32BFF15E4283746B7599224E3FC5"
			);
		}

		/// <summary>
		/// Determines whether the key is a service key.
		/// </summary>
		/// <param name="key">Represents the key to determine.</param>
		/// <returns>Returns true if the key is service key, otherwise, false.</returns>
		public static bool IsServiceKey( string key )
		{
			// A null or empty key is never treated as a service key.
			if ( !String.IsNullOrEmpty( key ) )
			{
				// The first suffix is compared against the lowercased key, so it matches in any
				// letter case. The second suffix is compared against the key exactly as given, so
				// it is case-sensitive.
				return key
					.ToLowerInvariant()
					.EndsWith( "af9ee9f3724b8807c8d1e109efc2f030" )
					|| key.EndsWith( "LEGACY_SERVICE_KEY_SUFFIX" );
			}

			return false;
		}

		#endregion
	}
}

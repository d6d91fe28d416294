using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using Ixviro.Cooltweak.Web;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Media;

namespace Ixviro.Cooltweak.Configuration
{
	public class ConfigurationInstance
	{
		/// <summary>
		/// Created once per instance, so every temporary folder made by this instance shares one
		/// per-run id.
		/// </summary>
		private readonly Guid appExecutionId = Guid.NewGuid();

		public event EventHandler Loading;

		protected void OnLoading()
		{
			if (Loading != null)
				Loading(this, new EventArgs());
		}

		public event EventHandler Loaded;

		protected void OnLoaded()
		{
			if (Loaded != null)
				Loaded(this, new EventArgs());
		}

		public Guid AppExecutionId
		{
			get { return appExecutionId; }
		}



		private string appExecutionTemporaryPath;
		public string AppExecutionTemporaryPath
		{
			get { return appExecutionTemporaryPath; }
			private set { appExecutionTemporaryPath = value; }
		}

		private CooltweakSettings global;
		/// <summary>
		/// Gets the global settings manager
		/// </summary>
		public CooltweakSettings Global
		{
			get { return global; }
			protected set { global = value; }
		}

		private ApplicationSettings application;
		/// <summary>
		/// Gets or sets the application settings.
		/// </summary>
		public ApplicationSettings Application
		{
			get { return application; }
			protected set { application = value; }
		}

		private UserSettings user;
		/// <summary>
		/// Gets or sets the user settings.
		/// </summary>
		public UserSettings User
		{
			get { return user; }
			protected set { user = value; }
		}





		private string globalConfigFilePath;
		/// <summary>
		/// Gets or sets the global configuration file path.
		/// </summary>
		public string GlobalConfigFilePath
		{
			get { return globalConfigFilePath; }
			set { globalConfigFilePath = value; }
		}




		private string applicationConfigFilePath;
		/// <summary>
		/// Gets or sets the application configuration file path.
		/// </summary>
		public string ApplicationConfigFilePath
		{
			get { return applicationConfigFilePath; }
			set { applicationConfigFilePath = value; }
		}




		private string userLocalConfigFilePath;
		/// <summary>
		/// Gets or sets the user local config file path.
		/// </summary>
		public string UserLocalConfigFilePath
		{
			get { return userLocalConfigFilePath; }
			set { userLocalConfigFilePath = value; }
		}
		/// <summary>
		/// Gets the user local config file directory.
		/// </summary>
		public string UserLocalConfigFileDirectory
		{
			// The trailing backslash lets callers append a file name directly; an unset path gives
			// an empty string rather than null.
			get { return !String.IsNullOrEmpty(UserLocalConfigFilePath) ? Path.GetDirectoryName(UserLocalConfigFilePath) + @"\" : ""; }
		}




		private string userRoamingConfigFilePath;
		/// <summary>
		/// Gets or sets the user roaming config file path.
		/// </summary>
		public string UserRoamingConfigFilePath
		{
			get { return userRoamingConfigFilePath; }
			set { userRoamingConfigFilePath = value; }
		}





		private bool isSystemAccount;
		public bool IsSystemAccount
		{
			get { return isSystemAccount; }
			set { isSystemAccount = value; }
		}


		private string userAccount;
		public string UserAccount
		{
			get { return userAccount; }
			set { userAccount = value; }
		}

		private string realUserAccount;
		public string RealUserAccount
		{
			get { return realUserAccount; }
			set { realUserAccount = value; }
		}





		/// <summary>
		/// Saves the user preferences.
		/// </summary>
		/// <param name="preferences">The preferences.</param>
		public void SaveUserPreferences(UserPreferenceInfo preferences)
		{
			if (preferences == null)
				throw new InvalidArgumentException("preferences", "preferences could not be null");
			if (String.IsNullOrEmpty(UserLocalConfigFilePath))
				throw new InvalidArgumentException("UserLocalConfigFilePath", "User Local Config File Path could not be null");

			// The user file is loaded again and only Preferences is replaced, so other user
			// settings already on disk are kept rather than overwritten by the in-memory User.
			UserSettings settings = Ixviro.Cooltweak.Configuration.ConfigurationManager.LoadUserSettings(UserLocalConfigFilePath, true);
			settings.Preferences = preferences;
			Ixviro.Cooltweak.Configuration.ConfigurationManager.SaveUserSettings(settings, UserLocalConfigFilePath, true);
		}











		/// <summary>
		/// Reloads this instance.
		/// </summary>
		public void Reload()
		{
			#region OnLoading
			OnLoading();
			#endregion

			#region Tracing
			Tracer.Dbg("Loading global configuration file : " + GlobalConfigFilePath);
			Tracer.Dbg("Loading application configuration file : " + ApplicationConfigFilePath);
			Tracer.Dbg("Loading user local configuration file : " + UserLocalConfigFilePath);
			// The roaming path is only traced; Reload never loads it.
			Tracer.Dbg("Loading user roaming configuration file : " + UserRoamingConfigFilePath);
			#endregion

			#region Global
			// The global and application files are required: XDocument.Load throws on a null or
			// missing path, and Loaded is then never raised.
			Global = CooltweakSettings.LoadFromXml(System.Xml.Linq.XDocument.Load(GlobalConfigFilePath));
			#endregion

			#region Application
			Application = ApplicationSettings.LoadFromXml(System.Xml.Linq.XDocument.Load(ApplicationConfigFilePath));
			#endregion

			#region User local
			// A missing or unset user local file leaves User null rather than failing; callers of
			// User must handle null.
			User = !String.IsNullOrEmpty(UserLocalConfigFilePath) && File.Exists(UserLocalConfigFilePath) ? ConfigurationManager.LoadUserSettings(UserLocalConfigFilePath, true) : null;
			#endregion

			#region OnLoaded
			OnLoaded();
			#endregion
		}

		/// <summary>
		/// Gets the app execution temporary path.
		/// </summary>
		public string GetAppExecutionTemporaryPath()
		{
			#region Check
			// The first successful path is cached for the run, so later calls return the same
			// folder without touching the disk.
			if (!String.IsNullOrEmpty(AppExecutionTemporaryPath))
				return AppExecutionTemporaryPath;
			#endregion
			String path = null;
			// Candidates are tried in order: user working directory, application default working
			// directory, local application data, then personal folder. User must be loaded with
			// preferences, since a null User or Preferences throws before any fallback is reached.
			foreach (String workspaceDir in new List<String>() { User.Preferences.WorkingDirectory, Application.DefaultPreferences.WorkingDirectory, Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Environment.GetFolderPath(Environment.SpecialFolder.Personal) })
			{
				if (workspaceDir == null)
					continue;
				// workspaceDir.EndsWith(@"\") is tested twice, so a separator is added unless the
				// directory already ends in a backslash; e.g. "C:\Work" gives
				// "C:\Work\Temp\{AppExecutionId}\" and "C:\Work\" gives the same path without
				// doubling the separator.
				path = String.Format(@"{0}{1}Temp\{2}\", workspaceDir, workspaceDir.EndsWith(@"\") || workspaceDir.EndsWith(@"\") ? "" : @"\", AppExecutionId);
				if (!System.IO.Directory.Exists(path))
				{
					try
					{
						System.IO.Directory.CreateDirectory(path);
					}
					catch
					{
						// A folder that cannot be created makes this candidate be skipped and the
						// next one tried; null is returned only when every candidate fails.
						path = null;
					}
				}
				if (String.IsNullOrEmpty(path))
					continue;
				AppExecutionTemporaryPath = path;
				return path;
			}
			return null;
		}



		/// <summary>
		/// Clears the app execution temporary path.
		/// </summary>
		public void ClearAppExecutionTemporaryPath()
		{
			if (String.IsNullOrEmpty(AppExecutionTemporaryPath))
				return;
			try
			{
				// Recursive delete is tried first; if it fails, only top-level files are deleted
				// one by one and any failures are ignored, so subfolders and locked files may
				// remain.
				Directory.Delete(AppExecutionTemporaryPath, true);
			}
			catch (Exception)
			{
				// EnumerateFiles can itself throw here, for example if the folder no longer
				// exists, and that exception is not caught.
				foreach (string file in Directory.EnumerateFiles(AppExecutionTemporaryPath))
				{
					try
					{
						File.Delete(file);
					}
					catch
					{ /* nothing */ }
				}
			}
			// The cached path is cleared even after a partial cleanup, so the next
			// GetAppExecutionTemporaryPath call reuses the same AppExecutionId folder if it still
			// exists.
			AppExecutionTemporaryPath = null;
		}











	}

	public class UserWorkspaceFolderInfo
	{
		private string resourcesDirectory;
		/// <summary>
		/// Gets or sets the resources directory.
		/// </summary>
		public string ResourcesDirectory
		{
			get { return resourcesDirectory; }
			set { resourcesDirectory = value; }
		}

		private string backupDirectory;
		/// <summary>
		/// Gets or sets the backup directory.
		/// </summary>
		public string BackupDirectory
		{
			get { return backupDirectory; }
			set { backupDirectory = value; }
		}

		private string workingDirectory;
		/// <summary>
		/// Gets or sets the working directory.
		/// </summary>
		public string WorkingDirectory
		{
			get { return workingDirectory; }
			set { workingDirectory = value; }
		}

		private string licenceDirectory;
		/// <summary>
		/// Gets or sets the licence directory.
		/// </summary>
		public string LicenceDirectory
		{
			get { return licenceDirectory; }
			set { licenceDirectory = value; }
		}

		private string localeDirectory;
		/// <summary>
		/// Gets or sets the locale directory.
		/// </summary>
		public string LocaleDirectory
		{
			get { return localeDirectory; }
			set { localeDirectory = value; }
		}

		private string updatesDirectory;
		/// <summary>
		/// Gets or sets the updates directory.
		/// </summary>
		public string UpdatesDirectory
		{
			get { return updatesDirectory; }
			set { updatesDirectory = value; }
		}

		private string scriptsDirectory;
		/// <summary>
		/// Gets or sets the scripts directory.
		/// </summary>
		public string ScriptsDirectory
		{
			get { return scriptsDirectory; }
			set { scriptsDirectory = value; }
		}
	}


	public class DocumentCategory
	{
		private DocumentCategories category;
		/// <summary>
		/// Gets the category.
		/// </summary>
		public DocumentCategories Category
		{
			get { return category; }
			protected set { category = value; }
		}

		/// <summary>
		/// Gets the formats.
		/// </summary>
		public IList<FileFormats> Formats
		{
			get { return formats; }
		}

		/// <summary>
		/// Gets the category.
		/// </summary>
		/// <param name="category">The category.</param>
		public static DocumentCategory GetCategory(DocumentCategories category)
		{
			// A new instance is built on every call; changes made to its Formats list are not
			// shared with other calls.
			return new DocumentCategory(category);
		}

		/// <summary>
		/// The formats
		/// </summary>
		protected readonly IList<FileFormats> formats = new List<FileFormats>();
		/// <summary>
		/// Initializes a new instance of the <see cref="DocumentCategory"/> class.
		/// </summary>
		/// <param name="category">The category.</param>
		protected DocumentCategory(DocumentCategories category)
		{
			Category = category;
			// Categories not listed in this switch get an empty Formats list.
			switch (category)
			{
				case DocumentCategories.Images:
					Formats.Add(FileFormats.Jpeg);
					Formats.Add(FileFormats.Png);
					Formats.Add(FileFormats.Gif);
					Formats.Add(FileFormats.Bitmap);
					break;
				case DocumentCategories.Videos:
					Formats.Add(FileFormats.Avi);
					Formats.Add(FileFormats.Mp4);
					Formats.Add(FileFormats.Mpeg);
					Formats.Add(FileFormats.Mov);
					break;
				case DocumentCategories.Sounds:
					Formats.Add(FileFormats.Mp3);
					break;
			}
		}






		/// <summary>
		/// Gets the dialog filter.
		/// </summary>
		/// <param name="label">The label.</param>
		public string GetDialogFilter(string label)
		{
			#region Check
			// Categories with no formats listed in the constructor yield null, so callers must not
			// pass the result straight into a filter without checking it.
			if (Formats.Count == 0)
				return null;
			#endregion
			List<FileFormat> formatsAsArray = Formats.Select(f => FileFormat.Get(f)).ToList();
			List<string> av = new List<string>();
			foreach (FileFormat format in formatsAsArray)
				av.Add(String.Join(";", format.Extensions.Select(e => "*." + e)));
			// For Images with label "Images" this gives "Images (jpg;png;gif;bmp)|" followed by
			// every extension of each format as "*.ext", joined with semicolons, in the form a
			// file-dialog filter expects.
			return String.Format("{0} ({1})|{2}", label, String.Join(";", Formats.Select(f => f.ToString().ToLowerInvariant())), String.Join(";", av));
		}
	}
}

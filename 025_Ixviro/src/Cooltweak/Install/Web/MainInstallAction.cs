/*
 * Runs as an installer custom action that replaces itself with a downloaded MSI package. Install
 * logs details of the machine, process and user to a log file in the temp folder, then sets the
 * thread culture from Translator so later messages are localized. It opens the download window on
 * a separate STA thread and waits for it to close. It then writes a batch script and starts it
 * without waiting: the script removes this installer by its product code and installs the
 * downloaded file with msiexec.
 */
using System;
using System.Configuration.Install;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Ixviro.Cooltweak.Install.Web
{
	[System.ComponentModel.RunInstaller(true)]
	public class MainInstallAction : Installer
	{
		/// <summary>
		/// Product code passed to msiexec /x; the "B" format wraps it in braces as msiexec expects.
		/// </summary>
		private static readonly Guid WebInstallerId = new Guid("B53706B1-0003-0000-0000-D924451B0721");
		public static readonly string WebInstallerVersion = "3.0.0";

		/// <summary>
		/// Filled on the first read of InstallFileLogPath and reused afterwards, so the path is
		/// built and logged only once per instance.
		/// </summary>
		private string installLogFilePath;
		/// <summary>
		/// Gets the install log file path in system temp directory
		/// </summary>
		protected string InstallFileLogPath
		{
			get
			{
				if(string.IsNullOrEmpty(this.installLogFilePath))
				{
					string logFilePath = Path.GetTempPath();
					// Adds a separator when the temp path lacks a trailing backslash, so the
					// version-stamped file name is never glued onto the folder name.
					if(!logFilePath.EndsWith("\\"))
						logFilePath += "\\";
					logFilePath += string.Format("CoolTweak.WebInstaller.{0}.txt", WebInstallerVersion);

					Tracer.Info(@"Ixviro.Cooltweak: Web installer log file is at " + logFilePath);

					this.installLogFilePath = logFilePath;
				}

				return this.installLogFilePath;
			}
		}

		#region installer actions

		public override void Install(System.Collections.IDictionary stateSaver)
		{
			base.Install(stateSaver);

			InstallTracer tracer = GetInstallTracer();
			tracer.Info(string.Format("Starting CoolTweak Web Installer - version {0}", WebInstallerVersion));
			tracer.Info(@"Install - Environment.Is64BitOperatingSystem: " + Environment.Is64BitOperatingSystem);
			// Guesses the 64-bit framework folder by swapping "Framework" for "Framework64" in the
			// runtime path; the result is only used for the existence check logged below.
			string x64nativeDotNetFrameworkPath = RuntimeEnvironment.GetRuntimeDirectory().Replace("Framework", "Framework64");
			tracer.Info(@"Install - Is x64 .net Framework available: " + Directory.Exists(x64nativeDotNetFrameworkPath));
			tracer.Info(@"Install - CultureInfo.CurrentCulture: " + CultureInfo.CurrentCulture);
			tracer.Info(@"Install - CultureInfo.CurrentUICulture: " + CultureInfo.CurrentUICulture);
			tracer.Info(@"Install - RegionInfo.CurrentRegion.TwoLetterISORegionName: " + RegionInfo.CurrentRegion.TwoLetterISORegionName);
			tracer.Info(@"Install - IsElevated " + new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator).ToString());
			tracer.Info(string.Format("Install - User is {0}", WindowsIdentity.GetCurrent().Name));
			// Each identity property is read in its own try, so a property that throws skips only
			// its own log line.
			try
			{
				tracer.Info(string.Format("Install - User SID is {0}", WindowsIdentity.GetCurrent().User != null ? WindowsIdentity.GetCurrent().User.Value : null));
			}
			catch { }
			try
			{
				tracer.Info(string.Format("Install - User Owner SID {0}", WindowsIdentity.GetCurrent().Owner != null ? WindowsIdentity.GetCurrent().Owner.Value : null));
			}
			catch { }
			try
			{
				tracer.Info(string.Format("Install - User AuthenticationType is {0}", WindowsIdentity.GetCurrent().AuthenticationType));
			}
			catch { }
			try
			{
				tracer.Info(string.Format("Install - User ImpersonationLevel is {0}", WindowsIdentity.GetCurrent().ImpersonationLevel));
			}
			catch { }
			try
			{
				tracer.Info(string.Format("Install - User IsSystem {0}", WindowsIdentity.GetCurrent().IsSystem));
			}
			catch { }
			tracer.Info(string.Format("Install - User ApplicationData path is {0}", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)));
			tracer.Info(string.Format("Install - User LocalApplicationData path is {0}", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)));


			// The static culture and country are set before the Translator is built; the thread
			// cultures are then switched to the supported culture it selected.
			Translator.SystemInitialCulture = CultureInfo.CurrentCulture;
			Translator.SystemInitialOSCountry = RegionInfo.CurrentRegion.TwoLetterISORegionName;
			Translator translator = new Translator(CultureInfo.CurrentCulture);
			Thread.CurrentThread.CurrentCulture = translator.Culture;
			Thread.CurrentThread.CurrentUICulture = translator.Culture;
			tracer.Info(@"Install - Current matching supported culture: " + translator.Culture);
			tracer.Info(@"Install - CultureInfo.CurrentUICulture: " + CultureInfo.CurrentUICulture);

			#region display window & download file
			// Blocks until the download window closes, and throws InstallException unless the
			// download succeeded.
			string downloadedFilePath = this.LaunchDownloadInSTAThread();//actual download action in progress dialog

			tracer.Dbg(@"Install - Msi to invoke for software install: " + downloadedFilePath);
			#endregion

			#region escape installer self-deletion
			// Ticks make the script name unique, so a script left by an earlier run is not
			// overwritten.
			string tempInstallBatchFile = string.Format("{0}Ixviro.CoolTweak.Install.Web.{1}.bat", Path.GetTempPath(), DateTime.Now.Ticks);
			using(StreamWriter fileWriter = System.IO.File.CreateText(tempInstallBatchFile))
			{
				fileWriter.WriteLine("@ECHO OFF");
				fileWriter.WriteLine("timeout 2");
				// /qn runs the removal with no user interface.
				fileWriter.WriteLine(string.Format(@"msiexec.exe /x{0} /qn", WebInstallerId.ToString("B")));
				fileWriter.WriteLine("timeout 2");
				string appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
				// The downloaded path is quoted so spaces survive; the public property
				// ApplicationData receives the local application data folder.
				fileWriter.WriteLine(@"msiexec.exe /i """ + downloadedFilePath + @""" ApplicationData=""" + appData + @"""");
			}


			System.Diagnostics.ProcessStartInfo processStartInfo = new System.Diagnostics.ProcessStartInfo
			{
				FileName = "cmd.exe",
				Arguments = "/C \"" + tempInstallBatchFile + "\"",
				RedirectStandardInput = false,
				RedirectStandardError = false,
				RedirectStandardOutput = false,
				CreateNoWindow = true,
				ErrorDialog = false,
				UseShellExecute = true,
				WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
				LoadUserProfile = true
			};

			// Major version 6 or later requests elevation with the runas verb, which works only
			// because UseShellExecute is true.
			if(Environment.OSVersion.Version.Major >= 6)
			{
				processStartInfo.Verb = "runas";
				tracer.Info("Install - Using runas verb option");
			}

			tracer.Dbg(@"Install - Launching install script: " + tempInstallBatchFile);
			// The script is not awaited, so Install returns while the script's two-second pauses
			// run.
			System.Diagnostics.Process.Start(processStartInfo);
			#endregion
		}

		#endregion

		/// <summary>
		/// Create a thread and launch the download dialog
		/// </summary>
		private string LaunchDownloadInSTAThread()
		{
			InstallTracer tracer = GetInstallTracer();
			DownloadDialogManager mgr = new DownloadDialogManager(tracer);
			// The WPF window needs an STA thread; Join makes this method wait for the dialog to
			// finish.
			Thread t = new Thread(mgr.ShowDialog);
			t.SetApartmentState(ApartmentState.STA);
			tracer.Info(@"Install - Launching progress window in STA Thread context");
			t.Start();
			t.Join();
			tracer.Info(@"Install - progress window has finished with state: " + mgr.Result);

			// Result stays null when ShowDialog caught an exception before the window returned;
			// false or null are reported as different errors.
			if(mgr.Result == null)
			{
				Translator translator = new Translator(CultureInfo.CurrentCulture);
				throw new InstallException(translator.GetMessage(Translator.Messages.ErrorDownloadProblem));
			}
			if(mgr.Result != true)
			{
				Translator translator = new Translator(CultureInfo.CurrentCulture);
				throw new InstallException(translator.GetMessage(Translator.Messages.ErrorUserAbortInstall));
			}
			tracer.Info(@"Install - downloaded file is: " + mgr.DownloadedFilePath);

			return mgr.DownloadedFilePath;
		}

		private InstallTracer GetInstallTracer()
		{
			return InstallTracer.Get(this.InstallFileLogPath);
		}

		/// <summary>
		/// Carries the dialog outcome from the STA thread back to the caller, which reads Result
		/// and DownloadedFilePath only after Join.
		/// </summary>
		public class DownloadDialogManager
		{
			private InstallTracer Tracer { get; set; }
			private MainWindow Window { get; set; }
			public bool? Result { get; set; }
			public string DownloadedFilePath { get; private set; }

			public DownloadDialogManager(InstallTracer tracer)
			{
				this.Tracer = tracer;
			}

			public void ShowDialog()
			{
				try
				{
					Window = new MainWindow();
					// Hands the view model the dispatcher of the thread that will run the window.
					Window.ViewModel.MainThreadDispatcher = Dispatcher.FromThread(Thread.CurrentThread);
					Window.ViewModel.Error += ViewModel_Error;
					// The download starts before ShowDialog, which runs the window's message loop
					// until it closes.
					Window.ViewModel.StartProcess();
					Result = Window.ShowDialog();
					DownloadedFilePath = Window.ViewModel.DownloadedFilePath;
				}
				catch(Exception ex)
				{
					this.Tracer.Error("erreur lors du téléchargement du logiciel", ex);
				}
			}

			/// <summary>
			/// Turns the view model's error message into an InstallException, logs it and throws it
			/// back to the code that raised the event.
			/// </summary>
			private void ViewModel_Error(object sender, EventArgs<string> e)
			{
				InstallException ex = new InstallException(e.Value);
				this.Tracer.Error("Error in download window process: ", ex);
				throw ex;
			}
		}
	}
}

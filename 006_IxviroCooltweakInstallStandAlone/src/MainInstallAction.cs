using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using Process = System.Diagnostics.Process;

namespace Ixviro.Cooltweak.Install.StandAlone
{
  /// <summary>
  /// Setup runs Install through RunInstaller. It does not install anything itself; it hands the
  /// work to a batch script that starts after setup exits.
  /// </summary>
  [RunInstaller(true)]
  public class MainInstallAction : Installer
  {
    /// <summary>
    /// Built lazily on first use. The path message is queued because no log file exists yet to
    /// receive it.
    /// </summary>
    protected string InstallFileLogPath
    {
      get
      {
        if (string.IsNullOrEmpty(installLogFilePath))
        {
          installLogFilePath = Path.Combine(TemporaryDirectory, string.Format("CoolTweak.StandaloneInstaller.{0}.txt",InstallerProductVersion));

          var m = "Ixviro.Cooltweak: Standalone Installer log file is at " + installLogFilePath;
          Trace.WriteLine(m);
          PendingTraces.Add(m);
        }

        return installLogFilePath;
      }
    }


    /// <summary>
    /// Creates the CommonApplicationData\Ixviro\Cooltweak\install chain one level at a time. On
    /// any failure it falls back to the user's temp path, and the result is cached for the rest of
    /// the run.
    /// </summary>
    protected string TemporaryDirectory
    {
      get
      {
        if (string.IsNullOrEmpty(temporaryDirectory))
        {
          try
          {
            var folderList = new List<string>();
            folderList.Add("Ixviro");
            folderList.Add("Cooltweak");
            folderList.Add("install");

            var folderRoot = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            foreach (var folder in folderList)
            {
              folderRoot = Path.Combine(folderRoot, folder);
              if (!Directory.Exists(folderRoot))
              {
                PendingTraces.Add("Initialize - Creating directory: " + folderRoot);
                Directory.CreateDirectory(folderRoot);
              }
            }

            temporaryDirectory = folderRoot;
          }
          catch (Exception e)
          {
            temporaryDirectory = Path.GetTempPath();
            PendingTraces.Add("Initialize - Error creating temporary folder tree, falllback on user's temporary directory. " + e);
          }
        }

        return temporaryDirectory;
      }
    }


    public override void Install(IDictionary stateSaver)
    {
      base.Install(stateSaver);

      // Creating the tracer flushes the messages queued by the path getters into the log.
      var it = GetInstallTracer();

      it.Dbg("Install");

      it.Info("Install - IsElevated " + new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator).ToString());
      it.Info(string.Format("Install - User is {0}", WindowsIdentity.GetCurrent().Name));

      try
      {
        // Each identity probe is guarded separately, so one failing property does not stop the
        // others from being logged.
        it.Info(string.Format("Install - User SID is {0}", (WindowsIdentity.GetCurrent().User != null) ? WindowsIdentity.GetCurrent().User.Value : null));
      }
      catch
      {
      }

      try
      {
        it.Info(string.Format("Install - User Owner SID {0}", (WindowsIdentity.GetCurrent().Owner != null) ? WindowsIdentity.GetCurrent().Owner.Value : null));
      }
      catch
      {
      }

      try
      {
        it.Info(string.Format("Install - User AuthenticationType is {0}", WindowsIdentity.GetCurrent().AuthenticationType));
      }
      catch
      {
      }

      try
      {
        it.Info(string.Format("Install - User ImpersonationLevel is {0}", WindowsIdentity.GetCurrent().ImpersonationLevel));
      }
      catch
      {
      }

      try
      {
        it.Info(string.Format("Install - User IsSystem {0}", WindowsIdentity.GetCurrent().IsSystem));
      }
      catch
      {
      }

      it.Info(string.Format("Install - User ApplicationData path is {0}", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)));
      it.Info(string.Format("Install - User LocalApplicationData path is {0}", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)));
      it.Info(string.Format("Install - User temp path is {0}", Path.GetTempPath()));
      it.Info(string.Format("Install - CommonApplicationData path is {0}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)));

      it.Info("Install - System architecture is: " + (Environment.Is64BitOperatingSystem ? "x64" : "x32"));
      // assemblypath is the installer DLL's path; the MSI packages and data.txt are expected
      // beside it.
      var appDirectory = Path.GetDirectoryName(Context.Parameters["assemblypath"] ?? "");
      if (!appDirectory.EndsWith("\\"))
        appDirectory += "\\";

      var appDataPath = appDirectory + "data.txt";
      // Opening and reading data.txt throws if the file is missing, which aborts Install before
      // any copy or script is made.
      using (var appInfoStream = new FileStream(appDataPath, FileMode.Open, FileAccess.Read))
      using (var appInfoReader = new StreamReader(appInfoStream))
      {
        appInfoReader.ReadToEnd();
      }

      // The package matches the OS bitness, not the process bitness, so a 32-bit setup on 64-bit
      // Windows picks the x64 MSI.
      var msiPath = string.Format("{0}Ixviro.CoolTweak.Setup.{1}.msi", appDirectory, Environment.Is64BitOperatingSystem ? "x64" : "x86");
      it.Info("Install - Core Msi installer to invoke is: " + msiPath);

      // The MSI is copied out of the setup folder so the script still has it after setup ends. The
      // copy overwrites any earlier one of the same version.
      var tempInstall = Path.Combine(TemporaryDirectory, string.Format("Ixviro.CoolTweak.Setup.{0}.{1}.msi",InstallerProductVersion, Environment.Is64BitOperatingSystem ? "x64" : "x86"));

      // copy msi on a temporary directory
      File.Copy(msiPath, tempInstall, true);
      it.Info("Install - Temporary installer path is: " + tempInstall);

      var tempBatch = Path.Combine(TemporaryDirectory, string.Format("Ixviro.CoolTweak.Install.StandAlone.{0}.bat",InstallerProductVersion));

      // The script is recreated from scratch on every run.
      if (File.Exists(tempBatch))
      {
        File.Delete(tempBatch);
      }

      // create execution batch
      using (var strmWriter = File.CreateText(tempBatch))
      {
        strmWriter.WriteLine("@echo OFF");
        strmWriter.WriteLine("");

        strmWriter.WriteLine("echo \"Install batch - Starting Standalone installer core install process\">>\"" + InstallFileLogPath + "\"");

        try
        {
          var p = Process.GetCurrentProcess().Id;
          strmWriter.WriteLine(":loop");
          // Spaces around the PID make find match it as a whole token in the tasklist output.
          // Without them, PID 12 would also match 123.
          strmWriter.WriteLine("tasklist | find \" " + p + " \" >nul");
          // Errorlevel 0 means the PID was found, so the script keeps waiting. Running msiexec
          // before setup releases its own install session would collide with it.
          strmWriter.WriteLine("if not errorlevel 1 (");
          strmWriter.WriteLine("timeout 1");
          strmWriter.WriteLine("echo \"Install batch - Waiting for parent process " + p + " to end\">>\"" + InstallFileLogPath + "\"");
          strmWriter.WriteLine("goto :loop");
          strmWriter.WriteLine(")");
          strmWriter.WriteLine("");
          strmWriter.WriteLine("timeout 2");
          strmWriter.WriteLine("");
        }
        catch (Exception pex)
        {
          it.Error("Install - Error getting current process id", pex);
          // Without a PID there is nothing to poll, so a fixed pause is used instead.
          strmWriter.WriteLine("timeout 3");
        }

        // uninstall old version
        strmWriter.WriteLine(string.Format("call msiexec.exe /x{0} /qn", StandAloneInstallerId.ToString("B")));
        // The quoted echo writes the literal quotes into the log, and %ERRORLEVEL% expands to the
        // exit code of the previous msiexec call.
        strmWriter.WriteLine("echo \"Install batch - Standalone installer uninstall finished with status %ERRORLEVEL%\">>\"" + InstallFileLogPath + "\"");

        strmWriter.WriteLine("");

        // run new version install
        var localPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        strmWriter.WriteLine("call msiexec.exe /i \"" + tempInstall + "\" ApplicationData=\"" + localPath + "\"");
        strmWriter.WriteLine("echo \"Install batch - Core installer install finished with status %ERRORLEVEL%\">>\"" + InstallFileLogPath + "\"");

        strmWriter.WriteLine("");
        strmWriter.WriteLine("del \"" + tempInstall + "\"");
        strmWriter.WriteLine("echo \"Install batch - Core installer file deletion %ERRORLEVEL%\">>\"" + InstallFileLogPath + "\"");

      }

      // Verb is only honoured when UseShellExecute is true: the shell starts the script, hidden,
      // and runas elevates it.
      var pStartInfo = new ProcessStartInfo
                       {
                         FileName = "cmd.exe",
                         Arguments = "/C \"" + tempBatch + "\"",
                         RedirectStandardInput = false,
                         RedirectStandardError = false,
                         RedirectStandardOutput = false,
                         CreateNoWindow = true,
                         ErrorDialog = false,
                         UseShellExecute = true,
                         WindowStyle = ProcessWindowStyle.Hidden,
                         LoadUserProfile = true
                       };

      // make sure we have admin privileges
      if (Environment.OSVersion.Version.Major >= 6)
      {
        pStartInfo.Verb = "runas";
        it.Info("Install - Using runas verb option");
      }

      it.Info("Install - launching install script: " + tempBatch);

      try
      {
        // Start returns once the process is launched; Install does not wait for the script. A
        // launch failure is logged and rethrown so setup fails.
        var started = new Process { StartInfo = pStartInfo }.Start();
        it.Info("Install - install script started: " + started.ToString());
      }
      catch (Exception e)
      {
        it.Error("Install - error launching install script", e);
        throw;
      }
    }


    private static readonly Guid StandAloneInstallerId = new Guid("FBDBC54A-0003-0003-0000-A92A2DC7822A");
    private string installLogFilePath;
    private string temporaryDirectory;

    /// <summary>
    /// The version is embedded in the log, MSI copy and script names, keeping files from different
    /// releases apart.
    /// </summary>
    private string InstallerProductVersion = "3.3.0";

    readonly IList<string> PendingTraces = new List<string>();

    /// <summary>
    /// Replays and then clears the queued messages, so each is logged once even when the tracer is
    /// created more than once.
    /// </summary>
    private InstallTracer GetInstallTracer()
    {
      var it = InstallTracer.Get(InstallFileLogPath);

      if (PendingTraces.Count > 0)
      {
        foreach (var m in PendingTraces)
        {
          it.Info(m);
        }
        PendingTraces.Clear();
      }

      return it;
    }
  }
}

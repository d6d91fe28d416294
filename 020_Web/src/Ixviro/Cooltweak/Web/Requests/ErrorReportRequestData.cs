using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using System.Globalization;
using System.Threading;
using System.Runtime.InteropServices;
using System.Security.Principal;

using Ixviro.Core.Exceptions;


namespace Ixviro.Cooltweak.Web.Requests
{
    /// <summary>
    /// Données spécifiques à envoyer pour le rapport d'erreur
    /// </summary>
    [Serializable]
    public class ErrorReportRequestData
    {
        /// <summary>
        /// Obtient la plateforme système
        /// </summary>
        public string SystemPlateform { get; set; }

        /// <summary>
        /// Obtient la version système
        /// </summary>
        public string SystemVersion { get; set; }

        /// <summary>
        /// Obtient la dernière mise à jour système
        /// </summary>
        public string SystemServicePack { get; set; }

        /// <summary>
        /// Obtient la taille de IntPtr
        /// </summary>
        public int SystemIntPtrSize { get; set; }

        /// <summary>
        /// Obtient le répertoire d'execution du Runtime
        /// </summary>
        public string SystemRuntimeDirectory { get; set; }

        /// <summary>
        /// Obtient la culture système courante
        /// </summary>
        public string UserCulture { get; set; }

        /// <summary>
        /// Obtient le pays système courant
        /// </summary>
        public string UserCountry { get; set; }

        /// <summary>
        /// Obtient le contenu du fichier de paramétrage de l'utilisateur "User.Settings"
        /// </summary>
        public string UserSettingsFileContent { get; set; }

        /// <summary>
        /// Obtient le chemin de l'applicatif
        /// </summary>
        public string ApplicationPath { get; set; }

        /// <summary>
        /// Obtient les arguments en ligne de commande
        /// </summary>
        public string ApplicationArguments { get; set; }

        /// <summary>
        /// Obtient le contenu du fichier de paramétrage de l'application "Cooltweak.Menu.Editor.exe.config"
        /// </summary>
        public string ApplicationSettingsFileContent { get; set; }

        /// <summary>
        /// Obtient le contenu du fichier de paramétrage de l'action si l'erreur y est reliée
        /// </summary>
        public string ActionFileContents { get; set; }

        /// <summary>
        /// Obtient le nom de l'utilisateur sous lequel tourne l'applicatif
        /// </summary>
        public string WindowsIdentityName { get; set; }

        /// <summary>
        /// Obtient le SID de l'utilisateur sous lequel tourne l'applicatif
        /// </summary>
        public string WindowsIdentitySID { get; set; }

        /// <summary>
        /// Obtient true s'il s'agit du SYSTEM
        /// </summary>
        public bool WindowsIdentityIsSystem { get; set; }

        /// <summary>
        /// Obtient la date et l'heure du rapport d'erreur
        /// </summary>
        public DateTime ErrorDate { get; set; }

        /// <summary>
        /// Obtient l'erreur à rapporter
        /// </summary>
        public ErrorRequestData Error { get; set; }

        /// <summary>
        /// Constructeur
        /// </summary>
        public ErrorReportRequestData()
        {
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        public ErrorReportRequestData(Exception ex) : this()
        {
            // Everything gathered here describes the current process and machine when the report
            // is built, not when the error was thrown.
            OperatingSystem system = Environment.OSVersion;

            this.SystemPlateform = system.Platform.ToString();
            this.SystemVersion = system.VersionString;
            this.SystemServicePack = system.ServicePack;
            this.SystemIntPtrSize = IntPtr.Size;
            this.SystemRuntimeDirectory = RuntimeEnvironment.GetRuntimeDirectory();

            // This records the UI culture of the current thread, which may differ from the system
            // culture.
            this.UserCulture = Thread.CurrentThread.CurrentUICulture.ToString();
            this.UserCountry = RegionInfo.CurrentRegion.TwoLetterISORegionName;

            // Failures reading the Windows identity are silently ignored, so the three identity
            // fields can stay null or false. A partial set is possible if one access fails midway.
            try
            {
                WindowsIdentity idd = WindowsIdentity.GetCurrent();

                this.WindowsIdentityName = idd.Name;
                this.WindowsIdentityIsSystem = idd.IsSystem;
                // User can be null for some identities. The NullReferenceException that follows is
                // caught by the empty catch, leaving the SID unset.
                this.WindowsIdentitySID = idd.User.Value;
            }
            catch { }

            string[] args = Environment.GetCommandLineArgs();

            // ApplicationPath receives the whole command line, arguments included, not just the
            // executable path.
            this.ApplicationPath = Environment.CommandLine;
            // The arguments array includes the program path as its first element, so the path also
            // appears in ApplicationArguments.
            this.ApplicationArguments = String.Join(" ", args ?? new string[0]);

            // Local time, unlike the UTC ticks in ApiRequestData.
            this.ErrorDate = DateTime.Now;

            this.Error = new ErrorRequestData(ex);
        }
    }

    /// <summary>
    /// Informations relatives à une erreur
    /// </summary>
    [Serializable]
    public class ErrorRequestData
    {
        /// <summary>
        /// Obtient le code d'erreur
        /// </summary>
        public string ErrorCode { get; set; }

        /// <summary>
        /// Obtient le message d'erreur
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Obtient la pile d'appels de l'erreur
        /// </summary>
        public string StackTrace { get; set; }

        /// <summary>
        /// Obtient les données de l'exception
        /// </summary>
        public IDictionary<string, string> Data { get; set; }

        /// <summary>
        /// Erreur interne
        /// </summary>
        public ErrorRequestData InnerError { get; set; }

        /// <summary>
        /// Constructeur
        /// </summary>
        public ErrorRequestData()
        {
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="exception">Exception à rapporter</param>
        public ErrorRequestData(Exception exception)
        {
            // exception is dereferenced here before the null check below, so a null argument
            // throws at this line.
            this.Message = exception.Message;
            this.StackTrace = exception.StackTrace;
            // Always created, so Data is empty rather than null when the exception carries no
            // data.
            this.Data = new Dictionary<string, string>();

            if (exception != null && exception.Data != null && exception.Data.Count > 0)
            {
                IDictionaryEnumerator enumerator = exception.Data.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    // String.Concat turns a null value into an empty string. Two keys whose text
                    // forms are equal would make Add throw.
                    this.Data.Add(String.Concat(enumerator.Key), String.Concat(enumerator.Value)); 
                }
            }

            BaseException bex = exception as BaseException;
            if (bex != null)
            {
                // Only exceptions derived from BaseException carry an error code; for others
                // ErrorCode stays null.
                this.ErrorCode = bex.ErrorCode;
            }

            if (exception.InnerException != null)
            {
                // Recurses down the whole inner-exception chain, so an error with three nested
                // causes produces three levels of InnerError.
                this.InnerError = new ErrorRequestData(exception.InnerException);
            }
        }
    }
}

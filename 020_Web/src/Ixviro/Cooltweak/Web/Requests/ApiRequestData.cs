using System;

using System.Runtime.InteropServices;
using System.Security.Principal;

using Ixviro.Core;
using Ixviro.Core.Utils;

namespace Ixviro.Cooltweak.Web.Requests
{
    /// <summary>
    /// Données de requêtes de base envoyées a l'API Cooltweak
    /// </summary>
	[Serializable]
	public class ApiRequestData
	{
		#region Properties
        /// <summary>
        /// Obtient le token API
        /// </summary>
		public string ApplicationToken { get; set; }

        /// <summary>
        /// Obtient l'identifiant de l'application
        /// </summary>
		public string ApplicationId { get; set; }

        /// <summary>
        /// Obtient la version de l'application qui traite la requête
        /// </summary>
		public string ApplicationVersion { get; set; }

        /// <summary>
        /// Obtient l'identifiant de session de l'application
        /// </summary>
        public string ApplicationSessionId { get; set; }

		/// <summary>
        /// Obtient la culture de l'application courante
		/// </summary>
        public string UserCulture { get; set; }

        /// <summary>
        /// Obtient le nom d'utilisateur de l'application courante
        /// </summary>
		public string UserName { get; set; }

        /// <summary>
        /// Obtient le nom d'utilisateur Windows
        /// </summary>
		public string RealUserName { get; set; }

        /// <summary>
        /// Obtient si l'application est exécuté avec le compte de service système
        /// </summary>
		public bool IsSystemAccount { get; set; }

        /// <summary>
        /// Obtient l'action de requête
        /// </summary>
		public Api.ApiActions Action { get; set; }

        /// <summary>
        /// Obtient le type de périphérique utilisé par l'utilisateur
        /// Utiliser toujours Desktop pour le moment
        /// </summary>
		public Api.DeviceTypes Device { get; set; }

        /// <summary>
        /// Obtient l'architecture de l'application 32 ou 64 bits
        /// </summary>
		public int Architecture { get; set; }

        /// <summary>
        /// Obtient la date et heure de la génération de la requête en ticks
        /// </summary>
		public long Ticks { get; set; }

        /// <summary>
        /// Obtient le nom de la machine
        /// </summary>
		public string MachineName { get; set; }

        /// <summary>
        /// Obtient le nom court de la culture du système
        /// </summary>
		public string SystemCulture { get; set; }

        /// <summary>
        /// Obtient la version du système d'exploitation
        /// </summary>
		public string SystemName { get; set; }

        /// <summary>
        /// Obtient le nom du produit du système d'exploitation
        /// </summary>
        public string SystemProductName { get; set; }

        /// <summary>
        /// Obtient la version du système d'exploitation
        /// </summary>
        public string SystemVersion { get; set; }

        /// <summary>
        /// Obtient le nom du service-pack du système d'exploitation
        /// </summary>
        public string SystemServicePack { get; set; }

        /// <summary>
        /// Obtient le numéro de version du Runtime du Framework .NET
        /// </summary>
        public string ClrVersion { get; set; }

        /// <summary>
        /// Obtient le nombre de processeur
        /// </summary>
		public int ProcessorCount { get; set; }

        /// <summary>
        /// Obtient la quantité totale de mémoire workingset disponible
        /// </summary>
		public ulong MemorySize { get; set; }

        /// <summary>
        /// Obtient l'identifiant de la licence cliente
        /// </summary>
        public long? LicenceId { get; set; }

        /// <summary>
        /// Obtient en mode server de news si le client ne doit recevoir que les news officielles
        /// </summary>
        public bool IsOnlyCoolTweakNews { get; set; }

        /// <summary>
        /// Info libre
        /// </summary>
        public string BuildMode { get; set; }

        /// <summary>
        /// Info de Virtualisation de l'OS
        /// </summary>
        public string Virtualization { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructeur
        /// </summary>
		public ApiRequestData()
		{
            // Always set to "Release" by this constructor; callers may overwrite it.
            BuildMode = "Release";

            try
            {
                // Parse throws if the WMI property is null or not numeric. The exception is logged
                // and MemorySize then stays 0.
                MemorySize = ulong.Parse(WMIManager.GetProperty("System.Performance.Memory.WorkingSetSize", "WorkingSetSize", true));
            }
            catch (Exception ex)
            {
                LogManager.LogError("Error while retrieving memory size :", ex, "NOMONITORING");
            }

            try
            {
                // On failure IsSystemAccount keeps its default of false.
                IsSystemAccount = WindowsIdentity.GetCurrent().IsSystem;
            }
            catch (Exception ex)
            {
                LogManager.LogError("Error while retrieving system account :",ex, "NOMONITORING");
            }

            UserName = Environment.UserDomainName + "\\" + Environment.UserName;
            RealUserName = UserName;

            #region SystemInfo
            {
                MachineName = Environment.MachineName;

                SystemName = SystemUtils.CurrentSystem.VersionString;
                SystemProductName = SystemUtils.CurrentSystem.ProductName;
                SystemVersion = SystemUtils.CurrentSystem.Version;
                SystemServicePack = SystemUtils.CurrentSystem.ServicePack;
                ClrVersion = SystemUtils.CurrentSystem.ClrVersion;

                // Holds the pointer size in bytes, 8 on a 64-bit system and 4 otherwise, not 32 or
                // 64. It reflects the system, not the process.
                Architecture = SystemUtils.CurrentSystem.Is64BitSystem ? 8 : 4;
                
                // UTC ticks, so the service can compare them with its own clock independently of
                // the client's time zone.
                Ticks = DateTime.UtcNow.Ticks;
                ProcessorCount = Environment.ProcessorCount;

                Virtualization = SystemUtils.CurrentSystem.Virtualization;
            }
            #endregion
        }
		#endregion
	}
}

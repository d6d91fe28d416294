using Ixviro.Core;
using Ixviro.Core.Data;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Serializers;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Configuration.Files;
using Ixviro.Cooltweak.Configuration.Tools;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Common.Data;
using Ixviro.Cooltweak.Common.Features;
using Ixviro.Cooltweak.Common.Messaging;
using Ixviro.Cooltweak.UI;
using Ixviro.Cooltweak.UI.Data;
using Ixviro.Cooltweak.UI.Features;
using Ixviro.Cooltweak.UI.Windows;
using static Ixviro.Cooltweak.UI.Windows.NotificationWindowVM;
using Ixviro.Cooltweak.Web;
using Ixviro.Cooltweak.Web.Api;
using Ixviro.Cooltweak.Web.Requests;
using Ixviro.Cooltweak.Web.Requests.V3;
using Ixviro.Cooltweak.Web.Responses;
using Ixviro.Wpf;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using System.Security.Principal;
using System.Globalization;
using LicenceValidationStatus = Ixviro.Cooltweak.Web.Api.LicenceValidationStatus;
using LiveSettingsWindow = Ixviro.Cooltweak.UI.Windows.LiveSettings.MainWindow;
using LiveSettingsWindowVM = Ixviro.Cooltweak.UI.Windows.LiveSettings.MainWindowVM;
using LiveSettingsActionContextInfo = Ixviro.Cooltweak.UI.Windows.LiveSettings.LiveSettingsActionContextInfo;
using MenuEditorWindow = Ixviro.Cooltweak.UI.Windows.MenuEditor.MainWindow;
using LiveEditorWindow = Ixviro.Cooltweak.UI.Windows.LiveEditor.MainWindow;
using ProcessValidationInfo = Ixviro.Cooltweak.UI.Windows.LiveEditor.ProcessValidationInfo;
using FilePreviewVM = Ixviro.Cooltweak.UI.Controls.LiveEditor.FilePreviewVM;

namespace Ixviro.Cooltweak.Editor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : ApplicationBase, IHostApplication, ILocalizedApplication, IUpgradableApplication, ILicencedApplication
    {
        #region Individual CRITICAL Sections (lock)

        /// <summary>
        /// Section critique pour le chargement des éléments visuels de l'application définis dans App.xaml.
        /// </summary>
        public static readonly object LockAppLoadComponent = new object();

        #endregion

        #region Inner classes

        /// <summary>
        /// Classe de gestion des informations necessaires pour afficher la première visite guidée de l'utilisateur
        /// </summary>
        private class QuickStartTourStartupInfo
        {
            /// <summary>
            /// Obtient ou définit l'indicateur de mise à jour
            /// </summary>
            public bool IsUpdate { get; set; }
            /// <summary>
            /// Obtient ou définit l'indicateur de tour guidé déjà exécuté
            /// </summary>
            public bool NoTour { get; set; }
            /// <summary>
            /// Obtient ou définit la version précédente de l'application
            /// </summary>
            public ShortVersionInfo PreviousVersion { get; set; }
        }

        /// <summary>
        /// Données transmises à la tâche de fond de test des paramètres d'un opérateur
        /// </summary>
        private class EngineSettingTestData
        {
            /// <summary>
            /// Obtient ou définit les paramètres d'action du moteur
            /// </summary>
            public EngineActionSettings Settings { get; set; }
            /// <summary>
            /// Obtient ou définit le chemin d'accès du fichier d'action
            /// </summary>
            public String ActionFilePath { get; set; }
            /// <summary>
            /// Obtient ou définit le chemin d'accès du fichier de sortie attendu
            /// </summary>
            public String OutputFilePath { get; set; }
            /// <summary>
            /// Identifies the run for AbortEngineOperatorSettingsProcess
            /// </summary>
            public Guid RunId { get; set; }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Horodatage au lancement de l'application
        /// </summary>
        private DateTime startDate = DateTime.UtcNow;

        /// <summary>
        /// Indicateur de sortie de l'application
        /// </summary>
        private bool isExiting;

        /// <summary>
        /// Indicateur de mise à jour de l'application
        /// </summary>
        private bool isUpgradeMode;

        /// <summary>
        /// Engine processes of the running operator previews, by run id
        /// </summary>
        private readonly Dictionary<Guid, Process> engineSettingTestProcesses = new Dictionary<Guid, Process>();

        /// <summary>
        /// Écran de démarrage de l'application
        /// </summary>
        private SplashWindow splashWindow;

        /// <summary>
        /// Mode d'utilisation de l'éditeur
        /// </summary>
        private EditorCommandArgumentNames applicationMode;

        /// <summary>
        /// Fenêtre principale de l'éditeur
        /// </summary>
        private IEditorWindow mainWindow;

        /// <summary>
        /// Identifiant de la dernière nouvelle notifiée à l'utilisateur
        /// </summary>
        private Int64 lastNotificationNewsId = 0;

        /// <summary>
        /// (Singleton) Outils d'échange de messages entre instances de l'éditeur
        /// </summary>
        private SingleEditorInstanceMessenger SingleAppMessenger;

        /// <summary>
        /// Informations pour l'initialisation de l'éditeur après l'affichage de l'écran de démarrage
        /// </summary>
        private QuickStartTourStartupInfo EditorQuickStartTourStartupInfo;

        /// <summary>
        /// Technical signal for consistence with splash screen loading trheads
        /// </summary>
        private static ManualResetEvent ResetSplashCreated;
        /// <summary>
        /// Gestionnaire du splash screen de l'application
        /// </summary>
        private static Thread SplashThread;

        #endregion

        /// <summary>
        /// The editor's statistics report is the menu editor's, timed from here to the exit.
        /// </summary>
        public App()
            : base(ApplicationStatistics.AppStatTargets.MenuEditor)
        {
            ApplicationStatistics.NotifyAppConstructor();
        }

        #region Begin Section

        /// <summary>
        /// Section critique pour l'initialisation du splash screen
        /// </summary>
        private static readonly object _InitSplashStateLock = new object();

        /// <summary>
        /// Flag indicating if splash screen state is initialized or not
        /// </summary>
        private static bool _IsSplashInitialized = false;

        /// <summary>
        /// Gets or sets if splash screen is initialized or not
        /// </summary>
        public static bool IsSplashInitialized
        {
            get
            {
                bool gotLock = false;
                try
                {
                    // Monitor.Enter with a ref flag releases the lock only if it was really taken.
                    // The splash thread writes the flag while the UI thread polls it.
                    Monitor.Enter(_InitSplashStateLock, ref gotLock);

                    // retourner l'état du splash
                    return _IsSplashInitialized;
                }
                finally
                {
                    if (gotLock)
                    {
                        Monitor.Exit(_InitSplashStateLock);
                    }
                }
            }
            private set
            {
                bool gotLock = false;
                try
                {
                    Monitor.Enter(_InitSplashStateLock, ref gotLock);

                    // définir l'état du splash
                    _IsSplashInitialized = value;
                }
                finally
                {
                    if (gotLock)
                    {
                        Monitor.Exit(_InitSplashStateLock);
                    }
                }
            }
        }

        #endregion

        #region End Section

        /// <summary>
        /// Start the splash screen on a specific thread
        /// </summary>
        private void ShowSplashScreen()
        {
            // A second call while the splash thread reference is set does nothing.
            // HideSplashScreen clears it.
            if (SplashThread != null) return;

            // create manual reset signal
            ResetSplashCreated = new ManualResetEvent(false);

            // start splash on a new thread
            SplashThread = new Thread(new ThreadStart(ShowSplashScreenInternal));
            // WPF windows need an STA thread. As a background thread, the splash cannot keep the
            // process alive after shutdown.
            SplashThread.SetApartmentState(ApartmentState.STA);
            SplashThread.IsBackground = true;
            SplashThread.Name = "Splash Screen";
            SplashThread.Start();
            ApplicationStatistics.NotifySplashScreenShow();
        }

        /// <summary>
        /// Instanciate and display splash screen from a different thread
        /// </summary>
        private void ShowSplashScreenInternal()
        {
            try
            {
                // set inital state of splash
                IsSplashInitialized = false;

                // instantiate splash
                this.splashWindow = new SplashWindow();

                // show it
                this.splashWindow.Show();

                // allow continue
                ResetSplashCreated.Set();

                // update splashscreen state
                IsSplashInitialized = true;

                // Next lines keep the Dispatcher for this thread.  
                // The splash screen window will automatically close when the dispatcher terminates.
                Dispatcher.Run();

            }
            // Prevent dispatcher termination error
            catch (ThreadAbortException)
            {
                // HideSplashScreen aborts this thread. Catching ThreadAbortException first keeps
                // the abort out of the general catch, which would log it as an error.
                throw;
            }
            catch (Exception ex)
            {
                // rapport d'erreur
                ErrorManager.TraceError(ex, "App_00017", "Erreur lors de l'affichage du splash screen sur un autre thread", ErrorGravities.Important);
            }
        }

        /// <summary>
        /// Close splash screen
        /// </summary>
        private void HideSplashScreen()
        {
            // Aborting ends Dispatcher.Run on the splash thread, and the splash window closes with
            // it.
            if (SplashThread != null)
                SplashThread.Abort();
            SplashThread = null;

            // free resources
            if (ResetSplashCreated != null)
                ResetSplashCreated.Dispose();
            ResetSplashCreated = null;

            // free splash ref on parent thread
            this.splashWindow = null;
            ApplicationStatistics.NotifySplashScreenHide();
        }

        #endregion

        #region Window events

        /// <summary>
        /// Gestionnaire de l'évènement de démarrage de l'application.
        /// </summary>
        /// <param name="sender">Expéditeur de l'évènement.</param>
        /// <param name="e">Données complémentaires sur l'évènement.</param>
        protected void Application_Startup(object sender, StartupEventArgs e)
        {
            // vérifier que l'éditeur a bien le droit de démarrer
            if (!CheckApplicationLockState())
                return;
            ApplicationStatistics.NotifyApplicationStartup();
            ApplicationStatistics.ReportData.Application.Args = e.Args;

            #region Init Trace

            // enregistrer la méthode de gestion des erreurs dispatcher
            DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(Application_DispatcherUnhandledException);

            // attacher un gestionnaire d'évènement pour mettre à jour le fichier des erreurs
            ConfigurationManager.ConfigurationInstanceLoading += ConfigurationManager_ConfigurationInstanceLoading;

            // s'assurer que l'espace de travail de l'utilisateur courant est disponible
            ConfigurationManager.CheckUserWorkspaceAvailablity(
                                    ConfigurationManager.Current.Application,
                                    ConfigurationManager.Current.UserLocalConfigFilePath,
                                    ConfigurationManager.Current.UserRoamingConfigFilePath);
            
            // set current thread culture from user preferences
            Thread.CurrentThread.CurrentUICulture = ConfigurationManager.Current.User.Preferences.Culture;
            // Both cultures come from the user preferences and must be set before
            // LoadExternalDictionaries. That method loads the dictionaries for CurrentUICulture.
            Thread.CurrentThread.CurrentCulture = ConfigurationManager.Current.User.Preferences.Culture;

            // ajouter la culture de l'éditeur aux statistiques d'éditeur
            ApplicationStatistics.ReportData.Application.Culture = Thread.CurrentThread.CurrentUICulture.ToString();

            #endregion

            // charger la liste des dictionnaires du langage
            LocalizationManager.Current.LoadLocalizedPackagesList();

            // ajouter les dictionnaires spécifiques de l'éditeur

            ApplicationStatistics.ReportData.Application.LocalizedCultureFileLoadDuration = (int)Perf.GetExecutionTime(LoadExternalDictionaries);

            // attacher l'évènement déclanché lors du retour d'une action de l'API
            CooltweakProxy.ActionRequested += CooltweakProxy_ActionRequested;
            // The API handlers are hooked before any mode can make an API call, so a lock, licence
            // or news update from the first call is not lost.
            CooltweakProxy.LicenceStateUpdated += CooltweakProxy_LicenceStateUpdated;
            CooltweakProxy.LatestNewsIdUpdated += CooltweakProxy_LatestNewsIdUpdated;
            CooltweakProxy.IsHttpsEnabledChanged += CooltweakProxy_IsHttpsEnabledChanged;

            // initialiser la partie cryptographique de l'application
            ApplicationManager.ReloadLicence();

            // vérifier le mode de l'éditeur
            this.applicationMode = EditorCommandArgumentNames.None;
            // Without arguments the mode stays None. The code skips to the ping and StartEditor at
            // the end.
            if (e.Args != null && e.Args.Length > 0)
            {
                Tracer.Dbg("Paramètres de l'éditeur: " + e.Args[0]);

                try
                {
                    // Any first argument that does not convert leaves the mode at None, so an
                    // unknown switch opens the full editor. The shell menu handler starts the
                    // editor with -k "<action file>" #0: the Action mode.
                    this.applicationMode = e.Args[0] == "-k" ? EditorCommandArgumentNames.Action : e.Args[0].ConvertTo<EditorCommandArgumentNames>();
                }
                catch { }

                // définir le mode d'exécution dans les statistiques
                ApplicationStatistics.ReportData.Application.Mode = (int)this.applicationMode;

                // selon le mode de lancement ...
                if (this.applicationMode == EditorCommandArgumentNames.Action)
                {
                    // en premier lieu envoyer l'information de ping au serveur
                    SendPingRequestAsync();

                    try
                    {
                        // charger les paramètres du fichier xml de l'action
                        String filePath = e.Args[1];
                        // A missing second argument, an unreadable file or bad XML all land in the
                        // catch below, which logs and exits with code 1.
                        ActionSettings action = ActionSettings.LoadFromXml(XDocument.Load(filePath));

                        // chercher la commande correspondant à l'action
                        CommandInfo command = null;
                        if (action.CommandId != Guid.Empty)
                            command = ConfigurationManager.Current.User.Commands
                                .Where(c => c.Id == action.CommandId)
                                .FirstOrDefault();

                        // The shell menu's "Customize" entry names the live editor: it opens on the
                        // action's files, with the command found (none gives an empty one).
                        if (action.CommandId == InstallSettings.LiveEditorCommandId)
                        {
                            var liveEditor = new LiveEditorWindow();
                            foreach (FileMetaInfo file in action.Files)
                                liveEditor.ViewModel.EditorCommonView.Files.Add(new FilePreviewVM(file.File.FullName));
                            liveEditor.ViewModel.SetCommand(command);
                            File.Delete(filePath);
                            this.mainWindow = liveEditor;
                            liveEditor.ViewModel.Cancel += LiveWindow_Cancel;
                            liveEditor.ViewModel.Validate += LiveEditor_Validate;
                            liveEditor.Show();
                            return;
                        }

                        // Needs a known command id and at least one operation. Otherwise neither
                        // the live window nor the engine is started.
                        if (command != null && command.Operations.Count > 0)
                        {
                            // ces opérateurs ne doivent pas ouvrir de fenêtre avant application car leurs paramètres sont déjà définis par la fenêtre de workflow
                            foreach (OperationInfo o in command.Operations.Where(o => o.ParameterMode == OperationParametersDefinitionModes.Live))
                            {
                                if (o.IsWorkflowWindowItem)
                                {
                                    // These operations already got their parameters from the
                                    // workflow window. Switching them to Static keeps the
                                    // engine from asking for the same parameters again before it
                                    // runs.
                                    o.ParameterMode = OperationParametersDefinitionModes.Static;
                                }
                            }

                            // vérifier s'il faut attendre l'apparition de la fenêtre d'édition live
                            if (command.IsLiveEditorRequired())
                            {
                                // montrer le splsah screen
                                ShowSplashScreen();

                                // préparer le contexte de l'action à afficher dans l'éditeur live
                                LiveSettingsActionContextInfo actionContext = new LiveSettingsActionContextInfo();
                                // The file list is copied into the live context before the action
                                // file is deleted, so nothing reads the XML after this point.
                                foreach (FileMetaInfo file in action.Files)
                                    actionContext.Files.Add(file);

                                // supprimer le fichier d'action
                                File.Delete(filePath);

                                // attendre l'initialisation du splash screen
                                while (!IsSplashInitialized)
                                    Thread.Sleep(500);

                                // déclancher l'éditeur live avec la commande sélectionnée
                                var liveWindow = new LiveSettingsWindow();
                                // Built only once the splash thread reports its window shown. The
                                // loop above polls that flag every 500 ms, on the UI thread.
                                liveWindow.ViewModel = new LiveSettingsWindowVM(command, actionContext);
                                this.mainWindow = liveWindow;
                                liveWindow.ViewModel.Cancel += LiveWindow_Cancel;
                                liveWindow.ViewModel.Validate += LiveWindow_Validate;
                                liveWindow.Show();
                            }
                            else
                            {
                                // traiter les fichiers
                                bool succeeded = false;
                                try
                                {
                                    // StartEngine returns false when none of the files is
                                    // supported. In that case it has already opened the
                                    // NoSupportedFile notification, and closing that window shuts
                                    // the editor down through Notification_Closed.
                                    succeeded = StartEngine(command, action.Files);
                                }
                                catch (Exception ex)
                                {
                                    ErrorManager.TraceError(ex, "Editor_00009", "Erreur lors de la prépartion et du lancement des traitements du moteur", ErrorGravities.Blocking);
                                    ShutdownApplication(1);
                                }
                                finally
                                {
                                    // supprimer le fichier d'action
                                    File.Delete(filePath);
                                }

                                // quitter l'application si le moteur a été lancé avec succès.
                                if (succeeded)
                                    ShutdownApplication(0);
                            }
                        }
                        else if (action.CommandId != Guid.Empty)
                        {
                            // an unknown command, or one with nothing to run, is refused and
                            // its action file deleted
                            File.Delete(filePath);
                            ShutdownApplication(1);
                        }

                        // When a command id was given, Startup ends here. The ping and StartEditor
                        // below run only for the other modes.
                        if (action.CommandId != Guid.Empty)
                            return;
                    }
                    catch (Exception ex)
                    {
                        // rapport d'erreur
                        ErrorManager.TraceErrorAsync(ex, "Editor_00001", String.Format("Erreur de l'éditeur en mode {0}", applicationMode), ErrorGravities.Important);

                        // arrêter l'éditeur
                        ShutdownApplication(1);
                        return;
                    }
                }
                else if (this.applicationMode == EditorCommandArgumentNames.Notification)
                {
                    // The second argument is the notification type and falls back to None. The
                    // optional third argument is passed on as data and is null when absent. With
                    // None the notification code exits at once with code 0.
                    CommonNotificationTypes notificationType = (e.Args[1] ?? "").ConvertTo<CommonNotificationTypes>(CommonNotificationTypes.None);
                    String data = (e.Args.Length > 2) ? (e.Args[2] ?? "") : null;
                    ShowNotification(notificationType, data);
                    return;
                }
                else if (this.applicationMode == EditorCommandArgumentNames.Ping)
                {
                    // Runs synchronously on the UI thread before any window exists. The JSON on
                    // standard output is the only result, and the exit code is always 0.
                    PingTestInfo status = PingTest();

                    // écrire le json sur la sortie standard:
                    Console.WriteLine(status.JSonSerialize(JSonSerializeOptions.NoMeta));

                    // arreter l'application
                    ShutdownApplication(0);
                    return;
                }
                else if (this.applicationMode == EditorCommandArgumentNames.AfterFailedInstall)
                {
                    // The second argument is the version that failed to install. Without it
                    // nothing is recorded, and the editor still exits with code 0.
                    if (e.Args.Length > 1)
                    {
                        try
                        {
                            // il semblerait que l'install à échoué !
                            var version = ShortVersionInfo.FromVersion(e.Args[1] ?? "");
                            ConfigurationManager.AddUserAppInstallInfo(version, UserAppVersionInstallInfo.InstallStates.InstallError, "Application upgrade failed");
                        }
                        catch (Exception ex)
                        {
                            // envoyer l'évènement dans le fichier de log de l'utilisateur
                            ErrorManager.TraceError(ex, "Editor_00014", "Erreur lors de l'écriture d'un échec d'upgrade dans le fichier de configuration de l'utilisateur courant", ErrorGravities.Important);
                        }
                    }

                    // stop application
                    ShutdownApplication(0);
                    return;
                }
                else if (this.applicationMode == EditorCommandArgumentNames.ViewActionReport)
                {
                    if (e.Args.Length > 1)
                    {
                        // charger le rapport d'exécution
                        var report = e.Args[1] ?? "";

                        // le document xml
                        EngineProcessResultsXmlDocumentObject actionReport = null;
                        try
                        {
                            XDocument doc = XDocument.Load(report);
                            actionReport = new EngineProcessResultsXmlDocumentObject(doc);

                            // supprimer le fichier rapport
                            File.Delete(report);
                        }
                        catch (Exception ex)
                        {
                            ErrorManager.TraceError(ex, "Editor_00023", "Erreur lors du chargement du fichier de rapport " + report, ErrorGravities.Important);

                            ShutdownApplication(0);
                            return;
                        }

                        var wdw = new ActionReportWindow();
                        wdw.ViewModel.LoadReport(actionReport);
                        // ShowDialog blocks until the report window is closed. Only then does the
                        // shutdown below run.
                        wdw.ShowDialog();
                    }

                    // stop application
                    ShutdownApplication(0);
                    return;
                }
                else if (this.applicationMode == EditorCommandArgumentNames.AfterInstall
                    || this.applicationMode == EditorCommandArgumentNames.AfterUpdate)
                {
                    this.EditorQuickStartTourStartupInfo = new QuickStartTourStartupInfo();
                    this.EditorQuickStartTourStartupInfo.IsUpdate = this.applicationMode == EditorCommandArgumentNames.AfterUpdate;

                    if (this.applicationMode == EditorCommandArgumentNames.AfterUpdate
                        && e.Args.Length > 1)
                    {
                        // récupérer la version précédente
                        try
                        {
                            this.EditorQuickStartTourStartupInfo.PreviousVersion = ShortVersionInfo.FromVersion(e.Args[1]);
                        }
                        catch {}
                    }

                    // ne pas lancer le QuickStart si la version installée a déja été intallée 
                    if (this.EditorQuickStartTourStartupInfo.IsUpdate
                        && this.EditorQuickStartTourStartupInfo.PreviousVersion != null
                        && this.EditorQuickStartTourStartupInfo.PreviousVersion >= ShortVersionInfo.FromVersion("2.1.0"))
                    {
                        // Updates coming from 2.1.0 or later skip the tour. A first install, or an
                        // update whose previous version is missing or unreadable, still shows it.
                        this.EditorQuickStartTourStartupInfo.NoTour = true;
                    }

                    // écrire un statut réussi 
                    try
                    {
                        // Records the running product version as installed for both AfterInstall
                        // and AfterUpdate. A failure here is only logged and the editor still
                        // opens.
                        ConfigurationManager.AddUserAppInstallInfo(ShortVersionInfo.FromVersion(InstallSettings.ProductVersion), UserAppVersionInstallInfo.InstallStates.Ok,
                                                                     this.applicationMode == EditorCommandArgumentNames.AfterInstall 
                                                                     ? "Application first install succeeded" : "Application upgrade succeeded");
                    }
                    catch (Exception ex)
                    {
                        // envoyer l'évènement dans le fichier de log de l'utilisateur
                        ErrorManager.TraceErrorAsync(ex, "Editor_00019", "Erreur lors de l'écriture d'un success d'install ou d'upgrade dans le fichier de configuration de l'utilisateur courant", ErrorGravities.Important);
                    }
                }
            }

            // Reached by None, AfterInstall and AfterUpdate. Action mode sent its own ping
            // earlier.
            SendPingRequestAsync();
            StartEditor(this.applicationMode);
        }

        /// <summary>
        /// Gestionnaire de l'évènement déclanché lors de la fermeture de l'application.
        /// </summary>
        /// <param name="sender">Expéditeur de l'évènement.</param>
        /// <param name="e">Données supplémentaires sur l'évènement.</param>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // envoyer le rapport d'utilisation au serveur cool-tweak
            ApplicationStatistics.NotifyApplicationExit();
            bool statsNeeded = ConfigurationManager.Current.User.Preferences.IsStatsReportEnabled;
            if (statsNeeded)
            {
                // Statistics are sent only when the preference allows them and the mode is None,
                // AfterInstall, AfterUpdate or Action. AfterFailedInstall counts as a full editor
                // mode in IsFullEditorMode, so it is excluded on its own here. Notification, Ping
                // and ViewActionReport never report.
                statsNeeded = (this.applicationMode != EditorCommandArgumentNames.AfterFailedInstall);

                // pas de stats pour la contextuelle
                statsNeeded = statsNeeded && !this.IsNonEditorMode(this.applicationMode);
            }
            if (statsNeeded)
            {
                try
                {
                    // mettre à jour les statistiques du rapport
                    ApplicationStatistics.Update(ConfigurationManager.Current.User);

                    // envoyer le rapport d'utilisation:
                    var proxy = ConfigurationManager.GetCooltweakProxy();
                    proxy.SendStatsReportData(ApplicationStatistics.ReportData);
                }
                catch (ApiResponseException ex)
                {
                    if (ex.IsReportableErrorType)
                        ErrorManager.TraceErrorAsync(ex, "Editor_00013", "Erreur lors de la soumission du rapport de statistiques (API)", ErrorGravities.Important);
                }
                catch { }
            }
        }

        /// <summary>
        /// Gestionnaire de l'évènement déclanché lors de la levée d'une exception globale.
        /// </summary>
        /// <param name="sender">Expéditeur de l'évènement.</param>
        /// <param name="e">Données supplémentaires sur l'évènement.</param>
        void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // rapporter l'erreur système et fermer l'application
            ErrorManager.TraceError(e.Exception, "Editor_00002", "Erreur globale dans l'éditeur", ErrorGravities.Blocking);
            // Exit code 2 marks an unhandled dispatcher error. The exception is not marked
            // handled, and ShutdownApplication shuts the application down.
            ShutdownApplication(2);
        }

        #endregion

        /// <summary>
        /// Gestionnaire de l'évènement déclanché lors du chargement de la configuration par le gestionnaire de configuration
        /// </summary>
        /// <param name="sender">Expéditeur de l'évènement.</param>
        /// <param name="e">Données supplémentaires de l'évènement.</param>
        protected void ConfigurationManager_ConfigurationInstanceLoading(object sender, EventArgs<ConfigurationInstance> e)
        {
            ConfigurationInstance instance = e.Value;

            #region In some situations (Autoupgrade impersonalized with SYSTEM Account) we have to compute another path for user settings

            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            // Runs for every configuration load. Only a process running under the SYSTEM account
            // has its user paths rewritten.
            if (identity.IsSystem)
            {
                // c'est une execution forcée par le compte system : le dossier utilisateur peut etre retourné de façon erronée
                Tracer.Dbg("ConfigurationManager_ConfigurationInstanceLoading current user is System");
                Tracer.Dbg("ConfigurationManager_ConfigurationInstanceLoading - instance.GlobalConfigFilePath: " + instance.GlobalConfigFilePath);
                Tracer.Dbg("ConfigurationManager_ConfigurationInstanceLoading - instance.ApplicationConfigFilePath: " + instance.ApplicationConfigFilePath);
                Tracer.Dbg("ConfigurationManager_ConfigurationInstanceLoading - instance.UserLocalConfigFilePath: " + instance.UserLocalConfigFilePath);
                Tracer.Dbg("ConfigurationManager_ConfigurationInstanceLoading - instance.UserRoamingConfigFilePath: " + instance.UserRoamingConfigFilePath);

                // s'assurer que le compte Windows sélectionnera le données de l'utilisateur interactif !
                try
                {
                    // chercher le username du propriétaire du process Explorer.EXE (donc en session d'utilisateur ACTIF réel)
                    WMIManager.UserAccountInfo curtUser = WMIManager.GetProcessOwnerByProcessName("explorer.exe");
                    // Uses the owner of the first explorer.exe process found. Every case-sensitive
                    // "Default" in both user paths is replaced with that user name. If no owner is
                    // found, or the lookup throws, the paths stay as they were.
                    if (curtUser != null)
                    {
                        // remplacer le 'Default' par la vraie valeur du username
                        instance.UserLocalConfigFilePath = (instance.UserLocalConfigFilePath ?? "").Replace("Default", curtUser.UserName);
                        instance.UserRoamingConfigFilePath = (instance.UserRoamingConfigFilePath ?? "").Replace("Default", curtUser.UserName);
                    }
                }
                catch(Exception ex) {
                    System.Diagnostics.Trace.WriteLine(ex.ToString());
                }
            }

            #endregion

            Tracer.Dbg("ConfigurationManager_ConfigurationInstanceLoading - instance.GlobalConfigFilePath: " + instance.GlobalConfigFilePath);
            Tracer.Dbg("ConfigurationManager_ConfigurationInstanceLoading - instance.ApplicationConfigFilePath: " + instance.ApplicationConfigFilePath);
            Tracer.Dbg("ConfigurationManager_ConfigurationInstanceLoading - instance.UserLocalConfigFilePath: " + instance.UserLocalConfigFilePath);
            Tracer.Dbg("ConfigurationManager_ConfigurationInstanceLoading - instance.UserRoamingConfigFilePath: " + instance.UserRoamingConfigFilePath);
        }

        /// <summary>
        /// Gestionnaire de l'évènement déclanché lors du retour d'une action de l'API.
        /// Grâce à ce gestionnaire, l'API à la possibilité d'envoyer à l'application des instructions qu'il faudra exécuter (par exemple pour bloquer ou débloquer l'application).
        /// </summary>
        /// <param name="sender">Expéditeur de l'évènement.</param>
        /// <param name="e">Information complémentaire sur l'évènement.</param>
        void CooltweakProxy_ActionRequested(object sender, EventArgs<ApiResponseAction> e)
        {
            // Lock, unlock, broadcast and terminate are handled here. Any other action is ignored.
            if (e.Value == null) return;

            switch (e.Value.Action)
            {
                // locked
                case ApiResponseActions.CoolTweakLocked:
                    // Only persists the flag for the next launch. A running editor is not stopped
                    // here, because the lock is only checked at the start of Application_Startup.
                    SetApplicationLockState((int)e.Value.Action);
                    break;

                // unlocked
                case ApiResponseActions.CoolTweakUnlocked:
                    SetApplicationLockState((int)e.Value.Action);
                    break;

                // message to user
                case ApiResponseActions.BroadcastMessage:
                    var data = null as ApiResponsePromptActionData;
                    try
                    {
                        // The broadcast payload is JSON with a title and a message. If it does not
                        // deserialize, no box is shown.
                        data = e.Value.Data.JSonDeserialize<ApiResponsePromptActionData>();
                    }
                    catch
                    {
                        // la donnée n'a pas pu être sérialisée, donc on sort de cette méthode, étant donné que l'on ne peut pas obtenir le message à afficher.
                        break;
                    }

                    MessageBox.Show(data.Message, data.Title);
                    break;

                // the server ends this run after telling the user why
                case ApiResponseActions.Terminate:
                    EndOnDispatcher(e.Value.Data);
                    break;
            }
        }

        /// <summary>
        /// Gestionnaire de l'évènement déclanché lors de la mise à jour de l'état de la licence.
        /// </summary>
        /// <param name="sender">Expéditeur de l'évènement.</param>
        /// <param name="e">Données supplémentaires sur l'évènement.</param>
        void CooltweakProxy_LicenceStateUpdated(object sender, EventArgs<KeyValuePair<long, LicenceValidationStatus>> e)
        {
            // Commencer par vérifier que la licence est bien associée à l'utilisateur courant et que l'état est différent de ce que nous connaissons déja la dernière fois
            long? licenceId = ApplicationManager.GetLicenceId();
            // Ignores updates when no local licence exists or when they concern another licence.
            if (!licenceId.HasValue || e.Value.Key != licenceId.Value) return;

            // assembler l'id de licence et le status
            String eye = e.Value.Key + "*" + e.Value.Value.ToString("d");

            // le serveur à mis le statut à jour ! On mémorise au mieux !
            String entryName = CryptographyUtils.GetValue(ApplicationSettings.p80d4aadcd051cbce195d4713cfb58aa8);
            String coub = CryptographyUtils.GetValue(ConfigurationManager.GetUserSecuredEntry(entryName, UserEntryScopes.Application));
            // The stored value is "<licence id>*<status as integer>". For example, licence 42 with
            // status value 3 gives "42*3". It is written only when it differs from the stored one,
            // so repeated identical updates cause no write.
            if (eye != coub)
                ConfigurationManager.SetUserSecuredEntry(entryName, eye.ToSecureString(), UserEntryScopes.Application);

            // a licence the server forbids ends the editor; Forbidden is tested as a flag, so it
            // ends it even when combined with other statuses
            if (e.Value.Value.HasFlag(LicenceValidationStatus.Forbidden))
            {
                EndOnDispatcher(e.Value.Value.ToString("G"));
            }
        }

        /// <summary>
        /// Tells the user why and ends the editor, on the application's dispatcher: a call made on
        /// a worker thread raises the server's handlers there.
        /// </summary>
        private void EndOnDispatcher(string message)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                MessageBox.Show(message);
                ShutdownApplication(0);
            }));
        }

        /// <summary>
        /// Évènement levé lors de la mise à jour de l'identifiant de la dernière news.
        /// </summary>
        /// <param name="sender">Expéditeur de l'évènement.</param>
        /// <param name="e">Données supplémentaires sur l'évènement.</param>
        void CooltweakProxy_LatestNewsIdUpdated(object sender, EventArgs<long> e)
        {
            // Only the short-lived modes (Action, Ping, ViewActionReport) start a separate
            // notification process. The full editor and the notification process itself never do.
            if (IsFullEditorMode(this.applicationMode) || this.applicationMode == EditorCommandArgumentNames.Notification)
                return;

            // récupérer les dernières notifications disponibles
            if (ConfigurationManager.IsUserUnreadNews(e.Value) && lastNotificationNewsId != e.Value)
            {
                // demande de notification, utilisez une copie !
                this.lastNotificationNewsId = e.Value;
                // lastNotificationNewsId stops this process from starting a second notification
                // for the same news id. Another editor process keeps its own value.
                StartNewNotificationProcess(CommonNotificationTypes.NewsNotification);
            }
        }

        /// <summary>
        /// The API tells whether it is reached over HTTPS; the next proxies follow it.
        /// </summary>
        void CooltweakProxy_IsHttpsEnabledChanged(object sender, EventArgs<bool> e)
        {
            ConfigurationManager.IsApiHttpsEnabled = e.Value;
        }

        /// <summary>
        /// Handler raised when the user click the apply button in the Live Settings window
        /// </summary>
        /// <param name="sender">Live window object</param>
        /// <param name="e">Event Args</param>
        protected void LiveWindow_Validate(object sender, EventArgs<CommandInfo> e)
        {
            var vm = sender as LiveSettingsWindowVM;
            IList<CommandInfo.ValidationMessage> validationMessages = new List<CommandInfo.ValidationMessage>();
            // When the command fails validation, the handler returns and the live window stays
            // open for correction.
            if (vm == null || e.Value == null || CommandInfo.GetOperatorsState(e.Value, out validationMessages) == CommandInfo.ValidationStates.Error)
                return;

            // traiter les fichiers
            bool succeeded = false;
            try
            {
                // The engine receives the files from the view model's action context, with the
                // command as edited in the live window.
                succeeded = StartEngine(e.Value, vm.ActionContext.Files);
            }
            catch (Exception ex)
            {
                ErrorManager.TraceError(ex, "Editor_00003", "Erreur lors de la prépartion et du lancement des traitements du moteur", ErrorGravities.Blocking);
            }

            // quitter l'application si le moteur a été lancé avec succès.
            if (succeeded)
                ShutdownApplication(0);
        }

        /// <summary>
        /// Handler raised when the user starts the job from the live editor: the engine runs the
        /// edited command on the files, with the metadata edited in the editor.
        /// </summary>
        protected void LiveEditor_Validate(object sender, EventArgs<ProcessValidationInfo> e)
        {
            bool succeeded = false;
            try
            {
                succeeded = StartEngine(e.Value.Command, e.Value.Files.Select(f => f.File).ToList(), e.Value.Files);
            }
            catch (Exception ex)
            {
                ErrorManager.TraceError(ex, "Editor_00003", "Erreur lors de la prépartion et du lancement des traitements du moteur", ErrorGravities.Blocking);
            }

            // quitter l'application si le moteur a été lancé avec succès.
            if (succeeded)
                ShutdownApplication(0);
        }

        /// <summary>
        /// Handler raised when the user click the cancel button in the Live Settings window
        /// </summary>
        /// <param name="sender">Live window object</param>
        /// <param name="e">Event Args</param>
        protected void LiveWindow_Cancel(object sender, EventArgs e)
        {
            // hide window and quit
            ShutdownApplication(0);
        }

        #region Single Instance Management

        /// <summary>
        /// Attacher les messageries Single Instance de l'instance courante
        /// </summary>
        private void AttachSingleInstanceMessaging()
        {
            // instancier le singleton si nécessaire
            if (SingleAppMessenger == null)
                SingleAppMessenger = new SingleEditorInstanceMessenger(AppInstanceId);
            
            // The handler is subscribed before messaging starts, so the first message received
            // already has a listener.
            SingleAppMessenger.MessageReceived += SingleAppMessenger_MessageReceived;
            SingleAppMessenger.AttachMessaging();

        }

        /// <summary>
        /// Détacher les messageries Single Instance de l'instance courante
        /// </summary>
        private void DetachSingleInstanceMessaging()
        {
            // retourner si pas de singleton instancié
            if (SingleAppMessenger == null)
                return;

            // The messenger is dropped so this instance no longer answers other editors during
            // shutdown.
            SingleAppMessenger.MessageReceived -= SingleAppMessenger_MessageReceived;
            SingleAppMessenger.DetachMessaging();
            SingleAppMessenger = null;
        }

        /// <summary>
        /// Traiter les messages envoyés par les autres instances de l'éditeur
        /// </summary>
        /// <param name="sender">Expéditeur de l'évènement</param>
        /// <param name="e">Données de l'évènement</param>
        void SingleAppMessenger_MessageReceived(object sender, EventArgs<SingleEditorInstanceMessageInfo> e)
        {
            try
            {
                // Every instance receives its own broadcasts too. Messages are filtered by the
                // instance Guid so an editor never answers or closes itself.
                if (e.Value.InstanceId == AppInstanceId)
                    return;

                // Single-instance handshake. A starting editor announces itself with IsVisible
                // false from StartEditor. An editor already running answers with IsVisible true
                // and brings its own window forward. When the newcomer receives that answer, it
                // shuts itself down.
                if (e.Value.IsVisible)
                {
                    // fermer l'application si une instance visible est detectée
                    ShutdownApplication(0);
                }
                else
                {
                    // voir si l'instance existe bien
                    SingleAppMessenger.SendVisibilityStatusMessage(true);

                    // on active la fenetre d'une autre instance si elle n'est pas visible
                    if (MainWindow != null)
                    {
                        // If application is minimized, we need to restore it before activate!
                        if (MainWindow.WindowState == WindowState.Minimized) MainWindow.WindowState = WindowState.Normal;
                        // Activate alone does not bring back a minimized window, so the state is
                        // restored to Normal just before it.
                        MainWindow.Activate();
                    }
                }
            }
            catch (Exception ex)
            {
                // rapport d'erreur
                ErrorManager.TraceErrorAsync(ex, "Editor_00020", "Erreur lors du traitement du message (Single Instance): " + (e.Value==null?"null":e.Value.InstanceId.ToString()), ErrorGravities.Important);
            }
        }

        #endregion

        #region Start Actions

        /// <summary>
        /// Démarrer le mode édition de l'application
        /// </summary>
        /// <param name="applicationMode">Mode de démarrage de l'application.</param>
        private void StartEditor(EditorCommandArgumentNames applicationMode)
        {
            // Only None, AfterInstall, AfterUpdate and AfterFailedInstall may open the main
            // window. Action, Notification, Ping and ViewActionReport throw here.
            if (!IsFullEditorMode(applicationMode))
                throw new Ixviro.Core.Exceptions.InvalidOperationException("Editor_00021", "La méthode StartEditor ne peut pas être appelée avec l'argument: " + applicationMode);

            // attacher les événements de l'instance unique pour CE process courant
            // les messages reçus peuvent provenir de cette même instance : on s'assure par l'identifiant de ne pas traiter ses propres messages
            AttachSingleInstanceMessaging();

            // remonter la visibilité de l'instance de l'éditeur aux autres instances
            SingleAppMessenger.SendVisibilityStatusMessage(false);
            
            // Get the scheduler
            TaskScheduler scheduler = TaskScheduler.FromCurrentSynchronizationContext();
            // Messaging is attached and the visibility message is sent before this delay. The 150
            // ms gives another running instance time to answer and shut this one down before any
            // window is built. The continuation runs on the UI thread through the scheduler
            // captured above, because WPF windows must be created on the dispatcher thread.
            Task.Factory
                .StartNew(() =>
                {
                    // sleep x ms to manage startup delay and make possible for single instance object to be ready !
                    Thread.Sleep(150);

                    return true;
                })
                .ContinueWith(task =>
                {
                    // vérifier s'il faut vérifier de nouvelles mises à jour
                    if (ConfigurationManager.Current.User.Preferences.IsUpdateCheckEnabled)
                        CheckForUpdatesAsync();

                    // affichage du splash screen
                    try
                    {
                        // The update check is started before the splash screen and main window are
                        // created. Its UI callback later uses mainWindow as owner.
                        ShowSplashScreen();
                    }
                    catch (Exception ex)
                    {
                        ErrorManager.TraceErrorAsync(ex, "App_00016", "Erreur lors de l'initialisation du splash screen", ErrorGravities.Important);
                    }

                    // chargement des composants de l'éditeur
                    try
                    {
                        this.mainWindow = new MenuEditorWindow();
                        // The quick-start handler is hooked only after an install or update
                        // launch, the only modes that create EditorQuickStartTourStartupInfo.
                        if (this.EditorQuickStartTourStartupInfo != null)
                            ((MenuEditorWindow)this.mainWindow).Loaded += QuickStartToutHost_Loaded;
                    }
                    catch (Exception ex)
                    {
                        ErrorManager.TraceError(ex, "App_00015", "Erreur lors de l'initialisation de la fenêtre principale de l'éditeur", ErrorGravities.Blocking);
                        // Exit code 15 marks a main window that could not be built. Without it the
                        // process would have no window and nothing to close it.
                        ShutdownApplication(15);
                        return;
                    }

                    // on présente la fenêtre d'édition sur le thread courant
                    this.mainWindow.PhysicalWindow.Show();

                    // appliquer les préférences utilisateurs:
                    this.mainWindow.EditorViewModel.IsTooltipEnabled = ConfigurationManager.Current.User.Preferences.IsTooltipEnabled;

                    // libérer les ressources de la tache
                    task.Dispose();
                }, scheduler);
        }

        /// <summary>
        /// Démarrer le processus de gestion d'affichage des notifications
        /// </summary>
        /// <param name="notificationType">Type de notification à déclancher.</param>
        private void StartNewNotificationProcess(CommonNotificationTypes notificationType)
        {
            // démarrer la proccédure de notification
            ProcessStartInfo info = new ProcessStartInfo();
            info.FileName = ConfigurationManager.Current.Application.Application.Editor.EditorPath;
            // Starts this same editor executable. Its arguments are the enum names, for example
            // "Notification NewsNotification". Startup reads them back in its Notification branch.
            info.Arguments = String.Format("{0} {1}", EditorCommandArgumentNames.Notification, notificationType);
            info.RedirectStandardError = false;
            info.RedirectStandardOutput = false;
            info.RedirectStandardInput = false;
            info.UseShellExecute = false;
            info.CreateNoWindow = true;

            // demander le démarrage de l'éditeur en mode notification
            Process.Start(info);
        }

        /// <summary>
        /// Démarrer le moteur.
        /// </summary>
        /// <param name="command">Commande d'exécution.</param>
        /// <param name="files">Liste des fichiers à prendre en compte pour l'activation du moteur.</param>
        /// <param name="liveFiles">The same files as the live editor hands them, with their edited metadata.</param>
        /// <returns>False si l'opération ne peut pas démarrer, True si tout se passe bien.</returns>
        bool StartEngine(CommandInfo command, IList<FileMetaInfo> files, IList<EngineFileMetaInfo> liveFiles = null)
        {
            // paramètres de l'action
            EngineActionSettings engineAction = new EngineActionSettings();
            engineAction.Command = command;

            // charger les fichiers
            foreach (FileMetaInfo mfile in files)
            {
                try
                {
                    // Entries passed without a format are probed again from disk. If still no
                    // format is found, the entry is skipped.
                    FileMetaInfo fileMeta = mfile.Format == null
                                                ? new FileMetaInfo(mfile.File.FullName)
                                                : mfile;
                    if (fileMeta.Format == null)
                        continue;

                    // traitement spécifique s'il s'agit d'un dossier
                    if (fileMeta.Format.Format == FileFormats.Folder)
                    {
                        // Folders are expanded one level only. Subfolders are skipped, and every
                        // file found goes through the same format and support checks as a single
                        // file.
                        foreach (String fpath in Directory.EnumerateFiles(fileMeta.File.FullName, "*", SearchOption.TopDirectoryOnly))
                        {
                            // vérifier que l'élément de la liste est un fichier (donc pas un sous-dossier)
                            FileAttributes fileAttributes = File.GetAttributes(fpath);
                            if ((fileAttributes & FileAttributes.Directory) == FileAttributes.Directory)
                                continue;

                            FileMetaInfo fileMetaInfo = new FileMetaInfo(fpath);
                            if (fileMetaInfo.Format == null)
                                continue;

                            // A file is kept only when the command reports its one format as
                            // supported.
                            if (command.GetSupportedFormats(new List<FileFormats> { fileMetaInfo.Format.Format }).Count != 1)
                                continue;

                            engineAction.Files.Add(new EngineFileMetaInfo(fileMetaInfo));
                        }
                        // prendre en compte le prochain fichier
                        continue;
                    }

                    // A file handed by the live editor keeps the metadata edited there. With no
                    // operation to run, the files whose metadata was edited are kept: the engine
                    // only writes those edits (a metadata-only run).
                    EngineFileMetaInfo liveFile = (liveFiles ?? new List<EngineFileMetaInfo>()).FirstOrDefault(f => f.File == mfile);

                    // vérifier que le format de fichier est supporté par l'opération
                    if (command.GetSupportedFormats(new List<FileFormats> { fileMeta.Format.Format }).Count != 1
                        && !(command.Operations.Count == 0 && liveFile != null && liveFile.MetaDataOverrides.Count > 0))
                        continue;

                    // ajouter le fichier à la liste des fichiers à traiter
                    engineAction.Files.Add(liveFile ?? new EngineFileMetaInfo(fileMeta));
                }
                catch (IOException)
                {
                    // le fichier semble ne pas exister, on l'ignore sans tracer d'erreur
                    continue;
                }
                catch (Exception ex)
                {
                    // rapport d'erreur
                    ErrorManager.TraceErrorAsync(new WrappedErrorException("App_00024", "Erreur lors du chargement du fichier", ex)
                                        {
                                            Data = {
                                                        {"FileMetaInfo", mfile}, 
                                                        {"FileMetaInfo.Format", mfile.Format}, 
                                                        {"FileMetaInfo.FileInfo", mfile.File != null ? mfile.File.FullName : "null"}
                                                   }
                                        },
                                        ErrorGravities.Important);

                    // prendre en compte le prochain fichier éventuel
                    continue;
                }
            }

            // engager ou refuser le traitement ?
            if (engineAction.Files.Count > 0)
            {
                // clone l'affichage choisi par l'utilisateur
                var mode = ConfigurationManager.Current.User.Preferences.EngineDisplayMode;

                // si la mise à jour des operateurs n'est pas activée on demande explicitement au moteur de ne pas faire de check local sur la mise à jour de relation entre les table local et le serveur
                if(ConfigurationManager.Current.User.Preferences.IsUpdateCheckEnabled)
                    mode = mode & ~EngineActionSettings.EngineDisplayModes.NoUpdateWindow;
                else
                    mode = mode | EngineActionSettings.EngineDisplayModes.NoUpdateWindow;

                // The user's display mode is copied, and only the NoUpdateWindow bit (the engine's
                // update check) is changed. It is cleared when update checks are enabled and set
                // when they are disabled, whatever the saved preference holds.
                engineAction.EngineDisplayMode = mode;

                // préparer le chemin d'accès unique pour le fichier xml des instructions d'actions à transmettre au moteur.
                String filePath = String.Format("{0}engine_{1}.xml",
                                                ConfigurationManager.Current.User.Preferences.WorkingDirectory,
                                                Guid.NewGuid());
                // WorkingDirectory is joined to the name without a separator, so it must end with
                // one. The Guid gives each run its own engine_<guid>.xml. The file is written in
                // UTF-16 before the engine is started.
                engineAction.SaveToXml().Save(filePath, Encoding.Unicode);

                // lancer le moteur
                LaunchEngine(filePath);

                // retourner vrai pour fermer l'éditeur
                return true;
            }
            else
            {
                // problème de configuration de l'opérateur ou du fichier chargé ?
                ShowNotification(CommonNotificationTypes.NoSupportedFile, files.Count.ToString());
            }

            // retourner faux pour ne pas fermer l'éditeur
            return false;
        }

        /// <summary>
        /// Charger les dictionnaires spécifiques de l'éditeur
        /// </summary>
        private void LoadExternalDictionaries()
        {
            // dictionary de texte à jour
            LocalizationManager.Current.LoadLocalizedDictionaries(Thread.CurrentThread.CurrentUICulture);

            // mettre à jour la langue courante dans les statistiques
            ApplicationStatistics.ReportData.Application.Culture = Thread.CurrentThread.CurrentUICulture.ToString();

            String dictionary = "/Ixviro.Cooltweak.Editor;component/Dictionaries/References.x{0}.xaml";
            // The formatted result is
            // "/Ixviro.Cooltweak.Editor;component/Dictionaries/References.x86.xaml".
            dictionary = String.Format(dictionary, "86");
            this.AddDictionaryFromPath(dictionary);
        }

        /// <summary>
        /// Démarrer le moteur.
        /// </summary>
        /// <param name="filePath">Chemin d'accès du fichier des paramètres pour le moteur.</param>
        private void LaunchEngine(String filePath)
        {
            ProcessStartInfo info = new ProcessStartInfo();
            info.FileName = ConfigurationManager.Current.Application.Application.Engine.EnginePath;
            // The path is quoted so that spaces survive. The engine runs on its own, and this
            // editor does not wait for it.
            info.Arguments = String.Concat(EngineCommandArgumentNames.Action, " \"", filePath, "\"");
            info.RedirectStandardError = false;
            info.RedirectStandardOutput = false;
            info.RedirectStandardInput = false;
            info.UseShellExecute = false;
            info.CreateNoWindow = true;

            // démarrer le moteur
            Process.Start(info);
        }

        /// <summary>
        /// Handler de l'évènement ffecué lors du chargement de la première fenêtre de visite guidée
        /// </summary>
        /// <param name="sender">Expéditeur de l'évènement</param>
        /// <param name="e">Données de l'évènement</param>
        private void QuickStartToutHost_Loaded(object sender, RoutedEventArgs e)
        {
            // Hooked only when startup info exists. The check also covers a Loaded event raised
            // again later.
            if (this.EditorQuickStartTourStartupInfo == null) return;

            this.mainWindow.ShowQuickStartTour(true, this.EditorQuickStartTourStartupInfo.IsUpdate, this.EditorQuickStartTourStartupInfo.NoTour, this.EditorQuickStartTourStartupInfo.PreviousVersion);
        }

        /// <summary>
        /// Displays Cool-Tweak custom notification window
        /// </summary>
        /// <param name="type">Type d'alerte</param>
        /// <param name="data">Données complémentaires de l'alerte</param>
        private void ShowNotification(CommonNotificationTypes type, String data)
        {
            // afficher la fenêtre
            NotificationWindow notificationWindow = new NotificationWindow();
            // The notification hides itself after 7000 ms, that is 7 seconds.
            notificationWindow.ViewModel.AutoHideDelay = 7000;
            notificationWindow.ViewModel.IsAutoHideEnabled = true;

            // choisir le mode de notification
            NotificationWindowContentBaseVM notificationWindowContent = null;
            switch (type)
            {
                case CommonNotificationTypes.ApplicationUpgrade:
                    // Empty data gives a null version to the update content.
                    ShortVersionInfo version = null;
                    if (!String.IsNullOrEmpty(data))
                        version = ShortVersionInfo.FromVersion(data);
                    var updateAvailableContent = new AppUpdateAvailableContentVM(version);
                    updateAvailableContent.InstallClick += Notification_InstallClick;
                    notificationWindowContent = updateAvailableContent;
                    break;

                case CommonNotificationTypes.ApplicationUpgradeEnd:
                    // The update manager sends "<version>END_OF_UPDATE_INFO_NOTIFIER_ADDITION_RECORD<done>",
                    // done being 1 when the update is done, else 0.
                    String[] updateEnd = (data ?? "").Split(new[] { "END_OF_UPDATE_INFO_NOTIFIER_ADDITION_RECORD" }, StringSplitOptions.None);
                    notificationWindowContent = new AppUpdateStatusContentVM(String.IsNullOrEmpty(updateEnd[0]) ? null : ShortVersionInfo.FromVersion(updateEnd[0]),
                                                                             updateEnd.Length > 1 && updateEnd[1] == "1");
                    break;

                case CommonNotificationTypes.NoSupportedFile:
                    // -1 means no count was given. Int32.TryParse sets 0 when the data is not a
                    // number, so "abc" shows 0 files.
                    int fileCount = -1;
                    if (!String.IsNullOrEmpty(data))
                        Int32.TryParse(data, out fileCount);
                    notificationWindowContent = new ErrorNoFileToProcessContentVM(fileCount);
                    break;

                case CommonNotificationTypes.NewsNotification:
                    try
                    {
                        var proxy = ConfigurationManager.GetCooltweakProxy();
                        var response = proxy.GetNewsList();

                        // récupérer la liste des news que l'utilisateur n'a jamais vu passer
                        IList<GetNewsListResponseData.NewsData> news
                            = response.NewsList.Where(n => ConfigurationManager.IsUserUnreadNews(n.Id))
                                               .OrderByDescending(n => n.Date)
                                               .ToList();

                        // générer une notification s'il y a une ou plusieurs news disponibles
                        if (news.Count > 0)
                        {
                            // vérifier s'il y a une news a une importance spéciale !
                            GetNewsListResponseData.NewsData highPriorityNews = news.Where(n => n.GetImportance() == NewsImportances.High).FirstOrDefault();
                            // A high-importance news item wins. Otherwise the newest unread one is
                            // used, because the list is sorted by date in descending order.
                            if (highPriorityNews == null)
                                highPriorityNews = news.First();

                            // mettre à jour les news déjà lues par l'utilisateur
                            ConfigurationManager.UpdateUserReadNews(news.Select(n => n.Id).ToList());

                            // si l'utilisateur ne souhaite pas être notifié pour toutes les news, on sort !
                            if(!ConfigurationManager.Current.User.Preferences.IsNewsNotificationEnabled && highPriorityNews.GetImportance() != NewsImportances.High)
                            {
                                // pas d'affichage
                                ShutdownApplication(0);
                                // When news notifications are turned off, only high-importance
                                // news is shown. Otherwise the process exits with code 0 without a
                                // window.
                                return;
                            }

                            // notifier la dernière news
                            var newsAvailableContent = new NewsAvailableContentVM(highPriorityNews, news.Count);
                            newsAvailableContent.ReadNewsClick += Notification_ReadNewsClick;
                            notificationWindowContent = newsAvailableContent;
                        }
                        else
                        {
                            // quitter la procédure normale de notifications
                            ShutdownApplication(0);
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorManager.TraceError(ex, "Editor_00022", "erreur lors de la récupération de la dernière news (notification)", ErrorGravities.Important);
                        // Exit code 22 marks a failure while fetching news for the notification.
                        ShutdownApplication(22);
                        return;
                    }
                    break;

                default:
                    // CommonNotificationTypes.None, or any type not handled above, ends the
                    // process with code 0 and no window.
                    ShutdownApplication(0);
                    return;
            }

            // initialiser la notification et afficher la fenêtre d'affichage
            notificationWindow.ViewModel.Content = notificationWindowContent;
            notificationWindow.ViewModel.Closed += Notification_Closed;
            // Closing the notification ends this process through Notification_Closed, unless the
            // user chose to install.
            notificationWindow.ShowNotification(false);
        }

        #region Notification events

        /// <summary>
        /// Handler de l'évènement clic-installer de la notification.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event data.</param>
        protected void Notification_InstallClick(object sender, EventArgs e)
        {
            var vm = sender as AppUpdateAvailableContentVM;
            vm.InstallClick -= Notification_InstallClick;

            // Set before StartEditor so that closing the notification does not shut down the
            // editor being opened.
            this.isUpgradeMode = true;

            // Forced on in memory so that StartEditor starts the update check and shows the update
            // window.
            ConfigurationManager.Current.User.Preferences.IsUpdateCheckEnabled = true;

            // Initialiser le mode de démarrage
            StartEditor(EditorCommandArgumentNames.None);
        }

        /// <summary>
        /// Handler raised when the user clic the "Lire FR news" button on the notification window
        /// </summary>
        /// <param name="sender">Sender of the event (should be a NewsAvailableContentVM item)</param>
        /// <param name="e">Event Args</param>
        protected void Notification_ReadNewsClick(object sender, EventArgs<GetNewsListResponseData.NewsData> e)
        {
            var vm = sender as NewsAvailableContentVM;
            if (vm == null) return;
            vm.ReadNewsClick -= Notification_ReadNewsClick;

            // s'il n'y a qu'UNE news non lue on propose jamais de liste de news !!! Pas d'intérêt ici et pas intuitif !
            bool shortcut = !String.IsNullOrEmpty(e.Value.Link) && vm.UnreadNewsCount == 1;

            // envoyer l'utilisateur démarrer le navigateur par défaut du système (la page web/RSS est sensée s'afficher dans le context de ce navigateur)
            if (shortcut)
            {
                Process.Start(e.Value.Link);
                return;
            }

            // With a single unread news item that has a link, the link opens directly (above).
            // Otherwise the site's news page (news/read under the API endpoint) opens, with the
            // item id as "nid" when one is given.
            UrlBuilder targetUrl = new UrlBuilder(CooltweakProxy.ApiEndpointUrl.TrimEnd('/') + "/news/read");
            if (e.Value != null)
                targetUrl.AddQueryStringItem("nid", e.Value.Id.ToString());
            Process.Start(targetUrl.Url);
        }

        /// <summary>
        /// Handler raised when the user clic the notification's close button.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event data.</param>
        protected void Notification_Closed(object sender, EventArgs e)
        {
            // In notification mode, closing the window ends the process, unless an install has
            // turned it into a full editor.
            if (!this.isUpgradeMode)
                ShutdownApplication(0);
        }

        #endregion

        #endregion

        #region IHostApplication Members

        /// <summary>
        /// Gérer la fin de l'affichage du splash screen et de l'éventuelle modale d'attente.
        /// </summary>
        public void OnApplicationLoaded()
        {
            // ajouter la durée de chargement aux statistiques d'éditeur
            ApplicationStatistics.NotifyApplicationLoaded();

            // Tache 1 - masquer le splash screen
            HideSplashScreen();
        }

        #endregion

        #region Methods ILicencedApplication Members

        /// <summary>
        /// Afficher le panneau modale de sélection de couleur.
        /// </summary>
        /// <param name="color">Couleur de départ.</param>
        /// <param name="isAlphaEnabled">Indicateur d'activation de la transparence.</param>
        /// <returns>Le panneau modale créé.</returns>
        public UI.Controls.Dialogs.ColorPickerBox ShowModalColorPicker(Color color, bool isAlphaEnabled)
        {
            // configurer le mode de fonctionnement
            this.mainWindow.ColorPicker.ViewModel.IsAlphaEnabled = isAlphaEnabled;

            // assigner la couleur initiale
            this.mainWindow.ColorPicker.ViewModel.InitialColor = color;
            this.mainWindow.ColorPicker.ViewModel.SelectedColor = color;

            // attacher l'évènement de fermeture du sélecteur
            BindModalColorPickerEvents();

            // montrer la fenêtre modale de sélection
            this.mainWindow.EditorViewModel.IsInModalMode = true;
            this.mainWindow.EditorViewModel.IsModalColorPickerVisible = true;

            return this.mainWindow.ColorPicker;
        }

        /// <summary>
        /// Attacher les gestionnaires d'évènements de sélecteur de couleur.
        /// </summary>
        protected void BindModalColorPickerEvents()
        {
            // Picker handlers are attached each time the picker opens and detached on either
            // outcome. That way reopening a picker never adds handlers twice.
            this.mainWindow.ColorPicker.Cancel += ModalColorPicker_Cancel;
            this.mainWindow.ColorPicker.ColorSelected += ModalColorPicker_ColorSelected;
        }

        /// <summary>
        /// Détacher les gestionnaires d'évènements de sélecteur de couleur.
        /// </summary>
        protected void UnbindModalColorPickerEvents()
        {
            this.mainWindow.ColorPicker.Cancel -= ModalColorPicker_Cancel;
            this.mainWindow.ColorPicker.ColorSelected -= ModalColorPicker_ColorSelected;
        }

        /// <summary>
        /// Gestionnaire de l'évènement de sélection d'une couleur.
        /// </summary>
        /// <param name="sender">Expéditeur de l'évènement.</param>
        /// <param name="e">Données de l'évènement.</param>
        protected void ModalColorPicker_ColorSelected(object sender, EventArgs<Color> e)
        {
            // Selecting and cancelling both leave modal mode the same way. The chosen color is
            // read from the event data by the caller.
            UnbindModalColorPickerEvents();
            this.mainWindow.EditorViewModel.IsInModalMode = false;
            this.mainWindow.EditorViewModel.IsModalColorPickerVisible = false;
        }

        /// <summary>
        /// Gestionnaire de l'évènement d'annulation de sélection d'une couleur.
        /// </summary>
        /// <param name="sender">Expéditeur de l'évènement.</param>
        /// <param name="e">Données de l'évènement.</param>
        protected void ModalColorPicker_Cancel(object sender, EventArgs e)
        {
            UnbindModalColorPickerEvents();
            this.mainWindow.EditorViewModel.IsInModalMode = false;
            this.mainWindow.EditorViewModel.IsModalColorPickerVisible = false;
        }

        /// <summary>
        /// Afficher le panneau modale de sélection de police de caractère.
        /// </summary>
        /// <param name="vm">Contexte du panneau modale.</param>
        /// <returns>Le panneau modale créé.</returns>
        public UI.Controls.Dialogs.FontPickerBox ShowModalFontPicker(UI.Controls.Dialogs.FontPickerBoxVM vm)
        {
            // assigner le contexte
            this.mainWindow.FontPicker.ViewModel = vm;

            // attacher l'évènement de fermeture du sélecteur
            BindModalFontPickerEvents();

            // montrer la fenêtre modale de sélection
            this.mainWindow.EditorViewModel.IsInModalMode = true;
            this.mainWindow.EditorViewModel.IsModalFontPickerVisible = true;

            return this.mainWindow.FontPicker;
        }

        /// <summary>
        /// Attacher les gestionnaires d'évènements de sélecteur de police de caractère.
        /// </summary>
        protected void BindModalFontPickerEvents()
        {
            this.mainWindow.FontPicker.Cancel += ModalFontPicker_Cancel;
            this.mainWindow.FontPicker.FontSelected += ModalFontPicker_FontSelected;
        }

        /// <summary>
        /// Détacher les gestionnaires d'évènements de sélecteur de police de caractère.
        /// </summary>
        protected void UnbindModalFontPickerEvents()
        {
            this.mainWindow.FontPicker.Cancel -= ModalFontPicker_Cancel;
            this.mainWindow.FontPicker.FontSelected -= ModalFontPicker_FontSelected;
        }

        /// <summary>
        /// Gestionnaire de l'évènement de sélection d'une police.
        /// </summary>
        /// <param name="sender">Expéditeur de l'évènement.</param>
        /// <param name="e">Données de l'évènement.</param>
        protected void ModalFontPicker_FontSelected(object sender, EventArgs<UI.Controls.Dialogs.FontPickerBoxVM> e)
        {
            UnbindModalFontPickerEvents();
            this.mainWindow.EditorViewModel.IsInModalMode = false;
            this.mainWindow.EditorViewModel.IsModalFontPickerVisible = false;
        }

        /// <summary>
        /// Gestionnaire de l'évènement d'annulation de sélection d'une police de caractère.
        /// </summary>
        /// <param name="sender">Expéditeur de l'évènement.</param>
        /// <param name="e">Données de l'évènement.</param>
        protected void ModalFontPicker_Cancel(object sender, EventArgs e)
        {
            UnbindModalFontPickerEvents();
            this.mainWindow.EditorViewModel.IsInModalMode = false;
            this.mainWindow.EditorViewModel.IsModalFontPickerVisible = false;
        }

        #endregion

        #region Methods IHostApplication Members

        /// <summary>
        /// Afficher le panneau modale de recherche d'opération / tweak dans la liste des opérations.
        /// </summary>
        /// <param name="context">Contexte de sélection.</param>
        /// <returns>Le panneau modal de sélection d'opérations.</returns>
        public UI.Controls.Dialogs.TweakPickerBox ShowModalTweakPickerBox(UI.Controls.Dialogs.TweakPickerBoxVM.PickContexts context)
        {
            BindModalTweakPickerEvents();
            this.mainWindow.EditorViewModel.IsInModalMode = true;
            this.mainWindow.EditorViewModel.IsModalTweakPickerVisible = true;
            this.mainWindow.TweakPicker.ViewModel.Initialize(context);
            return this.mainWindow.TweakPicker;
        }

        /// <summary>
        /// Attacher les gestionnaires d'évènements de sélecteur d'opération.
        /// </summary>
        protected void BindModalTweakPickerEvents()
        {
            this.mainWindow.TweakPicker.Cancel += ModalTweakPicker_Cancel;
            this.mainWindow.TweakPicker.TweakSelected += ModalTweakPicker_TweakSelected;
        }

        /// <summary>
        /// Détacher les gestionnaires d'évènements de sélecteur d'opération.
        /// </summary>
        protected void UnbindModalTweakPickerEvents()
        {
            this.mainWindow.TweakPicker.Cancel -= ModalTweakPicker_Cancel;
            this.mainWindow.TweakPicker.TweakSelected -= ModalTweakPicker_TweakSelected;
        }

        /// <summary>
        /// Gestionnaire de l'évènement de sélection d'une operation.
        /// </summary>
        /// <param name="sender">Expéditeur de l'évènement.</param>
        /// <param name="e">Données de l'évènement.</param>
        protected void ModalTweakPicker_TweakSelected(object sender, EventArgs<CommandInfo> e)
        {
            UnbindModalTweakPickerEvents();
            this.mainWindow.EditorViewModel.IsInModalMode = false;
            this.mainWindow.EditorViewModel.IsModalTweakPickerVisible = false;
        }

        /// <summary>
        /// Gestionnaire de l'évènement d'annulation de sélection d'une opération.
        /// </summary>
        /// <param name="sender">Expéditeur de l'évènement.</param>
        /// <param name="e">Données de l'évènement.</param>
        protected void ModalTweakPicker_Cancel(object sender, EventArgs e)
        {
            UnbindModalTweakPickerEvents();
            this.mainWindow.EditorViewModel.IsInModalMode = false;
            this.mainWindow.EditorViewModel.IsModalTweakPickerVisible = false;
        }

        /// <summary>
        /// Afficher le panneau modale de gestion des préférences / paramètres utilisateurs.
        /// </summary>
        /// <returns>Le panneau modal des préférences utilisateurs.</returns>
        public UI.Controls.Dialogs.UserPreferencesBox ShowModalUserPreferences()
        {
            // initialiser le panneau
            this.mainWindow.UserPreferences.ViewModel.Initialize(ConfigurationManager.Current.User.Preferences, ConfigurationManager.Current.Application.Application);

            BindModalUserPreferencesEvents();
            this.mainWindow.EditorViewModel.IsInModalMode = true;
            this.mainWindow.EditorViewModel.IsModalUserPreferencesVisible = true;

            return this.mainWindow.UserPreferences;
        }

        /// <summary>
        /// Attacher les gestionnaires d'évènements de panneau de préférences utilisateurs.
        /// </summary>
        protected void BindModalUserPreferencesEvents()
        {
            this.mainWindow.UserPreferences.Cancel += ModalUserPreferences_Cancel;
            this.mainWindow.UserPreferences.Validate += ModalUserPreferences_Validate;
        }

        /// <summary>
        /// Détacher les gestionnaires d'évènements de panneau de préférences utilisateurs.
        /// </summary>
        protected void UnbindModalUserPreferencesEvents()
        {
            this.mainWindow.UserPreferences.Cancel -= ModalUserPreferences_Cancel;
            this.mainWindow.UserPreferences.Validate -= ModalUserPreferences_Validate;
        }

        /// <summary>
        /// Gestionnaire de l'évènement de validation des préférences utilisateurs.
        /// </summary>
        /// <param name="sender">Expéditeur de l'évènement.</param>
        /// <param name="e">Données de l'évènement.</param>
        protected void ModalUserPreferences_Validate(object sender, EventArgs<UI.Controls.Dialogs.UserPreferencesBoxVM> e)
        {
            // The comparisons below read the old preferences still held in ConfigurationManager.
            // They must run before the assignment that replaces those preferences.
            UnbindModalUserPreferencesEvents();
            this.mainWindow.EditorViewModel.IsInModalMode = false;
            this.mainWindow.EditorViewModel.IsModalUserPreferencesVisible = false;

            // mettre à jour la config dans la mémoire média (préférences et aussi si la langue change
            UserPreferenceInfo pref = e.Value.GetUserPreferences();

            // mettre à jour les préférences
            this.mainWindow.EditorViewModel.IsTooltipEnabled = pref.IsTooltipEnabled;

            // mettre à jour la cache memoire des news
            if (pref.IsCooltweakOnlyNews != ConfigurationManager.Current.User.Preferences.IsCooltweakOnlyNews)
                MemoryCacheManager.Current.ClearNewsList();

            // Reloads the UI for the new culture even when it is unchanged; its dictionaries load
            // again when a pack of the current language was downloaded in the box.
            UpdateUiCulture(pref.Culture, e.Value.IsCultureExternalOverride);

            // découvrir si la langue de l'application UI doit être indiquée dans les statistiques
            if (pref.Culture.ToString() != ConfigurationManager.Current.User.Preferences.Culture.ToString())
                ApplicationStatistics.Update<IStatsPreferencesBoxRequestDataV3>(report => report.PreferencesBox.IsCultureChanged = true);

            // découvrir si la résolution des éléments de l'UI à changé pour l'indiquer dans les stats
            foreach (var res in pref.Resolutions)
            {
                // Compares each new resolution with the old value under the same key and stops at
                // the first difference.
                if (ConfigurationManager.Current.User.Preferences.Resolutions[res.Key] != res.Value)
                {
                    ApplicationStatistics.Update<IStatsPreferencesBoxRequestDataV3>(report => report.PreferencesBox.IsDPIChanged = true);
                    break;
                }
            }

            // mettre à jour les préférences utilisateur en mémoire média
            ConfigurationManager.Current.User.Preferences = pref;

            // mettre à jour les préférences de l'utilisateur sur le disque
            ConfigurationManager.Current.SaveUserPreferences(pref);
        }

        /// <summary>
        /// Gestionnaire de l'évènement d'annulation de la fenêtre de préférences utilisateurs.
        /// </summary>
        /// <param name="sender">Expéditeur de l'évènement.</param>
        /// <param name="e">Données de l'évènement.</param>
        protected void ModalUserPreferences_Cancel(object sender, EventArgs e)
        {
            UnbindModalUserPreferencesEvents();
            this.mainWindow.EditorViewModel.IsInModalMode = false;
            this.mainWindow.EditorViewModel.IsModalUserPreferencesVisible = false;
        }

        /// <summary>
        /// Afficher le panneau modale de vérification des communications réseau.
        /// </summary>
        /// <returns>Le panneau modal de vérification du réseau.</returns>
        public UI.Controls.Dialogs.NetworkCheckerBox ShowModalNetworkCheckerBox()
        {
            BindModalNetworkCheckerBoxEvents();
            this.mainWindow.EditorViewModel.IsInModalMode = true;
            this.mainWindow.EditorViewModel.IsModalNetworkCheckerVisible = true;

            // lancer la recherche des statuts
            this.mainWindow.NetworkChecker.ViewModel.CheckNetwork();

            return this.mainWindow.NetworkChecker;
        }

        /// <summary>
        /// Attacher les évènements de panneau de vérification du réseau
        /// </summary>
        protected void BindModalNetworkCheckerBoxEvents()
        {
            this.mainWindow.NetworkChecker.Close += this.ModalNetworkChecker_Close;
        }

        /// <summary>
        /// Détacher les évènements de panneau de vérification du réseau
        /// </summary>
        protected void UnbindModalNetworkCheckerBoxEvents()
        {
            this.mainWindow.NetworkChecker.Close -= this.ModalNetworkChecker_Close;
        }

        /// <summary>
        /// Gestionnaire de l'évènement de fermeture de la fenêtre de vérification du réseau.
        /// </summary>
        /// <param name="sender">Expéditeur de l'évènement.</param>
        /// <param name="e">Données de l'évènement.</param>
        protected void ModalNetworkChecker_Close(object sender, EventArgs e)
        {
            UnbindModalNetworkCheckerBoxEvents();
            this.mainWindow.EditorViewModel.IsInModalMode = false;
            this.mainWindow.EditorViewModel.IsModalNetworkCheckerVisible = false;
        }

        WebAccountWindow userAccountWindow;

        /// <summary>
        /// Afficher le panneau de gestion de compte.
        /// </summary>
        public void ShowMyAccountWindow()
        {
            // Only one account window at a time. Calls made while one is open do nothing.
            if (userAccountWindow == null)
            {
                userAccountWindow = new WebAccountWindow();
                this.mainWindow.EditorViewModel.IsInModalMode = true;
                userAccountWindow.Show();
                userAccountWindow.Closing += UserAccountWindow_Closing;
                userAccountWindow.ViewModel.GoToStartupPage();
            }
        }

        void UserAccountWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Clearing the field lets the next ShowMyAccountWindow call open a new window.
            userAccountWindow.Closing -= UserAccountWindow_Closing;
            this.mainWindow.EditorViewModel.IsInModalMode = false;
            userAccountWindow = null;
        }

        /// <summary>
        /// Afficher le panneau de gestion de licence.
        /// </summary>
        public void ShowMyLicenceWindow()
        {
            // The account window, opened as ShowMyAccountWindow opens it, goes on to its licence page.
            ShowMyAccountWindow();
            userAccountWindow.ViewModel.GoToLicencePage();
        }
                
        /// <summary>
        /// Stopper l'éditeur.
        /// </summary>
        /// <param name="statusCode">Code retour lors de l'arrêt de l'application.</param>
        public void ShutdownApplication(Int32 statusCode)
        {
            try
            {
                // par sécurité supprimer le dossier de travail temporaire de l'éditeur
                String tempWorkingDir = ConfigurationManager.Current.User.Preferences.WorkingDirectory;
                // This is the same WorkingDirectory plus instance Guid folder that preview runs
                // write to. Only that folder is removed, and any error is ignored so shutdown
                // always goes on.
                tempWorkingDir = String.Concat(tempWorkingDir, AppInstanceId);
                if (Directory.Exists(tempWorkingDir))
                    Directory.Delete(tempWorkingDir, true);
            }
            catch
            { }

            // détacher les événements de l'instance unique pour CE process courant
            DetachSingleInstanceMessaging();

            // arrêter l'éditeur
            Shutdown(statusCode);
        }

        #endregion

        #region Methods IEditorHost Members

        /// <summary>
        /// Initier la fermeture de l'application.
        /// </summary>
        public void Quit()
        {
            // isExiting is set only once the user has confirmed. A second Quit during shutdown
            // returns at once.
            if (isExiting) return;

            // demander la confirmation si un fichier a été altéré
            if (mainWindow.EditorViewModel.HasUnsavedChanges)
            {
                // demander la confirmation
                MessageBoxResult msgResult = MessageBox.Show(Translator.GetString("Application_UnsavedModificationWarning"),
                                                Translator.GetString("Common_Warning"), MessageBoxButton.YesNo, MessageBoxImage.Exclamation);

                // annuler la fermeture
                if (msgResult == MessageBoxResult.No)
                {
                    return;
                }
            }

            this.isExiting = true;
            ShutdownApplication(0);
        }

        #endregion

        #region Methods ILocalizedApplication Members

        /// <summary>
        /// Afficher un message modale avec un message d'attente.
        /// </summary>
        /// <param name="message">Message à afficher.</param>
        public void ShowModalWaitMessage(String message, Action onAbort)
        {
            // pas de modale sans fenêtre principale
            if (this.mainWindow == null) return;

            // Without a main window there is nothing to cover, so both wait methods do nothing
            // before the editor exists.
            this.mainWindow.EditorViewModel.IsInModalMode = true;
            this.mainWindow.EditorViewModel.ModalWaitMessageText = message;
            this.mainWindow.EditorViewModel.ModalWaitMessageAbortAction = onAbort;
            this.mainWindow.EditorViewModel.IsModalWaitMessageVisible = true;
        }

        /// <summary>
        /// Masquer le message modale d'attente.
        /// </summary>
        public void HideModalWaitMessage()
        {
            // pas de modale sans fenêtre principale
            if (this.mainWindow == null) return;

            this.mainWindow.EditorViewModel.IsInModalMode = false;
            this.mainWindow.EditorViewModel.IsModalWaitMessageVisible = false;
        }

        #endregion

        #region Methods IWindowHost Members

        /// <summary>
        /// Montrer la fenêtre du questionnaire en ligne.
        /// </summary>
        public void ShowModalSurvey()
        {
            try
            {
                var proxy = ConfigurationManager.GetCooltweakProxy();
                var response = proxy.GetSurveyForm();

                // ouvrir une fenêtre de navigation
                var browserWindow = new WebBrowserWindow();
                browserWindow.Topmost = true;
                browserWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                browserWindow.Owner = this.mainWindow.PhysicalWindow;
                browserWindow.ViewModel.Title = Translator.GetString("Menu_Survey");
                browserWindow.ViewModel.StartUrl = response.Url;
                browserWindow.ViewModel.EndUrl = response.FinishUrl;
                browserWindow.ViewModel.Width = response.FormWidth;
                browserWindow.ViewModel.Height = response.FormHeight;
                browserWindow.Closed += SurveyBrowserWindow_Closed;
                // Modal mode is cleared by the Closed handler, not after ShowDialog.
                this.mainWindow.EditorViewModel.IsInModalMode = true;
                browserWindow.StartNavigation();
                browserWindow.ShowDialog();
            }
            catch (ApiResponseException ex)
            {
                if (ex.IsReportableErrorType)
                    ErrorManager.TraceErrorAsync(ex, "Editor_00011", "Erreur lors de l'affichage de la fenêtre avec le questionnaire (API)", ErrorGravities.Important);
            }
            catch (Exception ex)
            {
                ErrorManager.TraceErrorAsync(ex, "Editor_00007", "Erreur lors de l'affichage de la fenêtre avec le questionnaire", ErrorGravities.Important);
            }
        }

        /// <summary>
        /// Gestionnaire de l'événement levé lors de la fermeture de la fenêtre du questionnaire en ligne.
        /// </summary>
        /// <param name="sender">Expéditeur de l'évènement.</param>
        /// <param name="e">Données de l'évènement.</param>
        protected void SurveyBrowserWindow_Closed(object sender, EventArgs e)
        {
            this.mainWindow.EditorViewModel.IsInModalMode = false;
        }        

        /// <summary>
        /// Afficher la fenêtre de notification aux développeurs de bugs ou de suggestions d'amélioration.
        /// </summary>
        public void ShowModalFeedback()
        {
            // afficher la fenêtre
            this.mainWindow.EditorViewModel.IsInModalMode = true;
            // ShowDialog blocks, so modal mode can be cleared right after it returns.
            var feedbackWindow = new FeedbackWindow();
            feedbackWindow.Owner = this.mainWindow.PhysicalWindow;
            feedbackWindow.ViewModel.UIWindow = FeedbackReportRequestData.UIWindows.MenuEditor;
            feedbackWindow.ViewModel.SelectedFeedbackType = FeedbackReportRequestData.FeedbackTypes.BugReport;
            feedbackWindow.ShowDialog();
            this.mainWindow.EditorViewModel.IsInModalMode = false;
        }
        
        /// <summary>
        /// Afficher la fenêtre de notification de à propos de l'application.
        /// </summary>
        public void ShowModalAboutWindow()
        {
            var aboutWindow = new AboutWindow();
            aboutWindow.Topmost = true;
            aboutWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            aboutWindow.Owner = this.mainWindow.PhysicalWindow;
            aboutWindow.ShowDialog();
        }

        /// <summary>
        /// Shows the licence features window for the feature the user asked for.
        /// </summary>
        public void ShowFeatureUnlockWindow(String feature)
        {
            var featureUnlockWindow = new FeatureUnlockWindow();
            featureUnlockWindow.ViewModel.RequestedFeature = feature;
            featureUnlockWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            featureUnlockWindow.Owner = this.mainWindow.PhysicalWindow;
            featureUnlockWindow.ShowDialog();
        }

        /// <summary>
        /// Affiche un panneau d'aide contextuelle.
        /// </summary>
        /// <param name="control">UIElement au dessus duquel le panneau d'aide doit s'afficher</param>
        /// <param name="path">Chemin d'accès relatif du texte de l'aide à afficher.</param>
        public void ShowHelpPanel(UIElement control, String path)
        {
            try
            {
                // récupérer une fenêtre de l'application capable d'afficher un panneau d'aide
                IHelpPanelHost helpPanelHost = null;
                // The first open window that can host a help panel is used. Without one, the help
                // request does nothing.
                foreach (Window window in System.Windows.Application.Current.Windows)
                {
                    helpPanelHost = window as IHelpPanelHost;
                    if (helpPanelHost != null) break;
                }
                if (helpPanelHost == null) return;

                // chercher le texte à afficher
                // obtenir la culture actuelle de l'application
                String currentCulture = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

                // définir les chemins d'accès aux fichiers
                String currentInstallDir = ConfigurationManager.Current.Application.Application.InstallDirectory;
                var baseInstallDir = String.Format("{0}\\{1}\\data", currentInstallDir, InstallSettings.ApplicationDefaultHelpDirectoryName);
                var templateFilePath = String.Format("{0}\\Template.htm", baseInstallDir);
                // Both the shared template and a content file are required. The UI language is
                // tried first, then "en". If neither exists, nothing is shown.
                if (!File.Exists(templateFilePath)) return;
                var contentFilePath = String.Format("{0}\\{1}\\{2}.htm", baseInstallDir, currentCulture, path);
                if (!File.Exists(contentFilePath))
                {
                    // utiliser la langue par défaut
                    currentCulture = "en";
                    contentFilePath = String.Format("{0}\\{1}\\{2}.htm", baseInstallDir, currentCulture, path);
                    if (!File.Exists(contentFilePath)) return;
                }

                // remplacements dans le HTML
                String template = null;
                using (FileStream templateFile = new FileStream(templateFilePath, FileMode.Open, FileAccess.Read))
                using (StreamReader templateReader = new StreamReader(templateFile, true))
                    template = templateReader.ReadToEnd();
                if (String.IsNullOrEmpty(template)) return;
                String contentText = null;
                using (FileStream contentFile = new FileStream(contentFilePath, FileMode.Open, FileAccess.Read))
                using (StreamReader contentReader = new StreamReader(contentFile, true))
                    contentText = contentReader.ReadToEnd();
                if (String.IsNullOrEmpty(contentText)) return;

                // LANG takes the culture of the content file actually used. After a fallback to
                // English it is "en", not the UI language.
                var replacements = new Dictionary<String, String>
                {
                    { "LANG", currentCulture }, // attention cette propriété change en fonction du fichier !!!
                    { "BASEPATH", "file://" + currentInstallDir + "/" + InstallSettings.ApplicationDefaultHelpDirectoryName },
                    { "BASELOCALIZEDPATH", "file://" + currentInstallDir + "/" + InstallSettings.ApplicationDefaultHelpDirectoryName + "/data/" + currentCulture },
                    { "WINDOWS_WIDTH", "window-width" },
                    { "WINDOWS_HEIGHT", "window-height" }
                };

                // rechercher les dimensions de la fenêtre (ATTENTION!!! MODIFICATION DU CONTENU ET DES REMPLACEMENTS)
                int windowWidth = 0;
                // Width and height are read before the substitution below, which turns
                // "{WINDOWS_WIDTH}" into "window-width". For example, content holding
                // {WINDOWS_WIDTH}="400" gives windowWidth 400, and the text then reads
                // window-width="400". A missing value stays 0.
                Regex regexWidth = new Regex("\\{WINDOWS_WIDTH\\}\\=\"(?<Value>[0-9]+)\"", RegexOptions.IgnoreCase);
                var matchesWidth = regexWidth.Matches(contentText);
                if (matchesWidth != null && matchesWidth.Count > 0)
                {
                    Int32.TryParse(matchesWidth[0].Groups["Value"].Value, out windowWidth);
                }
                int windowHeight = 0;
                Regex regexHeight = new Regex("\\{WINDOWS_HEIGHT\\}\\=\"(?<Value>[0-9]+)\"", RegexOptions.IgnoreCase);
                var matchesHeight = regexHeight.Matches(contentText);
                if (matchesHeight != null && matchesHeight.Count > 0)
                {
                    Int32.TryParse(matchesHeight[0].Groups["Value"].Value, out windowHeight);
                }

                // substituer dans le template et le contenu du texte
                foreach (var replacement in replacements)
                {
                    // Placeholders have the form {KEY}, for example {LANG}. {BODY} is replaced
                    // last, with content that has already been substituted.
                    template = template.Replace(String.Format("{{{0}}}", replacement.Key), replacement.Value);
                    contentText = contentText.Replace(String.Format("{{{0}}}", replacement.Key), replacement.Value);
                }

                // le HTML final à afficher
                String html = template.Replace("{BODY}", contentText);

                // messager le tooltip à afficher
                helpPanelHost.ShowHelpPanel(control, html, windowWidth, windowHeight);
            }
            catch (Exception ex)
            {
                ErrorManager.TraceErrorAsync(ex, "Editor_00010", String.Format("Erreur lors du chargement du tooltip d'aide pour '{0}', Culture {1}.", path, Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName), ErrorGravities.Moderate);
            }
        }

        #endregion

        #region Methods IUpgradableApplication Members

        /// <summary>
        /// Test sur les mises à jour de façon asynchrone en arrière plan et affiche un avertissement s'il y a une nouvelle version de l'éditeur disponible.
        /// </summary>
        public void CheckForUpdatesAsync()
        {
            // créer un proxy sur le service cooltweak
            var proxy = ConfigurationManager.GetCooltweakProxy();

            // notifier l'API de l'initialisation, avec les assemblages chargés
            var request = new UpdateCheckRequestDataV3(ApplicationManager.GetAppDomainLoadedAssemblies());
            proxy.CheckUpdatesAsync(request, CheckForUpdatesAsync_Success, CheckForUpdatesAsync_Error);
        }

        /// <summary>
        /// Gestionnaire de l'évènement déclanché lors de la réussite de la vérification de nouvelles versions de l'éditeur.
        /// </summary>
        /// <param name="response">Réponse reçue lors de la vérification des mises à jour.</param>
        /// <returns>Retourne un code de réussite de l'affichage de la fenêtre dee notification, ou non.</returns>
        private bool CheckForUpdatesAsync_Success(UpdateCheckResponseDataV3 response)
        {
            // Returning true ends the subscription. The update manager skips a version the user
            // chose to ignore, and then shows no window.
            if (response != null && response.IsUpdateAvailable)
            {
                try
                {
                    // afficher la fenêtre d'invitation à la mise à jour
                    UpdateProcessInfo process = UpdateManager.Current.RegisterUpdate(response);
                    if (process.IsEnabled)
                        UpdateManager.Current.StartUpdateProcess(false);
                }
                catch (Exception ex)
                {
                    // A failure to start the update is saved in the user's install history
                    // with state UnHandledError. InvalidFileFormatException and InvalidOperationException
                    // are not saved.
                    ErrorManager.TraceErrorAsync(ex, "Editor_00006", "Erreur lors de l'affichage de la fenêtre de mise à jour du logiciel", ErrorGravities.Important);
                    
                    // on enregistre dans le profil de l'utilisateur l'échec de la version, sauf pour les erreurs de format ou d'opération invalide
                    if (!(ex is InvalidFileFormatException) && !(ex is Ixviro.Core.Exceptions.InvalidOperationException))
                        ConfigurationManager.AddUserAppInstallInfo(ShortVersionInfo.FromVersion(response.LatestVersion), UserAppVersionInstallInfo.InstallStates.UnHandledError, "An unhandled error occured", ex.ToString());
                }
            }

            // le retour de cette méthode contrôle s'il faut desinscrire l'abonnement (retour true) ou non (retour false)
            return true;
        }

        /// <summary>
        /// Gestionnaire de l'évènement déclanché lors d'une erreur lors de la vérification de nouvelles versions de l'éditeur.
        /// </summary>
        /// <param name="error">Exception levée.</param>
        /// <returns>Retourne un code de réussite du traitement de l'alerte ou non.</returns>
        bool CheckForUpdatesAsync_Error(Exception error)
        {
            ApiResponseException apiException = error as ApiResponseException;
            if (apiException != null)
            {
                if (apiException.IsReportableErrorType)
                    ErrorManager.TraceErrorAsync(apiException, "Editor_00012", "Erreur lors de la vérification de l'existence d'une nouvelle version (API)", ErrorGravities.Important); 
            }
            else
            {
                ErrorManager.TraceErrorAsync(error, "Editor_00005", "Erreur lors de la vérification de l'existence d'une nouvelle version", ErrorGravities.Important);
            }
            return true;
        }

        /// <summary>
        /// Gestionnaire de l'évènement déclanché à la fermeture de la fenêtre de mise à jour du logiciel.
        /// </summary>
        /// <param name="sender">Expéditeur de l'évènement.</param>
        /// <param name="e">Données de l'évènement.</param>
        protected void UpdateBrowserWindow_Closed(object sender, EventArgs e)
        {
            this.mainWindow.EditorViewModel.IsInModalMode = false;
        }

        #endregion

        #region Methods UpdateWindowVM.IUpdateWindowVMHost Members

        /// <summary>
        /// Lancer l'exécution de la mise à jour de l'application.
        /// </summary>
        /// <param name="filePath">Chemin d'accès du fichier de mise à jour.</param>
        public void InstallUpdate(String filePath)
        {
            // Returns silently without a file to install.
            if (String.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                return;

            // demander la confirmation si un fichier a été altéré
            if (mainWindow.EditorViewModel.HasUnsavedChanges)
            {
                // demander la confirmation
                MessageBoxResult msgResult = MessageBox.Show(Translator.GetString("UpdateWindow_OperationCloseRequest"),
                                                Translator.GetString("Common_Warning"), MessageBoxButton.YesNo, MessageBoxImage.Exclamation);

                // sauvegarder les changements
                if (msgResult == MessageBoxResult.Yes)
                    mainWindow.SaveChanges();
            }

            // lancer le processus d'installation
            ProcessStartInfo info = new ProcessStartInfo();
            info.FileName = "msiexec.exe";
            // msiexec /i installs the package. The path is quoted for spaces.
            info.Arguments = String.Format("/i \"{0}\"", filePath);
            info.RedirectStandardInput = false;
            info.RedirectStandardError = false;
            info.RedirectStandardOutput = false;
            info.CreateNoWindow = true;
            info.ErrorDialog = false;
            info.UseShellExecute = false;
            info.LoadUserProfile = true;
            // The editor closes right after starting the installer and does not wait for it.
            Process.Start(info);

            // fermer l'application
            ShutdownApplication(0);
        }

        #endregion

        #region Methods IOperationParametersVMHost Members

        /// <summary>
        /// Démarrer le moteur de façon asynchrone pour visualiser le résultat de l'exécution d'un operateur à l'aide d'un apperçu.
        /// </summary>
        /// <param name="operation">Operation à tester.</param>
        /// <param name="filePath">Chemin d'accès du fichier à traiter.</param>
        public Guid RunEngineOperatorSettingsAsync(OperationInfo operation, String filePath)
        {
            // contrôler l'opération
            if (operation == null || !operation.IsValid)
                return Guid.Empty;

            // charger le fichier de travail vers un "input" stream
            if (String.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                // demander à l'utilisateur de sélectionner le fichier
                OpenFileDialog dlg = DialogManager.GetOpenFileDialog(
                                            Translator.GetString("Operation_TestSettingsOpenFileTitle"),
                                            Translator.GetString("Operation_TestSettingsOpenFileTypes"),
                                            operation.GetSupportedFormats(null));
                bool? result = dlg.ShowDialog();
                if (result.HasValue && result.Value)
                {
                    if (String.IsNullOrEmpty(dlg.FileName) || !File.Exists(dlg.FileName))
                        return Guid.Empty;

                    filePath = dlg.FileName;
                }
                else
                {
                    return Guid.Empty;
                }
            }

            FileMetaInfo metaInfo = new FileMetaInfo(filePath);

            // vérifier que le format de fichier est supporté par ceux indiqués pour l'opération
            if (metaInfo.Format == null) return Guid.Empty;
            // The file's own format must be among the operation's supported formats. Otherwise no
            // preview is run.
            if (operation.GetSupportedFormats(new List<FileFormats> { metaInfo.Format.Format }).Count == 0) return Guid.Empty;

            // le répertoire de la sortie
            String outputDirPath = String.Format("{0}{1}", ConfigurationManager.Current.User.Preferences.WorkingDirectory, AppInstanceId);
            // The per-instance folder WorkingDirectory plus instance Guid is removed again by
            // ShutdownApplication.
            if (!Directory.Exists(outputDirPath)) Directory.CreateDirectory(outputDirPath);
            outputDirPath = outputDirPath + "\\"; // ajouter le signe "\" de terminaison du répertoire de sortie

            // le pattern de renommage de fichier issu du premier format de fichier
            string outputFilename = String.Concat(Guid.NewGuid(), ".", metaInfo.Format.Extensions.FirstOrDefault());

            // paramètres de sortie
            OutputInfo output = new OutputInfo();
            output.NewFileMoveRule = new MoveOutputRule { Target = MoveOutputRule.MoveTargets.New, IsNewWindowOpened = false, DirectoryPath = outputDirPath };
            // The output name is a new Guid plus the first extension of the input format, for
            // example "<guid>.jpg". The completion handler looks for exactly that file.
            output.NewFileRenameRule = new RenameOutputRule { Target = RenameOutputRule.RenameTargets.New, Pattern = outputFilename };
            output.OutputMode = OutputInfo.OutputModes.Custom;

            // construire le contexte d'action du moteur
            EngineActionSettings action = new EngineActionSettings();
            // The same output rules serve single and multiple files. The internal action carries
            // only the operation under test and one file.
            action.EngineDisplayMode = EngineActionSettings.EngineDisplayModes.Normal;
            action.IsInternal = true;
            action.Command = new CommandInfo();
            action.Command.MultipleFileOutputOptions = output;
            action.Command.SingleFileOutputOptions = output;
            action.Command.Operations.Add(operation);
            action.Files.Add(new EngineFileMetaInfo(metaInfo));

            // Sauvegarde du contexte de l'action (sérialisation XML) dans un fichier temporaire
            string tempFilePath = String.Format("{0}engine_{1}.xml", ConfigurationManager.Current.User.Preferences.WorkingDirectory, Guid.NewGuid());
            // Same engine_<guid>.xml naming as StartEngine, in WorkingDirectory itself.
            action.SaveToXml().Save(tempFilePath, Encoding.Unicode);

            // préparer les données à passer au processus externe
            var workerData = new EngineSettingTestData();
            workerData.RunId = Guid.NewGuid();

            // Créer un background worker pour executer le moteur en arrière plan. On attend le résultat de la prévisualisation !
            IHostApplication host = System.Windows.Application.Current as IHostApplication;
            if (host != null)
                host.ShowModalWaitMessage(Translator.GetString("Editor_GeneratingPreview"), () => AbortEngineOperatorSettingsProcess(workerData.RunId));
            // The wait message is shown before the worker starts. The worker is created on the UI
            // thread, so its completion handler runs there and can hide the message.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(TestSettingsWorker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(TestSettingsWorker_RunWorkerCompleted);
            workerData.ActionFilePath = tempFilePath;
            workerData.OutputFilePath = String.Format("{0}{1}", outputDirPath, outputFilename);
            workerData.Settings = action;
            worker.RunWorkerAsync(workerData);
            return workerData.RunId;
        }

        /// <summary>
        /// Stops the engine process of a preview run started by RunEngineOperatorSettingsAsync.
        /// </summary>
        public void AbortEngineOperatorSettingsProcess(Guid guid)
        {
            Process engineProcess;
            lock (this.engineSettingTestProcesses)
            {
                if (!this.engineSettingTestProcesses.TryGetValue(guid, out engineProcess))
                    return;
            }

            if (!engineProcess.HasExited)
                engineProcess.Kill();
        }

        /// <summary>
        /// Gestionnaire de l'évènement de départ d'exécution du moteur.
        /// </summary>
        /// <param name="sender">Expéditeur de l'évènement.</param>
        /// <param name="e">Données de l'évènement.</param>
        private void TestSettingsWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a thread-pool thread. Engine failures are only traced, so the completion
            // handler always runs.
            var data = e.Argument as EngineSettingTestData;
            try
            {
                // executer le moteur pour remplir le rapport d'exécution
                EngineProcessFile(data.ActionFilePath, data.RunId);
            }
            catch (Exception ex)
            {
                Tracer.Error("Erreur lors du lancement du moteur pour tester les paramètres de l'opérateur", ex, false);
            }

            // passer des données à la fin de l'exécution de la tache de fond
            e.Result = data;
        }

        /// <summary>
        /// Gestionnaire de l'évènement déclanché à la fin de l'exécution du moteur.
        /// </summary>
        /// <param name="sender">Expéditeur de l'évènement.</param>
        /// <param name="e">Données de l'évènement.</param>
        private void TestSettingsWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Success is judged only by whether the expected output file exists, not by the
            // engine's exit code.
            var data = e.Result as EngineSettingTestData;

            // sortir du mode modal
            IHostApplication host = System.Windows.Application.Current as IHostApplication;
            if (host != null)
                host.HideModalWaitMessage();

            // montrer le fichier résultat
            if (!File.Exists(data.OutputFilePath))
            {
                // notifier l'utilisateur du problème ! Le fichier n'est pas la!
                System.Windows.MessageBox.Show(Translator.GetString("Operation_TestSettingsErrorMessage"), Translator.GetString("Operation_TestSettingsErrorTitle"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Opens the preview with the program associated with its type.
            Process.Start(data.OutputFilePath);
        }

        /// <summary>
        /// Gestion du parser du moteur - appeler le moteur avec une liste de fichiers xml à charger
        /// </summary>
        /// <param name="engineActionFilePath">Chemin d'accès du fichier de config pour le moteur.</param>
        private void EngineProcessFile(String engineActionFilePath, Guid runId)
        {
            // lancer le moteur pour traiter le fichier
            ProcessStartInfo info = new ProcessStartInfo();
            info.FileName = ConfigurationManager.Current.Application.Application.Engine.EnginePath;
            info.Arguments = String.Concat(EngineCommandArgumentNames.Action, " \"", engineActionFilePath, "\"");
            info.RedirectStandardError = false;
            info.RedirectStandardOutput = false;
            info.RedirectStandardInput = false;
            info.UseShellExecute = false;
            info.CreateNoWindow = true;

            // démarrer le moteur
            Process engineProcess = Process.Start(info);
            lock (this.engineSettingTestProcesses)
                this.engineSettingTestProcesses[runId] = engineProcess;

            // patienter au maximum X secondes
            engineProcess.WaitForExit(20000);
            // The engine gets at most 20000 ms, that is 20 seconds. After that it is killed, and
            // the preview counts as missing.
            if (!engineProcess.HasExited)
                engineProcess.Kill();
            lock (this.engineSettingTestProcesses)
                this.engineSettingTestProcesses.Remove(runId);
        }

        #endregion

        #region ITweakPickerVMHost Members

        /// <summary>
        /// Handler la commande distante reçue via le web.
        /// </summary>
        /// <param name="command">Commande à exécuter</param>
        public void HandleRemoteCommand(RemoteCommands command)
        {
            // not anymore available !
        }

        #endregion

        #region IInstallationManagerVMHost Members

        /// <summary>
        /// Importer des informations de licence lors de l'installation d'un pack de licence.
        /// </summary>
        /// <param name="licence">Informations de licence à importer.</param>
        /// <returns>Indication d'importation comme ayant réussi ou pas.</returns>
        public bool ImportLicence(XDocument licence)
        {
            return ApplicationManager.ImportLicence(licence);
        }

        #endregion 

        #region IUserPreferencesVMHost Members
        
        /// <summary>
        /// Mettre à jour l'interface visuelle pour une nouvelle culture.
        /// </summary>
        /// <param name="culture">Culture à utiliser.</param>
        public void UpdateUiCulture(CultureInfo culture, bool isForcedRefresh = false)
        {
            // The dictionaries load before CultureChanged is raised, so subscribers already see
            // the new strings.
            LocalizationManager.Current.LoadLocalizedDictionaries(culture, isForcedRefresh);
            OnCultureChanged(culture);
            this.mainWindow.EditorViewModel.Update(culture);
            this.mainWindow.TweakPicker.ViewModel.Update(culture);
            this.mainWindow.UpdateCulture(culture);
        }

        #endregion

        #region Methods Ping

        /// <summary>
        /// Effectuer un test de présence d'accès d'internet et à l'API.
        /// </summary>
        /// <returns>Un objet représentant le résultat du test.</returns>
        public static PingTestInfo PingTest()
        {
            // Status codes: 200 means the API answered, -200 means an empty answer, a negative
            // value is a WebExceptionStatus negated, and 0 means any other failure. For example, a
            // DNS failure (NameResolutionFailure, 1) gives -1 and a timeout (14) gives -14.
            PingTestInfo status = new PingTestInfo();

            // vérifier l'existence d'un accès de l'API
            try
            {
                var proxy = ConfigurationManager.GetCooltweakProxy();
                var response = proxy.Ping();

                if (response == null || response.ApiInfo == null)
                {
                    status.ApiAccessStatus = -200;
                }
                else
                {
                    status.ApiAccessStatus = 200;
                }
            }
            catch (WrappedErrorException ex)
            {
                status.ApiErrorMessage = ex.ToString();
                WebException webEx = ex.InnerException as WebException;
                if (webEx != null)
                {
                    // A WebExceptionStatus of Success is 0, so it cannot be told apart from the
                    // generic 0 used for other errors.
                    status.ApiAccessStatus = (Int32)webEx.Status * -1; // mettre une valeur négative pour indiquer que c'est une erreur (valeur positive du status normal)
                }
                else
                {
                    status.ApiAccessStatus = 0;
                }
            }
            catch (Exception ex)
            {
                status.ApiErrorMessage = ex.ToString();
                status.ApiAccessStatus = 0;
            }

            // vérifier l'existence d'un accès à google.com
            try
            {
                WebRequest request = WebRequest.Create("http://www.google.com");
                HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                // GetResponse throws for HTTP error statuses. Only a successful response reaches
                // this line, with a positive code such as 200.
                status.NetworkAccessStatus = (Int32)response.StatusCode;
            }
            catch (WebException ex)
            {
                status.NetworkErrorMessage = ex.ToString();
                // An HTTP error arrives here as ProtocolError, 7, and is stored as -7.
                status.NetworkAccessStatus = (Int32)ex.Status * -1; // mettre une valeur négative pour indiquer que c'est une erreur (valeur positive du status normal)
            }
            catch (Exception ex)
            {
                status.NetworkErrorMessage = ex.ToString();
                status.NetworkAccessStatus = 0;
            }

            return status;
        }

        /// <summary>
        /// Envoyer les informations de ping à l'API Cooltweak de façon asynchrone.
        /// </summary>
        private void SendPingRequestAsync()
        {
            var proxy = ConfigurationManager.GetCooltweakProxy();

            try
            {
                // The ping is started without waiting, and errors while starting it are ignored.
                // Startup never depends on the result.
                proxy.PingAsync(PingAsync_Done, PingAsync_Error);
            }
            catch { }
        }

        /// <summary>
        /// Gestionnaire de l'évènement déclanché lors de l'exécution d'un test de ping coté client asynchrone.
        /// </summary>
        /// <param name="response">Objet de réponse de l'API.</param>
        /// <returns>Un indicateur de désabonnement du test de ping.</returns>
        bool PingAsync_Done(PingResponseData response)
        {
            // Both ping callbacks return false. The response and the error are not used.
            return false;
        }

        /// <summary>
        /// Gestionnaire de l'évènement déclanché lors de l'exception d'un test de ping coté client asynchrone.
        /// </summary>
        /// <param name="error">Exception levée.</param>
        /// <returns>Un indicateur de désabonnement du test de ping.</returns>
        bool PingAsync_Error(Exception error)
        {
            return false;
        }
        #endregion

        #region Single Instance Management

        /// <summary>
        /// VérifKer si l'état du verrou applicatif indique un démarrage autorisé ou non.
        /// </summary>
        /// <returns>Un indicateur de verrou applicatif.</returns>
        private bool CheckApplicationLockState()
        {
            // Runs first in Startup, before any handler or trace setup. A stored value equal to
            // the locked action code stops the process at once. Application_Exit is unhooked first
            // so a locked start sends no statistics. Any other value, including -1 when the
            // registry read fails, lets startup continue.
            if (GetApplicationLockState() == (int)ApiResponseActions.CoolTweakLocked)
            {
                // détacher les évènements en provenance des ressources de l'application
                Exit -= Application_Exit;

                // l'application est verrouillée : on se ferme sans enregistrer d'info de stats.
                ShutdownApplication(0);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Récupérer le flag complémentaire à l'alerte de verrou applicatif.
        /// </summary>
        /// <returns>Le flag actuel d'indication de verrou applicatif.</returns>
        private int GetApplicationLockState()
        {
            try
            {
                string path = ApplicationSettings.Secured456fa8d63c8bca328a4d956fac4a6c4e;
                RegistryKey regkey = Registry.CurrentUser.OpenSubKey(path);
                if (regkey == null)
                    return (Int32)ApiResponseActions.None;

                // Throws when the value is missing or not an integer. The catch below turns that
                // into -1, so a damaged entry never counts as locked.
                return Int32.Parse(regkey.GetValue(ApplicationSettings.Secured456fa8d63c8bca328a4d956fac4a6c4f).ToString());
            }
            catch
            {
                // -1 is returned for any read failure. CheckApplicationLockState treats it like
                // any other value that is not the locked code.
                return -1;
            }
        }

        /// <summary>
        /// Enregistrer le flag complémentaire à l'alerte de verrou applicatif.
        /// </summary>
        /// <param name="i">Valeur du flag d'indication de verrou applicatif.</param>
        private void SetApplicationLockState(Int32 i)
        {
            try
            {
                string path = ApplicationSettings.Secured456fa8d63c8bca328a4d956fac4a6c4e;
                // CreateSubKey opens the key or creates it, so the first lock or unlock from the
                // API also creates the entry. The stored integer is read back on the next launch
                // by GetApplicationLockState.
                RegistryKey regkey = Registry.CurrentUser.CreateSubKey(path);
                regkey.SetValue(ApplicationSettings.Secured456fa8d63c8bca328a4d956fac4a6c4f, i);
            }
            catch (Exception ex)
            {
                // voir dans l'observateur d'événements pour voir pourquoi
                ErrorManager.TraceErrorAsync(ex, "App_00018", "Erreur lors de l'écriture dans le registre", ErrorGravities.Important);
            }
        }

        #endregion

        private bool IsFullEditorMode(EditorCommandArgumentNames mode)
        {
            // AfterFailedInstall counts as a full editor mode here, but Startup returns before
            // calling StartEditor in that mode.
            return mode == EditorCommandArgumentNames.AfterFailedInstall
                    || mode == EditorCommandArgumentNames.AfterInstall
                    || mode == EditorCommandArgumentNames.AfterUpdate
                    || mode == EditorCommandArgumentNames.None;
        }

        /// <summary>
        /// Détecter si le mode de l'éditeur est non graphique ou non
        /// </summary>
        /// <param name="mode">Mode de l'éditeur.</param>
        /// <returns>True s'il fonctionne en mode non graphique, false sinon.</returns>
        private bool IsNonEditorMode(EditorCommandArgumentNames mode)
        {
            // Only Notification, Ping and ViewActionReport return true. Action counts as an editor
            // run for statistics.
            if (IsFullEditorMode(mode))
                return false;

            // le mode action est aussi compté dans les statistiques d'exécution
            if (mode == EditorCommandArgumentNames.Action)
                return false;

            return true;
        }

    }
}

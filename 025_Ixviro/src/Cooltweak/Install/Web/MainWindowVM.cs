using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Threading;

namespace Ixviro.Cooltweak.Install.Web
{
	/// <summary>
	/// Drives the installer steps: API request, optional package choice, download and checksum
	/// check. Worker results reach bound properties through the dispatcher so they change on the UI
	/// thread.
	/// </summary>
	public class MainWindowVM: INotifyPropertyChanged
	{
		//pour les évènements de MVVM
		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string propertyName)
		{
			// A null or empty property name is dropped, so listeners never get an all-properties
			// refresh from here.
			if (PropertyChanged != null && !string.IsNullOrEmpty(propertyName)) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		public event EventHandler<EventArgs<bool?>> DialogResultChanged;
		private void OnDialogResultChanged(bool? result)
		{
			// Raised through the dispatcher so window code can react on the UI thread; with no
			// dispatcher it runs on the caller's thread.
			if (DialogResultChanged != null) UpdatePropertyInUIThread(val => DialogResultChanged(this, new EventArgs<bool?>(val)), result);
		}
		public event EventHandler<EventArgs<string>> Error;
		private void OnError(string message)
		{
			// Same dispatching rule as the dialog result: the handler runs on the UI thread when a
			// dispatcher is set.
			if (Error != null) UpdatePropertyInUIThread(val => Error(this, new EventArgs<string>(val)), message);
		}

		/// <summary>
		/// Dispatcher qui permet de mettre à jour les propriétés bindées à l'interface utilisateur à partir d'autres threads
		/// </summary>
		public Dispatcher MainThreadDispatcher { get; set; }

		//pour la mise à jour des propriétés du VM
		public enum ProcessSteps
		{
			Welcome, ApiRequest, UserPackageChoice, PackageDownloading, ErrorMessage, Finished
		}
		private ProcessSteps processStep;
		/// <summary>
		/// Etape de télécharement de logiciel en cours dans la procédure d'installation
		/// </summary>
		public ProcessSteps ProcessStep
		{
			get { return processStep; }
			// The write is queued when a dispatcher is set, so reading ProcessStep right after
			// setting it can still return the previous step.
			private set { UpdatePropertyInUIThread(val => { processStep = val; OnPropertyChanged("ProcessStep"); }, value); }
		}
		private bool isLoading;
		/// <summary>
		/// A <see langword="true"/> si une opération asynchrone est en cours dans le background, <see langword="false"/> si c'est en attente utilisateur.
		/// </summary>
		public bool IsLoading
		{
			get { return isLoading; }
			set { UpdatePropertyInUIThread(val => { isLoading = val; OnPropertyChanged("IsLoading"); }, value); }
		}
		private string windowTitle;
		/// <summary>
		/// Titre de la fenêtre
		/// </summary>
		public string WindowTitle
		{
			get { return windowTitle; }
			set { UpdatePropertyInUIThread(val => { windowTitle = val; OnPropertyChanged("WindowTitle"); }, value); }
		}
		private string windowHeader;
		/// <summary>
		/// Titre donné à la fenêtre pour qu'elle s'affiche en titre de niveau 1 dans la page HTML
		/// </summary>
		public string WindowHeader
		{
			get { return windowHeader; }
			set { UpdatePropertyInUIThread(val => { windowHeader = val; OnPropertyChanged("WindowHeader"); }, value); }
		}
		private string mainDescription;
		/// <summary>
		/// Description textuelle principale affichée dans la fenêtre
		/// </summary>
		public string MainDescription
		{
			get { return mainDescription; }
			set { UpdatePropertyInUIThread(val => { mainDescription = val; OnPropertyChanged("MainDescription"); }, value); }
		}
		private string ballonTitle;
		/// <summary>
		/// Titre du ballon d'information affiché dans la fenêtre
		/// </summary>
		public string BallonTitle
		{
			get { return ballonTitle; }
			set { UpdatePropertyInUIThread(val => { ballonTitle = val; OnPropertyChanged("BallonTitle"); }, value); }
		}
		private string ballonStatus;
		/// <summary>
		/// Texte d'informations complémentaires pour le ballon d'information affiché dans la fenêtre
		/// </summary>
		public string BallonStatus
		{
			get { return ballonStatus; }
			set { UpdatePropertyInUIThread(val => { ballonStatus = val; OnPropertyChanged("BallonStatus"); }, value); }
		}
		private string ballonDescription;
		/// <summary>
		/// Texte de description du ballon d'information
		/// </summary>
		public string BallonDescription
		{
			get { return ballonDescription; }
			set { UpdatePropertyInUIThread(val => { ballonDescription = val; OnPropertyChanged("BallonDescription"); }, value); }
		}
		private int packageDownloadProgress;
		/// <summary>
		/// Indique le pourcentage de téléchargement du package pour l'utilisateur
		/// </summary>
		public int PackageDownloadProgress
		{
			get { return packageDownloadProgress; }
			set { UpdatePropertyInUIThread(val => { packageDownloadProgress = val; OnPropertyChanged("PackageDownloadProgress"); }, value); }
		}

		/// <summary>
		/// Gère le nombre de tentatives pour joindre l'API en ligne pour ce process
		/// </summary>
		private int ApiConnectCount { get; set; }
		/// <summary>
		/// Gère le nombre de tentatives de téléchargement du package pour ce process
		/// </summary>
		private int PackageDownloadCount { get; set; }
		/// <summary>
		/// Url du fichier GlobalInstall.js qui a démarré le téléchargement de fichier, pour reporter le téléchargement de la première mise à jour
		/// </summary>
		private string DownloadProcessStartUrl { get; set; }
		/// <summary>
		/// Permet de gérer les chaînes de caractères selon la langue du client
		/// </summary>
		private Translator CurrentTranslator { get; set; }
		/// <summary>
		/// Permet de chercher les versions disponibles à partir de l'API
		/// </summary>
		private BackgroundWorker AsyncApiRequestWorker { get; set; }
		/// <summary>
		/// Liste de packages récupérés depuis l'API
		/// </summary>
		private ApiProxy.GetWebInstallPackageListResponseData ApiRequestResponseData { get; set; }
		/// <summary>
		/// Permet de récupérer les packages proposés depuis l'API pour l'utilisateur
		/// </summary>
		public ObservableCollection<ApiProxy.WebInstallPackageResponseData> AvailablePackages { get { return availablePackages; } }
		private readonly ObservableCollection<ApiProxy.WebInstallPackageResponseData> availablePackages = new ObservableCollection<ApiProxy.WebInstallPackageResponseData>();
		/// <summary>
		/// Permet de lancer le téléchargement du package sélectionné par l'utilisateur
		/// </summary>
		private BackgroundWorker AsyncPackageDownloadWorker { get; set; }
		/// <summary>
		/// Package sélectionné par l'utilisateur
		/// </summary>
		private ApiProxy.WebInstallPackageResponseData SelectedPackage { get; set; }
		/// <summary>
		/// Chemin du package téléchargé
		/// </summary>
		public string DownloadedFilePath { get; private set; }

		public MainWindowVM()
		{
			//initialisation du worker chargé des requêtes à l'API
			AsyncApiRequestWorker = new BackgroundWorker();
			AsyncApiRequestWorker.DoWork += AsyncApiRequestWorker_DoWork;
			AsyncApiRequestWorker.RunWorkerCompleted += AsyncApiRequestWorker_RunWorkerCompleted;

			//initialisation du worker chargé du téléchargement du packahe choisi par l'utilisateur
			AsyncPackageDownloadWorker = new BackgroundWorker() { WorkerReportsProgress = true };
			AsyncPackageDownloadWorker.DoWork += AsyncPackageDownloadWorker_DoWork;
			AsyncPackageDownloadWorker.ProgressChanged += AsyncPackageDownloadWorker_ProgressChanged;
			AsyncPackageDownloadWorker.RunWorkerCompleted += AsyncPackageDownloadWorker_RunWorkerCompleted;

			//initialisations liées aux informations de langue/culture du système utilisateur
			CurrentTranslator = new Translator(System.Globalization.CultureInfo.CurrentUICulture);
			// MainThreadDispatcher is still null in the constructor, so these titles are assigned
			// inline.
			WindowTitle = CurrentTranslator.GetMessage(Translator.Messages.WindowTitle);
			WindowHeader = CurrentTranslator.GetMessage(Translator.Messages.WindowHeader);
		}

		/// <summary>
		/// Démarre la procédure d'installation
		/// </summary>
		public void StartProcess()
		{
			StartApiRequestStep();
		}

		/// <summary>
		/// Retourne à <see langword="true"/> si la fermeture de la fenêtre est acceptée par l'utilisateur
		/// Force l'utilisateur à accepter l'interruption du téléchargement de mise à jour si le téléchargement est en cours ou
		/// le force à contrôler le package téléchargé si c'est le cas
		/// </summary>
		public bool IsClosingAccepted()
		{
			//l'utilisateur a fermé volontairement la fenêtre en cours de procédure : on a besoin d'une confirmation
			if (ProcessStep != ProcessSteps.Finished && MessageBox.Show(CurrentTranslator.GetMessage(Translator.Messages.ConfirmCloseMessage), CurrentTranslator.GetMessage(Translator.Messages.ConfirmCloseTitle), MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No) return false;
			//sinon on autorise la fermeture verrouillée par la méthode FormClosing de la WinForm
			return true;
		}

		/// <summary>
		/// Recherche des packages téléchargeables 
		/// </summary>
		private void StartApiRequestStep()
		{
			// RunWorkerAsync throws InvalidOperationException on a busy worker; this guard makes a
			// second StartProcess call a no-op instead.
			if (AsyncApiRequestWorker.IsBusy || AsyncPackageDownloadWorker.IsBusy) return;
			ProcessStep = ProcessSteps.ApiRequest;
			MainDescription = CurrentTranslator.GetMessage(Translator.Messages.ActionApiRequestLabel);
			BallonTitle = CurrentTranslator.GetMessage(Translator.Messages.ActionApiRequestTitle);
			BallonDescription = CurrentTranslator.GetMessage(Translator.Messages.ActionApiRequestDescription);
			BallonStatus = CurrentTranslator.GetMessage(Translator.Messages.ActionApiRequestStatus);
			IsLoading = true;
			AsyncApiRequestWorker.RunWorkerAsync();
		}
		/// <summary>
		/// Lance la requête auprès de l'API
		/// </summary>
		private void AsyncApiRequestWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			// Runs on a pool thread; a null result is what the completion handler treats as an
			// unreachable API.
			ApiRequestResponseData = new ApiProxy(MainInstallAction.WebInstallerVersion, CurrentTranslator.Culture, Translator.SystemInitialOSCountry).GetAvailableInstallPackages();
		}
		/// <summary>
		/// Exécuté à l'issue de la requête vers l'API pour afficher le résultat de la requête
		/// </summary>
		private void AsyncApiRequestWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (ApiRequestResponseData == null)//echec de la récupération des informations les packages à installer depuis l'API
			{
				// The first call plus two retries makes at most three requests before the error.
				// Restarting from here works because the worker is no longer busy once
				// RunWorkerCompleted is raised.
				if (ApiConnectCount < 2)
				{
					ApiConnectCount++;
					// The step texts set by StartApiRequestStep stay on screen during the retry.
					AsyncApiRequestWorker.RunWorkerAsync();
				}//on va afficher une erreur à l'utilisateur puisqu'on a dépassé le nombre de tentatives
				else OnError(CurrentTranslator.GetMessage(Translator.Messages.ErrorApiUnreachable));
				return;
			}
			if (!ApiRequestResponseData.IsSupportedSystem)//l'API a confirmé que le système n'était pas supporté par les programmes présents sur le serveur
			{
				OnError(CurrentTranslator.GetMessage(Translator.Messages.ErrorUnsupportedSystem));
				return;
			}
			if (!ApiRequestResponseData.IsSupportedWebInstaller)//l'API a confirmé que le linstaller actuel n'est plus supporté à cause d'une mise à jour d'architecture
			{
				OnError(CurrentTranslator.GetMessage(Translator.Messages.ErrorUnsupportedWebInstaller));
				return;
			}
			//impossible que le tableau soit null à ce stade puisqu'on l'a vérifié dans le webinstaller lors de la récupération de la réponse API mais c'est une information que VS ne remonte pas
			if (ApiRequestResponseData.Packages == null || ApiRequestResponseData.Packages.Count == 0)
			{
				OnError(CurrentTranslator.GetMessage(Translator.Messages.ErrorNoAvailablePackage));
				return;
			}
			//récupérer les packages disponibles
			MainThreadDispatcher.Invoke(new Action<IList<ApiProxy.WebInstallPackageResponseData>>(list =>
			{
				// Invoke is synchronous, so the collection is filled before the Count check below;
				// MainThreadDispatcher must be set by this point. Clearing first keeps a repeated
				// request from duplicating entries.
				AvailablePackages.Clear();
				foreach (ApiProxy.WebInstallPackageResponseData work in list) AvailablePackages.Add(work);
			}), new Object[] { ApiRequestResponseData.Packages });
			//s'il n'existe qu'un seul package, il sera automatiquement téléchargé
			if (AvailablePackages.Count == 1)
			{
				// A single package skips the choice step and downloads at once.
				SelectedPackage = AvailablePackages.First();
				StartPackageDownloadingStep();
				return;
			}
			//s'il y en a plusieurs, on affiche un menu proposant à l'utilsateur de choisir des packages à télécharger parmi ceux disponibles
			StartUserPackageChoiceStep();
		}
		/// <summary>
		/// Lance l'étape du choix du package par l'utilisateur
		/// </summary>
		private void StartUserPackageChoiceStep()
		{
			ProcessStep = ProcessSteps.UserPackageChoice;
			IsLoading = false;
			MainDescription = CurrentTranslator.GetMessage(Translator.Messages.ActionUserPackageChoiceLabel);
			//on ne se sert pas du ballon d'information ici
			BallonTitle = null;
			BallonStatus = null;
			BallonDescription = null;
		}
		/// <summary>
		/// Méthode appelée par le code-behind quand l'utilsateur a choisi d'installer ou mettre à jour un package
		/// </summary>
		public void DownloadPackage(ApiProxy.WebInstallPackageResponseData package)
		{
			// A null choice is ignored and the window stays on the choice step.
			if (package == null) return;
			SelectedPackage = package;
			StartPackageDownloadingStep();
		}

		/// <summary>
		/// Starts the package downloading step.
		/// </summary>
		private void StartPackageDownloadingStep()
		{
			// Also called from the download completion handler for retries; both workers are idle
			// there, so the guard passes.
			if (AsyncApiRequestWorker.IsBusy || AsyncPackageDownloadWorker.IsBusy || SelectedPackage == null) return;
			ProcessStep = ProcessSteps.PackageDownloading;
			MainDescription = CurrentTranslator.GetMessage(Translator.Messages.ActionPackageDownloadingLabel);
			BallonTitle = CurrentTranslator.GetMessage(Translator.Messages.ActionPackageDownloadingTitle);
			BallonStatus = null;
			BallonDescription = CurrentTranslator.GetMessage(Translator.Messages.ActionPackageDownloadingDescription);
			IsLoading = true;
			AsyncPackageDownloadWorker.RunWorkerAsync();
		}
		private void AsyncPackageDownloadWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			// Reset first: only a download that finishes without an exception sets the path again,
			// and the completion handler reads null as a failed attempt.
			DownloadedFilePath = null;
			// GetTempFileName already creates an empty file; FileMode.Create below truncates and
			// reuses it.
			string tempFilePath = Path.GetTempFileName();
			try
			{
				AsyncPackageDownloadWorker.ReportProgress(0);
				long totalRead = 0;
				using (WebClient wc = new WebClient())
				using (Stream urlStream = wc.OpenRead(new Uri(SelectedPackage.PackageDownloadUrl)))
				using (Stream fileStream = new FileStream(tempFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
				{
					int read;
					int bufferSize = 200 * 1024;//200k
					byte[] buffer = new byte[bufferSize];
					while ((read = urlStream.Read(buffer, 0, bufferSize)) > 0)
					{
						//écrire dans le fichier temporaire
						fileStream.Write(buffer, 0, read);
						totalRead += read;

						//calcul de la taille écrite sur le disque pour rapporter le pourcentage en cours
						int percentageTotal = (int)Math.Floor((totalRead * 100d) / SelectedPackage.PackageFileSize);
						AsyncPackageDownloadWorker.ReportProgress(percentageTotal);
					}
				}
				//100% fini
				AsyncPackageDownloadWorker.ReportProgress(100);
				// Set only after the using blocks have closed the streams, so the file is complete
				// and unlocked before it is hashed.
				DownloadedFilePath = tempFilePath;
			}
			catch(Exception ex)
			{
				Trace.TraceError("erreur lors du téléchargement du package d'installation. " + ex);
				try
				{
					// Cleanup failures are ignored; the path stays null, so the completion handler
					// treats this as a failed attempt and retries.
					File.Delete(tempFilePath);
				}
				catch { }
			}
		}
		/// <summary>
		/// Exécuté à l'issue du téléchargement d'un package pour vérifier le fichier ou afficher une erreur
		/// </summary>
		private void AsyncPackageDownloadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			//Vérifier que le fichier téléchargé a une intégrité suffisante avant de le lancer
			if (string.IsNullOrEmpty(DownloadedFilePath) || !File.Exists(DownloadedFilePath))
			{
				// This counter is shared with the checksum retries below, so missing and corrupted
				// files together allow at most three downloads.
				if (PackageDownloadCount < 2)
				{
					PackageDownloadCount++;
					StartPackageDownloadingStep();
				}
				else OnError(CurrentTranslator.GetMessage(Translator.Messages.ErrorDownloadProblem));
				return;
			}
			String md5Sum = null;
			using (var fs = File.OpenRead(DownloadedFilePath)) 
			{
				// Upper-case hex without separators, e.g. bytes 0A FF become "0AFF". The
				// comparison below is case-sensitive, so PackageCheckSum has to be in this form,
				// and the file length must also equal PackageFileSize.
				md5Sum = BitConverter.ToString(MD5.Create().ComputeHash(fs)).Replace("-", "");
			}
			//si le hash md5 du fichier téléchargé correspond aux données fourni par l'API, on ouvre le package automatiquement
			if (md5Sum != SelectedPackage.PackageCheckSum || new FileInfo(DownloadedFilePath).Length != SelectedPackage.PackageFileSize)
			{
				//supprimer le fichier
				try
				{
					// The file is removed before any retry, so a corrupted copy is never left in
					// the temp folder when deletion succeeds.
					File.Delete(DownloadedFilePath);
				}
				catch (Exception ex) { Trace.TraceError("Impossible de supprimer le fichier temporaire de mise à jour: " + DownloadedFilePath + ". " + ex); }
				//on relance un téléchargement pour avoir une nouvelle chance de se procurer un fichier non corrompu
				if (PackageDownloadCount < 2)
				{
					PackageDownloadCount++;
					StartPackageDownloadingStep();
				}
				else OnError(CurrentTranslator.GetMessage(Translator.Messages.ErrorCorruptedPackage));
				return;
			}
			// Queued before the dialog result, and dispatcher operations of the same priority run
			// in order, so the step is already Finished when the window closes and
			// IsClosingAccepted asks no confirmation.
			ProcessStep = ProcessSteps.Finished;
			OnDialogResultChanged(true);
		}
		private void AsyncPackageDownloadWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// Values come from ReportProgress: 0 at the start, one per buffer read, then 100 once
			// the stream ends.
			PackageDownloadProgress = e.ProgressPercentage;
		}

		/// <summary>
		/// Méthode utilitaire qui permet de redispatcher les actions d'un thread vers le thread de l'interface utilisateur
		/// </summary>
		private void UpdatePropertyInUIThread<T>(Action<T> action, T parameter)
		{
			// BeginInvoke returns before the action runs; without a dispatcher the action runs at
			// once on the calling thread.
			if (MainThreadDispatcher != null) MainThreadDispatcher.BeginInvoke(action, parameter);
			else action(parameter);
		}
		/// <summary>
		/// Codes pour contenus dans les ressources Translations_{ISO-3166-1}.resx
		/// </summary>
		public enum TranslationKeys
		{ 
			Title, Description
		}
	}
}

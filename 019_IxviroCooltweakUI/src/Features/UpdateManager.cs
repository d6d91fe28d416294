using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using Ixviro.Core;
using Ixviro.Core.Data;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Configuration.Tools;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.UI.Data;
using Ixviro.Cooltweak.UI.Windows;
using Ixviro.Cooltweak.Web.Responses;
using ICSharpCode.SharpZipLib.Zip;

namespace Ixviro.Cooltweak.UI.Features
{
		/// <summary>
		/// The class that manages all update logic.
		/// </summary>
		public class UpdateManager
		{
				#region Events and Triggers

				/// <summary>
				/// Represents a method that will handle the event raised when an update process started.
				/// </summary>
				public event EventHandler UpdateStarted;
				/// <summary>
				/// Invokes when an update process started.
				/// </summary>
				protected void OnUpdateStarted()
				{
						if (this.UpdateStarted != null)
								this.UpdateStarted(this, new System.EventArgs());
				}

				/// <summary>
				/// Represents a method that will handle the event raised when an update process finished.
				/// </summary>
				public event EventHandler<EventArgs<UpdateProcessResults>> UpdateFinished;
				/// <summary>
				/// Invokes when an update process end.
				/// </summary>
				protected void OnUpdateFinished(UpdateProcessResults status)
				{
						if (this.UpdateFinished != null)
								this.UpdateFinished(this, new EventArgs<UpdateProcessResults>(status));
				}

				/// <summary>
				/// Represents a method that will handle the event raised when download progress percentage is changed.
				/// </summary>
				public event EventHandler<EventArgs<int>> DownloadProgressChanged;
				/// <summary>
				/// Invokes when download progress percentage is changed.
				/// </summary>
				protected void OnDownloadProgressChanged(int progress)
				{
						if (this.DownloadProgressChanged != null)
								this.DownloadProgressChanged(this, new EventArgs<int>(progress));
				}

				/// <summary>
				/// Represents a method that will handle the event raised when update state is changed.
				/// </summary>
				public event EventHandler<EventArgs<States>> StateChanged;
				/// <summary>
				/// Invokes when update state is changed.
				/// </summary>
				protected void OnStateChanged(States state)
				{
						if (this.StateChanged != null)
								this.StateChanged(this, new EventArgs<States>(state));
				}

				#endregion

				#region States

				/// <summary>
				/// Represents update states.
				/// </summary>
				public enum States
				{
						/// <summary>
						/// It is there is no pending update.
						/// </summary>
						None,
						/// <summary>
						/// A pending update is registered.
						/// </summary>
						UpdateRegistered,
						/// <summary>
						/// An update process is started.
						/// </summary>
						ProcessStarted,
						/// <summary>
						/// An update package is downloading.
						/// </summary>
						Downloading,
						/// <summary>
						/// An update package is ready for install.
						/// </summary>
						DownloadDone,
						/// <summary>
						/// An update package is installing.
						/// </summary>
						Installing,
						/// <summary>
						/// Update installing is finished.
						/// </summary>
						InstallDone
				}

				#endregion

				#region Fields and Properties

				/// <summary>
				/// The instance of this class.
				/// </summary>
				private static readonly UpdateManager _Current = new UpdateManager();

				/// <summary>
				/// Singleton instance of <see cref="UpdateManager"/>.
				/// </summary>
				public static UpdateManager Current
				{
						[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes" )]
						get
						{
								return _Current;
						}
				}

				/// <summary>
				/// A variable for locking processes before updating any resource that can be worderd about.
				/// </summary>
				private readonly object isUpdatingLock = new object();

				/// <summary>
				/// The variable for holding update state.
				/// </summary>
				private bool isUpdating = false;

				/// <summary>
				/// Gets information about pending update package.
				/// </summary>
				/// <value>The update package data.</value>
				protected UpdateCheckResponseDataV3 UpdateData { get; private set; }

				/// <summary>
				/// Gets pending update version.
				/// </summary>
				/// <value>The version of pending update. If there is no any, it returns <code>null</code>.</value>
				protected ShortVersionInfo UpdateVersion
				{
						get
						{
								if( this.UpdateData != null )
										return ShortVersionInfo.FromVersion( this.UpdateData.LatestVersion );

								return null;
						}
				}

				/// <summary>
				/// Gets or sets the updates UI.
				/// </summary>
				/// <value>The installer UI for updates.</value>
				protected UpdateWindowVM UpdateWindow { get; set; }

				/// <summary>
				/// Special variable for keeping temporary file paths as saving memory.
				/// </summary>
				private IList<string> temporayFiles = new List<string>();
				/// <summary>
				/// Special variable for keeping temporary file paths as saving memory.
				/// </summary>
				protected IList<string> TemporaryFiles { get { return this.temporayFiles; } }

				/// <summary>
				/// A list for keeping updates registered to the user
				/// </summary>
				private readonly IList<ShortVersionInfo> treatedUpdates = new List<ShortVersionInfo>();
				/// <summary>
				/// Gets the updates which have been processed already.
				/// </summary>
				protected IList<ShortVersionInfo> TreatedUpdates { get { return this.treatedUpdates; } }

				/// <summary>
				/// Gets a value indicating whether an update process is going on.
				/// </summary>
				/// <value>
				/// <c>true</c> if an update process is going on; otherwise, <c>false</c>.
				/// </value>
				public bool IsUpdating
				{
						get
						{
								lock( this.isUpdatingLock )
								{
										return this.isUpdating;
								}
						}
						protected set
						{
								lock( this.isUpdatingLock )
								{
										if( this.isUpdating == value )
												return;

										this.isUpdating = value;
								}

								if( value )
										this.OnUpdateStarted();
						}
				}

				/// <summary>
				/// Gets a value indicating whether there is an pending update.
				/// </summary>
				/// <value>
				/// <c>true</c> if there is a pending update; otherwise, <c>false</c>.
				/// </value>
				public bool HasPendingUpdate
				{
						get
						{
								lock( this.isUpdatingLock )
								{
										return this.UpdateData != null;
								}
						}
				}

				/// <summary>
				/// Variable for holding current update package download progress.
				/// </summary>
				private int downloadProgress;
				/// <summary>
				/// Gets pending update package download progress.
				/// </summary>
				/// <value>
				/// The download progress percentage of update process in range of <c>0</c> and <c>100</c>.
				/// </value>
				public int DownloadProgress
				{
						get { return this.downloadProgress; }
						protected set { this.OnDownloadProgressChanged( this.downloadProgress = ( value > 0 ? ( value > 100 ? 100 : value ) : 0 ) ); }
				}

				/// <summary>
				/// Variable for holding current update process state.
				/// </summary>
				private States state = States.None;
				/// <summary>
				/// Gets or sets current update process state.
				/// </summary>
				/// <value>The current update process state.</value>
				public States State
				{
						get { return this.state; }
						protected set
						{
								if( this.state == value )
										return;
								this.state = value;
								this.OnStateChanged( value );
						}
				}

				#endregion

				#region Methods

				/// <summary>
				/// Registers a pending update which comes after updating checking.
				/// </summary>
				/// <param name="data">The data which contains the update informations.</param>
				/// <returns>It returns information about the registered update process.</returns>
				public UpdateProcessInfo RegisterUpdate( UpdateCheckResponseDataV3 data )
				{
						var info = new UpdateProcessInfo();

						try
						{
								if( data == null )
										return info;

								//Skip if there is no available update.
								if( !data.IsUpdateAvailable )
										return info;

								if( string.IsNullOrEmpty( data.LatestVersion ) )
										return info;

								//Partial updates can not be installed without the bootstrapper.
								if( !InstallSettings.IsBootstrapEnabled && data.IsPartialUpdate )
										return info;

								if( this.IsUpdating )
										return info;

								var updateVersion = ShortVersionInfo.FromVersion( data.LatestVersion );

								//Check if the version just been rejected.
								UserAppVersionUpgradesInfo userUpdateData = null;
								if( ConfigurationManager.Current.User.UserApplicationUpgrades.Upgrades.TryGetValue( updateVersion.ToString(), out userUpdateData ) &&
										userUpdateData != null )
								{
										if( !userUpdateData.IsIgnored && userUpdateData.InstallState == UserAppVersionUpgradesInfo.VersionInstallStates.Ok )
												return info;

										if( !data.IsMandatory && !data.IsPartialUpdate &&
												ConfigurationManager.Current.User.Preferences.IsAutoUpdateInstallEnabled &&
												userUpdateData.IsIgnored )
												return info;
								}

								lock( this.isUpdatingLock )
								{
										//If current update version was installed and finished before, skip registering it.
										if( this.TreatedUpdates.Any( v => v >= updateVersion ) )
												return info;

										//If the registered update is newer than this one, keep it.
										if( this.UpdateVersion != null && this.UpdateVersion > updateVersion )
												return info;

										this.UpdateData = data;

										//Set Update manager state to "UpdateRegistered".
										this.State = States.UpdateRegistered;
								}
						}
						catch( Exception ex )
						{
								WrappedErrorException exception = new WrappedErrorException( "Update Manager ", "Registering update has problems.", ex );
								exception.SetData( "UpdateData", data );
								ErrorManager.TraceErrorAsync( exception, Ixviro.Core.Enums.ErrorGravities.Warning );

								info.IsEnabled = false;
								return info;
						}

						info.IsEnabled = true;
						info.IsMandatory = data.IsMandatory;
						info.IsUIRequired = !data.IsPartialUpdate || data.IsProgressVisible;
						return info;
				}

				/// <summary>
				/// Clears pending update.
				/// </summary>
				public void ClearUpdate()
				{
						if( this.IsUpdating )
								return;

						this.UpdateData = null;
						this.State = States.None;
				}

				/// <summary>
				/// Starts an update process.
				/// </summary>
				/// <param name="isModalMode">A value indicating whether UI is running while process goes on.</param>
				public void StartUpdateProcess( bool isModalMode )
				{
						if( this.IsUpdating )
								return;

						this.IsUpdating = true;

						this.State = States.ProcessStarted;

						//If there is no available update, end the process.
						if( this.UpdateData == null || this.UpdateData.IsUpdateAvailable == false )
						{
								this.EndUpdateWorkflow( new UpdateProcessResults() );
								return;
						}

						try
						{
								var fileToDownload = new FileDownloadData();
								//Initialize UpdateWindow
								this.UpdateWindow = new UpdateWindowVM();

								lock( this.isUpdatingLock )
								{
										this.TreatedUpdates.Add( this.UpdateVersion );
								}

								UpdateWindow updateWindow = new UpdateWindow( this.UpdateWindow );
								updateWindow.Topmost = true;
								updateWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;

								#region CheckingOwner
								Window currentWindow = Application.Current.MainWindow;
								if( currentWindow != null )
										updateWindow.Owner = currentWindow;
								#endregion

								this.UpdateWindow.IsVisible = false;

								#region Set DownloadFileData

								//if we will try to download differential package
								if( this.UpdateData.IsPartialUpdate )
								{
										if( string.IsNullOrEmpty( this.GetUserPartialUpdatesDirectory() ) )
										{
												this.EndUpdateWorkflow( new UpdateProcessResults() );
												return;
										}

										if( this.UpdateData.IsProgressVisible )
												this.UpdateWindow.IsVisible = true;

										fileToDownload.AppVersion = this.UpdateVersion;
										fileToDownload.Checksum = this.UpdateData.PartialPackage.CheckSum;
										fileToDownload.DownloadUrl = this.UpdateData.PartialPackage.LatestVersionDownloadUrl;
										fileToDownload.FileSize = this.UpdateData.PartialPackage.LatestVersionFileSize;
										fileToDownload.IsFullPackage = false;
										fileToDownload.LocalFilePath = this.GetUserTemporaryFilePath();

										//Partial packages are downloaded without asking the user.
										this.DownloadFileAsync( fileToDownload );
								}
								else
								{
										fileToDownload.AppVersion = this.UpdateVersion;
										fileToDownload.Checksum = this.UpdateData.FullPackage.CheckSum;
										fileToDownload.DownloadUrl = this.UpdateData.FullPackage.LatestVersionDownloadUrl;
										fileToDownload.FileSize = this.UpdateData.FullPackage.LatestVersionFileSize;
										fileToDownload.IsFullPackage = true;
										fileToDownload.LocalFilePath = this.GetUserTemporaryFilePath();

										#region Configure UpdateWindow

										this.UpdateWindow.IsVisible = true;
										this.UpdateWindow.IsAbortDownloadButtonVisible = !this.UpdateData.IsMandatory;
										this.UpdateWindow.ShowUpdatePresentationStep( this.UpdateData.FullPackage.ReleaseNotesUrl, this.UpdateData.FullPackage.FormWidth, this.UpdateData.FullPackage.FormHeight, !this.UpdateData.IsMandatory );

										this.UpdateWindow.InstallRequest += ( sender, args ) => this.DownloadFileAsync( fileToDownload );

										this.UpdateWindow.DeclineInstallRequest += ( sender, args ) =>
														{
																//Since update is mandatory user can not skip it.
																if( this.UpdateData.IsMandatory )
																		return;

																if( args.Value )
																		ConfigurationManager.SetUpdateUserIgnoreStatus( this.UpdateVersion, true );

																this.EndUpdateWorkflow( new UpdateProcessResults() );
														};
										this.UpdateWindow.CancelDownloadRequest += ( sender, args ) => this.CancelFileDownload();

										#endregion
								}

								#endregion

								#region Show UpdateWindow

								try
								{
										if( isModalMode )
												updateWindow.ShowDialog();
										else
												updateWindow.Show();
								}
								catch( System.Exception ex )
								{
										ErrorManager.TraceErrorAsync( ex, "Opening Install Window Dialog", "Exception on user install acceptance.", Ixviro.Core.Enums.ErrorGravities.Warning );

										ConfigurationManager.AddUserAppInstallInfo( this.UpdateVersion, UserAppVersionInstallInfo.InstallStates.UnHandledError, "Decision to install", ex.ToString() );
										this.EndUpdateWorkflow( UpdateProcessResults.FromError( Translator.GetString( "UPDATE_ERROR_ON_USER_DECISION_OF_INSTALL" ) ) );
								}
								#endregion
						}
						catch( System.Exception ex )
						{
								ErrorManager.TraceErrorAsync( ex, "StartUpdateProcess", "Exception on update process creation.", Ixviro.Core.Enums.ErrorGravities.Warning );

								ConfigurationManager.AddUserAppInstallInfo( this.UpdateVersion, UserAppVersionInstallInfo.InstallStates.UnHandledError, "Exception during file authentication", ex.ToString() );
								this.EndUpdateWorkflow( UpdateProcessResults.FromError( Translator.GetString( "UPDATE_ERROR_ON_UPDATE_PROCESS_CREATION" ) ) );
						}
				}

				/// <summary>
				/// Cancels a file download request.
				/// </summary>
				public void CancelFileDownload()
				{
						if( this.AsyncWorker != null )
						{
								if( this.AsyncWorker.IsBusy )
										this.AsyncWorker.CancelAsync();
						}
				}

				/// <summary>
				/// Closes update window and clears temporary files.
				/// </summary>
				/// <param name="status"></param>
				private void EndUpdateWorkflow( UpdateProcessResults status )
				{
						if( this.UpdateData != null && this.UpdateData.IsUserNotifiedAfterUpdate )
								DialogManager.StartNewNotificationProcess( CommonNotificationTypes.ApplicationUpgradeEnd, string.Concat( this.UpdateVersion != null ? this.UpdateVersion.ToString() : "", "END_OF_UPDATE_INFO_NOTIFIER_ADDITION_RECORD", status.IsUpdateDone ? 1 : 0 ) );

						#region Update UpdateWindow

						//Is UpdateWindow exists
						if( this.UpdateWindow != null )
						{
								try
								{
										this.UpdateWindow.ShowInstallCompleteStep();
								}
								catch( Exception ) { };
						}

						#endregion

						this.IsUpdating = false;
						this.UpdateData = null;

						this.State = States.InstallDone;

						#region Remove temporary files

						//Delete temporary files
						foreach( var item in this.TemporaryFiles )
						{
								try
								{
										File.Delete( item );
								}
								catch { }
						}
						//clean file cache
						this.TemporaryFiles.Clear();

						#endregion

						try
						{
								this.OnUpdateFinished( status );
						}
						catch( Exception ) { }

						//Close the window
						if( this.UpdateWindow != null )
								this.UpdateWindow.OnCloseRequest();

						this.UpdateWindow = null;
				}

				#region Update Process
				/// <summary>
				/// Downloads the file that contains update package.
				/// </summary>
				/// <param name="file"></param>
				private void DownloadFileAsync( FileDownloadData file )
				{
						if( file == null )
								return;

						if( string.IsNullOrEmpty( file.DownloadUrl ) )
								return;

						//Show download progress.
						this.UpdateWindow.ShowDownloadProgressStep();

						if( this.AsyncWorker == null )
						{
								//Create a backgrond worker
								this.AsyncWorker = new BackgroundWorker();
								this.AsyncWorker.WorkerReportsProgress = true;
								this.AsyncWorker.WorkerSupportsCancellation = true;
								this.AsyncWorker.DoWork += AsyncWorker_DoWork;
								this.AsyncWorker.ProgressChanged += AsyncWorker_ProgressChanged;
								this.AsyncWorker.RunWorkerCompleted += AsyncWorker_RunWorkerCompleted;

								//Start downloading
								this.AsyncWorker.RunWorkerAsync( file );
						}
						else
						{
								//A download is already going on
								if( this.AsyncWorker.IsBusy )
										return;

								//Start downloading
								this.AsyncWorker.RunWorkerAsync( file );
						}

						//Add file to be cleared later
						this.TemporaryFiles.Add( file.LocalFilePath );

						//change state
						this.State = States.Downloading;
				}

				/// <summary>
				/// Installs a pending update package.
				/// </summary>
				/// <param name="downloadedFile"></param>
				private void InstallDownloadedPackage( FileDownloadResult downloadedFile )
				{
						this.UpdateWindow.IsVisible = false;

						if( !downloadedFile.IsDownloaded )
						{
								string message = null;

								//if the user request downloading abort the update
								if( downloadedFile.IsAborted )
								{
										ConfigurationManager.AddUserAppInstallInfo( this.UpdateVersion, UserAppVersionInstallInfo.InstallStates.UserAbort, "User cancelled", null );
										message = Translator.GetString( "UPDATE_INFO_CANCELLING_ACTIVE_PROCESS" );
								}
								else
								{
										ConfigurationManager.AddUserAppInstallInfo( this.UpdateVersion, UserAppVersionInstallInfo.InstallStates.DownloadError, "File not downloaded", null );
								}

								this.EndUpdateWorkflow( new UpdateProcessResults() { IsError = !downloadedFile.IsAborted, Message = message } );
								return;
						}
						else
						{
								//CHECKSUM
								string checksumError = Translator.GetString( "UPDATE_PACKAGE_CHECKSUM_NOT_MATCH" );
								try
								{
										if( string.IsNullOrEmpty( downloadedFile.Checksum ) || CryptographyUtils.GetFileMD5( downloadedFile.Data.LocalFilePath ) != downloadedFile.Checksum )
										{
												ConfigurationManager.AddUserAppInstallInfo( this.UpdateVersion, UserAppVersionInstallInfo.InstallStates.InstallError, "Checksum mismatch", null );
												this.EndUpdateWorkflow( UpdateProcessResults.FromError( checksumError ) );
												return;
										}
								}
								catch( Exception ex )
								{
										ErrorManager.TraceErrorAsync( ex, "Checking update package", "Exception on checksum verification.", Ixviro.Core.Enums.ErrorGravities.Warning );

										ConfigurationManager.AddUserAppInstallInfo( this.UpdateVersion, UserAppVersionInstallInfo.InstallStates.InstallError, "Checksum verification exception", null );
										this.EndUpdateWorkflow( UpdateProcessResults.FromError( checksumError ) );
										return;
								}
						}

						var tmpResults = new UpdateProcessResults();

						if( downloadedFile.Data.IsFullPackage )
						{
								//Install MSI file
								tmpResults.IsUpdateDone = this.InstallMsiFile( downloadedFile.Data.LocalFilePath );
						}
						else
						{
								//Install PartialUpdate
								tmpResults.IsUpdateDone = this.InstallPartialUpdatePackage( downloadedFile.Data.LocalFilePath );
						}

						string installMessage = string.Concat( downloadedFile.Data.IsFullPackage ? "Full Package Path" : "Incremental Package Path", ": ", downloadedFile.Data.LocalFilePath );
						installMessage = string.Concat( tmpResults.IsUpdateDone ? "Installed. " : "Failed. ", installMessage );

						ConfigurationManager.AddUserAppInstallInfo( this.UpdateVersion, tmpResults.IsUpdateDone ? UserAppVersionInstallInfo.InstallStates.Ok : UserAppVersionInstallInfo.InstallStates.InstallError, installMessage, null );
						this.EndUpdateWorkflow( tmpResults );
				}

				/// <summary>
				/// Installs Msi file by raising a modal process.
				/// </summary>
				/// <param name="msiPath"></param>
				/// <returns></returns>
				private bool InstallMsiFile( string msiPath )
				{
						bool result = false;

						//If there is no MSI file to install
						if( string.IsNullOrEmpty( msiPath ) || !File.Exists( msiPath ) )
						{
								this.State = States.InstallDone;
								return result;
						}

						//Change Manager State to Installing.
						this.State = States.Installing;

						try
						{
								ProcessStartInfo si = new ProcessStartInfo();
								si.FileName = "msiexec.exe";
								si.Arguments = string.Format( "/i \"{0}\"", msiPath );
								si.RedirectStandardInput = false;
								si.RedirectStandardError = false;
								si.RedirectStandardOutput = false;
								si.CreateNoWindow = true;
								si.ErrorDialog = true;
								si.UseShellExecute = false;
								si.LoadUserProfile = true;

								using( Process process = Process.Start( si ) )
								{
										process.WaitForExit();
										if( process.ExitCode != 0 )
										{
												throw new Ixviro.Core.Exceptions.InvalidOperationException( "Unknown MSIExec Error", string.Concat( "MSI return with code ", process.ExitCode ) );
										}
								}

								//It is ready for the new version
								result = true;
						}
						catch( Exception ex )
						{
								WrappedErrorException wre = new WrappedErrorException( "UPDATE_INSTALLING_SETUP_FILE_ERROR", "Setup file installation error.", ex );
								wre.SetData( "UpdateData", this.UpdateVersion );
								wre.SetData( "MsiPath", msiPath );
								Ixviro.Cooltweak.Configuration.ErrorManager.TraceError( wre, Ixviro.Core.Enums.ErrorGravities.Warning );

								ConfigurationManager.AddUserAppInstallInfo( this.UpdateVersion, UserAppVersionInstallInfo.InstallStates.InstallError, "Setup Installation: " + ex.Message, null );
						}

						this.State = States.InstallDone;

						return result;
				}

				/// <summary>
				/// Installs if a partial update package is exists.
				/// </summary>
				/// <param name="zipFile"></param>
				/// <returns></returns>
				private bool InstallPartialUpdatePackage( string zipFile )
				{
						//Change Manager State to Installing.
						this.State = States.Installing;

						bool result = false;

						string cacheDirectory = null;
						try
						{
								//get the temporary directory
								cacheDirectory = string.Concat( this.GetUserPartialUpdatesDirectory(), string.Format( "\\PartialUpdate_{0}", this.UpdateVersion ) );

								if( !Directory.Exists( cacheDirectory ) )
										Directory.CreateDirectory( cacheDirectory );

								LogManager.LogInfo( "InstallPartialUpdatePackage", string.Concat( "Partial update directory: ", cacheDirectory ) );

								//extract incremental package content to temporary folder
								new FastZip().ExtractZip( zipFile, cacheDirectory, null );

								string[] updatedFiles = Directory.GetFiles( cacheDirectory );

								//zip operation check
								if( updatedFiles == null || updatedFiles.Length == 0 )
										throw new Ixviro.Core.Exceptions.InvalidOperationException( "Not all the files coppied", string.Concat( "DirectorySize: ", new FileInfo( zipFile ).Length ) );

								IList<long> fileSizes = new List<long>();

								//Check the copied files
								for( int i = 0; i < updatedFiles.Length; i++ )
								{
										PerfFile updatedFile = new PerfFile( updatedFiles[ i ] );
										Perf.TraceFile( updatedFile );
										fileSizes.Add( updatedFile.Length );
								}

								if( fileSizes.Count != updatedFiles.Length )
								{
										try
										{
												//Revert
												Directory.Delete( cacheDirectory );
										}
										catch { }

										result = false;
								}
								else
								{
										result = true;
								}
						}
						catch( Exception ex )
						{
								WrappedErrorException bwe = new WrappedErrorException( "InstallPartialUpdatePackage", "Incremental update installation error.", ex );
								bwe.SetData( "UpdateData", this.UpdateVersion );
								bwe.SetData( "ZipFileLocation", cacheDirectory );

								Ixviro.Cooltweak.Configuration.ErrorManager.TraceError( bwe, Ixviro.Core.Enums.ErrorGravities.Warning );
						}

						//We are done here
						this.State = States.InstallDone;

						return result;
				}

				/// <summary>
				/// Gets temporary file download directory path.
				/// </summary>
				/// <returns></returns>
				private string GetUserTemporaryFilePath()
				{
						var path = ConfigurationManager.Current.User.Preferences.UpdatesDirectory;

						if( string.IsNullOrEmpty( path ) )
								path = ConfigurationManager.Current.User.Preferences.WorkingDirectory;

						if( string.IsNullOrEmpty( path ) )
								path = ConfigurationManager.Current.UserLocalConfigFileDirectory;

						if( !path.EndsWith( "Updates" ) )
								path = string.Concat( path, "\\Updates" );

						return string.Concat( path, "\\Cooltweak_Updater_", Guid.NewGuid().ToString(), ".tmp" );
				}

				/// <summary>
				/// Gets partial update directory to get package info also to for installing.
				/// </summary>
				/// <returns></returns>
				private string GetUserPartialUpdatesDirectory()
				{
						string directoryResult = null;

						foreach( var item in ConfigurationManager.GetUserUpdateDirectories() )
						{
								if( !string.IsNullOrEmpty( item ) )
								{
										//Configure directory result
										directoryResult = item;

										if( directoryResult.EndsWith( "Updates\\" ) == false && directoryResult.EndsWith( "\\Updates" ) == false )
												directoryResult = string.Concat( directoryResult, "\\Updates\\" );

										//Directory write access check
										string tmpfilePath = string.Concat( directoryResult, Guid.NewGuid(), "_wtest.cfg" );
										try
										{
												using( StreamWriter thisFile = File.CreateText( tmpfilePath ) )
														thisFile.WriteLine( Ixviro.Cooltweak.Configuration.Constants.WriteAcces_Test );

												//If Gathered folder it ok just return it
												return directoryResult;
										}
										catch
										{
												continue;
										}
										finally
										{
												//If the test file was created, delete it.
												try { File.Delete( tmpfilePath ); }
												catch { }
										}
								}
						}

						return null;
				}
				#endregion

				#region Update File Download Process

				/// <summary>
				/// Downloads the update file in background.
				/// </summary>
				/// <param name="sender"></param>
				/// <param name="e"></param>
				private void AsyncWorker_DoWork( object sender, DoWorkEventArgs e )
				{
						FileDownloadData fileData = e.Argument as FileDownloadData;
						FileDownloadResult result = new FileDownloadResult();
						try
						{
								Thread.CurrentThread.CurrentUICulture = Ixviro.Cooltweak.Configuration.ConfigurationManager.Current.User.Preferences.Culture;
								Thread.CurrentThread.CurrentCulture = Ixviro.Cooltweak.Configuration.ConfigurationManager.Current.User.Preferences.Culture;
								this.AsyncWorker.ReportProgress( 0 );

								string localFilePath = fileData.LocalFilePath;
								long bytesWrited = 0;

								//Remove previously downloaded file
								if( File.Exists( localFilePath ) )
										File.Delete( localFilePath );
								//The updates folder under the user's folder is made on the first download
								Directory.CreateDirectory( Path.GetDirectoryName( localFilePath ) );

								using( HttpWebResponse webResponse = HttpWebRequest.Create( fileData.DownloadUrl ).GetResponse() as HttpWebResponse )
								{
										//Try get file size
										try { fileData.FileSize = webResponse.ContentLength; }
										catch { }

										//Try get file checksum
										if( string.IsNullOrEmpty( fileData.Checksum ) )
										{
												try { fileData.Checksum = webResponse.Headers[ "CheckSum" ]; }
												catch { }
										}

										result.IsDownloaded = true;

										using( Stream fileStream = webResponse.GetResponseStream() )
										{

												using( FileStream localWriteStream = new FileStream( localFilePath, FileMode.Create, FileAccess.Write, FileShare.None ) )
												{
														int bytesSize = 0;
														//Set downloading block size
														int buffSize = 204800; //200k
														byte[] buffer = new byte[ buffSize ];

														while( ( bytesSize = fileStream.Read( buffer, 0, buffSize ) ) > 0 )
														{
																bytesWrited += bytesSize;

																//Check whether downloading is aborted
																if( this.AsyncWorker.CancellationPending )
																{
																		result.IsDownloaded = false;
																		result.IsAborted = true;
																		break;
																}

																localWriteStream.Write( buffer, 0, bytesSize );

																//Check file download incremental progress
																var progress = (int)Math.Floor( ( bytesWrited * 100.0 ) / Math.Max( 1, fileData.FileSize ) );

																//Report file download incremental progress
																this.AsyncWorker.ReportProgress( progress );
														}
												}
										}
								}
								//It is for 100% visible
								this.AsyncWorker.ReportProgress( 100 );

								//If downloading is cancelled delete local file
								if( this.AsyncWorker.CancellationPending )
								{
										result.IsDownloaded = false;

										try
										{
												File.Delete( localFilePath );
										}
										catch( System.Exception ex )
										{
												ErrorManager.TraceErrorAsync( ex, "Removing Temporary File", string.Concat( "Failed file: ", localFilePath ), ErrorGravities.Low );
										}
								}
						}
						catch( Exception ex )
						{
								result.IsDownloaded = false;

								//Save attempt
								ConfigurationManager.AddUserAppInstallInfo( ShortVersionInfo.FromVersion( fileData.AppVersion ), UserAppVersionInstallInfo.InstallStates.DownloadError, "Downloading Exception", null );

								Ixviro.Cooltweak.Configuration.ErrorManager.TraceErrorAsync( ex, "Downloading an update file", "Exception on file download.", Ixviro.Core.Enums.ErrorGravities.Warning );
						}

						result.Data = fileData;
						result.Checksum = fileData != null ? fileData.Checksum : null;
						e.Result = result;
				}

				/// <summary>
				/// Configures update window when file download is going on.
				/// </summary>
				/// <param name="sender"></param>
				/// <param name="e"></param>
				private void AsyncWorker_ProgressChanged( object sender, System.ComponentModel.ProgressChangedEventArgs e )
				{
						this.DownloadProgress = e.ProgressPercentage;
						this.UpdateWindow.DownloadProgress = e.ProgressPercentage;
				}

				/// <summary>
				/// Handels after file download completed event.
				/// </summary>
				/// <param name="sender"></param>
				/// <param name="e"></param>
				private void AsyncWorker_RunWorkerCompleted( object sender, RunWorkerCompletedEventArgs e )
				{
						this.State = States.DownloadDone;

						this.InstallDownloadedPackage( e.Result as FileDownloadResult );
				}

				/// <summary>
				/// A background worker for downloading file process.
				/// </summary>
				protected BackgroundWorker AsyncWorker;

				/// <summary>
				/// The class that hold file download data arguments.
				/// </summary>
				private class FileDownloadData
				{
						/// <summary>
						/// Gets or sets app version which downloading file belongs.
						/// </summary>
						/// <value>The app version which downloading file belongs.</value>
						public ShortVersionInfo AppVersion { get; set; }

						/// <summary>
						/// Gets or sets if download processed is a full MSI package.
						/// </summary>
						/// <value><code>true</code> if this file is full package, otherwise <code>false</code>.</value>
						public bool IsFullPackage { get; set; }

						/// <summary>
						/// Gets or sets a download URL.
						/// </summary>
						/// <value>A download URL.</value>
						public string DownloadUrl { get; set; }

						/// <summary>
						/// Gets or sets file size.
						/// </summary>
						/// <value>The size of file in bytes.</value>
						public long FileSize { get; set; }

						/// <summary>
						/// Gets or sets the check sum.
						/// </summary>
						/// <value>The hash values of the file.</value>
						public string Checksum { get; set; }

						/// <summary>
						/// Gets or sets local file path to save downloading file.
						/// </summary>
						/// <value>The local file path.</value>
						public string LocalFilePath { get; set; }
				}

				/// <summary>
				/// The class that holds the data of download process.
				/// </summary>
				private class FileDownloadResult
				{
						/// <summary>
						/// Gets or sets the download process data.
						/// </summary>
						/// <value>The download process data.</value>
						public FileDownloadData Data { get; set; }

						/// <summary>
						/// Gets or sets a value indicating whether this file download succsessfully completed.
						/// </summary>
						/// <value>
						/// <c>true</c> if this file is downloaded; otherwise, <c>false</c>.
						/// </value>
						public bool IsDownloaded { get; set; }

						/// <summary>
						/// Gets or sets a value indicating whether this file download has been cancelled.
						/// </summary>
						/// <value>
						/// 	<c>true</c> if this file downloading has been cancelled; otherwise, <c>false</c>.
						/// </value>
						/// <remarks>You should consider <c>IsDownloaded</c> along with <c>IsAborted</c> property value.</remarks>
						public bool IsAborted { get; set; }

						/// <summary>
						/// Gets or sets the checksum string.
						/// </summary>
						/// <value>The checksum string.</value>
						public string Checksum { get; set; }
				}

				/// <summary>
				/// Represent update process results.
				/// </summary>
				public class UpdateProcessResults
				{
						/// <summary>
						/// Gets or sets a value that update is done or not.
						/// </summary>
						/// <value>
						/// 	<c>true</c> if update is done; otherwise, <c>false</c>.
						/// </value>
						public bool IsUpdateDone { get; set; }

						/// <summary>
						/// Gets or sets a value that any error is occured during the process.
						/// </summary>
						/// <value>
						/// 	<c>true</c> if any error is occured during the process; otherwise, <c>false</c>.
						/// </value>
						public bool IsError { get; set; }

						/// <summary>
						/// Gets or sets a message for the error that is occured during the process.
						/// </summary>
						/// <value>The message for the error that is occured during the process.</value>
						public string Message { get; set; }

						/// <summary>
						/// Cretes a new fails update result from error message as specified.
						/// </summary>
						/// <param name="message"></param>
						/// <returns></returns>
						public static UpdateProcessResults FromError( string message )
						{
								return new UpdateProcessResults()
								{
										IsUpdateDone = false,
										IsError = true,
										Message = message
								};
						}
				}

				#endregion

				#endregion

		}
}

/*
 * Runs a network check by launching the editor and the engine executables with a ping argument on
 * a background worker, parsing each one's standard output as JSON into a PingTestInfo, and turning
 * the reported status codes into NetworkAccessStates values that the dialog binds to. CheckNetwork
 * puts the view model into its loading state and starts the worker. BackgroundWorker_DoWork fills
 * a NetworkCheckResults that reaches BackgroundWorker_RunWorkerCompleted through e.Result. That
 * handler sets both states, builds the warning text and reports one overall state to
 * ConfigurationManager. The labels, brushes and panel visibility are computed properties, so each
 * setter raises change notifications for the computed properties that depend on it.
 */
namespace Ixviro.Cooltweak.Editor.Controls.Dialogs
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Text;
    using System.Windows;
    using System.Windows.Media;
    using Ixviro.Wpf.ViewModels;
    using Ixviro.Cooltweak.Configuration;
    using App;
    using Ixviro.Core;

    public class NetworkCheckerBoxVM : BaseVM, INotifyPropertyChanged
    {
        #region public properties

        /// <summary>
        /// Flips the two test labels between their "testing" and "done" texts, so its setter also
        /// raises notifications for both label properties.
        /// </summary>
        private bool isLoading = false;
        public bool IsLoading 
        {
            get { return this.isLoading; }
            set
            {
                this.isLoading = value;
                this.OnPropertyChanged("IsLoading");
                this.OnPropertyChanged("EditorNetworkTestLabel");
                this.OnPropertyChanged("EngineNetworkTestLabel");
            }
        }
        /// <summary>
        /// No backing field; the WarningPanelMessage setter raises the notification for this
        /// property.
        /// </summary>
        public bool IsWarningPanelVisible { get { return !string.IsNullOrEmpty(this.WarningPanelMessage); } }

        /// <summary>
        /// Stays Unreachable until a completed check sets it; the engine state below starts the
        /// same way.
        /// </summary>
        private NetworkAccessStates editorNetworkAccessState = NetworkAccessStates.Unreachable;
        public NetworkAccessStates EditorNetworkAccessState
        {
            get { return this.editorNetworkAccessState; }
            set
            {
                this.editorNetworkAccessState = value;
                this.OnPropertyChanged("EditorNetworkAccessState");
                this.OnPropertyChanged("EditorNetworkAccessStateLabel");
                this.OnPropertyChanged("EditorNetworkAccessStateBrush");
            }
        }

        private NetworkAccessStates engineNetworkAccessState = NetworkAccessStates.Unreachable;
        public NetworkAccessStates EngineNetworkAccessState
        {
            get { return this.engineNetworkAccessState; }
            set
            {
                this.engineNetworkAccessState = value;
                this.OnPropertyChanged("EngineNetworkAccessState");
                this.OnPropertyChanged("EngineNetworkAccessStateLabel");
                this.OnPropertyChanged("EngineNetworkAccessStateBrush");
            }
        }

        public string EditorNetworkTestLabel { get { return Translator.GetString(this.IsLoading ? "NetworkCheckWindow_EditorTestingLabel" : "NetworkCheckWindow_EditorTestDoneLabel"); } }
        /// <summary>
        /// The resource key is built from the enum name, for example ApiAvailable gives
        /// "NetworkAccessStates_ApiAvailable_Description".
        /// </summary>
        public string EditorNetworkAccessStateLabel { get { return Translator.GetString(string.Format("NetworkAccessStates_{0}_Description", this.EditorNetworkAccessState)); } }
        /// <summary>
        /// Only ApiAvailable gets the blue brush; Available and Unreachable both get the violet
        /// one.
        /// </summary>
        public Brush EditorNetworkAccessStateBrush { get { return (Application.Current.FindResource(this.EditorNetworkAccessState == NetworkAccessStates.ApiAvailable ? "FruityBlueTextBrush" : "VioletTextBrush") as Brush); } }

        public string EngineNetworkTestLabel { get { return Translator.GetString(this.IsLoading ? "NetworkCheckWindow_EngineTestingLabel" : "NetworkCheckWindow_EngineTestDoneLabel"); } }
        public string EngineNetworkAccessStateLabel { get { return Translator.GetString(string.Format("NetworkAccessStates_{0}_Description", this.EngineNetworkAccessState)); } }
        public Brush EngineNetworkAccessStateBrush { get { return (Application.Current.FindResource(this.EngineNetworkAccessState == NetworkAccessStates.ApiAvailable ? "FruityBlueTextBrush" : "VioletTextBrush") as Brush); } }

        private string warningPanelMessage = null;
        public string WarningPanelMessage
        {
            get { return this.warningPanelMessage; }
            set 
            {
                this.warningPanelMessage = value;
                this.OnPropertyChanged("WarningPanelMessage");
                this.OnPropertyChanged("IsWarningPanelVisible");
            }
        }

        #endregion public properties

        public void Initialize()
        {
            
        }

        /// <summary>
        /// A new worker is created on each call. IsLoading is set and the old warning is cleared
        /// before the worker starts, so the dialog shows the testing labels and no stale warning
        /// while the pings run.
        /// </summary>
        public void CheckNetwork()
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += BackgroundWorker_DoWork;
            bw.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;

            this.IsLoading = true;
            this.WarningPanelMessage = null;
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// BackgroundWorker raises this through the synchronization context captured by
        /// RunWorkerAsync, so when CheckNetwork is called from the UI thread these bound setters
        /// run on the UI thread.
        /// </summary>
        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.IsLoading = false;
            NetworkCheckResults results = e.Result as NetworkCheckResults;

            // A null response is left behind when the ping step threw or its output did not
            // deserialize, and it counts as Unreachable.
            if (results.EditorResponse == null)
                this.EditorNetworkAccessState = NetworkAccessStates.Unreachable;
            else
            {
                // ApiAccessStatus is tested first, so it wins: Api 200 gives ApiAvailable whatever
                // NetworkAccessStatus is, and Api 500 with Network 200 gives Available.
                if (results.EditorResponse.ApiAccessStatus == 200)
                    this.EditorNetworkAccessState = NetworkAccessStates.ApiAvailable;
                else if (results.EditorResponse.NetworkAccessStatus == 200)
                    this.EditorNetworkAccessState = NetworkAccessStates.Available;
                else
                    this.EditorNetworkAccessState = NetworkAccessStates.Unreachable;
            }

            if (results.EngineResponse == null)
                this.EngineNetworkAccessState = NetworkAccessStates.Unreachable;
            else
            {
                if (results.EngineResponse.ApiAccessStatus == 200)
                    this.EngineNetworkAccessState = NetworkAccessStates.ApiAvailable;
                else if (results.EngineResponse.NetworkAccessStatus == 200)
                    this.EngineNetworkAccessState = NetworkAccessStates.Available;
                else
                    this.EngineNetworkAccessState = NetworkAccessStates.Unreachable;
            }

            IList<string> warnings = new List<string>();
            // Stays ApiAvailable only when neither branch below matches, which means both
            // components reported ApiAvailable.
            NetworkAccessStates oveallState = NetworkAccessStates.ApiAvailable;
            // Available is tested before Unreachable. For example, editor Available with engine
            // Unreachable yields only the API or DNS warning and an overall state of Available.
            if (this.EditorNetworkAccessState == NetworkAccessStates.Available ||
                this.EngineNetworkAccessState == NetworkAccessStates.Available)
            {
                Uri uri = new Uri(ConfigurationManager.GetCooltweakProxy().ApiUrl);
                string host = uri.GetLeftPart(UriPartial.Authority);

                // Separates a host name that the hosts file redirects from a plain API failure, so
                // the user sees a different message for each.
                if (WebExtensions.IsDnsInHostFile(host))
                    warnings.Add(Translator.GetString("NetworkCheckWindow_DnsBypassed"));
                else
                    warnings.Add(Translator.GetString("NetworkCheckWindow_ApiUnreachable"));
                oveallState = NetworkAccessStates.Available;
            }
            else if(this.EditorNetworkAccessState == NetworkAccessStates.Unreachable ||
                this.EngineNetworkAccessState == NetworkAccessStates.Unreachable)
            {
                warnings.Add(Translator.GetString("NetworkCheckWindow_NetworkUnreachable"));
                oveallState = NetworkAccessStates.Unreachable;
            }

            // At most one warning is added above, so the join yields that single message. Null
            // hides the panel through IsWarningPanelVisible.
            this.WarningPanelMessage = warnings.Count > 0 ? string.Join(". ", warnings) : null;
            // Publishes the combined state so other parts of the application can react to it.
            ConfigurationManager.OnNetworkAccessStateChanged(oveallState);
        }

        /// <summary>
        /// Carries both parsed replies from the worker thread to the completion handler.
        /// </summary>
        private class NetworkCheckResults
        {
            public PingTestInfo EditorResponse { get; set; }
            public PingTestInfo EngineResponse { get; set; }
        }

        /// <summary>
        /// Runs on a worker thread. Each ping has its own try block, so a failure of one leaves
        /// only that response null and the other ping still runs.
        /// </summary>
        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            NetworkCheckResults results = new NetworkCheckResults();

            #region ping editor
            try
            {
                Process pingEditor = new Process();
                // Starts the configured editor executable with the name of the Ping command
                // argument as its argument string.
                pingEditor.StartInfo = new ProcessStartInfo(ConfigurationManager.Current.Application.Application.Editor.EditorPath, App.EditorCommandArgumentNames.Ping.ToString());
                pingEditor.StartInfo.RedirectStandardOutput = true;
                // Redirecting standard output with Process requires UseShellExecute to be false.
                pingEditor.StartInfo.UseShellExecute = false;
                pingEditor.Start();

                StringBuilder responseBuilder = new StringBuilder();
                // Keeps reading standard output until the process has exited, appending each chunk
                // to the buffer.
                while (!pingEditor.HasExited)
                {
                    responseBuilder.Append(pingEditor.StandardOutput.ReadToEnd());
                }

                // Parses the collected output as JSON; an exception here is caught below and
                // leaves EditorResponse null.
                results.EditorResponse = responseBuilder.ToString().JSonDeserialize<PingTestInfo>();
            }
            catch { }
            #endregion ping editor

            #region ping engine
            try
            {
                Process pingEngine = new Process();
                pingEngine.StartInfo = new ProcessStartInfo(ConfigurationManager.Current.Application.Application.Engine.EnginePath, App.EngineCommandArgumentNames.Ping.ToString());
                pingEngine.StartInfo.RedirectStandardOutput = true;
                pingEngine.StartInfo.UseShellExecute = false;
                pingEngine.Start();
                StringBuilder responseBuilder = new StringBuilder();
                while (!pingEngine.HasExited)
                {
                    responseBuilder.Append(pingEngine.StandardOutput.ReadToEnd());
                }

                // Parsed the same way as the editor reply; any exception leaves EngineResponse
                // null.
                results.EngineResponse = responseBuilder.ToString().JSonDeserialize<PingTestInfo>();
            }
            catch { }
            #endregion ping engine

            // Hands the results to BackgroundWorker_RunWorkerCompleted.
            e.Result = results;
        }
    }
}

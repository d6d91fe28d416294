/*
 * Checks network access for the configured editor and engine programs and shows the outcome in
 * bound properties. CheckNetwork sets the loading state, clears the warning and starts a
 * background worker. The worker runs each program with a ping argument and parses its standard
 * output as JSON into a PingTestInfo. The completion handler turns each response into a
 * NetworkAccessStates value and builds a warning message. It then reports one combined state to
 * ConfigurationManager. Setters raise notifications for the derived label, brush and visibility
 * properties, because those have no fields of their own.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Ixviro.Core;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Common.Data;
using Ixviro.Cooltweak.UI.Data;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.UI.Controls.Dialogs
{
    public class NetworkCheckerBoxVM : BaseVM, INotifyPropertyChanged
    {
        /// <summary> Resource keys of the brushes that show a network state. </summary>
        private static class Key
        {
            /// <summary>
            /// The brush getters look these keys up through Application.Current.FindResource, so
            /// both must exist in the application resources.
            /// </summary>
            public const string BrushGreen = "BrushGreen";
            public const string BrushRed = "BrushRed";
        }

        #region Variables

        /// <summary>
        /// True from the start of CheckNetwork until the completion handler runs.
        /// </summary>
        private bool isLoading;
        private NetworkAccessStates editorNetworkAccessState;
        private NetworkAccessStates engineNetworkAccessState;
        private string warningPanelMessage;

        #endregion


        #region Properties
        
        /// <summary>
        /// Notifies the two test labels and the panel visibility rather than itself, so the labels
        /// switch between their normal and "testing" texts.
        /// </summary>
        public bool IsLoading
        {
            get { return isLoading; }
            set
            {
                isLoading = value;
                OnPropertyChanged("IsWarningPanelVisible");
                OnPropertyChanged("EditorNetworkTestLabel");
                OnPropertyChanged("EngineNetworkTestLabel");
            }
        }
        
        /// <summary>
        /// Derived only from WarningPanelMessage, so a null or empty message hides the panel.
        /// </summary>
        public bool IsWarningPanelVisible
        {
            get { return !String.IsNullOrEmpty(WarningPanelMessage); }
        }
        
        public NetworkAccessStates EditorNetworkAccessState
        {
            get { return editorNetworkAccessState; }
            set
            {
                editorNetworkAccessState = value;
                OnPropertyChanged("EditorNetworkAccessState");
                OnPropertyChanged("EditorNetworkAccessStateLabel");
                OnPropertyChanged("EditorNetworkAccessStateBrush");
            }
        }
        
        /// <summary>
        /// Besides the label and brush, this setter also raises a change notification for
        /// IsContinueButtonEnabled.
        /// </summary>
        public NetworkAccessStates EngineNetworkAccessState
        {
            get { return engineNetworkAccessState; }
            set
            {
                engineNetworkAccessState = value;
                OnPropertyChanged("EngineNetworkAccessStateLabel");
                OnPropertyChanged("EngineNetworkAccessStateBrush");
                OnPropertyChanged("IsContinueButtonEnabled");
            }
        }

        public string EditorNetworkTestLabel
        {
            get { return Translator.GetString(IsLoading ? Strings.ui_networkCheckerBox_editorNetworkTestLabel_testing : Strings.ui_networkCheckerBox_editorNetworkTestLabel); }
        }

        public string EditorNetworkAccessStateLabel
        {
            // The state's enum name is formatted into the networkStates pattern to build a
            // per-state key, which Translator then resolves. Each NetworkAccessStates member
            // therefore needs its own translation entry.
            get { return Translator.GetString(String.Format(Strings.ui_networkCheckerBox_networkStates,EditorNetworkAccessState)); }
        }

        public Brush EditorNetworkAccessStateBrush
        {
            // Only Ok is shown green; ApiAccessError and NetworkAccessDenied both use the red brush.
            get { return Application.Current.FindResource(EditorNetworkAccessState == NetworkAccessStates.Ok ? Key.BrushGreen : Key.BrushRed) as Brush; }
        }

        public string EngineNetworkTestLabel
        {
            get { return Translator.GetString(IsLoading ? Strings.ui_networkCheckerBox_engineNetworkTestLabel_testing : Strings.ui_networkCheckerBox_engineNetworkTestLabel); }
        }

        public string EngineNetworkAccessStateLabel
        {
            get { return Translator.GetString(String.Format(Strings.ui_networkCheckerBox_networkStates, EngineNetworkAccessState)); }
        }

        public Brush EngineNetworkAccessStateBrush
        {
            // Follows the same rule as the editor brush: green only for Ok.
            get { return Application.Current.FindResource(EngineNetworkAccessState == NetworkAccessStates.Ok ? Key.BrushGreen : Key.BrushRed) as Brush; }
        }

        /// <summary>
        /// Holds the newline-joined warning texts, or null when there is nothing to warn about.
        /// </summary>
        public string WarningPanelMessage
        {
            get { return warningPanelMessage; }
            set
            {
                warningPanelMessage = value;
                OnPropertyChanged("IsWarningPanelVisible");
                OnPropertyChanged("WarningPanelMessage");
            }
        }

        #endregion

        #region Inerface Methods

        /// <summary>
        /// Does nothing; a check only starts when CheckNetwork is called.
        /// </summary>
        public void Initialize()
        {

        }

        #endregion

        #region Exposing Methods

        /// <summary>
        /// Creates a new BackgroundWorker on each call and attaches both handlers before
        /// RunWorkerAsync, so the completion event cannot be missed.
        /// </summary>
        public void CheckNetwork()
        {
             // Background Worker
            var _bw = new System.ComponentModel.BackgroundWorker();
            _bw.DoWork += this.BackgroundWorker_DoWork;
            _bw.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;

            // Load
            IsLoading = true;
            // Clearing the message hides the warning panel while the test runs.
            WarningPanelMessage = null;

            //Work
            _bw.RunWorkerAsync();
        }

        #endregion

        #region Handle Methods

        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Load
            IsLoading = false;

            // DoWork catches every exception and always assigns its result, so this is a
            // NetworkCheckResults instance.
            NetworkCheckResults _networkCheckResults = e.Result as NetworkCheckResults;

            // A null response means launching the program, reading its output or deserializing it
            // failed, and this counts as denied access.
            if (_networkCheckResults.EditorResponse == null)
            {
                EditorNetworkAccessState = NetworkAccessStates.NetworkAccessDenied;
            }
            else if (_networkCheckResults.EditorResponse.ApiAccessStatus == 200)
            {
                EditorNetworkAccessState = NetworkAccessStates.Ok;
            }
            else
            {
                // An API failure with a working general network means the service is reachable
                // only at network level, so it counts as ApiAccessError; if both fail, it counts as
                // NetworkAccessDenied.
                EditorNetworkAccessState = _networkCheckResults.EditorResponse.NetworkAccessStatus == 200 ? NetworkAccessStates.ApiAccessError : NetworkAccessStates.NetworkAccessDenied;
            }

            // Mapped the same way as the editor response above.
            if (_networkCheckResults.EngineResponse == null)
            {
                EngineNetworkAccessState = NetworkAccessStates.NetworkAccessDenied;
            }
            else if (_networkCheckResults.EngineResponse.ApiAccessStatus == 200)
            {
                EngineNetworkAccessState = NetworkAccessStates.Ok;
            }
            else
            {
                EngineNetworkAccessState = _networkCheckResults.EngineResponse.NetworkAccessStatus == 200 ? NetworkAccessStates.ApiAccessError : NetworkAccessStates.NetworkAccessDenied;
            }

            // Worked example: editor Ok and engine ApiAccessError gives one hosts-file or blocked
            // message and an overall ApiAccessError. Editor NetworkAccessDenied and engine Ok
            // gives the unable-to-connect message and an overall NetworkAccessDenied.
            List<string> _warningMessages = new List<string>();
            NetworkAccessStates _networkAccessState = NetworkAccessStates.Ok;

            // ApiAccessError outranks NetworkAccessDenied. The overall state stays Ok only when
            // neither helper has an error.
            if (EditorNetworkAccessState == NetworkAccessStates.ApiAccessError || EngineNetworkAccessState == NetworkAccessStates.ApiAccessError)
            {
                // GetLeftPart(Authority) keeps the scheme, host and port of the proxy ApiUrl. If
                // IsDnsInHostFile does not find that value, the hosts-file warning is chosen;
                // otherwise the network-blocked warning is used.
                if (!new Uri(ConfigurationManager.GetCooltweakProxy().ApiUrl).GetLeftPart(UriPartial.Authority).IsDnsInHostFile())
                {
                    _warningMessages.Add(Translator.GetString(Strings.ui_networkCheckerBox_warning_hostsFileNotFull));
                }
                else
                {
                    _warningMessages.Add(Translator.GetString(Strings.ui_networkCheckerBox_warning_networkBlocked));
                }

                _networkAccessState = NetworkAccessStates.ApiAccessError;
            }
            else if (EditorNetworkAccessState == NetworkAccessStates.NetworkAccessDenied || EngineNetworkAccessState == NetworkAccessStates.NetworkAccessDenied)
            {
                _warningMessages.Add(Translator.GetString(Strings.ui_networkCheckerBox_warning_editorUnableToConnect));

                _networkAccessState = NetworkAccessStates.NetworkAccessDenied;
            }

            // Each branch above adds at most one message, so the join only separates lines when
            // more messages are added.
            WarningPanelMessage = _warningMessages.Count > 0 ? String.Join(Environment.NewLine , _warningMessages) : null;

            // Save Status Changes
            ConfigurationManager.OnNetworkAccessStateChanged(_networkAccessState);
        }

        /// <summary>
        /// Runs on the worker thread. It pings the editor first and then the engine, one after the
        /// other.
        /// </summary>
        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            NetworkCheckResults _networkCheckResults = new NetworkCheckResults();

            try
            {
                // Command
                Process _process = new Process();
                // The program path comes from the current configuration; the argument is the name
                // of the Ping enum member.
                _process.StartInfo = new ProcessStartInfo(ConfigurationManager.Current.Application.Application.Editor.EditorPath , EditorCommandArgumentNames.Ping.ToString());
                _process.StartInfo.RedirectStandardOutput = true;
                // Redirecting standard output requires UseShellExecute to be false.
                _process.StartInfo.UseShellExecute = false;

                _process.Start();

                StringBuilder _sb = new StringBuilder();

                // ReadToEnd blocks until the process closes its output; the loop below then waits
                // for the process to exit.
                _sb.Append(_process.StandardOutput.ReadToEnd());

                // Wait for exit
                while (!_process.HasExited)
                { }

                // Return results
                _networkCheckResults.EditorResponse = _sb.ToString().JSonDeserialize<PingTestInfo>();
            }
            catch(Exception ex) { }

            // The engine try block is separate, so a failure in the editor step still lets the
            // engine ping run.
            try
            {
                // Command
                Process _process = new Process();
                _process.StartInfo = new ProcessStartInfo(ConfigurationManager.Current.Application.Application.Engine.EnginePath , EngineCommandArgumentNames.Ping.ToString());
                _process.StartInfo.RedirectStandardOutput = true;
                _process.StartInfo.UseShellExecute = false;

                _process.Start();

                StringBuilder _sb = new StringBuilder();

                _sb.Append(_process.StandardOutput.ReadToEnd());

                // Wait for exit
                while (!_process.HasExited)
                { }

                // Return results
                _networkCheckResults.EngineResponse = _sb.ToString().JSonDeserialize<PingTestInfo>();
            }
            catch(Exception ex) { }

            // Handed to BackgroundWorker_RunWorkerCompleted through
            // RunWorkerCompletedEventArgs.Result.
            e.Result = _networkCheckResults;
        }

        #endregion

        /// <summary>
        /// Carries both parsed responses from the worker to the completion handler; a null property
        /// marks a ping that failed.
        /// </summary>
        private class NetworkCheckResults
        {
            public PingTestInfo EditorResponse { get; set; }
            public PingTestInfo EngineResponse { get; set; }
        }
    }
}

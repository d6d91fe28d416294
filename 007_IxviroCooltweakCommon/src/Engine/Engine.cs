/*
 * Holds one processing run's configuration and identity, and reports state changes through an
 * event. The constructor checks every input, stores it, sets the state to Initialized, picks a
 * processing id and creates a messenger tied to that id, then attaches it. Dispose detaches that
 * messenger. GetOutputOptions chooses output settings for single-file or multiple-file work.
 */
using System;
using System.Collections.Generic;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Common.Engine.Operators;
using Ixviro.Cooltweak.Common.Messaging;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Localization;

namespace Ixviro.Cooltweak.Common.Engine
{
    public partial class Engine : IDisposable
    {

        #region Private/Protected Variable Declarations
        private readonly object AsyncCommandResultsLock = new object();
        private readonly object UniqueFileCheckerLock = new object();

        protected readonly IList<CommandResult> asyncCommandResults = new List<CommandResult>();
        private EngineProcessingMessenger ProcessingMessenger { get; set; }
        protected CommandInfo currentCommand;
        #endregion


        #region Public Properties
        public event EventHandler<EventArgs<EngineStates>> StateChange;
        /// <summary>
        /// Passes the current State to subscribers; does nothing when no handler is attached.
        /// </summary>
        protected void OnStateChange()
        {
            if (StateChange != null)
            {
                StateChange(this, new EventArgs<EngineStates>(State));
            }
        }
        public Guid ProcessingId { get; protected set; }
        private bool IsInNoAbortExceptionArea { get; set; }
        private EngineStates state;

        public EngineActionSettings Action { get; protected set; }

        public ApplicationSettings ApplicationConfiguration { get; protected set; }
        public UserSettings UserConfiguration { get; protected set; }
        public IOperatorFactory OperatorFactory { get; protected set; }
        /// <summary>
        /// Falls back to the application default when the user's preference is null or empty, so ""
        /// gives ApplicationConfiguration.DefaultPreferences.WorkingDirectory.
        /// </summary>
        public string UserWorkingDirectory
        {
            get
            {
                if (string.IsNullOrEmpty(UserConfiguration.Preferences.WorkingDirectory))
                {
                    return ApplicationConfiguration.DefaultPreferences.WorkingDirectory;
                }

                return UserConfiguration.Preferences.WorkingDirectory;
            }
        }

        public EngineStates State
        {
            get { return state; }
            // Raises StateChange on every assignment, even when the new value equals the old one.
            protected set
            {
                state = value;
                OnStateChange();
            }
        }
        #endregion
        #region Contructor

        public Engine(
            ApplicationSettings appSettings,
            UserSettings usrSettings,
            EngineActionSettings action,
            IOperatorFactory operatorFactory,
            Guid? processingId = null)
        {
            if (appSettings == null)
            {
                throw new ArgumentNullException(Properties.Resources.NBException_ApplicationSettings_Null, "appSettings");
            }

            if (usrSettings == null)
            {
                throw new ArgumentNullException(Properties.Resources.NBException_ProjectSettings_Null, "usrSettings");
            }

            if (action == null)
            {
                throw new ArgumentNullException(Properties.Resources.NBException_ActionSettings_Null, "action");
            }
			
            // A non-null action without a Command is still rejected, and the exception names the
            // "action" parameter.
            if (action.Command == null)
            {
                throw new ArgumentNullException(Properties.Resources.NBException_ActionSettings_CommandNull, "action");
            }

            if (operatorFactory == null)
            {
                throw new ArgumentNullException(Properties.Resources.NBException_OperatorFactory_Null, "operatorFactory");
            }


            ApplicationConfiguration = appSettings;
            UserConfiguration = usrSettings;
            Action = action;
            // Raised during construction, before any handler can subscribe, so no subscriber sees
            // the Initialized transition.
            State = EngineStates.Initialized;
            OperatorFactory = operatorFactory;
            // A caller-supplied id is kept as given; only a missing one is replaced by a new Guid.
            ProcessingId = (processingId != null) ? (Guid)processingId : Guid.NewGuid();
            // ProcessingId must already be set here, because the messenger is built with it.
            ProcessingMessenger = new EngineProcessingMessenger(ProcessingId);
            ProcessingMessenger.AttachMessaging();


        }
        #endregion

        /// <summary>
        /// Clearing the messenger after detaching makes a second Dispose call do nothing.
        /// </summary>
        public void Dispose()
        {
            if (ProcessingMessenger != null)
            {
                ProcessingMessenger.DetachMessaging();
                ProcessingMessenger = null;
            }
        }

        /// <summary>
        /// Multiple-file work uses the command's MultipleFileOutputOptions and single-file work its
        /// SingleFileOutputOptions, each falling back to the matching CommandInfo default when the
        /// command's own value is null.
        /// </summary>
        private OutputInfo GetOutputOptions(EngineCommandInfo command, bool isMultipleAction)
        {
            OutputInfo output = null;
            if (isMultipleAction)
            {
                output = command.MultipleFileOutputOptions ?? CommandInfo.DefaultMultipleFileOutputOptions;
            }
            else
            {
                output = command.SingleFileOutputOptions ?? CommandInfo.DefaultSingleFileOutputOptions;
            }
            return output;
        }
    }
}

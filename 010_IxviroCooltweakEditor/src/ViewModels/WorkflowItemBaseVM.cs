using Ixviro.Core.Exceptions;
using Ixviro.Core.Utils;
using Ixviro.Cooltweak.Editor.Services;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Ixviro.Wpf.ViewModels;

namespace Ixviro.Cooltweak.Editor.ViewModels
{
    #region Helper types

    /// <summary>
    /// Type générique de base pour encapsuler les différentes étapes de l'exécution du projet
    /// </summary>
    public abstract class WorkflowItemBaseVM : BaseLocalizedVM, INotifyPropertyChanged, IEquatable<WorkflowItemBaseVM>
    {
        #region Nested types

        public enum WorkflowSteps
        {
            /// <summary>
            /// None is the enum's default value (0).
            /// </summary>
            None,
            Authentication,
            CheckSettings,
            ChooseAlbum,
            OrganizeDocuments,
            ShowBatchProgress,
            ProcessSummary
        }

        #endregion

        #region Evénements

        /// <summary>
        /// Evénement levé lors d'une demande d'avance vers l'étape suivante
        /// </summary>
        public event EventHandler NextStepRequest;

        /// <summary>
        /// Lève l'événement <seealso cref="NextStepRequest"/>
        /// </summary>
        protected void OnNextStepRequest()
        {
            // The flags are checked again here, after NextStepInternal has run in NextStep. A step
            // that hides or disables Next while handling the move therefore suppresses the
            // request, even when NextStepInternal returned true. Subclasses that call this
            // directly are gated the same way.
            if (IsNextStepVisible && IsNextStepEnabled)
            {
                if (NextStepRequest != null)
                {
                    // Handlers receive a null EventArgs, not EventArgs.Empty.
                    NextStepRequest(this, null);
                }
            }
        }

        /// <summary>
        /// Evénement levé lors d'une demande de retour vers l'étape précédente
        /// </summary>
        public event EventHandler PreviousStepRequest;

        /// <summary>
        /// Lève l'événement <seealso cref="PreviousStepRequest"/>
        /// </summary>
        protected void OnPreviousStepRequest()
        {
            // Same double check as for Next: PreviousStepInternal can still cancel the move by
            // hiding or disabling Previous.
            if (IsPreviousStepVisible && IsPreviousStepEnabled)
            {
                if (PreviousStepRequest != null)
                {
                    PreviousStepRequest(this, null);
                }
            }
        }

        /// <summary>
        /// Evénement levé lors d'une demande de retour vers une étape spécifique
        /// </summary>
        public event EventHandler<EventArgs<WorkflowSteps>> GoBackToStepRequest;

        /// <summary>
        /// Lève l'événement request <seealso cref="GoBackToStepRequest"/>
        /// </summary>
        /// <param name="step">Etape cible</param>
        protected void OnGoBackToStepRequest(WorkflowSteps step)
        {
            // Unlike Next and Previous, a jump to a given step is forwarded without looking at any
            // visibility or enabled flag.
            if (GoBackToStepRequest != null)
            {
                GoBackToStepRequest(this, new EventArgs<WorkflowSteps>(step));
            }
        }

        /// <summary>
        /// Evénement levé lorsque le workflow prend fin, quelque soit le moment et la raison
        /// </summary>
        public event EventHandler WorkflowEndRequest;

        /// <summary>
        /// Lève l'événement <seealso cref="WorkflowEndRequest"/>
        /// </summary>
        protected void OnWorkflowEndRequest()
        {
            if (WorkflowEndRequest != null)
            {
                WorkflowEndRequest(this, null);
            }
        }

        /// <summary>
        /// Evénement levé pour signaler un chargement en cours
        /// </summary>
        public event EventHandler<EventArgs<string>> Loading;

        /// <summary>
        /// Lève l'événement <seealso cref="Loading"/>
        /// </summary>
        /// <param name="message">Message de chargement</param>
        protected void OnLoading(string message)
        {
            if (Loading != null)
            {
                Loading(this, new EventArgs<string>(message));
            }
        }

        /// <summary>
        /// Evénement levé pour signaler la fin du chargement en cours
        /// </summary>
        public event EventHandler Loaded;

        /// <summary>
        /// Lève l'événement <seealso cref="Loaded"/>
        /// </summary>
        protected void OnLoaded()
        {
            if (Loaded != null)
            {
                Loaded(this, null);
            }
        }

        /// <summary>
        /// Evénement levé en cas d'erreur
        /// </summary>
        public event EventHandler<EventArgs<InteractiveWorkflowVM.DialogErrorInfo>> Error;

        /// <summary>
        /// Lève l'événement <seealso cref="Error"/>
        /// </summary>
        /// <param name="error">Erreur à transmettre</param>
        protected void OnError(InteractiveWorkflowVM.DialogErrorInfo error)
        {
            if (Error != null)
            {
                Error(this, new EventArgs<InteractiveWorkflowVM.DialogErrorInfo>(error));
            }
        }

        /// <summary>
        /// Evénement levé pour demander l'affichage d'une boite de dialogue
        /// </summary>
        public event EventHandler<EventArgs<InteractiveWorkflowVM.DialogWindowInfo>> DialogRequest;

        /// <summary>
        /// Lève l'événement <seealso cref="DialogRequest"/>
        /// </summary>
        /// <param name="vm">VM concernée par la demande de dialogue</param>
        protected void OnDialogRequest(InteractiveWorkflowVM.DialogWindowInfo vm)
        {
            if (DialogRequest != null)
            {
                DialogRequest(this, new EventArgs<InteractiveWorkflowVM.DialogWindowInfo>(vm));
            }
        }

        /// <summary>
        /// Evénement levé pour signaler un changement dans l'état de disponibilité du VM
        /// </summary>
        public event EventHandler AvailabilityChanged;

        /// <summary>
        /// Lève l'événement <seealso cref="AvailabilityChanged"/>
        /// </summary>
        protected void OnAvailabilityChanged()
        {
            if (AvailabilityChanged != null)
            {
                AvailabilityChanged(this, null);
            }
        }

        #endregion

        #region Inherited members

        /// <summary>
        /// Getter/Setter de l'état de sélection de l'étape
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            protected set
            {
                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Getter/Setter de l'état d'activation du VM
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return this.isEnabled;
            }
            set
            {
                // Only a real change raises PropertyChanged and AvailabilityChanged, so setting
                // the same value is silent. The other flag setters notify on every assignment.
                if (IsEnabled != value)
                {
                    this.isEnabled = value;
                    OnPropertyChanged("IsEnabled");
                    OnAvailabilityChanged();
                }
            }
        }

        #endregion

        #region Properties

        #region Core properties

        /// <summary>
        /// Type de l'étape du workflow
        /// </summary>
        public abstract WorkflowSteps WorkflowStep { get; }
        
        /// <summary>
        /// Provider de méthodes d'interaction avec l'interface graphique
        /// </summary>
        protected virtual IWorkflowServiceProvider Provider { get; private set; }
        
        /// <summary>
        /// Getter de l'état de fin d'exécution du workflow complet
        /// </summary>
        protected bool IsWorkflowOver
        {
            get
            {
                return isWorkflowOver;
            }
            private set
            {
                isWorkflowOver = value;
                OnPropertyChanged("IsWorkflowOver");
            }
        }

        /// <summary>
        /// Getter/Setter de l'état de visibilité de l'étape suivante
        /// </summary>
        public bool IsNextStepVisible
        {
            get
            {
                return isNextStepVisible;
            }
            set
            {
                isNextStepVisible = value;
                OnPropertyChanged("IsNextStepVisible");
            }
        }

        /// <summary>
        /// Getter/Setter de l'état d'activation de l'étape suivante
        /// </summary>
        public bool IsNextStepEnabled
        {
            get
            {
                return isNextStepEnabled;
            }
            set
            {
                isNextStepEnabled = value;
                OnPropertyChanged("IsNextStepEnabled");
            }
        }

        /// <summary>
        /// Getter/Setter de l'état de visibilité de l'étape précédente
        /// </summary>
        public bool IsPreviousStepVisible
        {
            get
            {
                return isPreviousStepVisible;
            }
            set
            {
                isPreviousStepVisible = value;
                OnPropertyChanged("IsPreviousStepVisible");
            }
        }

        /// <summary>
        /// Getter/Setter de l'état d'activation de l'étape précédente
        /// </summary>
        public bool IsPreviousStepEnabled
        {
            get
            {
                return isPreviousStepEnabled;
            }
            set
            {
                isPreviousStepEnabled = value;
                OnPropertyChanged("IsPreviousStepEnabled");
            }
        }

        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// The step subscribes to the provider's events here, so the provider holds a reference to
        /// it until OnWorkflowEnd removes the handlers.
        /// </summary>
        protected WorkflowItemBaseVM(IWorkflowServiceProvider provider)
        {
            // Vérification du provider
            if (provider == null)
            {
                throw new InvalidArgumentException("WorkflowItemBaseVM_00001", "Aucun provider de chargement de données n'a été transmis");
            }
            Provider = provider;

            // Gestion des requêtes transmises par le provider
            Provider.GoBackToStep += new EventHandler<EventArgs<WorkflowSteps>>(Provider_GoBackToStep);
            Provider.GoToNextStep += new EventHandler(Provider_GoToNextStep);
            Provider.GoToPreviousStep += new EventHandler(Provider_GoToPreviousStep);
            Provider.EndWorkflow += new EventHandler(Provider_EndWorkflow);
        }

        #endregion

        #region Workflow requests and events management

        /// <summary>
        /// Traiter une demande de passage à l'étape précédente
        /// </summary>
        public void PreviousStep()
        {
            // Traitement suivant état
            if (IsPreviousStepVisible && IsPreviousStepEnabled && PreviousStepInternal())
            {
                // Same rule as NextStep: PreviousStepInternal runs only while Previous is visible
                // and enabled, and a false result keeps the wizard on this step.
                OnPreviousStepRequest();
            }
        }

        /// <summary>
        /// Traiter une demande de passage à l'étape suivante
        /// </summary>
        public void NextStep()
        {
            // Traitement suivant état
            if (IsNextStepVisible && IsNextStepEnabled && NextStepInternal())
            {
                // Reached only when Next is visible and enabled and NextStepInternal accepted.
                // Short-circuit evaluation skips NextStepInternal when the button is hidden or
                // disabled, so the step's own logic never runs then.
                OnNextStepRequest();
            }
        }

        /// <summary>
        /// Traitement de l'entrée en focus de l'étape
        /// </summary>
        public void OnFocus()
        {
            // IsSelected is set before the internal hook, so the subclass already sees itself
            // selected; in OnLostFocus it is already cleared.
            IsSelected = true;
            OnFocusInternal();
        }

        /// <summary>
        /// Traitement de la sortie du focus de l'étape
        /// </summary>
        public void OnLostFocus()
        {
            IsSelected = false;
            OnLostFocusInternal();
        }

        /// <summary>
        /// Traitement de la fin d'exécution du workflow complet
        /// </summary>
        public void OnWorkflowEnd()
        {
            // Removal with a new delegate works because delegates compare equal by target and
            // method. After these lines, provider next, previous and go-back requests no longer
            // reach this step, while the EndWorkflow handler stays attached.
            Provider.GoBackToStep -= new EventHandler<EventArgs<WorkflowSteps>>(Provider_GoBackToStep);
            Provider.GoToNextStep -= new EventHandler(Provider_GoToNextStep);
            Provider.GoToPreviousStep -= new EventHandler(Provider_GoToPreviousStep);
            // IsWorkflowOver is set only here and never reset, so it is already true when
            // OnWorkflowEndInternal runs.
            IsWorkflowOver = true;
            OnWorkflowEndInternal();
        }

        /// <summary>
        /// Traitement du résultat d'une boite de dialogue utilisateur
        /// </summary>
        public void OnUserDialogResult(InteractiveWorkflowVM.DialogResultInfo results)
        {
            // The provider gets the first chance at the dialog result. When it returns true,
            // OnUserDialogResultInternal is not called at all.
            if (Provider is IUserInteractiveProvider)
            {
                if ((Provider as IUserInteractiveProvider).OnUserDialogResult(results))
                {
                    return;
                }
            }
            OnUserDialogResultInternal(results);
        }

        /// <summary>
        /// Traitement de la modification du contexte modal du host de l'application
        /// </summary>
        /// <param name="isModalContext">Etat du contexte modal</param>
        public void OnHostModalContextChange(bool isModalContext)
        {
            OnHostModalContextChangeInternal(isModalContext);
        }

        /// <summary>
        /// Traitement de la demande d'annulation de workflow
        /// </summary>
        /// <returns>Workflow prêt à être annulé ou non</returns>
        public virtual bool OnWorkflowQuitRequest()
        {
            // Action vers les classes héritées
            return true;
        }

        #endregion

        #region Functions implemented by inherited objects

        /// <summary>
        /// Returning false keeps the wizard on the current step and raises no request.
        /// </summary>
        protected abstract bool PreviousStepInternal();
        protected abstract bool NextStepInternal();
        protected abstract void OnFocusInternal();
        protected abstract void OnLostFocusInternal();
        protected abstract void OnWorkflowEndInternal();
        protected abstract void OnUserDialogResultInternal(InteractiveWorkflowVM.DialogResultInfo results);
        protected abstract void OnHostModalContextChangeInternal(bool isModalContext);

        #endregion

        #region Utilities

        /// <summary>
        /// Mise à jour du statut de chargement
        /// </summary>
        /// <param name="state">Etat du chargement</param>
        /// <param name="message">Message de chargement (pour état activé uniquement)</param>
        protected void UpdateLoadingStatus(bool state, string message = null)
        {
            // The message is used only when state is true. On false it is ignored and Loaded
            // carries no data.
            if (state)
            {
                OnLoading(message);
            }
            else
            {
                OnLoaded();
            }
        }

        #endregion

        #region Provider events management

        void Provider_GoToPreviousStep(object sender, EventArgs e)
        {
            // Provider requests go through the same public methods as the UI, so the same
            // visibility, enabled and internal checks apply.
            PreviousStep();
        }

        void Provider_GoToNextStep(object sender, EventArgs e)
        {
            NextStep();
        }

        void Provider_GoBackToStep(object sender, EventArgs<WorkflowSteps> e)
        {
            OnGoBackToStepRequest(e.Value);
        }

        void Provider_EndWorkflow(object sender, EventArgs e)
        {
            OnWorkflowEndRequest();
        }

        #endregion

        #region IEquatable interface inherited members

        /// <summary>
        /// Implémentation de la méthode d'égalité entre deux éléments du workflow
        /// </summary>
        /// <param name="other">Autre objet comparé</param>
        /// <returns>Objets identiques ou non</returns>
        public bool Equals(WorkflowItemBaseVM other)
        {
            // A null argument is never equal.
            if (Object.ReferenceEquals(other, null))
            {
                return false;
            }

            // Comparaison des ID de l'objet
            return Object.Equals(internalId, other.internalId);
        }

        #endregion

        #region Internal variables

        private bool isSelected = false;
        private Boolean isEnabled = true;
        private Boolean isWorkflowOver = false;

        /// <summary>
        /// Next and Previous start hidden but enabled. A step must set the Visible flags to true
        /// before NextStep or PreviousStep can do anything.
        /// </summary>
        private bool isNextStepVisible = false;
        private bool isNextStepEnabled = true;
        private bool isPreviousStepVisible = false;
        private bool isPreviousStepEnabled = true;

        /// <summary>
        /// Each instance draws its own Guid at construction, so two distinct steps never compare
        /// equal, even with the same WorkflowStep. Equality amounts to identity.
        /// </summary>
        private Guid internalId = Guid.NewGuid();

        #endregion
    }

    #endregion
}

using System;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Editor
{
  /// <summary>
  /// Classe de base des objets représentant une action annulable
  /// </summary>
  public abstract class UndoRedoActionBase : IUndoRedoAction, IEquatable<IUndoRedoAction>, IEquatable<UndoRedoActionBase>
  {
    #region Events

    /// <summary>
    /// Fired when the action is just completed (to trigger a refreshing etc.)
    /// </summary>
    public event EventHandler ActionCompleted;

    /// <summary>
    /// Appel de l'événement ActionCompleted
    /// </summary>
    protected void OnActionCompleted()
    {
      if (ActionCompleted != null)
      {
        ActionCompleted(this, new EventArgs());
      }
    }

    /// <summary>
    /// Fired when the action is discarded
    /// </summary>
    public event EventHandler ActionDiscarded;

    /// <summary>
    /// Appel de l'événement ActionDiscarded
    /// </summary>
    protected void OnActionDiscarded()
    {
      if (ActionDiscarded != null)
      {
        ActionDiscarded(this, new EventArgs());
      }
    }

    /// <summary>
    /// Fired when the action is undone
    /// </summary>
    public event EventHandler ActionUndo;

    /// <summary>
    /// Appel de l'événement ActionUndo
    /// </summary>
    protected void OnActionUndo()
    {
      if (ActionUndo != null)
      {
        ActionUndo(this, new EventArgs());
      }
    }

    #endregion

    #region Properties

    /// <summary>
    /// Obtient l'identifiant unique de l'action
    /// </summary>
    /// <value>
    /// Identifiant unique
    /// </value>
    public Guid Id { get; protected set; }

    /// <summary>
    /// Obtient le libellé de l'action
    /// </summary>
    /// <value>
    /// Libellé Descriptif de l'action
    /// </value>
    public abstract string Label { get; }

    /// <summary>
    /// Obtient si l'action peut être annulée via le gestionnaire d'undo/redo
    /// </summary>
    /// <value>
    /// A-t-elle le droit d'être annulée
    /// </value>
    public abstract bool IsUndoEnabled { get; }

    /// <summary>
    /// Obtient l'état d'exécution de l'action
    /// </summary>
    /// <value>
    /// Etat de l'action
    /// </value>
    public ActionStates ActionState { get; protected set; }

    /// <summary>
    /// Date de création de l'action (sa mise en file d'attente)
    /// </summary>
    public DateTime DateCreation { get; protected set; }

    /// <summary>
    /// Date de validation de l'action (lorsqu'elle a été effectuée par l'utilisateur)
    /// </summary>
    public DateTime DateCommit { get; protected set; }

    #endregion

    #region Ctor

    /// <summary>
    /// Initialise une nouvelle instance de la classe <see cref="UndoRedoActionBase"/>.
    /// </summary>
    protected UndoRedoActionBase()
    {
      // Each instance gets a fresh Guid, so Equals holds only between references to the same
      // action, never between two actions built from identical data.
      Id = Guid.NewGuid();
      // Lifecycle: Created, then Registered, then either Achieved by Commit or Discarded by
      // Discard. Undo is accepted only from Achieved, and Clear moves any state to Removed.
      ActionState = ActionStates.Created;

      // DateCreation and DateCommit are both local time from DateTime.Now.
      DateCreation = DateTime.Now;
    }

    #endregion

    #region Actions

    #region Metier

    #region Etats

    /// <summary>
    /// Indique à l'action d'être en cours 'd'appel'
    /// </summary>
    public void SetRegistered()
    {
      // Registering twice throws, so an action can enter the history only once.
      if (ActionState != ActionStates.Created)
      {
        throw new InvalidArgumentException("UndoRedoActionBase_00001", string.Format("L'action ne peut pas être placée à {0} si son état n'est pas {1}", ActionStates.Registered, ActionStates.Created));
      }

      ActionState = ActionStates.Registered;
    }

    /// <summary>
    /// Action en cours qui doit être validée
    /// </summary>
    public void Commit()
    {
      // A Created action must be registered before it can be committed; committing twice throws.
      if (ActionState != ActionStates.Registered)
      {
        throw new InvalidArgumentException("UndoRedoActionBase_00002", string.Format("Impossible de valider une action qui n'est pas à l'état {0}.", ActionStates.Registered));
      }

      // State and DateCommit are set before ActionCompleted fires, so handlers already see the
      // action as Achieved with its commit time.
      ActionState = ActionStates.Achieved;
      DateCommit = DateTime.Now;
      OnActionCompleted();
    }

    /// <summary>
    /// Action en cours qui doit être mise de côté
    /// </summary>
    public void Discard()
    {
      // Only a Registered action can be discarded; once Achieved it can no longer be discarded.
      if (ActionState != ActionStates.Registered)
      {
        throw new InvalidArgumentException("UndoRedoActionBase_00002", string.Format("Impossible de placer en erreur une action qui n'est pas à l'état {0}.", ActionStates.Registered));
      }

      ActionState = ActionStates.Discarded;
      OnActionDiscarded();
    }

    /// <summary>
    /// Action en cours qui doit être annulée
    /// </summary>
    public void Undo()
    {
      // Undoing a Created, Registered, Discarded or Removed action throws before any ActionUndo
      // handler runs.
      if (ActionState != ActionStates.Achieved)
      {
        throw new InvalidArgumentException("UndoRedoActionBase_00003", string.Format("Impossible d'annuler une action qui n'est pas à l'état {0}.", ActionStates.Achieved));
      }

      ActionState = ActionStates.Undone;
      OnActionUndo();
    }

    #endregion

    #region Resources

    /// <summary>
    /// Effectue la libération des ressources internes
    /// </summary>
    public void Clear()
    {
      // No state check here: Clear is accepted from any state. If ClearInternal throws, the state
      // is left unchanged.
      ClearInternal();
      ActionState = ActionStates.Removed;
    }

    /// <summary>
    /// Effectue la libération des ressources internes
    /// </summary>
    protected abstract void ClearInternal();

    #endregion

    #endregion

    #region Helpers

    /// <summary>
    /// Vérification de la validité
    /// </summary>
    protected void CheckPropertyAvailabilityState()
    {
      // Snapshot getters are readable only in Registered, Achieved or Undone. After Clear the
      // state is Removed, so getters throw instead of reading released data.
      if (ActionState == ActionStates.Created || ActionState == ActionStates.Discarded || ActionState == ActionStates.Removed)
      {
        throw new InvalidArgumentException("UndoRedoActionBase_00004", string.Format("L'état courant de l'action {0} ne permet pas de consulter ses propriétés", ActionState));
      }
    }

    #endregion

    #endregion

    #region Default methods impl.

    /// <summary>
    /// Détermine si l'objet spécifié est équivalent à l'objet actuel (implémentation générique)
    /// </summary>
    /// <param name="other">Objet à comparer à cet objet.</param>
    /// <returns>
    /// true si l'objet actuel est égal au paramètre <paramref name="other"/>. Dans le cas contraire, false.
    /// </returns>
    public bool Equals(IUndoRedoAction other)
    {
      // A null argument is unequal rather than an error.
      if (other == null)
      {
        return false;
      }

      return Id == other.Id;
    }

    /// <summary>
    /// Détermine si l'objet spécifié est équivalent à l'objet actuel (surcharge non générique)
    /// </summary>
    /// <param name="other">Objet à comparer à cet objet.</param>
    /// <returns>
    /// true si l'objet actuel est égal au paramètre <paramref name="other"/>. Dans le cas contraire, false.
    /// </returns>
    public bool Equals(UndoRedoActionBase other)
    {
      // The cast keeps null, so this overload also returns false for null.
      return Equals((IUndoRedoAction)other);
    }

    #endregion

    #region Enums

    /// <summary>
    /// Etat d'exécution de l'action annulable
    /// </summary>
    public enum ActionStates
    {
      /// <summary>
      /// Action créée mais pas encore ajoutée à l'historique annulable
      /// </summary>
      Created = 0,

      /// <summary>
      /// Action inscrite dans l'historique des actions annulables
      /// </summary>
      Registered = 1,

      /// <summary>
      /// L'action a été exécutée dans le cadre normal
      /// </summary>
      Achieved = 2,

      /// <summary>
      /// L'action est mise de côté car le traitement a été annuler
      /// </summary>
      Discarded = 3,

      /// <summary>
      /// L'action a été annulée
      /// </summary>
      Undone = 4,

      /// <summary>
      /// L'action a été supprimée de l'historique à cause d'un manque de place
      /// </summary>
      Removed = 5
    }

    #endregion
  }
}

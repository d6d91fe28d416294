using System;
using System.Linq;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Utils;

namespace Ixviro.Cooltweak.Editor
{
  /// <summary>
  /// Singleton de gestion des Actions sur les commandes.
  /// </summary>
  public class UndoRedoCommandManager : UndoRedoManagerBase<CommandActionBase>
  {
    #region Events

    /// <summary>
    /// Fired when a refresh of the command is needed
    /// </summary>
    public event EventHandler<EventArgs<ICommandRefreshAction>> CommandRefresh;

    /// <summary>
    /// Fired when a refresh of the command is needed
    /// </summary>
    /// <param name="action">Action à l'origine du rafraîchissement</param>
    private void OnCommandRefresh(ICommandRefreshAction action)
    {
      // With no subscriber or a null action, no refresh event is raised.
      if (this.CommandRefresh != null && action != null)
      {
        this.CommandRefresh(this, new EventArgs<ICommandRefreshAction>(action));
      }
    }

    #endregion

    #region Properies
    /// <summary>
    /// Singleton de gestion des UndoRedo des commandes
    /// </summary>
    private static UndoRedoCommandManager _Current = new UndoRedoCommandManager(3);

    /// <summary>
    /// Singleton de gestion des UndoRedo des commandes
    /// </summary>
    public static UndoRedoCommandManager Current { get { return _Current; } }

    #endregion

    #region Ctor

    /// <summary>
    /// Initialise une nouvelle instance de la classe <see cref="UndoRedoCommandManager"/>.
    /// </summary>
    protected UndoRedoCommandManager(int maxStackLength)
      : base(maxStackLength)
    {
    }

    #endregion

    #region Actions

    #region Getters public

    /// <summary>
    /// Retourne la dernière action réalisée en Undo avec le type d'action en parametre
    /// </summary>
    /// <param name="actionType">Type d'action voulue</param>
    /// <returns>Action en Undo de type actionType, Null sinon</returns>
    public CommandActionBase GetLastActionByType(CommandActionBase.CommandActions actionType)
    {
      // Returns the first matching entry of Actions in enumeration order, or null when none
      // matches.
      return this.Actions.Where(a => a.CommandAction == actionType).FirstOrDefault();
    }
    #endregion

    #region Redefineds

    /// <summary>
    /// Mise à jour de l'interface suite à un undo d'action
    /// </summary>
    /// <param name="action">Action annulée</param>
    protected override void UndoActionInternal(CommandActionBase action)
    {
      // Only actions implementing ICommandRefreshAction, such as CommandRefreshAllAction, can be
      // undone through this manager; any other type throws NotImplementedException.
      ICommandRefreshAction commandRefreshAction = action as ICommandRefreshAction;

      if (commandRefreshAction != null)
      {
        this.OnCommandRefresh(commandRefreshAction);
      }
      else
      {
        throw new NotImplementedException("UndoRedoCommandManager.Undo pas encore mis en place pour ce type d'action");
      }
    }

    #endregion

    #endregion
  }
}

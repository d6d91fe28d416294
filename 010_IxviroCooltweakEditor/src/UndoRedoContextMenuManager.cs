using System;
using System.Linq;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Utils;

namespace Ixviro.Cooltweak.Editor
{
  /// <summary>
  /// Singleton de gestion des Actions sur les menus.
  /// </summary>
  public class UndoRedoContextMenuManager : UndoRedoManagerBase<ContextMenuActionBase>
  {
    #region Events

    /// <summary>
    /// Fired when a refresh of the context menu is needed
    /// </summary>
    public event EventHandler<EventArgs<IContextMenuRefreshAction>> ContextMenuRefresh;

    /// <summary>
    /// Fired when a refresh of the context menu is needed
    /// </summary>
    /// <param name="action">Action à l'origine du rafraîchissement</param>
    private void OnContextMenuRefresh(IContextMenuRefreshAction action)
    {
      // With no subscriber or a null action, no refresh event is raised.
      if (this.ContextMenuRefresh != null && action != null)
      {
        this.ContextMenuRefresh(this, new EventArgs<IContextMenuRefreshAction>(action));
      }
    }

    #endregion

    #region Properies
    /// <summary>
    /// Singleton de gestion des UndoRedo des menus
    /// </summary>
    private static UndoRedoContextMenuManager _Current = new UndoRedoContextMenuManager(3);

    /// <summary>
    /// Singleton de gestion des UndoRedo des menus
    /// </summary>
    public static UndoRedoContextMenuManager Current { get { return _Current; } }

    #endregion

    #region Ctor

    /// <summary>
    /// Initialise une nouvelle instance de la classe <see cref="UndoRedoContextMenuManager"/>.
    /// </summary>
    protected UndoRedoContextMenuManager(int maxStackLength)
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
    public ContextMenuActionBase GetLastActionByType(ContextMenuActionBase.MenuActions actionType)
    {
      // Returns the first matching entry of Actions in enumeration order, or null when none
      // matches.
      return this.Actions.Where(a => a.MenuAction == actionType).FirstOrDefault();
    }
    #endregion

    #region Redefineds

    /// <summary>
    /// Mise à jour de l'interface suite à un undo d'action
    /// </summary>
    /// <param name="action">Action annulée</param>
    protected override void UndoActionInternal(ContextMenuActionBase action)
    {
      // Only actions implementing IContextMenuRefreshAction, such as ContextMenuRefreshAllAction,
      // can be undone through this manager; any other type throws NotImplementedException.
      IContextMenuRefreshAction contextMenuRefreshAction = action as IContextMenuRefreshAction;

      if (contextMenuRefreshAction != null)
      {
        this.OnContextMenuRefresh(contextMenuRefreshAction);
      }
      else
      {
        throw new NotImplementedException("UndoRedoContextMenuManager.Undo pas encore mis en place pour ce type d'action");
      }
    }

    #endregion

    #endregion
  }
}

using System;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Editor
{
  /// <summary>
  /// Action impactant n'ayant besoin d'aucun stockage dans l'historique des undo/redo impl.
  /// </summary>
  public class ContextMenuNoUndoAction : ContextMenuActionBase
  {
    #region Ctor

    /// <summary>
    /// Initialise une nouvelle instance de la classe <see cref="ContextMenuNoUndoAction"/>.
    /// </summary>
    /// <param name="action">Type d'action non annulable</param>
    public ContextMenuNoUndoAction(MenuActions action)
      : base(action)
    {
      // The base constructor has already set MenuAction, so IsUndoEnabled reflects the argument.
      // For example, MenuSelect is accepted and MenuDelete throws.
      if (this.IsUndoEnabled)
      {
        throw new InvalidArgumentException("ContextMenuNoUndoAction_00001", string.Format("le type d'action {0} peut être annulée et ne doit pas être instanciée dans cette classe", action));
      }
    }

    #endregion

    #region Resources Management

    /// <summary>
    /// Implementation du nettoyage de ressources après un clear
    /// </summary>
    protected override void ClearInternal()
    {
    }

    #endregion
  }
}

using System;

namespace Ixviro.Cooltweak.Editor
{
  /// <summary>
  /// Action impactant n'ayant besoin d'aucun stockage dans l'historique des undo/redo impl.
  /// </summary>
  public class CommandNoUndoAction : CommandActionBase
  {
    #region Ctor

    /// <summary>
    /// Initialise une nouvelle instance de la classe <see cref="CommandNoUndoAction"/>.
    /// </summary>
    /// <param name="action">Type d'action non annulable</param>
    public CommandNoUndoAction(CommandActions action) : base(action)
    {
      // The base constructor has already set CommandAction, so the check sees the argument. For
      // example, OperatorMove is accepted and OperatorAdd throws.
      if (this.IsUndoEnabled)
      {
        throw new Ixviro.Core.Exceptions.InvalidArgumentException("CommandNoUndoAction_00001", string.Format("le type d'action {0} peut être annulée et ne doit pas être instanciée dans cette classe", action));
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

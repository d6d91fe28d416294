using System;
using System.Text;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Editor
{
  /// <summary>
  /// Classe de base d'une action annulable sur les Commands
  /// </summary>
  public abstract class CommandActionBase : UndoRedoActionBase
  {
    #region Properties

    /// <summary>
    /// Type d'action sur les Commands réalisée
    /// </summary>
    public CommandActions CommandAction { get; private set; }

    /// <summary>
    /// Label de l'action
    /// </summary>
    /// <value>
    /// Libellé Descriptif de l'action
    /// </value>
    public override string Label
    {
      get
      {
        // The translation key is the enum key of CommandAction followed by "_Done", so each
        // CommandActions value needs a matching key ending in "_Done".
        return Translator.GetString(Translator.GetEnumKey(CommandAction) + "_Done");
      }
    }

    /// <summary>
    /// Obtient si l'action peut être annulée via le gestionnaire d'undo/redo
    /// </summary>
    /// <value>
    /// A-t-elle le droit d'être annulée
    /// </value>
    public override bool IsUndoEnabled
    {
      get
      {
        // CommandSelect and OperatorMove return false. Unlike MenuMove for menus, moving an
        // operator is not undoable.
        return CommandAction == CommandActions.OperatorAdd
          || CommandAction == CommandActions.OperatorCopyPaste
          || CommandAction == CommandActions.OperatorDelete;
      }
    }

    #endregion

    #region Ctor

    /// <summary>
    /// Initialise une nouvelle instance de la classe
    /// </summary>
    /// <param name="action">Type d'action réalisée sur la commande</param>
    protected CommandActionBase(CommandActions action)
    {
      // CommandAction has a private setter, so it is fixed here, before any derived constructor
      // body reads it.
      this.CommandAction = action;
    }

    #endregion

    /// <summary>
    /// Actions sur les operateurs
    /// </summary>
    public enum CommandActions
    {
      /// <summary>
      /// Action de sélection d'une commande
      /// </summary>
      CommandSelect,

      /// <summary>
      /// Action d'ajout d'un operateur
      /// </summary>
      OperatorAdd,

      /// <summary>
      /// Action de copie/coller
      /// </summary>
      OperatorCopyPaste,

      /// <summary>
      /// Action de suppression d'un operateur
      /// </summary>
      OperatorDelete,

      /// <summary>
      /// Action de déplacement
      /// </summary>
      OperatorMove
    }
  }
}

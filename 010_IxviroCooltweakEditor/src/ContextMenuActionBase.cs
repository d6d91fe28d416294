using System;
using System.Text;

namespace Ixviro.Cooltweak.Editor
{
  /// <summary>
  /// Classe de base d'une action annulable sur les menus
  /// </summary>
  public abstract class ContextMenuActionBase : UndoRedoActionBase
  {
    #region Properties

    /// <summary>
    /// Type d'action sur les menus réalisée
    /// </summary>
    public MenuActions MenuAction { get; private set; }

    /// <summary>
    /// Label de l'action
    /// </summary>
    public override string Label
    {
      get
      {
        // The translation key is the enum key of MenuAction followed by "_Done", so a new
        // MenuActions value needs a matching key ending in "_Done".
        return Translator.GetString(Translator.GetEnumKey(MenuAction) + "_Done");
      }
    }

    /// <summary>
    /// Undo disponible uniquement pour les actions modifiant les menus
    /// </summary>
    public override bool IsUndoEnabled
    {
      get
      {
        // MenuSelect, MenuCopy, IconChange and LabelChange return false; a new enum value is not
        // undoable until it is listed here.
        return MenuAction == MenuActions.MenuAdd
          || MenuAction == MenuActions.MenuCopyPaste
          || MenuAction == MenuActions.MenuCutPaste
          || MenuAction == MenuActions.MenuDelete
          || MenuAction == MenuActions.MenuMove
          || MenuAction == MenuActions.MenuClear;
      }
    }

    #endregion

    #region Ctor

    /// <summary>
    /// Protected Ctor
    /// </summary>
    /// <param name="action">Type d'action réalisée sur les menus</param>
    protected ContextMenuActionBase(MenuActions action)
    {
      // MenuAction has a private setter, so it is fixed here for the life of the action. Derived
      // constructors can already read it, since it is set before their bodies run.
      this.MenuAction = action;
    }

    #endregion
    /// <summary>
    /// Action sur les menus
    /// </summary>
    public enum MenuActions
    {
      /// <summary>
      /// Action de sélection d'un élément de menu avec un clic droit
      /// </summary>
      MenuSelect,

      /// <summary>
      /// Action de copie d'un élément de menu
      /// </summary>
      MenuCopy,

      /// <summary>
      /// Action de changement d'icone
      /// </summary>
      IconChange,

      /// <summary>
      /// Action de changement de nom d'élément de menu
      /// </summary>
      LabelChange,

      /// <summary>
      /// Action de copie/coller
      /// </summary>
      MenuCopyPaste,

      /// <summary>
      /// Action de couper/coller
      /// </summary>
      MenuCutPaste,

      /// <summary>
      /// Action de deplacement
      /// </summary>
      MenuMove,

      /// <summary>
      /// Action d'ajout de menu
      /// </summary>
      MenuAdd,

      /// <summary>
      /// Action de suppression de menu
      /// </summary>
      MenuDelete,

      /// <summary>
      /// Action de suppression de tous les menus
      /// </summary>
      MenuClear,
    }
  }
}

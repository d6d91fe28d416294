using System;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Editor
{
  /// <summary>
  /// Action annulable portant sur un élément de menu.
  /// </summary>
  public class ContextMenuItemAction : ContextMenuActionBase, IContextMenuItemAction
  {
    #region protected fields

    /// <summary>
    /// Valeur de l'élément de menu peut etre null
    /// </summary>
    protected string xmlContentMenuItem;

    #endregion

    #region Constructeur

    /// <summary>
    /// Initialise une nouvelle instance de la classe <see cref="ContextMenuItemAction"/>.
    /// </summary>
    /// <param name="action">Type d'action réalisée sur les menus</param>
    /// <param name="menuItem">Elément de menu concerné par l'action</param>
    public ContextMenuItemAction(MenuActions action, Cooltweak.Configuration.ContextMenuItemInfo menuItem)
      :base(action)
    {
      // A null item is rejected before serializing, so the item snapshot is always present after
      // construction.
      if (menuItem == null)
      {
        throw new InvalidArgumentException("ContextMenuItemAction_00001", "Aucun élément de menu n'a été transmis");
      }

      // The item is turned into a string now, so later edits to menuItem do not change what this
      // action restores.
      this.xmlContentMenuItem = menuItem.SaveToXmlNode(1).ToString();
    }
    #endregion

    #region Date publique
    #region Getters

    /// <summary>
    /// Retourne la valeur d'un élément de menu
    /// </summary>
    /// <returns>ElementDeMenu original</returns>
    public Cooltweak.Configuration.ContextMenuItemInfo GetContextMenuItemInfo()
    {
      // Each call parses the snapshot again and returns a new ContextMenuItemInfo, so a caller may
      // modify the result without affecting the stored copy.
      this.CheckPropertyAvailabilityState();

      XElement elt = XElement.Parse(this.xmlContentMenuItem);
      return new Cooltweak.Configuration.ContextMenuItemInfo(elt, 1);
    }
    #endregion
    #endregion

    #region IUndoRedoAction Members

    /// <summary>
    /// Implementation du nettoyage de ressources après un clear
    /// </summary>
    protected override void ClearInternal()
    {
    }

    #endregion
  }
}

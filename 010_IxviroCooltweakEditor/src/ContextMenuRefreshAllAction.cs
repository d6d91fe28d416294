using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Ixviro.Cooltweak.Configuration;

namespace Ixviro.Cooltweak.Editor
{
  /// <summary>
  /// Action sur les menus nécessitant un rafraîchissement complet du menu et de ses commandes.
  /// </summary>
  public class ContextMenuRefreshAllAction : ContextMenuItemAction, IContextMenuRefreshAction
  {
    #region Protected fields

    /// <summary>
    /// Copie du menu pour les actions impactantes
    /// </summary>
    protected string xmlContentMenu;

    /// <summary>
    /// Copie de la commande pour les actions impactantes
    /// </summary>
    protected IList<string> xmlCommandList = new List<string>();

    #endregion

    #region Constructeur

    /// <summary>
    /// Initialise une nouvelle instance de la classe <see cref="ContextMenuRefreshAllAction"/>.
    /// </summary>
    /// <param name="action">Type d'action réalisée sur les menus</param>
    /// <param name="contextMenuItem">Elément de menu concerné par l'action</param>
    /// <param name="contextMenu">Menu concerné par l'action</param>
    /// <param name="commands">Commandes associées</param>
    public ContextMenuRefreshAllAction(MenuActions action, ContextMenuItemInfo contextMenuItem, Cooltweak.Configuration.ContextMenuInfo contextMenu, IList<CommandInfo> commands)
      : base(action, contextMenuItem)
    {
      // contextMenu must not be null; it is dereferenced directly. Like the item, it is kept as a
      // string snapshot taken at construction.
      xmlContentMenu = contextMenu.SaveToXmlNode(1).ToString();

      // A null command list is kept as an empty one, so GetCommands then returns an empty list
      // rather than null.
      if (commands != null)
      {
        foreach (CommandInfo cmd in commands)
        {
          // Commands keep their order; GetCommands rebuilds them in the same order.
          this.xmlCommandList.Add(cmd.SaveToXmlNode(1).ToString());
        }
      }
    }
    #endregion

    #region Propriete publique
    #region Getters

    /// <summary>
    /// Retourne la valeur du menu
    /// </summary>
    /// <returns>Menu original</returns>
    public Cooltweak.Configuration.ContextMenuInfo GetContextMenuInfo()
    {
      this.CheckPropertyAvailabilityState();

      XElement elt = XElement.Parse(this.xmlContentMenu);
      return new Cooltweak.Configuration.ContextMenuInfo(elt, 1);
    }

    /// <summary>
    /// Retourne la valeur des commandes
    /// </summary>
    /// <returns>Commandes originales</returns>
    public IList<CommandInfo> GetCommands()
    {
      this.CheckPropertyAvailabilityState();

      // Each call builds a fresh list of fresh objects, so changes made by the caller never reach
      // the stored snapshots.
      IList<CommandInfo> infos = new List<CommandInfo>();
      
      XElement elt;

      foreach (string xml in this.xmlCommandList)
      {
        elt = XElement.Parse(xml);
        infos.Add(new CommandInfo(elt, 1));
      }

      return infos;
    }
    #endregion
    #endregion
    #region Implementation interne

    /// <summary>
    /// Implementation du nettoyage de ressources après un clear
    /// </summary>
    protected override void ClearInternal()
    {
      // After Clear the state is Removed, so the getters throw before reaching the null menu or
      // the emptied list.
      base.ClearInternal();

      this.xmlContentMenu = null;
      this.xmlCommandList.Clear();
    }
    #endregion
  }
}

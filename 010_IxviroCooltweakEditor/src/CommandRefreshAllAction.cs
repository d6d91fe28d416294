using System;
using Ixviro.Cooltweak.Configuration;
using System.Xml.Linq;

namespace Ixviro.Cooltweak.Editor
{
  /// <summary>
  /// Action sur une commande nécessitant un rafraîchissement complet de la commande.
  /// </summary>
  public class CommandRefreshAllAction : CommandActionBase, ICommandRefreshAction
  {
    #region Protected fields

    /// <summary>
    /// Copie de la commande pour les actions impactantes
    /// </summary>
    protected string xmlContentMenu;

    #endregion

    #region Constructeur

    /// <summary>
    /// Initialise une nouvelle instance de la classe <see cref="CommandRefreshAllAction"/>.
    /// </summary>
    /// <param name="action">Type d'action réalisée sur la commande</param>
    /// <param name="command">Commande associée</param>
    public CommandRefreshAllAction(CommandActions action, CommandInfo command)
      : base(action)
    {
      // command must not be null; it is dereferenced directly and kept as a string snapshot taken
      // now.
      xmlContentMenu = command.SaveToXmlNode(1).ToString();
    }

    #endregion

    #region Propriete publique

    #region Getters

    /// <summary>
    /// Retourne la valeur de la commande
    /// </summary>
    /// <returns>Command original</returns>
    public CommandInfo GetCommandInfo()
    {
      // Each call parses the snapshot again and returns a new CommandInfo, independent of the
      // stored copy.
      this.CheckPropertyAvailabilityState();
      
      XElement elt = XElement.Parse(this.xmlContentMenu);
      return new CommandInfo(elt, 1);
    }

    #endregion

    #endregion

    #region Implementation interne

    /// <summary>
    /// Implementation du nettoyage de ressources après un clear
    /// </summary>
    protected override void ClearInternal()
    {
      // No base call: ClearInternal is abstract up the chain. After Clear the Removed state makes
      // GetCommandInfo throw before the null field is parsed.
      this.xmlContentMenu = null;
    }

    #endregion
  }
}

using System.Collections.Generic;
using Ixviro.Cooltweak.Configuration;

namespace Ixviro.Cooltweak.UI.Features
{
    /// <summary>
    /// A undoredo action of a context menu change that refreshes the menu
    /// </summary>
    public class ContextMenuRefreshAllAction : ContextMenuItemAction, IContextMenuRefreshAction
    {
        /// <summary>
        /// ContextMenuRefreshAllAction Constructor
        /// </summary>
        /// <param name="action">Menu action</param>
        /// <param name="contextMenuItem">The Context Menu item info settings after the change</param>
        /// <param name="contextMenu">Context Menu along with settings in xml format after the change</param>
        /// <param name="commands">Commands</param>
        public ContextMenuRefreshAllAction(MenuActions action, ContextMenuItemInfo contextMenuItem, ContextMenuInfo contextMenu, IList<CommandInfo> commands)
            : base(action, contextMenuItem)
        {
            // The whole menu is snapshotted so that undo can rebuild the menu, not only the single
            // item.
            xmlContentMenu = contextMenu.SaveToXmlNode(1).ToString();

            // A null command list is stored as an empty list, so GetCommands then returns an empty
            // list rather than null.
            if (commands != null)
            {
                foreach (CommandInfo commandInfo in commands)
                {
                    // Each command is serialized separately and keeps its order, so GetCommands
                    // restores the same sequence.
                    xmlCommandList.Add(commandInfo.SaveToXmlNode(1).ToString());
                }
            }
        }

        #region Private Members
        /// <summary>
        /// The context menu settings after the change
        /// </summary>
        protected string xmlContentMenu;
        /// <summary>
        /// List of commands after the change
        /// </summary>
        protected IList<string> xmlCommandList = new List<string>();
        #endregion //Private Members

        /// <summary>
        /// Returns the cotnext menu info after the change
        /// </summary>
        /// <returns></returns>
        public ContextMenuInfo GetContextMenuInfo()
        {
            CheckPropertyAvailabilityState();
            return new ContextMenuInfo(System.Xml.Linq.XElement.Parse(xmlContentMenu), 1);
        }

        /// <summary>
        /// Returns the commands list after the change
        /// </summary>
        /// <returns></returns>
        public IList<CommandInfo> GetCommands()
        {
            // Each call returns newly parsed command objects; edits to them do not reach the
            // stored XML.
            CheckPropertyAvailabilityState();
            var commandList = new List<CommandInfo>();
            foreach(string xmlContentCommand in xmlCommandList)
            {
                System.Xml.Linq.XElement xmlCommand = System.Xml.Linq.XElement.Parse(xmlContentCommand);
                commandList.Add(new CommandInfo(xmlCommand, 1));
            }
            return commandList;
        }

        /// <summary>
        /// Clears all contents, freeing up memory
        /// </summary>
        protected override void ClearInternal()
        {
            // The base cleanup runs first; the menu text and the command list are then released,
            // which leaves this action's data unusable for later reads.
            base.ClearInternal();
            xmlContentMenu = null;
            xmlCommandList.Clear();
        }
    }
}

/*
 * Stores a command as an XML string when the action is created, and rebuilds a CommandInfo from
 * that string when asked.
 */
using System;
using Ixviro.Core.Exceptions;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Configuration;
using System.Xml.Linq;
using Ixviro.Cooltweak.Common.Features;

namespace Ixviro.Cooltweak.UI.Features
{
	public class CommandRefreshAllAction
		: CommandActionBase, ICommandRefreshAction
	{
		protected String xmlContentMenu;

		public CommandRefreshAllAction(CommandActions action, CommandInfo command)
			: base(action)
		{
			xmlContentMenu = command.SaveToXmlNode(1).ToString();
		}

		public CommandInfo GetCommandInfo()
		{
			CheckPropertyAvailabilityState();
			// Each call parses the stored string again, so every caller gets a separate
			// CommandInfo.
			return new CommandInfo(XElement.Parse(xmlContentMenu), 1);
		}

		protected override void ClearInternal()
		{
			xmlContentMenu = null;
		}
	}
}

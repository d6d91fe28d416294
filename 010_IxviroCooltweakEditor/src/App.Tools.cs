/*
 * Static helpers: LogAndShowError traces an exception and then shows it in a message box, and
 * GetActualApplicationVersion passes on the version from ConfigurationManager.
 */
using System;
using System.ComponentModel;
using System.Security;
using System.Windows;

using Ixviro.Bootstrap;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.Common.Engine;
using Ixviro.Cooltweak.Common.Features;
using Ixviro.Cooltweak.Common.MetaRepository;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Configuration.Files;
using Ixviro.Cooltweak.Data;
using Ixviro.Cooltweak.UI;
using Ixviro.Cooltweak.UI.Data;
using Ixviro.Cooltweak.UI.Features;
using Ixviro.Cooltweak.UI.Windows;
using Ixviro.Cooltweak.UI.Windows.LiveEditor;
using Ixviro.Cooltweak.Web;
using Ixviro.Cooltweak.Web.Requests;
using Ixviro.Cooltweak.Web.Requests.V3;
using Ixviro.Cooltweak.Web.Responses;
using Ixviro.Core.Data;
using Ixviro.Core.Enums;
using Ixviro.Media;

namespace Ixviro.Cooltweak.Editor
{
	public partial class App
	{
		private static void LogAndShowError(string logMessage, Exception ex, string exFormat, ErrorGravities gravity = ErrorGravities.Normal)
		{
			ErrorManager.TraceError(ex, @"LogAndShowError", logMessage, gravity);
			// Produces the fixed prefix, then exFormat, a newline and "Reason: " followed by the
			// exception message; exFormat " while saving" and message "Access denied" give the
			// prefix followed by " while saving", a line break, and "Reason: Access denied".
			string _displayMessage = string.Format(@"{0}{1}{2}Reason: {3}", @"CoolError", exFormat, Environment.NewLine, ex.Message);
			MessageBox.Show(_displayMessage);
		}

		private static ShortVersionInfo GetActualApplicationVersion()
		{
			ShortVersionInfo _version = ConfigurationManager.GetActualApplicationVersion();
			return _version;
		}
	}
}

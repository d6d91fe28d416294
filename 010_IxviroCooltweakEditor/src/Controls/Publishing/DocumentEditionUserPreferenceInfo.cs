/*
 * Holds a prefix and a suffix string as a plain settable pair, with no checks or behaviour of its
 * own, so either value may be null.
 */
using Ixviro.IO;
using Ixviro.Media.Metadata.Gps;
using Ixviro.Wpf;
using Ixviro.Wpf.ViewModel;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Editor.Controls.Commands;
using Ixviro.Cooltweak.Editor.Controls.Map;
using Ixviro.Cooltweak.Editor.Controls.Publishing;
using Ixviro.Cooltweak.Localization;
using Ixviro.Core;
using System.Windows;

namespace Ixviro.Cooltweak.Editor.Controls.Publishing
{
	public class DocumentEditionUserPreferenceInfo
	{
		public string Prefix { get; set; }
		public string Suffix { get; set; }
	}
}

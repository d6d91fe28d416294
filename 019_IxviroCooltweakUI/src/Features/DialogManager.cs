using System;
using System.Linq;
using Ixviro.Core.Enums;
using Ixviro.Cooltweak.Common;
using Ixviro.Cooltweak.UI.Data;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Diagnostics;
using Ixviro.Cooltweak.Configuration;

namespace Ixviro.Cooltweak.UI.Features
{
	public static class DialogManager
	{
		/// <summary>
		/// Builds a dialog whose filter lists the formats of one document category, labelled with
		/// the translated category name.
		/// </summary>
		public static OpenFileDialog GetOpenFileDialog( string title, DocumentCategories category = DocumentCategories.Undefined )
		{
			// Undefined has no format list of its own, so the overload with no formats yields the
			// generic label filter.
			if (category == DocumentCategories.Undefined)
			{
				return GetOpenFileDialog(title, null, null);
			}

			var cat = DocumentCategory.GetCategory(category);
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Filter = cat.GetDialogFilter(Translator.GetString(cat.Category));
			dialog.Title = title;
			return dialog;
		}

		public static OpenFileDialog GetOpenFileDialog(string title, string documentTypesLabel, IList<FileFormats> formats)
		{
			// This raw label stays the filter unless a usable format list is given below.
			string label = Translator.GetString("Settings.Dialog_Filter_Document_Label") + documentTypesLabel;
			if (formats != null && formats.Count > 0)
			{
				// A list holding Undefined is treated like no list at all and keeps the raw label.
				if (!formats.Any(f => f == FileFormats.Undefined))
				{
					DocumentCategory cat = DocumentCategory.GetCategory(DocumentCategories.Undefined);

					foreach (FileFormats f in formats)
					{
						// All is skipped here, so it is never added to the category's
						// formats.
						if (f == FileFormats.All)
							continue;

						cat.Formats.Add(f);
					}

					label = cat.GetDialogFilter(documentTypesLabel);
				}
			}

			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Filter = label;
			dialog.Title = title;
			return dialog;
		}

		/// <summary>
		/// Starts the external editor with a notification argument; any failure is traced, not
		/// thrown.
		/// </summary>
		public static void StartNewNotificationProcess(CommonNotificationTypes notificationType, string data = null)
		{
			try
			{
				ProcessStartInfo psi = new ProcessStartInfo();
				psi.FileName = ConfigurationManager.Current.Application.Application.Editor.EditorPath;
				// Arguments take the form "name type data", as the editor and the engine read them;
				// when data is null or empty a trailing space still follows the type.
				psi.Arguments = string.Format("{0} {1} {2}", EditorCommandArgumentNames.Notification, notificationType,
					string.IsNullOrEmpty(data) ? "" : "" + data); 
				psi.RedirectStandardError = false;
				psi.RedirectStandardOutput = false;
				psi.RedirectStandardInput = false;
				psi.UseShellExecute = false;
				psi.CreateNoWindow = true;

				Process processTemp = Process.Start(psi);
			}
			catch (Exception exc)
			{
				ErrorManager.TraceErrorAsync(exc, "ShowNewNotification", "DialogManager", ErrorGravities.Critical);
			}
		}
	}
}

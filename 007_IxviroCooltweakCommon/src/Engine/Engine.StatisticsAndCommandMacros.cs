/*
 * Builds a statistics workflow entry from a set of engine files and resolves command macros for
 * output event commands. AddStatisticsWorkflowInfo adds file counts, sizes and formats for one
 * operation to the report's engine section. GetCommandArgumentLine computes a text value for each
 * macro, then substitutes it by regex into the argument line, log file path and reload path of a
 * new ResolvableContents built from macroContainers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Ixviro.Cooltweak.Common.Engine.Operators;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Cooltweak.Web.Requests.V3;
using Ixviro.Media.Metadata;

namespace Ixviro.Cooltweak.Common.Engine
{
	/// <summary>
	/// Geliştirdiğimiz operatör(işlemci)leri, seçilmiş parametrelere göre çalıştıran motor.
	/// </summary>
	public partial class Engine : IDisposable
	{
		/// <summary>
		/// Verilen bilgilere göre istatistik raporunu oluşturur.
		/// </summary>
		private static void AddStatisticsWorkflowInfo(IList<EngineFileMetaInfo> temporaryFiles,IStatsEngineRequestDataV3 report, OperationInfo op)
		{
			// The Max calls need at least one file, and FileMaxSize needs at least one file whose
			// metadata is ImageFileMetaData, because Max over an empty sequence throws.
			// FileMaxSize is a pixel count: a 1920x1080 image gives 2073600. FileMaxWeight is the
			// largest length cast to int.
			StatsWorkflowRequestDataV3 wf = new StatsWorkflowRequestDataV3 {ServiceType= (int)op.OperationType,FileCount = temporaryFiles.Count,FileTotalWeight = temporaryFiles.Sum(f=>f.File.File.Length),FileFormats = temporaryFiles.Where(f=>f.Format!=null).Select(f=>f.Format.Format.ToString()).Distinct().ToList(),FileMaxSize = temporaryFiles.Where(f=>f.MetaData is ImageFileMetaData).Max(f=>((ImageFileMetaData)f.MetaData).Width * ((ImageFileMetaData)f.MetaData).Height),FileMaxWeight= (int)temporaryFiles.Max(f=>f.File.File.Length)};
			report.Engine.AddWorkflow(wf);
		}
			
		/// <summary>
		/// Tanımlı parametrelere göre bir komut daizilmi oluşturur.
		/// </summary>
		private static ScriptCommandOperator.ResolvableContents GetCommandArgumentLine(ScriptCommandOperator.ResolvableContents macroContainers, IList<EngineFileMetaInfo> files, OutputEventCommandInfo eventCommand, EngineContext context, Action<string,bool> tracer)
		{
			// Collects every enum value except None, so each macro is computed whether or not the
			// command text uses it.
			IList<OutputEventCommandInfo.MacroPatterns> macros = new List<OutputEventCommandInfo.MacroPatterns>();
			ScriptCommandOperator.ResolvableContents c = new ScriptCommandOperator.ResolvableContents(macroContainers);
			foreach (OutputEventCommandInfo.MacroPatterns macro in Enum.GetValues(typeof(OutputEventCommandInfo.MacroPatterns)))
			{
				if (macro != OutputEventCommandInfo.MacroPatterns.None)
				{
					macros.Add(macro);
				}
			}

			if (macros.Count > 0)
			{
				var keywords = new Dictionary<OutputEventCommandInfo.MacroPatterns, string>();
				foreach (OutputEventCommandInfo.MacroPatterns macro in macros)
				{
					switch (macro)
					{

						case OutputEventCommandInfo.MacroPatterns.FileCount:
							keywords.Add(macro, files.Count.ToString());
							break;
						case OutputEventCommandInfo.MacroPatterns.FileDirectoryCount:

							// Directories are lower-cased before the duplicate check, so
							// C:\A\x.jpg and c:\a\y.jpg count as one directory.
							List<string> directories = new List<string>();
							foreach (EngineFileMetaInfo f in files)
							{
								var directory =
									Path.GetDirectoryName(f.FullName).ToLowerInvariant();
								if (!directories.Contains(directory))
								{
									directories.Add(directory);
								}
							}
							keywords.Add(macro, directories.Count.ToString());
							break;
						case OutputEventCommandInfo.MacroPatterns.EngineVersion:
							keywords.Add(macro, InstallSettings.ProductVersion);
							break;
						case OutputEventCommandInfo.MacroPatterns.EngineLabel:
							keywords.Add(macro, InstallSettings.ProductName);
							break;
						case OutputEventCommandInfo.MacroPatterns.FileDirectoryPathes:
							//tüm dizinleri yolla
							List<string> outputDirectories = new List<string>();
							List<string> visitedDirectories = new List<string>();
							foreach (EngineFileMetaInfo f in files)
							{
								var directory =
									Path.GetDirectoryName(f.FullName).ToLowerInvariant();
								if (!visitedDirectories.Contains(directory))
								{
									visitedDirectories.Add(directory);
									// Output folders are the source folder plus the default new-files
									// folder (the product name), keeping the original casing of the
									// first file seen in each folder. Two folders that differ only by
									// case count once.
									outputDirectories.Add(Configuration.ScriptCommandOperationInfo.GetFormattedPath(Path.GetDirectoryName(f.FullName) + "\\" + InstallSettings.ProductName, eventCommand.Command.MacroPathDelimiter));
								}
							}
							// Output folders are sorted before formatting, so their order does not
							// depend on the order of the files.
							keywords.Add(macro, eventCommand.GetFormattedPathes(outputDirectories.OrderBy(p => p).ToList()));
							break;
						case OutputEventCommandInfo.MacroPatterns.FilePathes:
							//üretilen dosyaları yolla
							keywords.Add(macro, eventCommand.GetFormattedPathes(files.Select(f => f.FullName).OrderBy(f => f).ToList()));
							break;
						case OutputEventCommandInfo.MacroPatterns.ParamPathPrefix:
							//dosya ön ek
							keywords.Add(macro, eventCommand.FilePathPrefix);
							break;
						case OutputEventCommandInfo.MacroPatterns.ParamPathSuffix:
							//dosya son ek
							keywords.Add(macro, eventCommand.FilePathSuffix);
							break;
						case OutputEventCommandInfo.MacroPatterns.ParamPathSeparator:
							//dosya arası ayraç
							keywords.Add(macro, eventCommand.FilePathSeparator);
							break;
						case OutputEventCommandInfo.MacroPatterns.ParamPathDelimiter:
							//yol ayraç
							keywords.Add(macro, Configuration.ScriptCommandOperationInfo.GetPathDelimiter(eventCommand.Command.MacroPathDelimiter));
							break;
					}
				}
				
				foreach (var keyValuePair in keywords)
				{
					foreach (var pattern in
										OutputEventCommandInfo.ArgumentLinePatterns[keyValuePair.Key])
					{
						// Turns the keyword markup into a regex: each '<' becomes a backslash, and
						// each '?' becomes one optional character from letters or ",;._&". Each
						// macro can have several patterns in ArgumentLinePatterns, and each one is
						// applied in turn.
						string keyword = OutputEventCommandInfo.GetKeywordMarkup(pattern).Replace("<",@"\").Replace("?","[a-zA-Z,;._&]?");
						string replacement = keyValuePair.Value;

						// Only non-empty fields are rewritten. A null macro value is substituted
						// as an empty string, and matching ignores case.
						if (!string.IsNullOrEmpty(c.ArgumentLine))
						{
							c.ArgumentLine = Regex.Replace(c.ArgumentLine, keyword, replacement ?? "", RegexOptions.IgnoreCase);
						}
						if (!string.IsNullOrEmpty(c.LogFilePath))
						{
							c.LogFilePath = Regex.Replace(c.LogFilePath, keyword, replacement ?? "", RegexOptions.IgnoreCase);
						}
						if (!string.IsNullOrEmpty(c.FileReloadCustomPath))
						{
							c.FileReloadCustomPath = Regex.Replace(c.FileReloadCustomPath, keyword, replacement ?? "", RegexOptions.IgnoreCase);
						}
					}
					// Reports each macro with its resolved value after all its patterns are
					// applied. The tracer is optional.
					if (tracer != null)
					{
						tracer(string.Format("{0} -> {1}", keyValuePair.Key,
										 keyValuePair.Value), false);
					}
				}
			}
			// Returned even when no macro matched, so callers always get the new contents object.
			return c;
		}
	}
}

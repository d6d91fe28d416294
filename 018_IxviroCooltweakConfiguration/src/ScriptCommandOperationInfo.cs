/*
 * Holds the settings of an operation that runs a command, executable or script, and moves them to
 * and from XML, checks them, and summarizes them as JSON statistics. LoadFromXmlNodeInternal
 * resets every property and then reads the content node, and SaveToXmlNodeInternal writes the same
 * structure back. Static helpers turn macro placeholders into markup, find which macros a text
 * holds and reformat path separators. The script text lives either in ArgumentLine or, in embedded
 * mode, in EmbeddedScriptContent. EmbeddedScriptContent holds the text itself or the path of an
 * external file, and the LastExternal properties cache that file's content. GetActualScriptValue
 * and SetActualScriptValue are the paired entry points that pick the right place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using Ixviro.Core.Serializers;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using ConfigurationExceptions = Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration
{
	[Serializable]
	public partial class ScriptCommandOperationInfo : OperationInfo, ITimeoutHandlingOperationInfo
	{
		#region Nested Types

		/// <summary>
		/// Kind of command the operation runs. GetDefaultFileExtension maps each member to an
		/// extension, and only Executable turns off embedded content through
		/// IsEmbeddedScriptContentEnabled. The saved XML stores the member name.
		/// </summary>
		public enum ScriptCommandTypes
		{
			DosCommand,
			Executable,
			Powershell,
			VBScript,
			/// <summary>A PowerShell command line run with "-Command".</summary>
			PowershellExpression,
			/// <summary>A PowerShell script run by the latest PowerShell installed.</summary>
			LatestPowershellScript
		}
		/// <summary>
		/// GetPathDelimiter maps each member to a separator of one or two characters, and
		/// GetFormattedPath uses that separator to rewrite backslashes.
		/// </summary>
		public enum MacroPathDelimiters
		{
			Backslash, Slash,
			DoubleBackslash, DoubleSlash
		}
		/// <summary>
		/// Codes that ValidateInternal adds to its errors, starting at 1 and running to 5. Both an
		/// empty script path and a missing script file use InvalidScriptPath.
		/// </summary>
		public enum ErrorCodes
		{
			InvalidScriptPath = 1,
			EmptyLogFilePath,
			EmptyFileReloadCustomPath,
			EmptyEmbeddedScriptContent,
			DisabledEmbeddedScriptContent
		}
		/// <summary>
		/// Of these modes, ValidateInternal checks only CustomPath, for which FileReloadCustomPath
		/// must not be empty.
		/// </summary>
		public enum FileReloadModes
		{
			None,
			CurrentPath,
			CommandOutputString,
			CustomPath
		}
		/// <summary>
		/// Every member except None has a placeholder list in ArgumentLinePatterns. ExtractPatterns
		/// walks the members in declared order, and GetStatsData reports their integer values, so
		/// reordering members changes the statistics output.
		/// </summary>
		public enum MacroPatterns
		{
			None = 0,
			// General
			FilePath, FileName, FileNameWithoutExtension, FileNameExtension, 
			FileDirectoryPath, FileFormat, FileMimeType, FileMediaType, FileDefaultExtension,
			FileIndex, FileCount, OperationId,
			// Optional
			ParamLogFilePath, ParamIsAsync, ParamIsAdminMode, ParamPathDelimiter,
			OutputFilePath, OutputFileName, OutputFileNameWithoutExtension, OutputFileNameExtension,
			OutputFileDirectoryPath,
			OriginalFilePath, OriginalFileName, OriginalFileNameWithoutExtension, OriginalFileNameExtension,
			OriginalFileDirectoryPath,
			EngineLabel, EngineVersion,
			// Image related
			ImageWidth, ImageHeight, ImageHorizontalResolution, ImageVerticalResolution, ImageFrameCount,
			ImageMetaAuthors, ImageMetaCameraMaker, ImageMetaCameraModel, ImageMetaComment, ImageMetaCopyright,
			ImageMetaKeywords, ImageMetaRating, ImageMetaSubject, ImageMetaTitle, ImageMetaExposureTime,
			ImageMetaFNumber, ImageMetaFocalLength, ImageMetaIsoSpeed, ImageMetaProgramMode,
			ImageMetaGpsLatitude, ImageMetaGpsLongitude
		}

		#endregion
		#region Fields

		/// <summary>
		/// Backing field that the ProcessTimeout setter keeps at zero or above.
		/// </summary>
		private int processTimeout;
		/// <summary>
		/// Stays the same list instance for the object's lifetime, because the MatchPatterns setter
		/// copies into it instead of replacing it.
		/// </summary>
		private IList<string> matchPatterns = new List<string>();

		/// <summary>
		/// Placeholder keywords for each macro. GetPatternMarkup uses the first entry of each list,
		/// and GetNormalizedPattern treats any later entries as aliases of it.
		/// </summary>
		public static readonly IDictionary<MacroPatterns, IList<string>> ArgumentLinePatterns = new Dictionary<MacroPatterns, IList<string>>
		{
			{ MacroPatterns.FilePath, new List<string> { "{%CURRENT-FILE-PATH%}" } },
			{ MacroPatterns.FileName, new List<string> { "{%CURRENT-FILE-NAME%}" } },
			{ MacroPatterns.FileNameWithoutExtension, new List<string> { "{%CURRENT-FILE-NAME-WITHOUT-EXT%}" } },
			{ MacroPatterns.FileNameExtension, new List<string> { "{%CURRENT-FILE-NAME-EXT%}" } },
			{ MacroPatterns.FileDirectoryPath, new List<string> { "{%CURRENT-FILE-DIR-PATH%}" } },
			{ MacroPatterns.FileFormat, new List<string> { "{%CURRENT-FILE-FORMAT%}" } },
			{ MacroPatterns.FileMimeType, new List<string> { "{%CURRENT-FILE-MIME%}" } },
			{ MacroPatterns.FileMediaType, new List<string> { "{%CURRENT-FILE-MEDIA%}" } },
			{ MacroPatterns.FileDefaultExtension, new List<string> { "{%CURRENT-FILE-DEFAULT-EXTENSION%}" } },
			{ MacroPatterns.FileIndex, new List<string> { "{%CURRENT-FILE-INDEX%}" } },
			{ MacroPatterns.FileCount, new List<string> { "{%TOTAL-FILE-COUNT%}" } },
			{ MacroPatterns.OperationId, new List<string> { "{%CURRENT-OPERATION-ID%}" } },
			{ MacroPatterns.ParamLogFilePath, new List<string> { "{%PARAM-LOG-FILE-PATH%}" } },
			{ MacroPatterns.ParamIsAsync, new List<string> { "{%PARAM-IS-ASYNC%}" } },
			{ MacroPatterns.ParamIsAdminMode, new List<string> { "{%PARAM-IS-ADMIN-MODE%}" } },
			{ MacroPatterns.ParamPathDelimiter, new List<string> { "{%PARAM-PATH-DELIMITER%}" } },
			{ MacroPatterns.OutputFilePath, new List<string> { "{%OUTPUT-FILE-PATH%}" } },
			{ MacroPatterns.OutputFileName, new List<string> { "{%OUTPUT-FILE-NAME%}" } },
			{ MacroPatterns.OutputFileNameWithoutExtension, new List<string> { "{%OUTPUT-FILE-NAME-WITHOUT-EXT%}" } },
			{ MacroPatterns.OutputFileNameExtension, new List<string> { "{%OUTPUT-FILE-NAME-EXT%}" } },
			{ MacroPatterns.OutputFileDirectoryPath, new List<string> { "{%OUTPUT-FILE-DIR-PATH%}" } },
			{ MacroPatterns.OriginalFilePath, new List<string> { "{%ORIGINAL-FILE-PATH%}" } },
			{ MacroPatterns.OriginalFileName, new List<string> { "{%ORIGINAL-FILE-NAME%}" } },
			{ MacroPatterns.OriginalFileNameWithoutExtension, new List<string> { "{%ORIGINAL-FILE-NAME-WITHOUT-EXT%}" } },
			{ MacroPatterns.OriginalFileNameExtension, new List<string> { "{%ORIGINAL-FILE-NAME-EXT%}" } },
			{ MacroPatterns.OriginalFileDirectoryPath, new List<string> { "{%ORIGINAL-FILE-DIR-PATH%}" } },
			{ MacroPatterns.EngineLabel, new List<string> { "{%ENGINE-LABEL%}" } },
			{ MacroPatterns.EngineVersion, new List<string> { "{%ENGINE-VERSION%}" } },
			{ MacroPatterns.ImageWidth, new List<string> { "{%CURRENT-FILE-IMG-WIDTH%}" } },
			{ MacroPatterns.ImageHeight, new List<string> { "{%CURRENT-FILE-IMG-HEIGHT%}" } },
			{ MacroPatterns.ImageHorizontalResolution, new List<string> { "{%CURRENT-FILE-IMG-HRES%}" } },
			{ MacroPatterns.ImageVerticalResolution, new List<string> { "{%CURRENT-FILE-IMG-VRES%}" } },
			{ MacroPatterns.ImageFrameCount, new List<string> { "{%CURRENT-FILE-IMG-LAYER-COUNT%}" } },
			{ MacroPatterns.ImageMetaAuthors, new List<string> { "{%CURRENT-FILE-IMG-META-AUTHORS%}" } },
			{ MacroPatterns.ImageMetaCameraMaker, new List<string> { "{%CURRENT-FILE-IMG-META-CAMERA-MAKER%}" } },
			{ MacroPatterns.ImageMetaCameraModel, new List<string> { "{%CURRENT-FILE-IMG-META-CAMERA-MODEL%}" } },
			{ MacroPatterns.ImageMetaComment, new List<string> { "{%CURRENT-FILE-IMG-META-COMMENT%}" } },
			{ MacroPatterns.ImageMetaCopyright, new List<string> { "{%CURRENT-FILE-IMG-META-COPYRIGHT%}" } },
			{ MacroPatterns.ImageMetaKeywords, new List<string> { "{%CURRENT-FILE-IMG-META-KEYWORDS%}" } },
			{ MacroPatterns.ImageMetaRating, new List<string> { "{%CURRENT-FILE-IMG-META-RATING%}" } },
			{ MacroPatterns.ImageMetaSubject, new List<string> { "{%CURRENT-FILE-IMG-META-SUBJECT%}" } },
			{ MacroPatterns.ImageMetaTitle, new List<string> { "{%CURRENT-FILE-IMG-META-TITLE%}" } },
			{ MacroPatterns.ImageMetaExposureTime, new List<string> { "{%CURRENT-FILE-IMG-META-SHUTTER%}" } },
			{ MacroPatterns.ImageMetaFNumber, new List<string> { "{%CURRENT-FILE-IMG-META-APERTURE%}" } },
			{ MacroPatterns.ImageMetaFocalLength, new List<string> { "{%CURRENT-FILE-IMG-META-FOCAL-LENGTH%}" } },
			{ MacroPatterns.ImageMetaIsoSpeed, new List<string> { "{%CURRENT-FILE-IMG-META-ISO%}" } },
			{ MacroPatterns.ImageMetaProgramMode, new List<string> { "{%CURRENT-FILE-IMG-META-PROG-MODE%}" } },
			{ MacroPatterns.ImageMetaGpsLatitude, new List<string> { "{%CURRENT-FILE-IMG-META-GPS-LAT%}" } },
			{ MacroPatterns.ImageMetaGpsLongitude, new List<string> { "{%CURRENT-FILE-IMG-META-GPS-LONG%}" } }
		};

		/// <summary>
		/// The seven macros whose values are file or directory paths: the current, original and
		/// output file and directory paths, plus the log file path.
		/// </summary>
		public static readonly IList<MacroPatterns> PathDelimiterSensitiveMacros = new List<MacroPatterns>
		{
			MacroPatterns.FileDirectoryPath, MacroPatterns.FilePath, MacroPatterns.OriginalFileDirectoryPath,
			MacroPatterns.OriginalFilePath, MacroPatterns.OutputFileDirectoryPath, MacroPatterns.OutputFilePath,
			MacroPatterns.ParamLogFilePath
		};

		#endregion
		#region Properties

		/// <summary>
		/// Cache used by GetEmbeddedScriptContents: the UTC write time of the external script file
		/// at its last read or write, and the text from that moment. Switching to inline storage
		/// clears both.
		/// </summary>
		protected DateTime? LastExternalFileWriteTimeUtc { get; set; }
		protected string LastExternalContentLoaded { get; set; }

		public ScriptCommandTypes ScriptCommandType { get; set; }
		public string Label { get; set; }
		public string Description { get; set; }
		public string Author { get; set; }
		/// <summary>
		/// HasExpectedOutputString and HasExpectedOutputCode only flag whether the matching value
		/// is checked; the values are saved and loaded even when the flag is off.
		/// </summary>
		public bool HasExpectedOutputString { get; set; }
		public string ExpectedOutputString { get; set; }
		public bool HasExpectedOutputCode { get; set; }
		public int ExpectedOutputCode { get; set; }
		/// <summary>
		/// Read from and written to the IsStdOutIgnored attribute of the output node.
		/// </summary>
		public bool IsStdErrOutputIgnored { get; set; }
		public bool IsAsyncProcess { get; set; }
		public bool IsErrorIgnored { get; set; }
		public FileReloadModes FileReloadMode { get; set; }
		public string FileReloadCustomPath { get; set; }
		
		// execution related
		public bool IsRunAsAdminMode { get; set; }
		
		// OperationInfo overrides
		public override bool IsWorkflowWindowItem
		{
			// Always false for this operation type.
			get { return false; }
		}

		#region ITimeoutHandlingOperationInfo Implementation
		public bool IsTimeoutEnabled
		{
			// A timeout applies only to a positive value on a synchronous process; for example,
			// ProcessTimeout 30 with IsAsyncProcess true gives false.
			get { return ProcessTimeout > 0 && !IsAsyncProcess; }
		}
		public int ProcessTimeout
		{
			get{ return processTimeout; }
			// Values of zero or below are stored as 0, which turns the timeout off; for example,
			// -5 stores 0.
			set { processTimeout = value > 0 ? value : 0; }
		}
		#endregion
		
		// logging related
		public bool IsLogFileEnabled { get; set; }
		/// <summary>
		/// ValidateInternal requires this to be non-empty whenever IsLogFileEnabled is true.
		/// </summary>
		public string LogFilePath { get; set; }
		/// <summary>
		/// The XML load first resets this to true, but a logging node without an IsAppend attribute
		/// sets it to false.
		/// </summary>
		public bool IsLogFileContentAppend { get; set; }
		public bool IsLogDebugInfoAdded { get; set; }

		// matching and command line related
		public IList<string> MatchPatterns
		{
			get { return matchPatterns; }
			// Clears the existing list before the null check, so assigning null leaves the list
			// empty.
			set
			{
				matchPatterns.Clear();

				if (value == null)
					return;

				// Distinct drops repeats and keeps first-seen order; for example, [a, b, a] stores
				// [a, b]. Unlike the XML load, this setter keeps empty strings.
				foreach (var pattern in value.Distinct())
					matchPatterns.Add(pattern);
			}
		}
		public string ScriptPath { get; set; }
		/// <summary>
		/// Holds the argument line, or the script text when embedded mode is off;
		/// GetActualScriptValue returns it in that mode.
		/// </summary>
		internal string ArgumentLine { get; set; }
		public MacroPathDelimiters MacroPathDelimiter { get; set; }

		// embedded content related
		public bool IsEmbeddedScriptContent { get; set; }
		public bool IsEmbeddedScriptContentEnabled
		{
			// Embedded content is allowed for every command type except Executable.
			// ValidateInternal reports DisabledEmbeddedScriptContent when embedded mode is on for
			// an Executable.
			get { return ScriptCommandType != ScriptCommandTypes.Executable; }
		}
		public bool IsExternallyStoredEmbeddedScriptContent { get; set; }
		/// <summary>
		/// Holds the script text itself when stored inline, or the external file's path when
		/// IsExternallyStoredEmbeddedScriptContent is true.
		/// </summary>
		internal string EmbeddedScriptContent { get; set; }

		#endregion
		#region Constructors

		public ScriptCommandOperationInfo()
			: base(OperationTypes.ScriptCommand)
		{
			// A new operation starts with the current-file-path macro markup as its argument line.
			ArgumentLine = GetPatternMarkup(MacroPatterns.FilePath);
		}

#pragma warning disable 0618
		/// <summary>
		/// Passes the node and version on to the base constructor. Warning 0618, which is raised
		/// for use of obsolete members, is silenced around this call.
		/// </summary>
		public ScriptCommandOperationInfo(XElement node, int version) :
			base(OperationTypes.ScriptCommand, node, version)
		{
		}
#pragma warning restore 0618

		#endregion
		#region Static Utility Methods

		/// <summary>
		/// Collapses doubled backslashes first, then replaces each backslash with the target
		/// separator. For example, C:\\dir\file becomes C:/dir/file with Slash and C:\\dir\\file
		/// with DoubleBackslash. Forward slashes in the input are left as they are.
		/// </summary>
		public static string GetFormattedPath(string path, MacroPathDelimiters delimiter)
		{
			// check any empty path value
			if (string.IsNullOrEmpty(path))
				return path;

			// get target directory separator
			var targetPath = GetPathDelimiter(delimiter);

			// no known delimiter, leave it as is
			if (string.IsNullOrEmpty(targetPath))
				return path;

			// fix path
			return path
				.Replace(@"\\", @"\")
				.Replace(@"\", targetPath);
		}
		/// <summary>
		/// Any value outside the four members gives an empty string, which GetFormattedPath treats
		/// as an instruction to return the path unchanged.
		/// </summary>
		public static string GetPathDelimiter(MacroPathDelimiters delimiter)
		{
			switch (delimiter)
			{
				case MacroPathDelimiters.Backslash:
					return @"\";
				case MacroPathDelimiters.Slash:
					return @"/";
				case MacroPathDelimiters.DoubleBackslash:
					return @"\\";
				case MacroPathDelimiters.DoubleSlash:
					return @"//";
				default:
					return "";
			}
		}
		/// <summary>
		/// Removes every character that Path.GetInvalidPathChars reports, one Replace call per
		/// character. A null or empty path is returned as given.
		/// </summary>
		public static string NormalizePath(string path)
		{
			// check param
			if (string.IsNullOrEmpty(path))
				return path;

			var chars = Path.GetInvalidPathChars();
			for (var i = 0; i < chars.Length; i++)
			{
				var c = chars[i];
				path = path.Replace(c.ToString() ?? "", "");
			}
			
			return path;
		}
		/// <summary>
		/// Covers all six command types, and the three PowerShell variants share .ps1. Any other
		/// value, such as an out-of-range cast integer, falls through to the exception.
		/// </summary>
		public static string GetDefaultFileExtension(ScriptCommandTypes commandType)
		{
			switch (commandType)
			{
				case ScriptCommandTypes.DosCommand:
					return ".bat"; 
				case ScriptCommandTypes.Executable:
					return ".exe";
				case ScriptCommandTypes.VBScript:
					return ".vbs";
				case ScriptCommandTypes.Powershell:
				case ScriptCommandTypes.PowershellExpression:
				case ScriptCommandTypes.LatestPowershellScript:
					return ".ps1";
			}

			throw new ConfigurationExceptions.InvalidOperationException(ops_FormatFailed, "Command type: " + commandType);
		}

		#endregion
		#region DataBlock Overrides

		public override IList<FileFormats> GetSupportedFormats(IList<FileFormats> formats)
		{
			// A null input gives a list holding only Undefined. The result is always a new list.
			return (formats ?? new List<FileFormats> {Core.Enums.FileFormats.Undefined}).ToList();
		}
		/// <summary>
		/// Supplies GetCustomizedStatsData with an extractor that lists the macros found in a text
		/// as their enum integers joined by dashes. If ExtractPatterns finds FilePath and FileName,
		/// the value is "1-2"; null or empty text gives "".
		/// </summary>
		public override string GetStatsData()
		{
			return GetCustomizedStatsData(c =>
			{
				var patterns = ExtractPatterns(c);
				return string.Join("-", patterns.Select(p => (int)p));
			});
		}
		/// <summary>
		/// Runs the extractor on three texts: the embedded script or the argument line, the log
		/// path, and the reload path. It then serializes those results together with enum and flag
		/// values as integers, the script file name cut by CheckTextLength to 100 and the argument
		/// line cut to 300. When content is stored externally, XCL is computed from the stored file
		/// path, because that is what EmbeddedScriptContent holds.
		/// </summary>
		public string GetCustomizedStatsData(Func<string, string> macroExtractor)
		{
			var macros = new Dictionary<string, string>();
			macros.Add("XCL", macroExtractor(IsEmbeddedScriptContent ? EmbeddedScriptContent : ArgumentLine));
			macros.Add("LFP", macroExtractor(LogFilePath));
			macros.Add("FRCP", macroExtractor(FileReloadCustomPath));
			
			return new
			{
				XCT = (int)ScriptCommandType,
				ASPFN = (!string.IsNullOrEmpty(ScriptPath) ? Path.GetFileName(ScriptPath) : "").CheckTextLength(100),
				FRM = (int)FileReloadMode,
				ASYNC = IsAsyncProcess ? 1 : 0,
				OCF = HasExpectedOutputCode ? 1 : 0,
				OSF = HasExpectedOutputString ? 1 : 0,
				LOGF = IsLogFileEnabled ? 1 : 0,
				TTO = ProcessTimeout,
				IRAM = IsRunAsAdminMode ? 1 : 0,
				XCFLG = IsEmbeddedScriptContent ? 1 : 0,
				IGSTDERR = IsStdErrOutputIgnored ? 1 : 0,
				MACROS = macros,
				ARG = IsEmbeddedScriptContent ? "" : (ArgumentLine ?? "").CheckTextLength(300),
			}.JSonSerialize(JSonSerializeOptions.NoMeta);
		}

		/// <summary>
		/// Marks this operation as non-extracting, handling one file at a time, and allowed to run
		/// in several instances.
		/// </summary>
		protected override void InitializeInternal()
		{
			IsExtraction = false;
			IsMultipleFileProcess = false;
			IsMultipleInstanceAllowed = true;
		}

		/// <summary>
		/// Resets every property before reading, so values from an earlier load never survive when
		/// an element or attribute is missing. Only then does it read the base data, check the
		/// version and read the content node.
		/// </summary>
		protected override void LoadFromXmlNodeInternal(XElement node, int version)
		{
			// nullify text properties
			ArgumentLine = null;
			Author = null;
			Description = null;

			// reset to defaults
			ExpectedOutputCode = 0;
			ExpectedOutputString = null;
			HasExpectedOutputCode = false;
			HasExpectedOutputString = false;
			ProcessTimeout = 0;
			ScriptCommandType = ScriptCommandTypes.DosCommand;
			ScriptPath = null;
			MacroPathDelimiter = MacroPathDelimiters.Backslash;
			IsRunAsAdminMode = false;
			IsEmbeddedScriptContent = false;
			IsExternallyStoredEmbeddedScriptContent = false;
			EmbeddedScriptContent = null;
			IsAsyncProcess = false;
			IsErrorIgnored = false;
			IsStdErrOutputIgnored = false;
			FileReloadMode = FileReloadModes.None;
			FileReloadCustomPath = null;
			IsLogDebugInfoAdded = false;
			IsLogFileContentAppend = true;
			IsLogFileEnabled = false;
			LogFilePath = null;
			Label = null;
			MatchPatterns.Clear();

			LoadBaseXmlNodeInternal(node, version);
#pragma warning disable 0618
			// Only version 1 is accepted; any other version throws before the content node is
			// read.
			if (Version != 1)
				throw new InvalidArgumentException(ops_Missing, string.Format(ops_InvalidVersion, Version, OperationType));
#pragma warning restore 0618

			var contentNode = node.Element(XContextNodes.ContentNode);
			// The content node is required, unlike the optional child nodes read below.
			if (contentNode == null)
				throw new InvalidArgumentException(ops_Missing, ops_MissingContentNode);

			// command settings
			ScriptCommandType = contentNode.GetAttributeValue(XContextAttributes.ScriptCommandType, ScriptCommandTypes.DosCommand);
			FileReloadMode = contentNode.GetAttributeValue(XContextAttributes.LoadMode, FileReloadModes.None);
			// Goes through the ProcessTimeout setter, so a negative attribute value is stored as
			// 0.
			ProcessTimeout = contentNode.GetAttributeValue(XContextAttributes.TimeoutSeconds, 0);
			IsAsyncProcess = contentNode.GetAttributeValue(XContextAttributes.IsAsync, false);
			MacroPathDelimiter = contentNode.GetAttributeValue(XContextAttributes.MacroPathDelimiter, MacroPathDelimiters.Backslash);
			IsRunAsAdminMode = contentNode.GetAttributeValue(XContextAttributes.IsRunAsAdminMode, false);
			IsEmbeddedScriptContent = contentNode.GetAttributeValue(XContextAttributes.IsEmbeddedScriptContent, false);
			// Missing path and argument nodes become empty strings here, not null.
			ScriptPath = contentNode.GetNodeValue<string>(XContextNodes.ScriptPathNode, "");
			FileReloadCustomPath = contentNode.GetNodeValue<string>(XContextNodes.CustomLoadPathNode, "");
			ArgumentLine = contentNode.GetNodeValue<string>(XContextNodes.ArgumentNode, "");

			// embedded content
			var embeddedNode = contentNode.Element(XContextNodes.EmbeddedContentNode);
			// The node text is taken as is. When IsExternal is true, that text is a file path,
			// which GetEmbeddedScriptContents reads later.
			if (embeddedNode != null)
			{
				EmbeddedScriptContent = embeddedNode.Value;
				IsExternallyStoredEmbeddedScriptContent = embeddedNode.GetAttributeValue(XContextAttributes.IsExternal, false);
			}

			// output check properties
			var outputNode = contentNode.Element(XContextNodes.OutputNode);
			if (outputNode != null)
			{
				IsErrorIgnored = outputNode.GetAttributeValue(XContextAttributes.IsErrorIgnored, false);
				// The IsStdOutIgnored attribute feeds IsStdErrOutputIgnored, and
				// SaveToXmlNodeInternal writes the flag back to the same attribute.
				IsStdErrOutputIgnored = outputNode.GetAttributeValue(XContextAttributes.IsStdOutIgnored, false);

				var expectedOutputNode = outputNode.Element(XContextNodes.ExpectedOutputNode);
				if (expectedOutputNode != null)
				{
					HasExpectedOutputString = expectedOutputNode.GetAttributeValue(XContextAttributes.IsEnabled, false);
					ExpectedOutputString = expectedOutputNode.Value;
				}

				var exitCodeNode = outputNode.Element(XContextNodes.ExitCodeNode);
				if (exitCodeNode != null)
				{
					HasExpectedOutputCode = exitCodeNode.GetAttributeValue(XContextAttributes.IsEnabled, false);
					ExpectedOutputCode = exitCodeNode.GetAttributeValue(XContextAttributes.CodeValue, 0);
				}
			}

			// logging behavior
			var logNode = contentNode.Element(XContextNodes.LoggingNode);
			if (logNode != null)
			{
				IsLogFileEnabled = logNode.GetAttributeValue(XContextAttributes.IsEnabled, false);
				// Inside a logging node, a missing IsAppend reads as false, even though the reset
				// above set it to true. True survives only when the whole logging node is absent.
				IsLogFileContentAppend = logNode.GetAttributeValue(XContextAttributes.IsAppend, false);
				IsLogDebugInfoAdded = logNode.GetAttributeValue(XContextAttributes.IsDebugInfoAdded, false);
				// The log file path is the logging node's own text content.
				LogFilePath = logNode.Value;
			}

			// description
			var descriptiveNode = contentNode.Element(XContextNodes.DescriptiveNode);
			if (descriptiveNode != null)
			{
				Label = descriptiveNode.GetNodeValue<string>(XContextNodes.LabelNode, "");
				Description = descriptiveNode.GetNodeValue<string>(XContextNodes.DescriptionNode, "");
				Author = descriptiveNode.GetNodeValue<string>(XContextNodes.AuthorNode, "");
			}

			// matching macros
			var matchingNode = contentNode.Element(XContextNodes.MatchingNode);
			// Without a matching node the method ends here, leaving MatchPatterns empty after the
			// earlier Clear.
			if (matchingNode == null)
				return;

			foreach (var pattern in matchingNode.Elements(XContextNodes.PatternNode))
			{
				var value = pattern.Value;
				// Skips empty values and repeats, so loaded patterns keep their first-seen order
				// without duplicates.
				if (!string.IsNullOrEmpty(value) && !MatchPatterns.Contains(value))
					MatchPatterns.Add(value);
			}
		}
		/// <summary>
		/// Writes the structure that LoadFromXmlNodeInternal reads: booleans as lowercase text,
		/// enums by name, and null strings as empty CDATA. A save followed by a load therefore
		/// turns null text properties into empty strings.
		/// </summary>
		protected override XElement SaveToXmlNodeInternal(int version)
		{
#pragma warning disable 0618
			if (Version != 1)
				throw new InvalidArgumentException(ops_Missing, string.Format(ops_InvalidVersion, Version, OperationType));
#pragma warning restore 0618

			// base node
			var root = GetBaseXmlNodeInternal(version);

			// command settings
			var xc = new XElement(XContextNodes.ContentNode,
				new XAttribute(XContextAttributes.ScriptCommandType, "" + ScriptCommandType),
				new XAttribute(XContextAttributes.IsAsync, IsAsyncProcess.ToString().ToLowerInvariant()),
				new XAttribute(XContextAttributes.LoadMode, "" + FileReloadMode),
				new XAttribute(XContextAttributes.TimeoutSeconds, "" + ProcessTimeout),
				new XAttribute(XContextAttributes.MacroPathDelimiter, "" + MacroPathDelimiter),
				new XAttribute(XContextAttributes.IsRunAsAdminMode, IsRunAsAdminMode.ToString().ToLowerInvariant()),
				new XAttribute(XContextAttributes.IsEmbeddedScriptContent, IsEmbeddedScriptContent.ToString().ToLowerInvariant()),
				new XElement(XContextNodes.ScriptPathNode, new XCData(ScriptPath ?? "")),
				new XElement(XContextNodes.ArgumentNode, new XCData(ArgumentLine ?? "")),
				new XElement(XContextNodes.EmbeddedContentNode, new XCData(EmbeddedScriptContent ?? ""), 
					new XAttribute(XContextAttributes.IsExternal, IsExternallyStoredEmbeddedScriptContent.ToString().ToLowerInvariant())),
				new XElement(XContextNodes.CustomLoadPathNode, new XCData(FileReloadCustomPath ?? "")),
				new XElement(XContextNodes.LoggingNode,
					new XAttribute(XContextAttributes.IsEnabled, IsLogFileEnabled.ToString().ToLowerInvariant()),
					new XAttribute(XContextAttributes.IsAppend, IsLogFileContentAppend.ToString().ToLowerInvariant()),
					new XAttribute(XContextAttributes.IsDebugInfoAdded, IsLogDebugInfoAdded.ToString().ToLowerInvariant()), 
					new XCData(LogFilePath ?? "")),
				new XElement(XContextNodes.DescriptiveNode, new XElement(XContextNodes.LabelNode, new XCData(Label ?? "")),
						new XElement(XContextNodes.DescriptionNode, new XCData(Description ?? "")),
						new XElement(XContextNodes.AuthorNode, new XCData(Author ?? ""))),
				new XElement(XContextNodes.OutputNode,
						new XAttribute(XContextAttributes.IsErrorIgnored, IsErrorIgnored.ToString().ToLowerInvariant()),
						new XAttribute(XContextAttributes.IsStdOutIgnored, IsStdErrOutputIgnored.ToString().ToLowerInvariant()),
						new XElement(XContextNodes.ExpectedOutputNode, 
							new XAttribute(XContextAttributes.IsEnabled, HasExpectedOutputString.ToString().ToLowerInvariant()), 
							new XCData(ExpectedOutputString ?? "")),
						new XElement(XContextNodes.ExitCodeNode,
							new XAttribute(XContextAttributes.IsEnabled, HasExpectedOutputCode.ToString().ToLowerInvariant()),
							new XAttribute(XContextAttributes.CodeValue, "" + ExpectedOutputCode))));

			// matching pattern node
			var xp = new XElement(XContextNodes.MatchingNode);
			// Each pattern becomes its own element, and the matching node is written even when the
			// list is empty.
			foreach (var pattern in MatchPatterns)
				xp.Add(new XElement(XContextNodes.PatternNode, new XCData(pattern ?? "")));

			// add custom nodes
			xc.Add(xp);
			root.Add(xc);
			return root;
		}

		/// <summary>
		/// Collects every error instead of stopping at the first. Embedded mode checks the command
		/// type and the resolved content; otherwise the script path is checked.
		/// </summary>
		protected override OperatorValidationStatus ValidateInternal()
		{
			var v = new OperatorValidationStatus();
			
			// embedded content mode
			if (IsEmbeddedScriptContent)
			{
				// check if it is allowed or not
				if(!IsEmbeddedScriptContentEnabled)
					v.Errors.Add((int)ErrorCodes.DisabledEmbeddedScriptContent, ops_InvalidEmbeddedScriptContent);
				else if (string.IsNullOrEmpty(GetActualScriptValue()))
					v.Errors.Add((int)ErrorCodes.EmptyEmbeddedScriptContent, ops_MissingEmbeddedScriptContent);
			}
			else
			{
				// script path
				if (string.IsNullOrEmpty(ScriptPath))
					v.Errors.Add((int)ErrorCodes.InvalidScriptPath, ops_InvalidScriptPath);
				else if ((ScriptPath.Contains(ScriptPathMarker) || ScriptCommandType != ScriptCommandTypes.DosCommand) && !File.Exists(ScriptPath))
					v.Errors.Add((int)ErrorCodes.InvalidScriptPath, ops_FileMissing);
			}

			if (FileReloadMode == FileReloadModes.CustomPath)
			{
				if (string.IsNullOrEmpty(FileReloadCustomPath))
					v.Errors.Add((int)ErrorCodes.EmptyFileReloadCustomPath, ops_MissingFileReloadCustomPath);
			}

			if (IsLogFileEnabled)
			{
				if (string.IsNullOrEmpty(LogFilePath))
					v.Errors.Add((int)ErrorCodes.EmptyLogFilePath, ops_MissingLogFilePath);
			}

			return v;
		}
		
		#endregion
		#region Pattern Helpers

		/// <summary>
		/// For each macro with aliases, replaces every alias with the first entry's markup,
		/// ignoring case; CURRENT and ORIGINAL in the alias are turned into ANY first. The alias
		/// markup is used as a regular expression. Lists with one entry are skipped, and every list
		/// in ArgumentLinePatterns has exactly one, so the text comes back unchanged.
		/// </summary>
		public static string GetNormalizedPattern(string pattern)
		{
			if (string.IsNullOrEmpty(pattern))
				return pattern;

			var result = pattern;
			foreach (var kv in ArgumentLinePatterns)
			{
				if (kv.Value.Count == 1)
					continue;

				for (var i = 1; i < kv.Value.Count; i++)
				{
					result = Regex.Replace(result,
						GetKeywordMarkup(kv.Value[i]).Replace("CURRENT", "ANY").Replace("ORIGINAL", "ANY"),
						GetKeywordMarkup(kv.Value[0]), RegexOptions.IgnoreCase);
				}
			}
			return result;
		}
		public static string GetKeywordMarkup(string keyword)
		{
			// Doubled braces are format escapes, so a keyword ABC is returned as {%ABC%}.
			return string.Format("{{%{0}%}}", keyword);
		}
		public static string GetPatternMarkup(MacroPatterns pattern)
		{
			// Uses the first entry of the list. None has no entry, so it makes the dictionary
			// indexer throw KeyNotFoundException.
			return GetKeywordMarkup(ArgumentLinePatterns[pattern].First());
		}
		/// <summary>
		/// Runs a case-insensitive substring search for every entry of the macro. None and empty
		/// text return false before the dictionary lookup, which keeps ExtractPatterns from
		/// throwing on None.
		/// </summary>
		public static bool ContainsPattern(string text, MacroPatterns pattern)
		{
			if (string.IsNullOrEmpty(text) || pattern == MacroPatterns.None)
				return false;

			var inputText = text.ToLowerInvariant();
			foreach(var p in ArgumentLinePatterns[pattern])
			{
				var c = GetKeywordMarkup(p).ToLowerInvariant();
				if (inputText.Contains(c))
					return true;
			}
			return false;
		}
		/// <summary>
		/// The result follows enum declaration order, not position in the text, and holds each
		/// macro at most once. Null or empty text gives an empty list.
		/// </summary>
		public static IList<MacroPatterns> ExtractPatterns(string text)
		{
			var result = new List<MacroPatterns>();
			if (string.IsNullOrEmpty(text))
				return result;

			foreach (MacroPatterns pattern in Enum.GetValues(typeof(MacroPatterns)))
			{
				if (!ContainsPattern(text, pattern))
					continue;
				result.Add(pattern);
			}
			return result;
		}
		
		#endregion
		#region EmbeddedContentPersistenceMethods

		/// <summary>
		/// Returns the embedded content in embedded mode and the argument line otherwise;
		/// SetActualScriptValue writes to the same places.
		/// </summary>
		public string GetActualScriptValue()
		{
			if(IsEmbeddedScriptContent)
				return GetEmbeddedScriptContents();

			return ArgumentLine;
		}
		/// <summary>
		/// Returns null when embedded mode is off and the stored text when inline. It returns the
		/// stored value itself when that value is empty or names no existing file. Otherwise it
		/// returns the file text, read again only when the file's UTC write time differs from the
		/// cached one.
		/// </summary>
		public string GetEmbeddedScriptContents()
		{
			if (!IsEmbeddedScriptContent)
				return null;

			var path = EmbeddedScriptContent;

			// inline content
			if (!IsExternallyStoredEmbeddedScriptContent)
				return path;

			// no external file available
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
				return path;

			var lastWriteTime = new FileInfo(path).LastWriteTimeUtc;

			// use cached content if file is unchanged
			if (LastExternalFileWriteTimeUtc.HasValue && LastExternalFileWriteTimeUtc.Value == lastWriteTime && LastExternalContentLoaded != null)
				return LastExternalContentLoaded;

			// The write time is recorded before reading. On a read failure the error is logged and
			// the earlier cached text, possibly null, is returned; with null cached text, the next
			// call reads the file again despite the recorded time.
			LastExternalFileWriteTimeUtc = lastWriteTime;

			try
			{
				Trace.WriteLine("Loaded from " + path);
				// Reads as UTF-16 (Encoding.Unicode), the same encoding that
				// SetEmbeddedScriptContents writes.
				LastExternalContentLoaded = path.ReadFileContents(Encoding.Unicode);
			}
			catch (Exception exc)
			{
				LogManager.LogError(ops_FileLoadFailed, exc, "Command Text: " + ArgumentLine);
			}

			return LastExternalContentLoaded;
		}
		/// <summary>
		/// Puts the text where GetActualScriptValue will look for it and clears the other place.
		/// With embedded mode off, the embedded text becomes empty: inline, or by writing an empty
		/// external file when storage is already external.
		/// </summary>
		public void SetActualScriptValue(string scriptContent)
		{
			if (IsEmbeddedScriptContent)
			{
				SetEmbeddedScriptContents(scriptContent);
				ArgumentLine = null;
			}
			else
			{
				ArgumentLine = scriptContent;
				SetEmbeddedScriptContents(null);
			}
		}
		/// <summary>
		/// The text is empty unless embedded mode is on. External storage is used when requested,
		/// or by default when storage is already external or the text is longer than 1024
		/// characters; 1500 characters go to a file, while 1024 stay inline. It returns the file
		/// path in external mode and null inline.
		/// </summary>
		public string SetEmbeddedScriptContents(string scriptContent, bool? isExternallyStored = null)
		{
			var text = IsEmbeddedScriptContent ? (scriptContent ?? "") : "";
			var actual = isExternallyStored ?? (IsExternallyStoredEmbeddedScriptContent || text.Length > 1024);
			string path = null;

			// normal file mode
			if (actual)
			{
				// reuse existing external file
				if (!string.IsNullOrEmpty(EmbeddedScriptContent) && File.Exists(EmbeddedScriptContent))
					path = EmbeddedScriptContent;

				// compute a new file path
				if (string.IsNullOrEmpty(path))
				{
					// New files go to the user's scripts directory, named from the MD5 of a new
					// GUID so that each gets a fresh name.
					var root = ConfigurationManager.Current.User.Preferences.ScriptsDirectory;
					var fileName = string.Format("embedded_{0}.txt", CryptographyUtils.GetMD5(Guid.NewGuid().ToString()));

					path = Path.Combine(root, fileName);
					EmbeddedScriptContent = path;
				}

				// try to save or revert on failure
				try
				{
					Trace.WriteLine("Save to " + path);
					using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write))
						using (var sw = new StreamWriter(fs, Encoding.Unicode))
							sw.Write(text);

					// Refreshes the cache with the written text and the file's new write time, so
					// the next GetEmbeddedScriptContents needs no disk read.
					IsExternallyStoredEmbeddedScriptContent = true;
					LastExternalFileWriteTimeUtc = new FileInfo(path).LastWriteTimeUtc;
					LastExternalContentLoaded = text;
				}
				catch (Exception exc)
				{
					LogManager.LogError(ops_FileSaveFailed, exc, "Path: " + path);
					// On a failed write, falls back to inline storage with the same text. If the
					// content was external before, that call also deletes the file at the stored
					// path.
					return SetEmbeddedScriptContents(text, false);
				}
				return path;
			}

			// text inline mode
			if (IsExternallyStoredEmbeddedScriptContent)
			{
				var oldPath = EmbeddedScriptContent;
				try
				{
					// remove external file
					if (!string.IsNullOrEmpty(oldPath))
					{
						if (File.Exists(oldPath))
							File.Delete(oldPath);
					}
				}
				catch (Exception exc)
				{
					LogManager.LogError(ops_FileDeleteFailed, exc, "Path: " + oldPath);
				}
			}

			// inline mode
			LastExternalFileWriteTimeUtc = null;
			LastExternalContentLoaded = null;
			IsExternallyStoredEmbeddedScriptContent = false;
			EmbeddedScriptContent = text;
			return null;
		}

		#endregion
	}
}

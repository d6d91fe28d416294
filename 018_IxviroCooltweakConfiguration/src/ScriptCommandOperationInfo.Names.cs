/*
 * Gathers the fixed strings of ScriptCommandOperationInfo: the element and attribute names of its
 * saved XML and the texts of its errors. The names sit in two private nested classes, so only this
 * class sees them. These strings become the names written to the saved XML, so a changed value
 * changes the stored format. The System.IO import is used here to build the script path marker
 * from the platform's folder separator.
 */
using System.IO;

namespace Ixviro.Cooltweak.Configuration
{
	// The node and attribute names the script command is saved with, and its messages.
	public partial class ScriptCommandOperationInfo
	{
		/// <summary>
		/// A DOS command whose path holds a folder separator names a script file, which must exist;
		/// a bare command name does not.
		/// </summary>
		private static readonly string ScriptPathMarker = Path.DirectorySeparatorChar.ToString();

		private const string ops_Missing = "Script command";
		/// <summary>
		/// Takes the unsupported version as {0} and the operation as {1}, in that order; its text
		/// is the same as Resources.ExCantCreateVersionDataForOperation.
		/// </summary>
		private const string ops_InvalidVersion = "Version {0} is not supported for operation {1}.";
		private const string ops_MissingContentNode = "The script command has no content node.";
		private const string ops_FormatFailed = "The script command could not be formatted.";
		private const string ops_InvalidEmbeddedScriptContent = "Embedded script content is disabled for this command type.";
		private const string ops_MissingEmbeddedScriptContent = "The embedded script content is empty.";
		private const string ops_InvalidScriptPath = "The script path is empty.";
		private const string ops_FileMissing = "The script file does not exist.";
		private const string ops_MissingFileReloadCustomPath = "The file reload path is empty.";
		private const string ops_MissingLogFilePath = "The log file path is empty.";
		private const string ops_FileLoadFailed = "The script content could not be loaded.";
		private const string ops_FileSaveFailed = "The script content could not be saved.";
		private const string ops_FileDeleteFailed = "The script file could not be deleted.";

		/// <summary>
		/// Element names of the command's saved XML, kept apart from the attribute names below.
		/// </summary>
		private static class XContextNodes
		{
			public const string ContentNode = "content";
			public const string ScriptPathNode = "scriptPath";
			public const string CustomLoadPathNode = "customLoadPath";
			public const string ArgumentNode = "argument";
			public const string EmbeddedContentNode = "embeddedContent";
			public const string OutputNode = "output";
			public const string LoggingNode = "logging";
			public const string ExpectedOutputNode = "expectedOutput";
			/// <summary>
			/// ExitCodeNode and the CodeValue attribute both deal with a code but are separate
			/// names, "exitCode" and "code".
			/// </summary>
			public const string ExitCodeNode = "exitCode";
			public const string MatchingNode = "matching";
			public const string PatternNode = "pattern";
			public const string DescriptiveNode = "descriptive";
			public const string LabelNode = "label";
			public const string DescriptionNode = "description";
			public const string AuthorNode = "author";
		}

		/// <summary>
		/// Attribute names; several differ from their member's name, as TimeoutSeconds is saved as
		/// "timeout" and IsEmbeddedScriptContent as "isEmbedded", so a saved file is matched by
		/// these values, not by member names.
		/// </summary>
		private static class XContextAttributes
		{
			public const string ScriptCommandType = "type";
			public const string LoadMode = "loadMode";
			public const string TimeoutSeconds = "timeout";
			public const string IsAsync = "isAsync";
			public const string MacroPathDelimiter = "macroPathDelimiter";
			public const string IsRunAsAdminMode = "isRunAsAdmin";
			public const string IsEmbeddedScriptContent = "isEmbedded";
			public const string IsExternal = "isExternal";
			public const string IsErrorIgnored = "isErrorIgnored";
			public const string IsStdOutIgnored = "isStdOutIgnored";
			public const string IsEnabled = "isEnabled";
			public const string IsAppend = "isAppend";
			public const string IsDebugInfoAdded = "isDebugInfoAdded";
			public const string CodeValue = "code";
		}
	}
}

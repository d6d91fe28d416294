using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Core.Enums;

namespace Ixviro.Cooltweak.Common
{
	/// <summary>
	/// Validation of a command, its operators and output options, and of an engine action (a
	/// command with its files), as the editor panels and the engine ask for it. The rules are
	/// <see cref="CommandInfo"/>'s; this class states them in the editor's terms.
	/// </summary>
	public static class GlobalValidator
	{
		public enum CommandValidationStates
		{
			Valid,
			Warning,
			Error,
			/// <summary>No command, or a command without any operator.</summary>
			Empty,
			/// <summary>The command can't be read at all (no command given).</summary>
			Fatal
		}

		public enum EnginProcessValidationStates
		{
			Valid,
			/// <summary>Some files can't be processed; the others can.</summary>
			Warning,
			Error,
			/// <summary>Nothing to do: no command or no file.</summary>
			Skipped
		}

		/// <summary>
		/// <see cref="CommandInfo.ValidationCodes"/> under the same names, and the codes of the
		/// event command panel.
		/// </summary>
		public enum CommandValidationCodes
		{
			None,

			Error_NoCommonSupportedFileFormats,
			Error_InvalidOperator,
			Error_ExtractorIsNotFirst,
			Error_MultipleExtractors,
			Error_MultipleSingleInstanceOperator,
			Error_MultipleProcessBeforeNonMultipleOne,
			Error_NoOptionSelected,
			Error_InvalidMoveNewFilePath,
			Error_InvalidMoveNewFilePathDrive,
			Error_InvalidMoveOrignalFilePath,
			Error_InvalidMoveOrignalFilePathDrive,
			Error_InvalidRenameNewFilePattern,
			Error_InvalidRenameOriginalFilePattern,
			Error_SameOriginalAndNewPathes,

			Warning_NoOperator,
			Warning_SameOperatorSequence,

			OutputOptionsEventCommandIsInvalid,
			OutputOptionsProcessingPathIsInvalid
		}

		public enum FileValidationCodes
		{
			FileNotFound,
			FileFormatUnknown,
			FileFormatNotSupported
		}

		public class CommandValidationMessage
		{
			public CommandValidationMessage()
			{
				ObjectIndex = -1;
			}

			/// <summary>
			/// The output field the message is about: MoveInitialFile, RenameInitialFile,
			/// MoveProcessedFile or RenameProcessedFile; null otherwise.
			/// </summary>
			public string ObjectId { get; set; }

			/// <summary>Position of the operator in the command's operations, or -1.</summary>
			public int ObjectIndex { get; set; }

			public CommandValidationStates State { get; set; }
			public CommandValidationCodes Code { get; set; }
		}

		public class FileValidationMessage
		{
			public FileValidationCodes Code { get; set; }
		}

		/// <summary>
		/// CommandInfo names the output fields by the file they act on; the panels name them by
		/// the rule.
		/// </summary>
		private static readonly IDictionary<string, string> ObjectIds = new Dictionary<string, string>
		{
			{ "originalFilePath", "MoveInitialFile" },
			{ "originalFilePattern", "RenameInitialFile" },
			{ "newFilePath", "MoveProcessedFile" },
			{ "newFilePattern", "RenameProcessedFile" }
		};

		/// <summary>
		/// Operators, then the output options of both single and multiple file processing.
		/// </summary>
		public static CommandValidationStates GetCommandState(CommandInfo command, out IList<CommandValidationMessage> messages)
		{
			CommandValidationStates state = GetCommandOperatorsState(command, out messages);

			if (command == null)
				return state;

			IList<CommandValidationMessage> single;
			IList<CommandValidationMessage> multiple;
			CommandValidationStates singleState = GetOutputOptionsState(command.SingleFileOutputOptions, out single);
			CommandValidationStates multipleState = GetOutputOptionsState(command.MultipleFileOutputOptions, out multiple);

			foreach (var m in single.Concat(multiple))
				messages.Add(m);

			return Worst(Worst(state, singleState), multipleState);
		}

		public static CommandValidationStates GetCommandOperatorsState(CommandInfo command, out IList<CommandValidationMessage> messages)
		{
			messages = new List<CommandValidationMessage>();

			if (command == null)
				return CommandValidationStates.Fatal;

			IList<CommandInfo.ValidationMessage> codes;
			CommandInfo.ValidationStates state = CommandInfo.GetOperatorsState(command, out codes);
			Append(codes, messages);

			if (command.Operations.Count == 0)
				return CommandValidationStates.Empty;

			return ToState(state);
		}

		public static CommandValidationStates GetOutputOptionsState(OutputInfo options, out IList<CommandValidationMessage> messages)
		{
			messages = new List<CommandValidationMessage>();

			IList<CommandInfo.ValidationMessage> codes;
			CommandInfo.ValidationStates state = CommandInfo.GetOutputOptionsState(options, out codes);
			Append(codes, messages);

			IList<CommandValidationMessage> eventMessages;
			CommandValidationStates eventState = GetOutputOptionsEventCommandPanelState(options, out eventMessages);
			foreach (var m in eventMessages)
				messages.Add(m);

			return Worst(ToState(state), eventState);
		}

		public static CommandValidationStates GetOutputOptionsMoveRenamePanelState(OutputInfo options, out IList<CommandValidationMessage> messages)
		{
			messages = new List<CommandValidationMessage>();

			IList<CommandInfo.ValidationMessage> codes;
			CommandInfo.ValidationStates state = CommandInfo.GetOutputOptionsMoveRenamePanelState(options, out codes);
			Append(codes, messages);

			return ToState(state);
		}

		/// <summary>
		/// Each enabled event command must hold a valid script command with a path to run, or an
		/// embedded script.
		/// </summary>
		public static CommandValidationStates GetOutputOptionsEventCommandPanelState(OutputInfo options, out IList<CommandValidationMessage> messages)
		{
			messages = new List<CommandValidationMessage>();

			if (options == null)
				return CommandValidationStates.Error;

			foreach (OutputEventCommandInfo eventCommand in new[] { options.BeforeProcessingCommand, options.AfterProcessingCommand })
			{
				if (eventCommand == null || !eventCommand.IsEnabled)
					continue;

				if (eventCommand.Command == null || !eventCommand.Command.IsEmbeddedScriptContent && string.IsNullOrEmpty(eventCommand.Command.ScriptPath))
					messages.Add(new CommandValidationMessage { State = CommandValidationStates.Error, Code = CommandValidationCodes.OutputOptionsProcessingPathIsInvalid });
				else if (!eventCommand.Command.IsValid)
					messages.Add(new CommandValidationMessage { State = CommandValidationStates.Error, Code = CommandValidationCodes.OutputOptionsEventCommandIsInvalid });
			}

			return messages.Count > 0 ? CommandValidationStates.Error : CommandValidationStates.Valid;
		}

		/// <summary>
		/// An action runs when its command is valid (warnings allowed) and at least one of its
		/// files exists and has a format that every operator of the command supports; a command
		/// without any operator runs when its files carry edited metadata, on the files that exist.
		/// An internal action (the editor's preview of a step) carries the output rules the editor
		/// made for it, its result under a literal name: only its operators are checked.
		/// </summary>
		public static EnginProcessValidationStates GetEngineActionState(CommandInfo command, IList<EngineFileMetaInfo> files, out IList<CommandValidationMessage> commandMessages, out IList<FileValidationMessage> fileMessages, bool isInternal = false)
		{
			fileMessages = new List<FileValidationMessage>();

			if (command == null || files == null || files.Count == 0)
			{
				commandMessages = new List<CommandValidationMessage>();
				return EnginProcessValidationStates.Skipped;
			}

			CommandValidationStates commandState = isInternal ? GetCommandOperatorsState(command, out commandMessages) : GetCommandState(command, out commandMessages);
			// A command without any operator only writes the metadata edited on its files.
			bool isMetadataOnly = command.Operations.Count == 0 && files.Any(f => f != null && f.MetaDataOverrides.Count > 0);

			if (commandState != CommandValidationStates.Valid && commandState != CommandValidationStates.Warning
				&& !(isMetadataOnly && commandState == CommandValidationStates.Empty))
				return EnginProcessValidationStates.Error;

			foreach (EngineFileMetaInfo file in files)
			{
				if (file == null || file.File == null || file.File.File == null || !File.Exists(file.File.File.FullName))
					fileMessages.Add(new FileValidationMessage { Code = FileValidationCodes.FileNotFound });
				else if (file.Format == null)
					fileMessages.Add(new FileValidationMessage { Code = FileValidationCodes.FileFormatUnknown });
				else if (!isMetadataOnly && !command.GetSupportedFormats(new List<FileFormats> { file.Format.Format }).Contains(file.Format.Format))
					fileMessages.Add(new FileValidationMessage { Code = FileValidationCodes.FileFormatNotSupported });
			}

			if (fileMessages.Count == files.Count)
				return EnginProcessValidationStates.Error;

			if (fileMessages.Count > 0 || commandState == CommandValidationStates.Warning)
				return EnginProcessValidationStates.Warning;

			return EnginProcessValidationStates.Valid;
		}

		private static void Append(IList<CommandInfo.ValidationMessage> codes, IList<CommandValidationMessage> messages)
		{
			if (codes == null)
				return;

			foreach (CommandInfo.ValidationMessage code in codes)
			{
				string objectId = null;
				if (code.ObjectId != null)
					ObjectIds.TryGetValue(code.ObjectId, out objectId);

				messages.Add(new CommandValidationMessage
				{
					ObjectId = objectId ?? code.ObjectId,
					ObjectIndex = code.ObjectIndex,
					State = ToState(code.State),
					Code = (CommandValidationCodes)Enum.Parse(typeof(CommandValidationCodes), code.Code.ToString())
				});
			}
		}

		private static CommandValidationStates ToState(CommandInfo.ValidationStates state)
		{
			switch (state)
			{
				case CommandInfo.ValidationStates.Error:
					return CommandValidationStates.Error;
				case CommandInfo.ValidationStates.Warning:
					return CommandValidationStates.Warning;
				default:
					return CommandValidationStates.Valid;
			}
		}

		/// <summary>
		/// Fatal outranks Error, Error outranks Empty, Empty outranks Warning, Warning outranks
		/// Valid.
		/// </summary>
		private static CommandValidationStates Worst(CommandValidationStates a, CommandValidationStates b)
		{
			CommandValidationStates[] order = { CommandValidationStates.Valid, CommandValidationStates.Warning, CommandValidationStates.Empty, CommandValidationStates.Error, CommandValidationStates.Fatal };
			return Array.IndexOf(order, a) >= Array.IndexOf(order, b) ? a : b;
		}
	}
}

/*
 * Holds a command: an identified, labelled, ordered list of operations plus two output-option
 * sets, one for single-file and one for multiple-file output. The SettingsInfo overrides load it
 * from a version-1 XML node and save it back to one, and Clone reuses that round trip. Validation
 * starts at GetValidationState, which merges GetOperatorsState with GetOutputOptionsState.
 * GetOutputOptionsState in turn merges the move/rename and quality panel checks. Each check fills
 * its own list of ValidationMessage records and returns the worst state found. The instance
 * overloads forward to the static ones and pass only MultipleFileOutputOptions to the output
 * checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Ixviro.Core;
using System.IO;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;


namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// Command data structure
    /// </summary>
    [Serializable]
    public class CommandInfo : SettingsInfo, IEquatable<CommandInfo>
    {
        /// <summary>
        /// Severity levels in rising order. Every aggregating method returns Error if any input is
        /// Error, otherwise Warning if any is Warning, otherwise None.
        /// </summary>
        public enum ValidationStates { None, Warning, Error }

        /// <summary>
        /// The state that counts toward a result comes from the ValidationMessage.State set next to
        /// each code, not from the prefix of the code's name.
        /// </summary>
        public enum ValidationCodes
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
            Warning_SameOperatorSequence
        }

        /// <summary>
        /// One validation finding. ObjectIndex points into Operations for per-operation findings,
        /// and ObjectId names the output-option field ("newFilePath", "originalFilePattern" and so
        /// on) for path and pattern findings.
        /// </summary>
        public class ValidationMessage
        {
            /// <summary>
            /// -1 marks a message that is not tied to a position in the operation list.
            /// </summary>
            public ValidationMessage() { ObjectIndex = -1; }

            public String ObjectId { get; set; }
            public Int32 ObjectIndex { get; set; }
            public ValidationStates State { get; set; }
            public ValidationCodes Code { get; set; }
        }

        /// <summary>
        /// Created once and exposed only through the Operations getter, so callers edit this same
        /// list in place, and loading clears it rather than replacing it.
        /// </summary>
        protected readonly IList<OperationInfo> operations = new List<OperationInfo>();

        /// <summary>
        /// A new command gets a fresh Guid and plain OutputInfo objects, with the second one set to
        /// OutputType Multiple. These plain objects are not the static Default*OutputOptions, which
        /// also set Custom mode and a move rule.
        /// </summary>
        public CommandInfo()
        {
            Id = Guid.NewGuid();

            SingleFileOutputOptions = new OutputInfo();
            MultipleFileOutputOptions = new OutputInfo { OutputType = OutputInfo.OutputTypes.Multiple };
        }
        /// <summary>
        /// Assigns no Guid and no OutputInfo objects here. All state comes through the SettingsInfo
        /// base constructor with the given node and version.
        /// </summary>
        public CommandInfo(XElement node, Int32 version) :base(node, version) { }

        /// <summary>
        /// Each read builds a new OutputInfo, so a caller may change the result without affecting
        /// later reads. New files get a Custom move rule whose directory is
        /// CommonValues.NewFilesRelativeDirectoryPathPrefix followed by
        /// InstallSettings.ProductName.
        /// </summary>
        public static OutputInfo DefaultSingleFileOutputOptions
        {
            get
            {
                return new OutputInfo() 
                { 
                    NewFileMoveRule = new MoveOutputRule() { Target = MoveOutputRule.MoveTargets.New, DirectoryPath = CommonValues.NewFilesRelativeDirectoryPathPrefix + InstallSettings.ProductName }, 
                    OutputMode = OutputInfo.OutputModes.Custom, 
                    OutputType = OutputInfo.OutputTypes.Single
                };
            }
        }
        /// <summary>
        /// Same as the single-file defaults, except OutputType is Multiple. A fresh instance is
        /// returned on every read.
        /// </summary>
        public static OutputInfo DefaultMultipleFileOutputOptions
        {
            get
            {
                return new OutputInfo() 
                { 
                    NewFileMoveRule = new MoveOutputRule() { Target = MoveOutputRule.MoveTargets.New, DirectoryPath = CommonValues.NewFilesRelativeDirectoryPathPrefix + InstallSettings.ProductName }, 
                    OutputMode = OutputInfo.OutputModes.Custom, 
                    OutputType = OutputInfo.OutputTypes.Multiple
                };
            }
        }

        /// <summary>
        /// Identity used by Equals. Guid.Empty makes GetOperatorsState return None without checking
        /// the operations.
        /// </summary>
        public Guid Id { get; set; }
        public String Label { get; set; }
        /// <summary>
        /// Saved as a lowercase "true"/"false" attribute on the Label element and read back with
        /// ConvertTo&lt;bool&gt;.
        /// </summary>
        public Boolean IsLabelLocalized { get; set; }
        public String Description { get; set; }
        public Boolean IsDescriptionLocalized { get; set; }
        /// <summary>
        /// The validation overloads read only MultipleFileOutputOptions; this property is loaded
        /// and saved but not validated here.
        /// </summary>
        public OutputInfo SingleFileOutputOptions { get; set; }
        public OutputInfo MultipleFileOutputOptions { get; set; }
        /// <summary>
        /// Order matters to validation: an extraction operation must come first, and a
        /// multiple-file process may only be followed by another multiple-file process.
        /// </summary>
        public IList<OperationInfo> Operations { get { return operations; } }

        #region SettingsInfo implementation methods...
        /// <summary>
        /// Resets every field before reading, so elements missing from the node leave empty or null
        /// values instead of stale ones. For example, a node without OutputOptions leaves both
        /// option sets null, and GetOutputOptionsState then returns Error for that command.
        /// </summary>
        protected override void LoadFromXmlNodeInternal(XElement node, Int32 version)
        {
            Id = Guid.Empty;
            Label = String.Empty;
            IsLabelLocalized = false;
            Description = String.Empty;
            IsDescriptionLocalized = false;
            Operations.Clear();
            SingleFileOutputOptions = null;
            MultipleFileOutputOptions = null;

            // Only version 1 is understood. Any other value throws, after the fields above have
            // already been reset.
            if (version == 1)
            {
                // Id attribute
                XAttribute idAttribute = node.Attribute(XName.Get("Id"));
                if (idAttribute != null && !String.IsNullOrEmpty(idAttribute.Value))
                {
                    // A non-empty value that is not a valid Guid string makes the Guid constructor
                    // throw a FormatException.
                    Id = new Guid(idAttribute.Value);
                }

                // Label element
                XElement labelElement = node.Element(XName.Get("Label"));
                if (labelElement != null)
                {
                    // Value returns the element's text, including any CDATA content written by
                    // SaveToXmlNodeInternal.
                    Label = labelElement.Value;

                    XAttribute lla = labelElement.Attribute(XName.Get("IsLocalized"));
                    if (lla != null && !String.IsNullOrEmpty(lla.Value))
                    {
                        IsLabelLocalized = lla.Value.ConvertTo<bool>();
                    }
                }

                // Description element
                XElement descriptionElement = node.Element(XName.Get("Description"));
                if (descriptionElement != null)
                {
                    Description = descriptionElement.Value;

                    XAttribute lda = descriptionElement.Attribute(XName.Get("IsLocalized"));
                    if (lda != null && !String.IsNullOrEmpty(lda.Value))
                    {
                        IsDescriptionLocalized = lda.Value.ConvertTo<bool>();
                    }
                }

                // Output options element
                XElement outputOptionsElement = node.Element(XName.Get("OutputOptions"));
                if (outputOptionsElement != null)
                {
                    // Each OutputOption element is routed by its own OutputType. If two share a
                    // type, the later one wins, and a type that is neither Single nor Multiple is
                    // dropped.
                    foreach (XElement outputOptionElement in outputOptionsElement.Elements(XName.Get("OutputOption")))
                    {
                        OutputInfo outputOption = new OutputInfo(outputOptionElement, version);

                        switch (outputOption.OutputType)
                        {
                            case OutputInfo.OutputTypes.Single:
                                SingleFileOutputOptions = outputOption;
                                break;
                            case OutputInfo.OutputTypes.Multiple:
                                MultipleFileOutputOptions = outputOption;
                                break;
                        }
                    }
                }

                // Operators
                {
                    XElement workflowElement = node.Element(XName.Get("Workflow"));
                    if (workflowElement != null)
                    {
                        foreach (XElement child in workflowElement.Elements())
                        {
                            // Every child of Workflow becomes one operation, read in document
                            // order, which becomes the execution order in the list.
                            OperationInfo item = OperationInfo.LoadOperationFromXmlNode(child, version);

                            #region If available then add to list, otherwise ignore
                            // Operations whose type is not in InstallSettings.AvailableOperators
                            // are skipped without error. A load followed by a save can therefore
                            // shorten the workflow, and validation indexes refer to the filtered
                            // list.
                            if (InstallSettings.AvailableOperators.Contains(item.OperationType))
                            {
                                Operations.Add(item);
                            }
                            #endregion
                        }
                    }
                }
            }
            else
            {
                // Same exception and message format as SaveToXmlNodeInternal uses for an unknown
                // version.
                throw new InvalidArgumentException("version", String.Format(@"Unknown version value: {0}!", version));
            }
        }

        /// <summary>
        /// Writes a Command element with an Id attribute, plus Label and Description as CDATA text
        /// carrying lowercase IsLocalized flags. Null strings are written as empty text.
        /// </summary>
        protected override XElement SaveToXmlNodeInternal(Int32 version)
        {
            if (version == 1)
            {
                XElement commandElement = new XElement(XName.Get("Command"),  
                    new XAttribute(XName.Get("Id"), (this.Id.ToString())),  
                    new XElement(XName.Get("Label"),  
                        new XAttribute(XName.Get("IsLocalized"), (this.IsLabelLocalized.ToString().ToLowerInvariant())),  
                        new XCData(this.Label ?? String.Empty)),  
                    new XElement(XName.Get("Description"),  
                        new XAttribute(XName.Get("IsLocalized"), (this.IsDescriptionLocalized.ToString().ToLowerInvariant())),  
                        new XCData(this.Description ?? String.Empty)));  

                // OutputOptions is always written, even when empty. A null option set is simply
                // left out, so reloading leaves it null.
                XElement outputOptions = new XElement(XName.Get("OutputOptions"));
                if (SingleFileOutputOptions != null)
                {
                    outputOptions.Add(SingleFileOutputOptions.SaveToXmlNode(version));
                }
                if (MultipleFileOutputOptions != null)
                {
                    outputOptions.Add(MultipleFileOutputOptions.SaveToXmlNode(version));
                }
                commandElement.Add(outputOptions);

                // Operations are written in list order, which the loader reads back in the same
                // order.
                XElement workflow = new XElement(XName.Get("Workflow"));
                foreach (OperationInfo item in Operations)
                {
                    workflow.Add(item.SaveToXmlNode(version));
                }
                commandElement.Add(workflow);

                return commandElement;
            }
            else
            {
                throw new InvalidArgumentException("version", String.Format(@"Unknown version value: {0}!", version));
            }
        }
        #endregion

        /// <summary>
        /// Copies by saving this command as a version-1 node and constructing a new CommandInfo
        /// from it. With isIdPreserved false the copy gets a new Guid, so Equals then reports it as
        /// different from the original.
        /// </summary>
        public CommandInfo Clone(Boolean isIdPreserved)
        {
            CommandInfo newCommandInfo = new CommandInfo(this.SaveToXmlNode(1), 1);

            if (!isIdPreserved)
            {
                newCommandInfo.Id = Guid.NewGuid();
            }
            
            return newCommandInfo;
        }

        /// <summary>
        /// Returns the formats accepted by every operation. An empty workflow yields an empty list,
        /// and a single operation's list is returned as is. For example, if one operation accepts
        /// formats X and Y and the next accepts Y and Z, the result is Y.
        /// </summary>
        public IList<FileFormats> GetSupportedFormats(IList<FileFormats> formats) 
        {
            if (Operations.Count == 0)
            {
                return new List<FileFormats>();
            }
            else if (Operations.Count == 1)
            {
                return Operations[0].GetSupportedFormats(formats);
            }
            else
            {
                IList<FileFormats> result = Operations[0].GetSupportedFormats(formats);

                for (Int32 i = 1; i < Operations.Count; i++)
                {
                    // A null list from any operation after the first counts as empty, which makes
                    // the whole intersection empty from that point on.
                    result = result.Intersect(Operations[i].GetSupportedFormats(formats) ?? new List<FileFormats>()).ToList<FileFormats>();
                }

                return result;
            }
        }
 
        /// <summary>
        /// True when the multiple-file output mode is Ask, or when any operation is a workflow
        /// window item or has Live parameters.
        /// </summary>
        public Boolean IsLive()
        {
            return MultipleFileOutputOptions.OutputMode == OutputInfo.OutputModes.Ask || 
                this.Operations.Count(o => o.IsWorkflowWindowItem || o.ParameterMode == OperationParametersDefinitionModes.Live) > 0;
        }
        /// <summary>
        /// Like IsLive, but workflow window items do not count. An operation that is a workflow
        /// window item with Live parameters makes IsLive true but not this method.
        /// </summary>
        public Boolean IsLiveEditorRequired()
        {
            return MultipleFileOutputOptions.OutputMode == OutputInfo.OutputModes.Ask ||
                this.Operations.Count(o => !o.IsWorkflowWindowItem && o.ParameterMode == OperationParametersDefinitionModes.Live) > 0;
        }

        /// <summary>
        /// Runs the operator checks and the output checks on MultipleFileOutputOptions. Messages
        /// are returned with the operator findings first, then the output findings.
        /// </summary>
        public static ValidationStates GetValidationState(CommandInfo command, out IList<ValidationMessage> codes)
        {
            // Operation state check
            IList<ValidationMessage> operationValidationMessages = new List<ValidationMessage>();
            // The out parameter replaces the list created on the line above.
            ValidationStates operationState = GetOperatorsState(command, out operationValidationMessages);

            // Input-Output settings state check
            IList<ValidationMessage> ioValidationMessages = new List<ValidationMessage>();
            ValidationStates ioOptionState = GetOutputOptionsState(command.MultipleFileOutputOptions, out ioValidationMessages);

            codes = new List<ValidationMessage>();
            if (operationValidationMessages != null) 
            {
                foreach (ValidationMessage m in operationValidationMessages) { codes.Add(m); }
            }
            foreach (ValidationMessage m in ioValidationMessages) { codes.Add(m); }
            
            // The worse of the two states is returned.
            if (operationState == ValidationStates.Error || ioOptionState == ValidationStates.Error)
            {
                return ValidationStates.Error;
            }
            else if (operationState == ValidationStates.Warning || ioOptionState == ValidationStates.Warning) 
            {
                return ValidationStates.Warning;
            }
            else
            {
                return ValidationStates.None;
            }
        }
        /// <summary>
        /// Forwards to the static overload, which builds the final list itself.
        /// </summary>
        public ValidationStates GetValidationState(out IList<ValidationMessage> codes) 
        {
            codes = new List<ValidationMessage>();

            return CommandInfo.GetValidationState(this, out codes);
        }

        /// <summary>
        /// A null command returns Error with no messages. A command whose Id is Guid.Empty returns
        /// None without any checks.
        /// </summary>
        public static ValidationStates GetOperatorsState(CommandInfo command, out IList<ValidationMessage> codes)
        {
            codes = new List<ValidationMessage>();

            if (command == null)
            {
                return ValidationStates.Error;
            }
            else if (command.Id == Guid.Empty)
            {
                return ValidationStates.None;
            }
            else
            {
                if (command.Operations.Count == 0)
                {
                    // An empty workflow adds one message whose State is Error, so the result for
                    // that command is Error.
                    codes.Add(new ValidationMessage() { State = ValidationStates.Error, Code = ValidationCodes.Warning_NoOperator });
                }
                else
                {
                    // Two or more extraction operations give one MultipleExtractors message. Only
                    // when exactly one exists is its position checked; for example, a workflow of
                    // a non-extracting operation followed by the extractor gives
                    // ExtractorIsNotFirst.
                    if (command.Operations.Count(o => o.IsExtraction) > 1)
                    {
                        codes.Add(new ValidationMessage() { State = ValidationStates.Error, Code = ValidationCodes.Error_MultipleExtractors });
                    }
                    else if (command.Operations.Count(o => o.IsExtraction) == 1 && !command.Operations.First().IsExtraction)
                    {
                        codes.Add(new ValidationMessage() { State = ValidationStates.Error, Code = ValidationCodes.Error_ExtractorIsNotFirst });
                    }

                    // Requires at least one format that all operations share. The null argument is
                    // passed on to each OperationInfo.GetSupportedFormats.
                    if (command.GetSupportedFormats(null).Count == 0)
                    {
                        codes.Add(new ValidationMessage() { State = ValidationStates.Error, Code = ValidationCodes.Error_NoCommonSupportedFileFormats });
                    }

                    // Holds whether the operation just before the current one is a multiple-file
                    // process. It starts false, so the first operation is never flagged by the
                    // order rule.
                    Boolean isPreviousOperationMultipleFileProcess = false;
                    Int32 index = 0;
                    foreach (OperationInfo item in command.Operations)
                    {
                        if (!item.IsValid)
                        {
                            codes.Add(new ValidationMessage() { State = ValidationStates.Error, Code = ValidationCodes.Error_InvalidOperator, ObjectIndex = index });
                        }

                        // The message points at the earlier operation. For example, with a
                        // multiple-file process at index 0 followed by a single-file one, the
                        // message carries ObjectIndex 0.
                        if (isPreviousOperationMultipleFileProcess && (!item.IsMultipleFileProcess)) 
                        {
                            codes.Add(new ValidationMessage() { State = ValidationStates.Error, Code = ValidationCodes.Error_MultipleProcessBeforeNonMultipleOne, ObjectIndex = (index - 1) });
                        }

                        // Every copy of a type that may appear only once is reported. Two such
                        // copies at indices 1 and 3 give two messages, one for each index.
                        if (!item.IsMultipleInstanceAllowed && command.Operations.Count(o => o.OperationType == item.OperationType) > 1)
                        {
                            codes.Add(new ValidationMessage() { State = ValidationStates.Error, Code = ValidationCodes.Error_MultipleSingleInstanceOperator, ObjectIndex = index });
                        }

                        isPreviousOperationMultipleFileProcess = item.IsMultipleFileProcess;
                        index++;
                    }
                }

                // The result follows the states stored in the messages, not the code names.
                if (codes.Count(o => o.State == ValidationStates.Error) > 0)
                {
                    return ValidationStates.Error;
                }
                else if (codes.Count(o => o.State == ValidationStates.Warning) > 0) 
                {
                    return ValidationStates.Warning;
                }
                else
                {
                    return ValidationStates.None;
                }
            }
        }
        public ValidationStates GetOperatorsState(out IList<ValidationMessage> codes)
        {
            codes = new List<ValidationMessage>();

            return CommandInfo.GetOperatorsState(this, out codes);
        }

        /// <summary>
        /// A null option set returns Error with no messages. Otherwise the move/rename messages
        /// come before the quality messages in the combined list.
        /// </summary>
        public static ValidationStates GetOutputOptionsState(OutputInfo options, out IList<ValidationMessage> codes)
        {
            codes = new List<ValidationMessage>();
            
            if (options == null)
            {
                return ValidationStates.Error;
            }
            
            // Move & Rename check:
            IList<ValidationMessage> moveRenameMessages = new List<ValidationMessage>();
            ValidationStates moveRenameState = GetOutputOptionsMoveRenamePanelState(options, out moveRenameMessages);

            // Quality check:
            IList<ValidationMessage> qualityMessages = new List<ValidationMessage>();
            ValidationStates qualityState = GetOutputOptionsQualityPanelState(options, out qualityMessages);

            if (moveRenameMessages != null)
            {
                foreach (ValidationMessage m in moveRenameMessages) { codes.Add(m); }
            }

            if (qualityMessages != null)
            {
                foreach (ValidationMessage m in qualityMessages) { codes.Add(m); }
            }

            if (moveRenameState == ValidationStates.Error || qualityState == ValidationStates.Error)
            {
                return ValidationStates.Error;
            }
            else if (moveRenameState == ValidationStates.Warning || qualityState == ValidationStates.Warning)
            {
                return ValidationStates.Warning;
            }
            else
            {
                return ValidationStates.None;
            }
        }
        public ValidationStates GetOutputOptionsState(out IList<ValidationMessage> codes)
        {
            codes = new List<ValidationMessage>();

            return CommandInfo.GetOutputOptionsState(this.MultipleFileOutputOptions, out codes);
        }

        /// <summary>
        /// Paths and patterns are checked only in Custom mode. Ask, Overwrite and any other mode
        /// produce no messages and return None.
        /// </summary>
        public static ValidationStates GetOutputOptionsMoveRenamePanelState(OutputInfo options, out IList<ValidationMessage> codes)
        {
            codes = new List<ValidationMessage>();
            
            if (options == null)
            {
                return ValidationStates.Error;
            }

            switch (options.OutputMode)
            {
                case OutputInfo.OutputModes.Custom:
                    // Custom mode with none of the four rules set gives a single NoOptionSelected
                    // message.
                    if (options.NewFileMoveRule == null && options.NewFileRenameRule == null && 
                        options.OriginalFileMoveRule == null && options.OriginalFileRenameRule == null)
                    {
                        codes.Add(new ValidationMessage() { State = ValidationStates.Error, Code = ValidationCodes.Error_NoOptionSelected });
                    }
                    else 
                    {
                        String newFilePath = null;
                        String originalFilePath = null;
                        String newFilePattern = null;
                        String originalFilePattern = null;

                        #region Input validations
                        if (options.NewFileMoveRule != null)
                        {
                            newFilePath = options.NewFileMoveRule.DirectoryPath;
                            // A path that GetFromPath cannot parse (null result) or marks as not
                            // valid gets the InvalidMoveNewFilePath code.
                            DirectoryPathInfo newFileDirectoryPath = DirectoryPathInfo.GetFromPath(newFilePath);
                            if (newFileDirectoryPath == null || !newFileDirectoryPath.IsValid)
                            {
                                codes.Add(new ValidationMessage() { State = ValidationStates.Error, ObjectId = "newFilePath", Code = ValidationCodes.Error_InvalidMoveNewFilePath});
                            }
                            else if (newFileDirectoryPath is DirectoryPathInfoAbsolute && DriveInfo.GetDrives().Count(d => String.Compare((newFileDirectoryPath as DirectoryPathInfoAbsolute).Drive, d.Name, StringComparison.CurrentCultureIgnoreCase) == 0) == 0)
                            {
                                // Raised when the absolute path's Drive matches no
                                // DriveInfo.GetDrives name under a case-insensitive,
                                // current-culture comparison. Relative paths skip this check.
                                codes.Add(new ValidationMessage() { State = ValidationStates.Error, ObjectId = "newFilePath", Code = ValidationCodes.Error_InvalidMoveNewFilePathDrive });
                            }
                        }

                        if (options.NewFileRenameRule != null)
                        {
                            newFilePattern = options.NewFileRenameRule.Pattern;
                            // The new-file pattern is checked only when a rename rule exists; its
                            // value is kept for the clash check below.
                            if (!RenameOutputRule.IsValidPattern(newFilePattern))
                            {
                                codes.Add(new ValidationMessage() { State = ValidationStates.Error, ObjectId = "newFilePattern", Code = ValidationCodes.Error_InvalidRenameNewFilePattern});
                            }
                        }

                        if (options.OriginalFileMoveRule != null)
                        {
                            originalFilePath = options.OriginalFileMoveRule.DirectoryPath;
                            // Same parse, validity and drive checks as for the new-file path, but
                            // with the original-file codes.
                            DirectoryPathInfo originalFileDirectoryPath = DirectoryPathInfo.GetFromPath(originalFilePath);
                            if (originalFileDirectoryPath == null || !originalFileDirectoryPath.IsValid)
                            {
                                codes.Add(new ValidationMessage() { State = ValidationStates.Error, ObjectId = "originalFilePath", Code = ValidationCodes.Error_InvalidMoveOrignalFilePath });
                            }
                            else if (originalFileDirectoryPath is DirectoryPathInfoAbsolute && DriveInfo.GetDrives().Count(d => String.Compare((originalFileDirectoryPath as DirectoryPathInfoAbsolute).Drive, d.Name, StringComparison.CurrentCultureIgnoreCase) == 0) == 0)
                            {
                                codes.Add(new ValidationMessage() { State = ValidationStates.Error, ObjectId = "originalFilePath", Code = ValidationCodes.Error_InvalidMoveOrignalFilePathDrive });
                            }
                        }

                        if (options.OriginalFileRenameRule != null)
                        {
                            originalFilePattern = options.OriginalFileRenameRule.Pattern;
                            if (!RenameOutputRule.IsValidPattern(originalFilePattern))
                            {
                                codes.Add(new ValidationMessage() { State = ValidationStates.Error, ObjectId = "originalFilePattern", Code = ValidationCodes.Error_InvalidRenameOriginalFilePattern });
                            }
                        }
                        #endregion

                        // The clash check runs only when every path and pattern above is valid.
                        if (codes.Count == 0)
                        {
                            // When either pattern is not invariant and the two patterns differ
                            // ignoring case, the generated names cannot collide. Patterns P and p
                            // count as equal here, so the path comparison still runs for them.
                            if ((newFilePattern != null && !RenameOutputRule.IsInvariantPattern(newFilePattern)) ||
                                (originalFilePattern != null && !RenameOutputRule.IsInvariantPattern(originalFilePattern)))
                            {
                                // if patterns differ then a unique name is generated anyway
                                if ((newFilePattern ?? String.Empty).ToLowerInvariant() != (originalFilePattern ?? String.Empty).ToLowerInvariant())
                                {
                                    // Leaves the Custom case early, so the path comparison is
                                    // skipped; the state is still computed after the switch.
                                    break;
                                }
                            }

                            // Paths are compared as lowercased raw strings, and a missing move
                            // rule counts as an empty string. For example, with only rename rules
                            // set and invariant patterns, both sides are empty and equal, which
                            // gives the same-paths error.
                            String newFileDiskSavePath = (newFilePath ?? String.Empty).ToLowerInvariant();
                            String originalFileDiskSavePath = (originalFilePath ?? String.Empty).ToLowerInvariant();

                            // if pathes are same then operator will not work
                            if (newFileDiskSavePath == originalFileDiskSavePath)
                            {
                                codes.Add(new ValidationMessage() { State = ValidationStates.Error, Code = ValidationCodes.Error_SameOriginalAndNewPathes});
                            }
                        }
                    }
                    break;
                // Unknown modes are handled like Ask and Overwrite: no move/rename checks.
                default:
                case OutputInfo.OutputModes.Ask:
                case OutputInfo.OutputModes.Overwrite:
                    break;
            }

            // The result follows the states stored in the messages added above.
            if (codes.Count(o => o.State == ValidationStates.Error) > 0)
            {
                return ValidationStates.Error;
            }
            else if (codes.Count(o => o.State == ValidationStates.Warning) > 0)
            {
                return ValidationStates.Warning;
            }
            else
            {
                return ValidationStates.None;
            }
        }
        public ValidationStates GetOutputOptionsMoveRenamePanelState(out IList<ValidationMessage> codes)
        {
            codes = new List<ValidationMessage>();

            return CommandInfo.GetOutputOptionsMoveRenamePanelState(this.MultipleFileOutputOptions, out codes);
        }

        /// <summary>
        /// Only null is rejected here. Any non-null option set returns None without messages.
        /// </summary>
        public static ValidationStates GetOutputOptionsQualityPanelState(OutputInfo options, out IList<ValidationMessage> codes)
        {
            codes = new List<ValidationMessage>();
            
            if (options == null)
            {
                return ValidationStates.Error;
            }

            return ValidationStates.None;
        }
        public ValidationStates GetOutputOptionsQualityPanelState(out IList<ValidationMessage> codes)
        {
            codes = new List<ValidationMessage>();

            return CommandInfo.GetOutputOptionsQualityPanelState(this.MultipleFileOutputOptions, out codes);
        }

        /// <summary>
        /// Two commands are equal exactly when their Ids match; labels, operations and output
        /// options are not compared.
        /// </summary>
        public bool Equals(CommandInfo other)
        {
            if (other == null)
            {
                return false;
            }

            return this.Id == other.Id;
        }
    }
}

/*
 * Describes how processed files are output: a single or multiple output type, an output mode,
 * optional rename and move rules for the original and the new file, compression, which file
 * details to keep, and commands for before and after processing. SetDefaults fixes the baseline
 * that both the parameterless constructor and the XML loader start from, and GetDefault layers a
 * ready-made setup on top of it. Loading and saving support only version 1. Loading places each
 * rule or command by the target or event it carries, and saving stamps that value from the
 * property it sits in. Clone reuses this round trip.
 */
namespace Ixviro.Cooltweak.Configuration
{
    using Core;
    using Core.Exceptions;
    using System;
    using System.Xml.Linq;

    [Serializable]
    public class OutputInfo : SettingsInfo
    {
        /// <summary>
        /// Saved by member name through ToString, so the name rather than the numeric value appears
        /// in the outputType attribute.
        /// </summary>
        public enum OutputTypes
        {
            Single,
            Multiple
        }

        /// <summary>
        /// Also saved by member name, in the outputMode attribute.
        /// </summary>
        public enum OutputModes
        {
            Ask,
            Overwrite,
            Custom,
            NoOutputFile
        }

        public OutputInfo()
        {
            SetDefaults();
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one does not call SetDefaults;
        /// LoadFromXmlNodeInternal calls it before reading anything.
        /// </summary>
        public OutputInfo(XElement node, int version) : base(node, version)
        {
        }

        /// <summary>
        /// The baseline is Ask mode, single output, no rename or move rules, no compression, and
        /// metadata kept but file attributes and dates not kept. Both event commands are created
        /// and tagged with their event rather than left null, so a configuration loaded without OC
        /// elements still has two commands.
        /// </summary>
        private void SetDefaults()
        {
            OutputMode = OutputModes.Ask;
            OutputType = OutputTypes.Single;

            OriginalFileRenameRule = NewFileRenameRule = null;
            OriginalFileMoveRule = NewFileMoveRule = null;
            CompressionOptions = null;
            IsMetaDataPreserved = true;
            IsFileAttributePreserved = false;
            IsFileDatePreserved = false;

            BeforeProcessingCommand = new OutputEventCommandInfo()
            {
                OutputEvent = OutputEventCommandInfo.OutputEvents.BeforeProcessing
            };

            AfterProcessingCommand = new OutputEventCommandInfo()
            {
                OutputEvent = OutputEventCommandInfo.OutputEvents.AfterProcessing
            };
        }

        /// <summary>
        /// The parameterless constructor runs SetDefaults first and the initializer then overrides
        /// it. The result uses Custom mode, Auto compression, and a new-file move rule into a
        /// folder named InstallSettings.ProductName under My Documents, with IsNewWindowOpened set.
        /// The rename rules and the original-file move rule stay null.
        /// </summary>
        public static OutputInfo GetDefault(OutputTypes outputType)
        {
            return new OutputInfo()
            {
                OutputType = outputType,
                OutputMode = OutputModes.Custom,
                CompressionOptions = new FileOutputCompressionInfo() { CompressionOption = FileOutputCompressionInfo.CompressionOptions.Auto },
                IsFileAttributePreserved = false,
                IsFileDatePreserved = false,
                IsMetaDataPreserved = true,
                NewFileMoveRule = new MoveOutputRule()
                {
                    Target = MoveOutputRule.MoveTargets.New,
                    DirectoryPath = $"{Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)}\\{InstallSettings.ProductName}",
                    IsNewWindowOpened = true
                },
                BeforeProcessingCommand = new OutputEventCommandInfo()
                {
                    OutputEvent = OutputEventCommandInfo.OutputEvents.BeforeProcessing
                },
                AfterProcessingCommand = new OutputEventCommandInfo()
                {
                    OutputEvent = OutputEventCommandInfo.OutputEvents.AfterProcessing
                }
            };
        }

        /// <summary>
        /// Copies by saving to version 1 XML and loading that into a new instance, so nested rules
        /// and commands are rebuilt from XML rather than shared. The save also rewrites the Target
        /// and OutputEvent values on this instance's objects. A null command on this instance comes
        /// back as the default command, because loading starts from SetDefaults.
        /// </summary>
        public OutputInfo Clone()
        {
            return new OutputInfo(SaveToXmlNode(1), 1);
        }

        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            RenameOutputRule renameRule;
            RenameOutputRule.RenameTargets renameTarget;

            MoveOutputRule moveRule;
            MoveOutputRule.MoveTargets moveTarget;

            OutputEventCommandInfo eventCommand;
            OutputEventCommandInfo.OutputEvents outputEvent;

            XElement compressionOptionsNode;

            // Starting from the baseline means absent attributes or children keep the SetDefaults
            // values; the fallbacks passed below are the same values.
            SetDefaults();

            switch (version)
            {
                case 1:
                    OutputType = node.GetAttributeValue<OutputTypes>("outputType", OutputTypes.Single);
                    OutputMode = node.GetAttributeValue<OutputModes>("outputMode", OutputModes.Ask);
                    IsMetaDataPreserved = node.GetAttributeValue<bool>("metadataPreserved", true);
                    IsFileAttributePreserved = node.GetAttributeValue<bool>("attributePreserved", false);
                    IsFileDatePreserved = node.GetAttributeValue<bool>("dateTimePreserved", false);

                    // Each rule goes into the property chosen by its own Target. When several
                    // rules share a target the last one wins, and a rule whose target matches
                    // neither case is dropped.
                    foreach (var e in node.Elements(XName.Get("outputRenamer")))
                    {
                        renameRule = new RenameOutputRule(e, version);
                        renameTarget = renameRule.Target;

                        switch (renameTarget)
                        {
                            case RenameOutputRule.RenameTargets.Original:
                                OriginalFileRenameRule = renameRule;
                                break;
                            case RenameOutputRule.RenameTargets.New:
                                NewFileRenameRule = renameRule;
                                break;
                            default:
                                break;
                        }
                    }

                    // Move rules are read from elements named Info and placed by Target, in the
                    // same way as the rename rules.
                    foreach (var e in node.Elements(XName.Get("Info")))
                    {
                        moveRule = new MoveOutputRule(e, version);
                        moveTarget = moveRule.Target;

                        switch (moveTarget)
                        {
                            case MoveOutputRule.MoveTargets.Original:
                                OriginalFileMoveRule = moveRule;
                                break;
                            case MoveOutputRule.MoveTargets.New:
                                NewFileMoveRule = moveRule;
                                break;
                            default:
                                break;
                        }
                    }

                    // Only the first compression element is read; without one, CompressionOptions
                    // stays null.
                    compressionOptionsNode = node.Element(XName.Get("compression"));
                    if (compressionOptionsNode != null)
                        CompressionOptions = new FileOutputCompressionInfo(compressionOptionsNode, version);

                    // Each command replaces a default by its OutputEvent; a command with any other
                    // event is ignored, so the default stays in place.
                    foreach (var e in node.Elements(XName.Get("OC")))
                    {
                        eventCommand = new OutputEventCommandInfo(e, version);
                        outputEvent = eventCommand.OutputEvent;

                        switch (outputEvent)
                        {
                            case OutputEventCommandInfo.OutputEvents.BeforeProcessing:
                                BeforeProcessingCommand = eventCommand;
                                break;
                            case OutputEventCommandInfo.OutputEvents.AfterProcessing:
                                AfterProcessingCommand = eventCommand;
                                break;
                        }
                    }
                    break;
                default:
                    throw new InvalidArgumentException("version", string.Format(SettingsFormatValues.UnsupportedSettingsVersionMessage, version));
            }
        }

        protected override XElement SaveToXmlNodeInternal(int version)
        {
            XElement settingsNode;

            switch (version)
            {
                case 1:
                    // Enums are written by name and flags in lower case, so OutputModes.Custom
                    // gives outputMode="Custom" and false gives "false".
                    settingsNode = new XElement(
                        XName.Get("OutputOption"),
                        new XAttribute(XName.Get("outputType"), OutputType.ToString()),
                        new XAttribute(XName.Get("outputMode"), OutputMode.ToString()),
                        new XAttribute(XName.Get("metadataPreserved"), IsMetaDataPreserved.ToString().ToLowerInvariant()),
                        new XAttribute(XName.Get("attributePreserved"), IsFileAttributePreserved.ToString().ToLowerInvariant()),
                        new XAttribute(XName.Get("dateTimePreserved"), IsFileDatePreserved.ToString().ToLowerInvariant()));

                    // Children are written in a fixed order: compression, original move, original
                    // rename, new move, new rename, then the two commands. Null properties are
                    // skipped.
                    if (CompressionOptions != null)
                        settingsNode.Add(CompressionOptions.SaveToXmlNode(version));

                    if (OriginalFileMoveRule != null)
                    {
                        // Target is overwritten from the property that holds the rule, because
                        // loading sorts rules by Target; a rule with a mismatched Target would
                        // otherwise reload into the other slot. This changes the rule object
                        // itself, not only the XML.
                        OriginalFileMoveRule.Target = MoveOutputRule.MoveTargets.Original;
                        settingsNode.Add(OriginalFileMoveRule.SaveToXmlNode(version));
                    }

                    if (OriginalFileRenameRule != null)
                    {
                        OriginalFileRenameRule.Target = RenameOutputRule.RenameTargets.Original;
                        settingsNode.Add(OriginalFileRenameRule.SaveToXmlNode(version));
                    }

                    if (NewFileMoveRule != null)
                    {
                        NewFileMoveRule.Target = MoveOutputRule.MoveTargets.New;
                        settingsNode.Add(NewFileMoveRule.SaveToXmlNode(version));
                    }

                    if (NewFileRenameRule != null)
                    {
                        NewFileRenameRule.Target = RenameOutputRule.RenameTargets.New;
                        settingsNode.Add(NewFileRenameRule.SaveToXmlNode(version));
                    }

                    if (BeforeProcessingCommand != null)
                    {
                        // Commands are stamped the same way, so each one reloads into the property
                        // it came from.
                        BeforeProcessingCommand.OutputEvent = OutputEventCommandInfo.OutputEvents.BeforeProcessing;
                        settingsNode.Add(BeforeProcessingCommand.SaveToXmlNode(version));
                    }

                    if (AfterProcessingCommand != null)
                    {
                        AfterProcessingCommand.OutputEvent = OutputEventCommandInfo.OutputEvents.AfterProcessing;
                        settingsNode.Add(AfterProcessingCommand.SaveToXmlNode(version));
                    }

                    return settingsNode;
                default:
                    throw new InvalidArgumentException("version", string.Format(SettingsFormatValues.UnsupportedSettingsVersionMessage, version));
            }
        }

        public OutputTypes OutputType { get; set; }

        public OutputModes OutputMode { get; set; }

        public RenameOutputRule OriginalFileRenameRule { get; set; }

        public RenameOutputRule NewFileRenameRule { get; set; }

        public MoveOutputRule OriginalFileMoveRule { get; set; }

        public MoveOutputRule NewFileMoveRule { get; set; }

        public FileOutputCompressionInfo CompressionOptions { get; set; }

        public bool IsMetaDataPreserved { get; set; }

        public bool IsFileAttributePreserved { get; set; }

        public bool IsFileDatePreserved { get; set; }

        public OutputEventCommandInfo BeforeProcessingCommand { get; set; }

        public OutputEventCommandInfo AfterProcessingCommand { get; set; }
    }
}

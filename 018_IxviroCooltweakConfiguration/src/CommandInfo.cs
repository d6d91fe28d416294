/*
 * Holds one command's identity, label, description, single-file and multiple-file output options
 * and its ordered operations, and converts them to and from a version 1 XML element. Loading
 * resets each of these before reading, so values from an earlier state do not carry over. Saving
 * writes the same element and attribute names that loading reads, which lets Clone copy a command
 * by a save and reload. GetSupportedFormats passes a format list through the operations in order,
 * and IsLive and IsLiveEditorRequired judge a command from its multiple-file output mode and its
 * operations.
 */
using Ixviro.Core;
using Ixviro.Core.Exceptions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Ixviro.Cooltweak.Configuration
{
	/// <summary>
	/// Represents a command.
	/// </summary>
	[Serializable]
	public class CommandInfo : SettingsInfo, IEquatable<CommandInfo>
	{
		/* PROPERTIES */
		public Guid Id { get; set; }

		public string Label { get; set; }

		public bool IsLabelLocalized { get; set; }

		public string Description { get; set; }

		public bool IsDescriptionLocalized { get; set; }

		/// <summary>
		/// Starts as the default single-file options, and the setter below keeps it non-null, so
		/// callers can read it without a null check.
		/// </summary>
		private OutputInfo singleFileOutputOptions = OutputInfo.GetDefault(OutputInfo.OutputTypes.Single);
		/// <summary>
		/// Gets or sets the output options used to process a single file.
		/// </summary>
		public OutputInfo SingleFileOutputOptions
		{
			get
			{
				return this.singleFileOutputOptions;
			}

			set
			{
				// Null is replaced by the defaults, and a value of the wrong type is retyped in
				// place, so the object the caller passed in is itself changed to Single.
				if (value == null)
				{ value = OutputInfo.GetDefault(OutputInfo.OutputTypes.Single); }
				else if (value.OutputType != OutputInfo.OutputTypes.Single)
				{ value.OutputType = OutputInfo.OutputTypes.Single; }
				this.singleFileOutputOptions = value;
			}
		}

		private OutputInfo multipleFileOutputOptions = OutputInfo.GetDefault(OutputInfo.OutputTypes.Multiple);
		/// <summary>
		/// Gets or sets the output options used to process multiple files.
		/// </summary>
		public OutputInfo MultipleFileOutputOptions
		{
			get
			{
				return this.multipleFileOutputOptions;
			}

			set
			{
				// Same rule as the single-file setter: null gives the defaults, and any other type
				// is rewritten to Multiple on the passed object.
				if (value == null)
				{ value = OutputInfo.GetDefault(OutputInfo.OutputTypes.Multiple); }
				else if (value.OutputType != OutputInfo.OutputTypes.Multiple)
				{ value.OutputType = OutputInfo.OutputTypes.Multiple; }
				this.multipleFileOutputOptions = value;
			}
		}

		/// <summary>
		/// The list is never replaced, so callers change its contents and loading clears and
		/// refills this same instance.
		/// </summary>
		protected readonly IList<OperationInfo> operations = new List<OperationInfo>();
		public IList<OperationInfo> Operations
		{
			get { return this.operations; }
		}

		/* CONSTRUCTORS */
		public CommandInfo() : base()
		{
			// Only new commands get a fresh Id; the XML constructor leaves the Id to loading.
			this.Id = Guid.NewGuid();
		}

		public CommandInfo(XElement node, int version) : base(node, version)
		{
		}

		/* METHODS */
		protected override void LoadFromXmlNodeInternal(XElement node, int version)
		{
			// A missing or empty id attribute leaves the command with Guid.Empty, while a value
			// that is not a GUID makes the Guid constructor throw.
			this.Id = Guid.Empty;

			XAttribute idAttribute = node.Attribute(XName.Get("id"));
			if (idAttribute != null && !string.IsNullOrEmpty(idAttribute.Value)) { this.Id = new Guid(idAttribute.Value); }

			this.Operations.Clear();

			// Label
			this.IsLabelLocalized = false;
			XElement labelElement = node.Element(XName.Get("Label"));
			if (labelElement != null)
			{
				this.Label = labelElement.Value;
				XAttribute localizedAttribute = labelElement.Attribute(XName.Get("localized"));
				// The flag stays false unless the attribute is present and non-empty.
				if (localizedAttribute != null && !string.IsNullOrEmpty(localizedAttribute.Value)) { this.IsLabelLocalized = localizedAttribute.Value.ConvertTo<bool>(); }
			}
			else { this.Label = string.Empty; }

			// Description
			this.IsDescriptionLocalized = false;
			XElement descriptionElement = node.Element(XName.Get("Description"));
			if (descriptionElement != null)
			{
				this.Description = descriptionElement.Value;
				XAttribute localizedAttribute = descriptionElement.Attribute(XName.Get("localized"));
				if (localizedAttribute != null && !string.IsNullOrEmpty(localizedAttribute.Value)) { this.IsDescriptionLocalized = localizedAttribute.Value.ConvertTo<bool>(); }
			}
			else { this.Description = string.Empty; }

			// Going through the setters installs the defaults, so a type absent from OutputOptions
			// keeps its default options.
			this.SingleFileOutputOptions = null;
			this.MultipleFileOutputOptions = null;

			if (version == 1)
			{
				XElement outputOptionsElement = node.Element(XName.Get("OutputOptions"));
				if (outputOptionsElement != null)
				{
					foreach (XElement outputInfoElement in outputOptionsElement.Elements(XName.Get("OutputInfo")))
					{
						OutputInfo outputInfo = new OutputInfo(outputInfoElement, version);
						// If several OutputInfo elements share a type, the last one wins; other
						// types are ignored.
						switch (outputInfo.OutputType)
						{
							case OutputInfo.OutputTypes.Single:
								this.SingleFileOutputOptions = outputInfo;
								break;

							case OutputInfo.OutputTypes.Multiple:
								this.MultipleFileOutputOptions = outputInfo;
								break;
						}
					}
				}

				XElement operationsElement = node.Element(XName.Get("Operations"));
				if (operationsElement != null)
				{
					foreach (XElement operationElement in operationsElement.Elements())
					{
						OperationInfo operationInfo = OperationInfo.LoadOperationFromXmlNode(operationElement, version);
						// Operations whose type is not in InstallSettings.AvailableOperators are
						// dropped, so a loaded command can hold fewer operations than its XML
						// lists.
						if (InstallSettings.AvailableOperators.Contains(operationInfo.OperationType))
						{ this.Operations.Add(operationInfo); }
					}
				}
			}
			else { throw new InvalidArgumentException("version", string.Format("Version '{0}' is not supported.", version)); }
		}

		protected override XElement SaveToXmlNodeInternal(int version)
		{
			if (version == 1)
			{
				// Null Label or Description is saved as empty CDATA, and the flags are written as
				// lowercase true or false.
				XElement node = new XElement(XName.Get("Command"),
					new XAttribute(XName.Get("id"), this.Id.ToString()),
					new XElement(XName.Get("Label"),
						new XAttribute(XName.Get("localized"), this.IsLabelLocalized.ToString().ToLowerInvariant()),
						new XCData(this.Label ?? string.Empty)),
					new XElement(XName.Get("Description"),
						new XAttribute(XName.Get("localized"), this.IsDescriptionLocalized.ToString().ToLowerInvariant()),
						new XCData(this.Description ?? string.Empty)));

				XElement outputOptionsNode = new XElement(XName.Get("OutputOptions"));
				// Both output options are always written, single first, since the setters
				// guarantee neither is null.
				outputOptionsNode.Add(this.SingleFileOutputOptions.SaveToXmlNode(version));
				outputOptionsNode.Add(this.MultipleFileOutputOptions.SaveToXmlNode(version));
				node.Add(outputOptionsNode);

				XElement operationsNode = new XElement(XName.Get("Operations"));
				foreach (OperationInfo operation in this.Operations)
				{ operationsNode.Add(operation.SaveToXmlNode(version)); }
				node.Add(operationsNode);

				return node;
			}
			else { throw new InvalidArgumentException("version", string.Format("Version '{0}' is not supported.", version)); }
		}

		public CommandInfo Clone(bool isIdPreserved)
		{
			// Round-trips through version 1 XML, so the copy shares no objects with the source,
			// and it too loses operations that are not available; with isIdPreserved false it gets
			// a new Id and no longer Equals the source.
			CommandInfo commandInfo = new CommandInfo(this.SaveToXmlNode(1), 1);
			if (!isIdPreserved)
			{ commandInfo.Id = Guid.NewGuid(); }

			return commandInfo;
		}

		public IList<Ixviro.Core.Enums.FileFormats> GetSupportedFormats(IList<Ixviro.Core.Enums.FileFormats> formats)
		{
			// No operations gives an empty list, not the input. Otherwise each operation filters
			// the previous result, e.g. input {A,B,C}, operation 0 keeps {A,B}, operation 1 given
			// {A,B} keeps {B}, result {B}.
			if (this.Operations.Count == 0) { return new List<Ixviro.Core.Enums.FileFormats>(); }
			else if (this.Operations.Count == 1) { return this.Operations[0].GetSupportedFormats(formats); }
			else
			{
				IList<Ixviro.Core.Enums.FileFormats> results = this.Operations[0].GetSupportedFormats(formats);
				for (int i = 1; i < this.Operations.Count; i++)
				{ results = this.Operations[i].GetSupportedFormats(results); }
				return results;
			}
		}

		public bool IsLive()
		{
			// Any mode other than ContinuousProcessing is live outright; continuous processing is
			// live only if some operation is a workflow window item or has Live parameters.
			if (this.MultipleFileOutputOptions.OutputMode != OutputInfo.OutputModes.ContinuousProcessing) { return true; }
			return this.Operations.Count(x => x.IsWorkflowWindowItem || x.ParameterMode == OperationParametersDefinitionModes.Live) > 0;
		}

		public bool IsLiveEditorRequired()
		{
			if (this.MultipleFileOutputOptions.OutputMode != OutputInfo.OutputModes.ContinuousProcessing) { return true; }
			// Unlike IsLive, workflow window items do not count here; only other operations with
			// Live parameters require the editor.
			return this.Operations.Count(x => !x.IsWorkflowWindowItem && x.ParameterMode == OperationParametersDefinitionModes.Live) > 0;
		}

		#region IEquatable<CommandInfo> Members

		public bool Equals(CommandInfo other)
		{
			if (other == null) { return false; }
			// Equality rests on Id alone, so two commands with different labels or operations but
			// the same Id are equal.
			return this.Id == other.Id;
		}

		#endregion IEquatable<CommandInfo> Members
	}
}

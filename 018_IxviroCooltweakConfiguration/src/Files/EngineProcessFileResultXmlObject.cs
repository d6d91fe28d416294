/*
 * Records the outcome of processing one file: its source and processed paths and formats, the base
 * timing and state, and a list of per-operation results. It maps this data between a CommandResult
 * and a version 1 "result" XML element. The CommandResult constructor fills the fields and wraps
 * each operation in an EngineProcessFileOperatorResultXmlObject. Loading resets every field,
 * checks the element name, reads the base values, then reads the optional child elements and the
 * nested operation elements. Saving writes the same children plus the base element and an
 * operations element, and each operation is serialized through its own SaveToXmlNode.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration.Files
{
	[Serializable]
	public class EngineProcessFileResultXmlObject : BaseEngineProcessResultXmlObject
	{
		public string SourceFilePath { get; set; }

		public FileFormats SourceFileFormat { get; set; }

		public string ProcessedFilePath { get; set; }

		public FileFormats ProcessedFileFormat { get; set; }

		/// <summary>
		/// The list reference never changes; the constructor and loading change its contents in
		/// place, and loading clears it first.
		/// </summary>
		private readonly IList<EngineProcessFileOperatorResultXmlObject> operations = new List<EngineProcessFileOperatorResultXmlObject>();

		public IList<EngineProcessFileOperatorResultXmlObject> Operations
		{
			get { return operations; }
		}

		/// <summary>
		/// Konstruktor 1, Erstellt die Daten aus CommandResult (CommandResult->XmlObject)
		/// </summary>
		/// <param name="commandResult"></param>
		public EngineProcessFileResultXmlObject(CommandResult commandResult)
		{
			if (commandResult == null) throw new InvalidArgumentException("commandResult", "Argument is null.");

			// BaseEngineProcessXmlObject
			Duration = commandResult.Duration;
			ExecutionState = commandResult.ExecutionState;
			ErrorMessage = commandResult.Error.GetBaseExceptionMessage();

			// EngineProcessFileResultXmlObject
			try
			{
				// Any exception along this property chain, such as a null link, leaves an empty
				// path instead of stopping construction.
				SourceFilePath = commandResult.File.File.File.FullName;
			}
			catch
			{
				SourceFilePath = "";
			}

			try
			{
				SourceFileFormat = commandResult.File.File.Format.Format;
			}
			catch (Exception)
			{
				// All is the fallback whenever the source format cannot be read.
				SourceFileFormat = FileFormats.All;
			}

			ProcessedFilePath = commandResult.OutputFilePath;
			// The processed file is given the same format as the source, since no separate
			// processed format is taken from commandResult.
			ProcessedFileFormat = SourceFileFormat;

			// Operations
			if (commandResult.Operations != null && commandResult.Operations.Count > 0)
			{
				// The operation constructor throws when an entry's Parameters is null, so one such
				// entry stops this whole constructor.
				foreach (var operationResult in commandResult.Operations)
				{
					Operations.Add(new EngineProcessFileOperatorResultXmlObject(operationResult));
				}
			}
		}

		/// <summary>
		/// Konstruktor 2, wird zum Lesen aus der Datei benötigt. (XmlNode->XmlObject)
		/// </summary>
		/// <param name="node"></param>
		/// <param name="version"></param>
		public EngineProcessFileResultXmlObject(XElement node, int version)
			: base(node, version)
		{ }

		/// <summary>
		/// Diese Methode überschreibt die basierende Klasse und liest somit auch die erweiterten XmlElemente aus.
		/// </summary>
		protected override void LoadFromXmlNodeInternal(XElement node, int version)
		{
			// Every field is reset before the version check, so a reload neither keeps old values
			// nor appends to operations from an earlier load.
			SourceFilePath = null;
			SourceFileFormat = FileFormats.All;
			ProcessedFilePath = null;
			ProcessedFileFormat = FileFormats.All;
			Operations.Clear();

			switch (version)
			{
				case 1:
					if (node.Name != "result")
						throw new InvalidArgumentException("node", String.Format("Unexpected XML node '{0}'.", node.Name));

					base.LoadFromXmlNodeInternal(node, version);

					var sourceFilePathEl = node.Element(XName.Get("sourceFile"));
					// A present but empty element gives an empty string, while a missing element
					// leaves the path null.
					if (sourceFilePathEl != null) SourceFilePath = sourceFilePathEl.Value;

					var sourceFileFormatEl = node.Element(XName.Get("sourceFormat"));
					// An empty or unknown format text stays All instead of throwing.
					if (sourceFileFormatEl != null && !String.IsNullOrEmpty(sourceFileFormatEl.Value))
						SourceFileFormat = sourceFileFormatEl.Value.ConvertTo<FileFormats>(FileFormats.All);

					var processedFilePathEl = node.Element(XName.Get("processedFile"));
					if (processedFilePathEl != null) ProcessedFilePath = processedFilePathEl.Value;

					var processedFileFormatEl = node.Element(XName.Get("processedFormat"));
					if (processedFileFormatEl != null && !String.IsNullOrEmpty(processedFileFormatEl.Value))
						ProcessedFileFormat = processedFileFormatEl.Value.ConvertTo<FileFormats>(FileFormats.All);

					var operationsEl = node.Element(XName.Get("operations"));
					if (operationsEl != null)
					{
						// Only direct children named operation are taken, and each one is passed
						// to the operation constructor with the same version as this node.
						foreach (var operationEl in operationsEl.Elements(XName.Get("operation")))
						{
							Operations.Add(new EngineProcessFileOperatorResultXmlObject(operationEl, version));
						}
					}

					break;

				default:
					throw new InvalidArgumentException("version", String.Format("Unhandled XML version '{0}'.", version));
			}
		}

		/// <summary>
		/// Diese Methode überschreibt die basierende Klasse und schreibt somit auch die erweiterten XmlElemente raus.
		/// </summary>
		protected override XElement SaveToXmlNodeInternal(int version)
		{
			switch (version)
			{
				case 1:
					var commandEl = base.SaveToXmlNodeInternal(version);
					var rootEl = new XElement(XName.Get("result"),
						 new object[]
						{
							new XElement(XName.Get("sourceFile"), new XCData(SourceFilePath ?? "")),
							new XElement(XName.Get("sourceFormat"), SourceFileFormat.ToString()),
							new XElement(XName.Get("processedFile"), new XCData(ProcessedFilePath ?? "")),
							new XElement(XName.Get("processedFormat"), ProcessedFileFormat.ToString()),
							commandEl
						});
					// The operations element is always written, even when the list is empty, and
					// it goes after the base element; loading also accepts a result that has no
					// operations element.
					var operationsEl = new XElement(XName.Get("operations"));
					foreach (var operationResult in Operations)
					{
						operationsEl.Add(operationResult.SaveToXmlNode(version));
					}
					rootEl.Add(operationsEl);

					return rootEl;

				default:
					throw new InvalidArgumentException("version", String.Format("Unhandled XML version '{0}'.", version));
			}
		}
	}
}

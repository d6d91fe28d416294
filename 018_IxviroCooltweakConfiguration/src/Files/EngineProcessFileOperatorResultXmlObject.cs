/*
 * Holds the result of a single file operation and converts it between an OperationResult and a
 * version 1 "operation" XML element. The result covers its duration, execution state, error text
 * and operation type. The OperationResult constructor copies these values directly. The XElement
 * constructor instead passes the node and version on to the base constructor. Loading checks the
 * element name, reads the base values and then the type, and saving writes the type first,
 * followed by the base element.
 */
using System;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration.Files
{
	[Serializable]
	public class EngineProcessFileOperatorResultXmlObject : BaseEngineProcessResultXmlObject
	{
		public OperationTypes OperationType { get; set; }

		public EngineProcessFileOperatorResultXmlObject(OperationResult operationResult)
		{
			// Both the result and its Parameters must be non-null, because OperationType is read
			// from Parameters at the end of this constructor.
			if (operationResult == null) throw new InvalidArgumentException("operationResult", "Argument is null.");
			if (operationResult.Parameters == null) throw new InvalidArgumentException("operationResult.Parameters", "Value is null.");

			Duration = operationResult.Duration;
			ExecutionState = operationResult.ExecutionState;
			ErrorMessage = operationResult.Error.GetBaseExceptionMessage();
			OperationType = operationResult.Parameters.OperationType;
		}

		public EngineProcessFileOperatorResultXmlObject(XElement node, int version)
			: base(node, version)
		{ }

		protected override void LoadFromXmlNodeInternal(XElement node, int version)
		{
			// OperationType is reset to None before anything is parsed, so a missing or empty type
			// element never keeps a value from an earlier load.
			OperationType = OperationTypes.None;

			switch (version)
			{
				case 1:
					if (node.Name != "operation")
						throw new InvalidArgumentException("node", String.Format("Unexpected XML node '{0}'.", node.Name));

					base.LoadFromXmlNodeInternal(node, version);

					var operationTypeValueEl = node.Element(XName.Get("type"));
					if (operationTypeValueEl != null && !String.IsNullOrEmpty(operationTypeValueEl.Value))
					{
						OperationType = operationTypeValueEl.Value.ConvertTo<OperationTypes>(OperationTypes.None);
					}

					break;

				default:
					throw new InvalidArgumentException("version", String.Format("Unhandled XML version '{0}'.", version));
			}
		}

		protected override XElement SaveToXmlNodeInternal(int version)
		{
			switch (version)
			{
				case 1:
					var baseEl = base.SaveToXmlNodeInternal(version);
					// The type is written as the enum name, and the element built by the base
					// class is nested as the second child of operation.
					return new XElement(XName.Get("operation"),
						new object[]
							{
								new XElement(XName.Get("type"), OperationType.ToString()),
								baseEl
							}
						);

				default:
					throw new InvalidArgumentException("version", String.Format("Unhandled XML version '{0}'.", version));
			}
		}
	}
}

/*
 * Reads and writes an engine process result (execution state, duration and error message) in the
 * version 1 XML format, for subclasses to build on. Loading looks for a "DurationMs" child of the
 * given node and takes the state and duration from its attributes and the message from its text.
 * Saving returns that "DurationMs" element itself, with the message wrapped in CDATA. Any version
 * other than 1 throws an InvalidArgumentException in both directions.
 */
using System;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Exceptions;
using System.Globalization;

namespace Ixviro.Cooltweak.Configuration.Files
{
    public abstract class BaseEngineProcessResultXmlObject : BaseXmlObject
    {
        public ExecutionStates ExecutionState { get; set; }
        public TimeSpan Duration { get; set; }
        public string ErrorMessage { get; set; }

        protected BaseEngineProcessResultXmlObject() { }

        protected BaseEngineProcessResultXmlObject(XElement node, int version)
            : base(node, version)
        { }

        protected override void LoadFromXmlNodeInternal(XElement node, int version)
        {
            // Reset every field first, so a missing element or attribute leaves Zero, null and
            // Undefined rather than values from an earlier load on the same object.
            this.Duration = TimeSpan.Zero;
            this.ErrorMessage = null;
            this.ExecutionState = ExecutionStates.Undefined;

            XElement xDurationMs;
            XAttribute
                xLastExecutionState,
                xExecutionDurationMs;

            switch (version)
            {
                case 1:
                    xDurationMs = node.Element(XName.Get("DurationMs"));
                    // Both attributes are looked up only when the element exists, so a node
                    // without "DurationMs" keeps the defaults set above.
                    xLastExecutionState = xDurationMs == null ? null : xDurationMs.Attribute(XName.Get("LastExecutionState"));
                    xExecutionDurationMs = xDurationMs == null ? null : xDurationMs.Attribute(XName.Get("ExecutionDurationMs"));

                    // Undefined is passed to ConvertTo as the fallback value; an empty attribute
                    // skips conversion entirely.
                    if (xLastExecutionState != null && !string.IsNullOrEmpty(xLastExecutionState.Value)) this.ExecutionState = xLastExecutionState.Value.ConvertTo<ExecutionStates>(ExecutionStates.Undefined);
                    // Parsed with the invariant culture to match the save format: "1500.5" becomes
                    // 1.5005 seconds. Text that is not a number makes Double.Parse throw.
                    if (xExecutionDurationMs != null && !string.IsNullOrEmpty(xExecutionDurationMs.Value)) this.Duration = TimeSpan.FromMilliseconds(Double.Parse(xExecutionDurationMs.Value, CultureInfo.InvariantCulture));
                    // The element's text holds the CDATA written on save, so a null message saved
                    // as "" loads back as "", not null.
                    if (xDurationMs != null) this.ErrorMessage = xDurationMs.Value;
                    break;

                default:
                    throw new InvalidArgumentException("version", string.Format("The version was not provided on entry: {0}", version));
            }
        }

        protected override XElement SaveToXmlNodeInternal(int version)
        {
            switch (version)
            {
                case 1:
                    // The duration is written as invariant TotalMilliseconds, so 1.5 seconds is
                    // stored as "1500".
                    return new XElement(XName.Get("DurationMs"),
                        new XAttribute(XName.Get("LastExecutionState"), this.ExecutionState.ToString()),
                        new XAttribute(XName.Get("ExecutionDurationMs"), this.Duration.TotalMilliseconds.ToString(CultureInfo.InvariantCulture)),
                        new XCData(this.ErrorMessage ?? ""));

                default:
                    throw new InvalidArgumentException("version", string.Format("The parameter was not valid on entry: {0}", version));
            }
        }
    }
}

/*
 * Converts the outcome of an engine run to and from XML: a run-level execution state, a duration
 * and an error text, plus one entry per command result. One constructor copies these from an
 * ActionResult and wraps each command in an EngineProcessFileResultXmlObject; the other passes an
 * XDocument to the base constructor. Loading resets every value, checks the root name and a
 * positive integer Version, then reads the version-1 layout. Saving writes that same layout only
 * when Version is 1, so the element and attribute names on both sides must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using Ixviro.Core;
using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Configuration.Files
{
    [Serializable]
    public class EngineProcessResultsXmlDocumentObject : BaseXmlDocumentObject
    {
        /// <summary>
        /// Gets or sets the state of the execution.
        /// </summary>
        /// <value>The state of the execution.</value>
        public ExecutionStates ExecutionState { get; set; }

        /// <summary>
        /// Gets or sets the duration of the execution.
        /// </summary>
        /// <value>The duration of the execution.</value>
        public TimeSpan Duration { get; set; }

        /// <summary>
        /// Gets or sets the error message if there was an error (there wasn't an exception but the execution has failed for another reason).
        /// </summary>
        /// <value>The error message.</value>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// The list is created once and never replaced: Results has no setter, so the constructor
        /// and the loader fill this same instance in place, and the loader clears it first.
        /// </summary>
        private readonly IList<EngineProcessFileResultXmlObject> results = new List<EngineProcessFileResultXmlObject>();
        /// <summary>
        /// Gets the results.
        /// </summary>
        /// <value>The results.</value>
        public IList<EngineProcessFileResultXmlObject> Results
        {
            get { return results; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EngineProcessResultsXmlDocumentObject"/> class.
        /// </summary>
        /// <param name="actionResult">The result of the engine action.</param>
        public EngineProcessResultsXmlDocumentObject(ActionResult actionResult)
        {
            // Fails fast on a null ActionResult, before any of its members are read.
            if (actionResult == null)
            {
                throw new InvalidArgumentException("actionResult"
                                                   , "No action result was. Cannot create EngineProcessResultsXmlDocument.");
            }

            // The error text is taken from the action's Error through GetBaseExceptionMessage;
            // state and duration are copied unchanged.
            ErrorMessage = actionResult.Error.GetBaseExceptionMessage();
            ExecutionState = actionResult.ExecutionState;
            Duration = actionResult.Duration;

            // A null or empty command list leaves Results empty; otherwise one entry is added per
            // command, in the order the commands are listed.
            if (actionResult.Commands != null && actionResult.Commands.Count > 0)
            {
                foreach (var commandResult in actionResult.Commands)
                {
                    Results.Add(new EngineProcessFileResultXmlObject(commandResult));
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EngineProcessResultsXmlDocumentObject"/> class.
        /// </summary>
        /// <param name="document">The document.</param>
        public EngineProcessResultsXmlDocumentObject(XDocument document)
            : base(document)
        {
        }

        /// <summary>
        /// Loads from XML document internal.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <exception cref="InvalidFileFormatException"/>
        protected override void LoadFromXmlDocumentInternal(XDocument document)
        {
            // Version
            Version = 1;

            // Resets every value before parsing so that a reload never keeps data from an earlier
            // load; anything missing from the XML keeps these defaults, for example no Duration
            // attribute gives TimeSpan.Zero.
            Duration = TimeSpan.Zero;
            ErrorMessage = null;
            ExecutionState = ExecutionStates.Undefined;
            Results.Clear();

            var rootElement = document.Root;
            // The root element must be named exactly EngineProcessResults, with no namespace, or
            // the load stops here.
            if (rootElement.Name != XName.Get("EngineProcessResults"))
            {
                throw new InvalidFileFormatException("This file is not a ValidationResults file"
                                                     , string.Format("The root element was: {0}"
                                                                     , document.Root.Name));
            }

            // The Version attribute must parse as an integer of at least 1: a missing attribute,
            // "abc", "0" or "-2" all throw, while "1" passes.
            int specificationDefinitionVersion = -1;
            XAttribute versionAttribute = rootElement.Attribute(XName.Get("Version"));
            if (versionAttribute == null
                || !Int32.TryParse(versionAttribute.Value, out specificationDefinitionVersion)
                || specificationDefinitionVersion < 1)
            {
                throw new InvalidFileFormatException("This file is not in the correct format",
                                                     "The Specification#Version value is in an invalid format.");
            }

            Version = specificationDefinitionVersion;

            // Only layout 1 is read; a value such as "2" passes the check above but reaches the
            // default branch and throws.
            switch (Version)
            {
                case 1:
                {
                    var resultsNode = rootElement.Element(XName.Get("Results"));
                    if (resultsNode != null)
                    {
                        // A missing or empty State attribute leaves the state at Undefined;
                        // otherwise the text is converted by ConvertTo, with Undefined given as
                        // the fallback argument.
                        var executionStateAttribute = resultsNode.Attribute(XName.Get("State"));
                        if (executionStateAttribute != null && !string.IsNullOrEmpty(executionStateAttribute.Value))
                        {
                            ExecutionState = executionStateAttribute.Value.ConvertTo(ExecutionStates.Undefined);
                        }

                        var durationAttribute = resultsNode.Attribute(XName.Get("Duration"));
                        if (durationAttribute != null && !string.IsNullOrEmpty(durationAttribute.Value))
                        {
                            // Duration is stored as milliseconds in invariant culture, so "1500.5"
                            // becomes 1.5005 seconds; text that is not a number makes Double.Parse
                            // throw.
                            Duration = TimeSpan.FromMilliseconds(Double.Parse(durationAttribute.Value, CultureInfo.InvariantCulture));
                        }

                        // The error text is the element's text content, which saving writes as
                        // CDATA; an empty CDATA section reads back as an empty string, not null.
                        ErrorMessage = resultsNode.Value;
                    }

                    var resultNodes = rootElement.Element(XName.Get("CommandResults"));
                    if (resultNodes != null)
                    {
                        // Only child elements named "result" are read, and each is given the
                        // document version so it parses its own layout to match.
                        foreach (var resultNode in resultNodes.Elements(XName.Get("result")))
                        {
                            Results.Add(new EngineProcessFileResultXmlObject(resultNode, Version));
                        }
                    }
                }
                break;

                default:
                    throw new InvalidFileFormatException("This file is not in the correct format"
                                                         , string.Format("Document version: {0} is not supported."
                                                                         , Version));
            }
        }

        /// <summary>
        /// Saves to XML document internal.
        /// </summary>
        /// <returns>The document.</returns>
        /// <exception cref="InvalidArgumentException"/>
        protected override XDocument SaveToXmlDocumentInternal()
        {
            // Saving supports only layout 1; any other Version value falls through to the
            // exception below.
            if (Version == 1)
            {
                XElement rootNode = new XElement(XName.Get("EngineProcessResults")
                                                 , new XAttribute(XName.Get("Version"), Version.ToString())
                                                 , new XElement(XName.Get("Results")
                                                                , new XAttribute(XName.Get("State"), ExecutionState.ToString())
                                                                , new XAttribute(XName.Get("Duration"), Duration.TotalMilliseconds.ToString(CultureInfo.InvariantCulture))
                                                                , new XCData(ErrorMessage ?? "")));


                // The CommandResults element is always written, even when there are no results;
                // the loader accepts it either missing or empty.
                var commandResultsNode = new XElement(XName.Get("CommandResults"));
                foreach (var engineProcessResult in Results)
                {
                    commandResultsNode.Add(engineProcessResult.SaveToXmlNode(Version));
                }

                rootNode.Add(commandResultsNode);

                // The document is given an XML declaration of version 1.0, UTF-8 encoding and
                // standalone yes.
                return new XDocument(new XDeclaration("1.0", "UTF-8", "yes"), rootNode);
            }

            throw new InvalidArgumentException("Cannot save XMLDocument since the PackageObject#Version property is out-of-range."
                                               , string.Format("Was: {0}", Version));
        }
    }
}

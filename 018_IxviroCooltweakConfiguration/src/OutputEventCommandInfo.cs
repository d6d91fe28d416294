/*
 * Holds the settings for a script command tied to an output event, loads and saves them as version
 * 1 XML, and supplies helpers for macro markup in command argument lines. Both the parameterless
 * constructor and the XML loader start from the same defaults, so any value that is missing from
 * the XML keeps its default. GetFormattedPathes joins paths using the configured prefix, suffix
 * and separator. The static helpers use ArgumentLinePatterns to turn macros into markup, to find
 * macros in text and to rewrite alias keywords into each macro's first keyword.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml.Linq;
using Ixviro.Core.Exceptions;
using Ixviro.Core;
using System.Text.RegularExpressions;

namespace Ixviro.Cooltweak.Configuration
{
  [Serializable]
  public class OutputEventCommandInfo:SettingsInfo
  {
    /// <summary>
    /// Each macro maps to its keywords. Entry 0 is the canonical keyword that GetPatternMarkup,
    /// GetNormalizedPattern and m_LoadDefaults emit, and ContainsPattern checks every entry.
    /// MacroPatterns.None has no entry, so looking it up here throws KeyNotFoundException.
    /// </summary>
    public static readonly IDictionary<MacroPatterns, IList<string>> ArgumentLinePatterns =
      new Dictionary<MacroPatterns, IList<string>>
      {
        { MacroPatterns.FilePathes, new List<string> { "FilePathes" } },
        { MacroPatterns.FileDirectoryPathes, new List<string> { "FileDirectoryPathes" } },
        { MacroPatterns.FileCount, new List<string> { "FileCount" } },
        { MacroPatterns.FileDirectoryCount, new List<string> { "FileDirectoryCount" } },
        { MacroPatterns.ParamPathPrefix, new List<string> { "ParamPathPrefix" } },
        { MacroPatterns.ParamPathSuffix, new List<string> { "ParamPathSuffix" } },
        { MacroPatterns.ParamPathSeparator, new List<string> { "ParamPathSeparator" } },
        { MacroPatterns.ParamPathDelimiter, new List<string> { "ParamPathDelimiter" } },
        { MacroPatterns.EngineLabel, new List<string> { "EngineLabel" } },
        { MacroPatterns.EngineVersion, new List<string> { "EngineVersion" } }
      };

    public static readonly IList<MacroPatterns> PathDelimiterSensitiveMacros =
      new List<MacroPatterns>
      {
        MacroPatterns.FilePathes,
        MacroPatterns.FileDirectoryPathes
      };

    public OutputEvents OutputEvent { get; set; }

    public Boolean IsEnabled { get; set; }

    public ScriptCommandOperationInfo Command { get; set; }

    public String FilePathPrefix { get; set; }

    public String FilePathSuffix { get; set; }

    public String FilePathSeparator { get; set; }

    public OutputEventCommandInfo()
    {
      this.m_LoadDefaults();
    }

    public OutputEventCommandInfo(XElement node, Int32 version)
      : base(node, version)
    {
    }

    protected override void LoadFromXmlNodeInternal(
      XElement node,
      Int32 version)
    {
      // Resetting first means that an absent attribute or child node falls back to its default,
      // because each GetNodeValue call gets the current default as its fallback.
      this.m_LoadDefaults();
      switch (version)
      {
        case 1:
          this.OutputEvent = node.GetAttributeValue(
            "eventType",
            OutputEvents.AfterProcessing);
          this.IsEnabled = node.GetAttributeValue(
            "enabled",
            false);
          this.FilePathPrefix = node.GetNodeValue<String>("FilePathPrefix", this.FilePathPrefix);
          this.FilePathSuffix = node.GetNodeValue<String>("FilePathSuffix", this.FilePathSuffix);
          this.FilePathSeparator = node.GetNodeValue<String>("FilePathSeparator", this.FilePathSeparator);

          XName commandName = "Command";
          XElement commandNode = node.Element(commandName);

          if(commandNode!=null)
          {
            // Only the first child of Command is read as the operation, and any later children are
            // ignored. The 'as' cast sets Command to null if the loaded operation is not a
            // ScriptCommandOperationInfo, which replaces the default command.
            XElement operationNode = commandNode.Elements().FirstOrDefault();

            if (operationNode != null)
            {
              this.Command = OperationInfo.LoadOperationFromXmlNode(
                operationNode,
                version) as ScriptCommandOperationInfo;
            }
          }
          break;

        // Every version other than 1 is rejected.
        default:
          throw new InvalidArgumentException(
            "version",
            string.Format(
            Properties.Resources.UnsupportedVersion,
            version));
      }
    }

    protected override XElement SaveToXmlNodeInternal(Int32 version)
    {
      if (version == 1)
      {
        XName commandName = "Command";
        XElement commandNode = new XElement(commandName);

        // A null Command is saved as an empty Command element. When that is loaded again, the
        // element has no child, so the default command is kept.
        if (this.Command != null)
        {
          commandNode.Add(this.Command.SaveToXmlNode(version));
        }

        XName eventTypeName = "eventType";
        XName enabledName = "enabled";

        // The enabled flag is written in lower case ("true" or "false"). Null strings are saved as
        // empty CDATA, so the three path nodes are always present.
        return new XElement(
          "OC",
          new XAttribute(eventTypeName, this.OutputEvent.ToString()),
          new XAttribute(enabledName, this.IsEnabled.ToString().ToLowerInvariant()),
          new XElement("FilePathPrefix", new XCData(this.FilePathPrefix ?? "")),
          new XElement("FilePathSuffix", new XCData(this.FilePathSuffix ?? "")),
          new XElement("FilePathSeparator", new XCData(this.FilePathSeparator ?? "")),
          commandNode);
      }
      else
      {
        throw new InvalidArgumentException(
            "version",
            string.Format(
            Properties.Resources.UnsupportedVersion,
            version));
      }
    }

    /// <summary>
    /// With the defaults (quote prefix, quote suffix, comma separator), ["a", "b"] becomes "a" and
    /// "b" each wrapped in quotes and joined by a comma, giving "a","b". A null list returns null
    /// and an empty list returns "". A null prefix or suffix adds nothing, because string
    /// concatenation treats null as empty.
    /// </summary>
    public String GetFormattedPathes(IList<String> pathes)
    {
      if (pathes == null)
      {
        return null;
      }

      if (pathes.Count == 0)
      {
        return "";
      }

      String fileFormat = this.FilePathSeparator ?? "";

      return String.Join(
        fileFormat,
        pathes.Select(p => this.FilePathPrefix + p + this.FilePathSuffix));
    }

    #region Static methods

    private void m_LoadDefaults()
    {
      // The default argument line is just the FilePathes macro markup, so a new command gets the
      // file paths unless it is configured otherwise.
      String filePathesPattern = ScriptCommandOperationInfo.GetKeywordMarkup(
        (OutputEventCommandInfo.ArgumentLinePatterns[MacroPatterns.FilePathes].First()));

      this.Command = new ScriptCommandOperationInfo
      {
        ArgumentLine = filePathesPattern
      };

      this.OutputEvent = OutputEvents.AfterProcessing;
      this.FilePathPrefix = "\"";
      this.FilePathSuffix = "\"";
      this.FilePathSeparator = ",";
      this.IsEnabled = false;
    }

    /// <summary>
    /// Only keywords from index 1 onward are replaced, each with the markup of its macro's index 0
    /// keyword. A null or empty pattern is returned unchanged.
    /// </summary>
    public static String GetNormalizedPattern(String pattern)
    {
      if (String.IsNullOrEmpty(pattern))
      {
        return pattern;
      }

      String normalizedPattern = pattern;

      foreach (var argumentLinePattern in OutputEventCommandInfo.ArgumentLinePatterns)
      {
        for (int i = 1; i < argumentLinePattern.Value.Count; i++)
        {
          // Percent-encoded comma and colon in the markup become regex-escaped literal characters,
          // so the markup can be used as a regex pattern.
          String oldValue = OutputEventCommandInfo.GetKeywordMarkup(
            argumentLinePattern.Value[i])
            .Replace("%2C", "\\,")
            .Replace("%3A", "\\:");
          
          String newValue = OutputEventCommandInfo.GetKeywordMarkup(
            argumentLinePattern.Value[0]);

          // Matching ignores case, so differently cased alias markup is also rewritten to the
          // canonical form.
          normalizedPattern = Regex.Replace(
            normalizedPattern,
            oldValue,
            newValue,
            RegexOptions.IgnoreCase);
        }
      }

      return normalizedPattern;
    }

    /// <summary>
    /// The keyword is inserted into the markup template from the resource string
    /// CommandPatternMarkup.
    /// </summary>
    public static String GetKeywordMarkup(String keyword)
    {
      return string.Format(
        Properties.Resources.CommandPatternMarkup,
        keyword);
    }

    public static String GetPatternMarkup(MacroPatterns pattern)
    {
      IList<string> markupKeywords = OutputEventCommandInfo.ArgumentLinePatterns[pattern];
      return OutputEventCommandInfo.GetKeywordMarkup(markupKeywords.First());
    }

    /// <summary>
    /// This is a case-insensitive substring search: the text and each keyword's markup are
    /// lower-cased before Contains is called. Empty text or MacroPatterns.None returns false before
    /// the dictionary is read. The markup comes from ScriptCommandOperationInfo.GetKeywordMarkup,
    /// not from this class's GetKeywordMarkup.
    /// </summary>
    public static Boolean ContainsPattern(String text, MacroPatterns pattern)
    {
      if (!String.IsNullOrEmpty(text))
      {
        if (pattern != MacroPatterns.None)
        {
          text = text.ToLowerInvariant();
          IList<String> argumentLinePatterns = OutputEventCommandInfo.ArgumentLinePatterns[pattern];

          foreach (String argumentLinePattern in argumentLinePatterns)
          {
            String patternMacro = ScriptCommandOperationInfo
              .GetKeywordMarkup(argumentLinePattern)
              .ToLowerInvariant();

            if (text.Contains(patternMacro))
            {
              return true;
            }
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Macros are returned in enum declaration order, at most once each. Empty text gives an empty
    /// list, never null.
    /// </summary>
    public static IList<MacroPatterns> ExtractPatterns(String text)
    {
      IList<MacroPatterns> patterns = new List<MacroPatterns>();

      if (String.IsNullOrEmpty(text))
      {
        return patterns;
      }

      foreach (MacroPatterns pattern in Enum.GetValues(typeof(MacroPatterns)))
      {
        if (pattern != MacroPatterns.None)
        {
          if (ContainsPattern(text, pattern))
          {
            patterns.Add(pattern);
          }
        }
      }

      return patterns;
    }

    #endregion

    #region Sub types

    public enum OutputEvents
    {
      BeforeProcessing,
      AfterProcessing
    }

		public enum MacroPatterns
		{
			None,
			FilePathes,
			FileDirectoryPathes,
			FileCount,
			FileDirectoryCount,
			ParamPathPrefix,
			ParamPathSuffix,
			ParamPathSeparator,
			ParamPathDelimiter,
			EngineLabel,
			EngineVersion
		}

    #endregion

	}
}

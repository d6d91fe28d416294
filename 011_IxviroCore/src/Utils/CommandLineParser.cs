/*
 * Turns dash- or slash-prefixed command-line arguments into a lookup read through the indexer. A
 * pending key takes the next plain argument as its value, or "Filled" when none follows; arguments
 * that throw are logged and skipped.
 */
using System;
using System.Collections.Specialized;
using System.Text.RegularExpressions;

namespace Ixviro.Core.Utils
{
	/// <summary>
	/// Command line argument parser. 
	/// </summary>
	public class CommandLineParser
	{
		/// <summary>
		/// Matches a dash or slash, a word name, '=', then either a quoted value or a run without
		/// spaces or quotes.
		/// </summary>
		private static readonly Regex regexArguments = new Regex(@"^[-/](?<name>\w+)=(""(?<value>([^""]*(""""?)?)+)""|(?<value>[^ ""]*))", RegexOptions.Compiled | RegexOptions.IgnoreCase);
		private static readonly Regex regexReplaceCode = new Regex(@"{(?<k>\w[\w\d]*)}", RegexOptions.Compiled | RegexOptions.IgnoreCase);
		/// <summary>
		/// StringDictionary stores keys lower-case, so lookups ignore case; the first value stored
		/// for a key wins.
		/// </summary>
		private readonly StringDictionary arguments = new StringDictionary();

		public string this[string key]
		{
			get
			{
				if(!string.IsNullOrEmpty(key))
					return arguments[key];
				return null;
			}
		}

		public CommandLineParser(string[] args)
		{
			if(args == null)
				return;
			arguments.Clear();
			string currKey = null;

			foreach (var arg in args)
			{
				try
				{
					var parts = regexArguments.Split(arg, 3);
					switch (parts.Length)
					{
						case 1: // argument ohne parameter:
							if (currKey != null)
							{
								if (!arguments.ContainsKey(currKey))
								{
									// Rewrites placeholders, so "{temp}\x" becomes "%temp%\x".
									parts[0] = regexReplaceCode.Replace(parts[0], "%${k}%");
									arguments.Add(currKey, parts[0]);
								}
								currKey = null;
							}
							break;
						case 2: // aktuelles parameterloses argument behandeln:
							if (currKey != null && !arguments.ContainsKey(currKey))
								arguments.Add(currKey, "Filled");
							currKey = parts[1];
							break;
						case 3: // mit parameter:
							if (currKey != null)
							{
								if (!arguments.ContainsKey(currKey))
									arguments.Add(currKey, "Filled");
							}
							currKey = parts[1];
							if (!arguments.ContainsKey(currKey))
							{
								parts[2] = regexReplaceCode.Replace(parts[2], "%${k}%");
								arguments.Add(currKey, parts[2]);
							}
							currKey = null;
							break;
					}
				}
				catch (Exception ex)
				{
					LogManager.LogError("Error parsing Commandline-Argument '" + arg + "'!", ex, "commandline");
				}
			}
			// A key still pending after the last argument is treated as a flag.
			if (currKey != null && !arguments.ContainsKey(currKey))
				arguments.Add(currKey, "Filled");
		}

	}
}

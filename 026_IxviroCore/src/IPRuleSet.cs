/*
 * Parses a semicolon-separated list of addresses and ranges into rules. An address is accepted
 * when any rule contains it, or always when there are no rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ixviro.Core
{
	using Exceptions;

	/// <summary>  
	/// Implements a set of IIPRules.
	/// </summary>
	[Serializable]
	public class IPRuleSet
	{
		public IPRuleSet()
		{
		}

		public IPRuleSet(string ipSet) : this()
		{
			Set(ipSet);
		}

		private IList<IIPRules> rules = new List<IIPRules>();

		public IList<IIPRules> Rules { get { return rules; } }

		public void Set(string ipSet)
		{
			if (string.IsNullOrEmpty(ipSet))
				return;

			// Entries are parsed into a separate list, so a bad entry throws before the current
			// rules change. Null or empty input leaves the rules as they are.
			var parsed = new List<IIPRules>();

			try
			{
				var ipCollection = ipSet.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

				foreach (var ip in ipCollection)
				{
					if (ip.Contains("-")) // IPRange
						parsed.Add(new IPRange(ip));
					else // IP
						parsed.Add(new IP(ip));
				}
			}
			catch (Exception ex)
			{
				throw new WrappedErrorException("2J3J8-YL2JR-7E24", "Invalid ipRange format, expected: x.x.x.x-x.x.x.x, xxx.xxx.xxx.xxx-xxx.xxx.xxx.xxx ==> Parameter: " + ipSet + "", ex);
			}

			this.rules.Clear();
			foreach (var rule in parsed)
				rules.Add(rule);
		}

		public bool IsValidIp(IP ip)
		{
			if (Rules == null || Rules.Count == 0)
				return true;

			foreach (var rule in Rules)
				if (rule.Contains(ip))
					return true;

			return false;
		}

		public override string ToString()
		{
			if (rules.Count <= 0)
				return string.Empty;

			var result = new StringBuilder();

			foreach (var rule in rules)
				result.AppendFormat("{0};", rule);

			return result.ToString();
		}
	}
}

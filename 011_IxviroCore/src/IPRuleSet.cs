/*
 * Keeps a list of address rules, made up of single IPs and IPRanges parsed from a
 * semicolon-separated string, and checks whether an address matches any of them. ToString writes
 * the rules back in the same form, each followed by a semicolon, and Set accepts that output
 * because empty entries are dropped.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Ixviro.Core.Exceptions;

namespace Ixviro.Core
{
    [Serializable]
    public class IPRuleSet
    {
        private IList<IIPRules> rules = new List<IIPRules>();

        public IList<IIPRules> Rules
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return rules; }
        }

        public IPRuleSet()
        {
        }

        public IPRuleSet(string ipSet)
        {
            Set(ipSet);
        }

        public void Set(string ipSet)
        {
            // A null or empty string leaves the current rules unchanged.
            if (String.IsNullOrEmpty(ipSet))
                return;

            var parsed = new List<IIPRules>();

            try
            {
                var items = ipSet.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries);

                int i = 0;

                foreach (var ipItem in items)
                {
                    var item = items[i++];

                    if (item.Contains(@"-"))
                        parsed.Add(new IPRange(item));
                    else
                        parsed.Add(new IP(item));
                }
            }
            catch (Exception ex)
            {
                throw new WrappedErrorException("format",
                                                String.Concat(ipSet, " is not valid ipset format."), ex);
            }

            // Rules are replaced only after every item has parsed, so a bad string throws and the
            // previous rules stay in place.
            rules.Clear();
            foreach (var rule in parsed)
                rules.Add(rule);
        }

        public bool IsValidIp(IP ip)
        {
            // With no rules, every address is allowed; otherwise the first rule that contains the
            // address decides.
            if ((Rules == null) || (Rules.Count == 0))
                return true;

            bool isValid = false;

            foreach (var rule in Rules)
            {
                if (rule.Contains(ip))
                {
                    isValid = true;
                    break;
                }
            }

            return isValid;
        }

        public override String ToString()
        {
            if (rules.Count <= 0)
                return string.Empty;

            var s = new StringBuilder();
            foreach (var rule in rules)
                s.AppendFormat("{0};", rule);

            return s.ToString();
        }
    }
}

/*
 * Splits a command line string into an application name and its argument list. ParseCommandLine
 * scans the string one character at a time, with double quotes grouping text that holds spaces,
 * then puts the first token in CommandLineInfo.Application and the rest in Arguments. Null, empty
 * or all-space input gives null.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Ixviro.Core.Utils
{
    public class CommandLineUtils
    {
        /// <summary>
        /// Example: app "a b" c gives Application "app" and Arguments ["a b", "c"].
        /// </summary>
        public static CommandLineInfo ParseCommandLine(string commandLine)
        {
            if (string.IsNullOrEmpty(commandLine))
                return null;

            var arguments = new List<string>();
            var inToken = false;

            var token = new StringBuilder();
            int i = 0;
            var data = commandLine;
            char currentChar = ' ';

            for (i = 0; i < commandLine.Length; i++)
            {
                currentChar = commandLine[i];
                // A quote toggles quoted mode; an opening quote does not flush text before it, so
                // ab"c d" yields the single token "abc d".
                if (currentChar == '"')
                {
                    if (inToken)
                    {
                        inToken = false;
                        // Empty quotes "" add no token.
                        if (token.Length > 0)
                        {
                            arguments.Add(token.ToString());
                        }
                        token.Clear();
                    }
                    else
                    {
                        inToken = true;
                    }
                }
                else
                {
                    // Only the space character separates tokens outside quotes; tabs stay part of
                    // a token.
                    if ((currentChar == 32) && (!inToken))
                    {
                        if (token.Length > 0)
                        {
                            arguments.Add(token.ToString());
                        }
                        token.Clear();
                    }
                    else
                    {
                        token.Append(currentChar);
                    }
                }
            }
            // Flushes the last token, including text after an unclosed quote.
            if (token.Length > 0)
            {
                arguments.Add(token.ToString());
            }
            // Reached when the input holds only spaces or empty quotes.
            if (arguments.Count == 0)
            {
                return null;
            }

            String application = arguments[0];
            arguments.RemoveAt(0);

            return new CommandLineInfo { Application = application, Arguments = arguments };
        }

        public class CommandLineInfo
        {
            private string _Application;
            public string Application
            {
                get { return _Application; }
                set { _Application = value; }
            }
            private readonly IList<string> _Arguments = new List<string>();
            public IList<string> Arguments
            {
                get { return _Arguments; }
                // Copies the given items into the existing list rather than keeping the caller's
                // list; null leaves it empty.
                set
                {
                    _Arguments.Clear();
                    if (value == null)
                        return;

                    foreach (var item in value)
                        _Arguments.Add(item);
                }
            }
        }

    }
}

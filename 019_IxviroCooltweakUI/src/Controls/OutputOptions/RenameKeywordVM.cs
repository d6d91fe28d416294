/*
 * Holds a rename pattern together with a single keyword, a list of keywords and a description, all
 * as plain get/set properties.
 */
using System.Collections.Generic;
using Ixviro.Cooltweak.Configuration;
using System.ComponentModel;
using Ixviro.Wpf;

namespace Ixviro.Cooltweak.UI.Controls.OutputOptions
{
    public class RenameKeywordVM
    {
        public RenameOutputRule.RenamePatterns Pattern
        {
            get;
            set;
        }
        public string Keyword
        {
            get;
            set;
        }
        /// <summary>
        /// This is stored separately from Keyword, so setting either leaves the other unchanged.
        /// </summary>
        public IList<string> Keywords
        {
            get;
            set;
        }
        public string Description
        {
            get;
            set;
        }
    }
}

/*
 * A metadata value whose parts live in SubValues by name or index. Formatting joins the sub-values
 * with CRLF in the dictionary's order, and gives "[no value]" when there are none.
 */
namespace Ixviro.Media.Metadata
{
    using System.Collections.Generic;

    public class MetadataItemDictionaryValue : MetadataItemValue
    {
        private readonly IDictionary<string, object> subValues = new Dictionary<string, object>();

        public IDictionary<string, object> SubValues
        {
            get { return this.subValues; }
        }

        protected override string FormatValue()
        {
            if (this.SubValues == null)
            {
                return "[no value]";
            }

            return this.SubValues.Count > 0 ? string.Join("\r\n", this.SubValues.Values) : "[no value]";
        }
    }
}

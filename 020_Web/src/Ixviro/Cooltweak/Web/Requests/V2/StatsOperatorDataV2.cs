/*
 * Describes one operator entry by its position, a numeric type code and a free-form data string.
 */
using System;
using System.Xml.Serialization;

namespace Ixviro.Cooltweak.Web.Requests.V2
{
    [Serializable]
    public class StatsOperatorDataV2
    {
        public uint OperatorPosition { get; set; }

        public uint OperatorType { get; set; }

        public string OperatorData { get; set; }
    }
}

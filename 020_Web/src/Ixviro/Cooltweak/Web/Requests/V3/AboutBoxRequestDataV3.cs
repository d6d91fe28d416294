/*
 * Holds an UpdateCheckData object, which stays null because nothing here creates it.
 */
using System;

namespace Ixviro.Cooltweak.Web.Requests.V3
{
    [Serializable]
    public class AboutBoxRequestDataV3
    {
        public UpdateCheckRequestDataV3 UpdateCheckData { get; set; }
    }
}

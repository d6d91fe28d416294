using System;

namespace Ixviro.Cooltweak.Web.Responses
{
    /// <summary>
    /// Contient les informations retournée du ping
    /// </summary>
    [Serializable]
    public class PingResponseData : ApiResponseData
    {
        /// <summary>
        /// Informations sur API
        /// </summary>
        public string ApiInfo { get; set; }
    }
}

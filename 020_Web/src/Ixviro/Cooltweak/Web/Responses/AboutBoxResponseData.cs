using System;
using System.Collections.Generic;

namespace Ixviro.Cooltweak.Web.Responses
{
    /// <summary>
    /// Données de réponse des informations sur l'A propos
    /// </summary>
    [Serializable]
    public class AboutBoxResponseData : ApiResponseData
    {
        /// <summary>
        /// Obtient s'il y a une mise à jour nécessaire
        /// </summary>
        public bool IsUpdateNeeded { get; set; }

        /// <summary>
        /// Obtient la liste des personnes à thanker
        /// </summary>
        public IDictionary<string, string> ThanksList { get; set; }

        /// <summary>
        /// Obtient la liste des personnes à thanker
        /// </summary>
        [Obsolete("Plus utilisé depuis la version 2.1.0")]
        public string Thanks { get; set; }
    }
}

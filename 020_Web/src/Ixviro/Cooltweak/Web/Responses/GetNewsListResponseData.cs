using System;
using System.Collections.Generic;

namespace Ixviro.Cooltweak.Web.Responses
{
    /// <summary>
    /// Données de la réponse à la demande la liste des news
    /// </summary>
    [Serializable]
    public class GetNewsListResponseData : ApiResponseData
    {
        /// <summary>
        /// Obtient la liste des news
        /// </summary>
        public IList<NewsData> NewsList { get; set; }

        /// <summary>
        /// Obtient la culture d'origine de la requête
        /// </summary>
        public string Culture { get; set; }

        /// <summary>
        /// Informations sur une news
        /// </summary>
        [Serializable]
        public class NewsData
        {
            /// <summary>
            /// Obtient l'identifiant de la news
            /// </summary>
            public long Id { get; set; }

            /// <summary>
            /// Obtient le contenu au format texte ou html
            /// </summary>
            public string Content { get; set; }

            /// <summary>
            /// Obtient la culture du contenu de la news
            /// </summary>
            public string ContentCulture { get; set; }

            /// <summary>
            /// Obtient le format du contenu de la news
            /// </summary>
            public int ContentType { get; set; }

            /// <summary>
            /// Obtient la date de la news
            /// </summary>
            public DateTime Date { get; set; }

            /// <summary>
            /// Obtient le type de la news
            /// </summary>
            public byte NewsType { get; set; }

            /// <summary>
            /// Obtient l'importance de la news
            /// </summary>
            public int Importance { get; set; }

            /// <summary>
            /// Obtient le titre de la news
            /// </summary>
            public string Title { get; set; }

            /// <summary>
            /// Obtient l'adresse de la newss
            /// </summary>
            public string Link { get; set; }

            /// <summary>
            /// Obtient l'adresse de l'image de résumé de la news
            /// </summary>
            public string CoverUrl { get; set; }

            /// <summary>
            /// Obtient le format de contenu de la news
            /// </summary>
            public Api.NewsContentTypes GetContentType()
            {
                // An undefined integer falls back to Text instead of producing an enum value with
                // no name. For example, 99 gives Text when 99 is not declared in NewsContentTypes.
                return Enum.IsDefined(typeof(Api.NewsContentTypes), this.ContentType) ? (Api.NewsContentTypes)this.ContentType : Api.NewsContentTypes.Text; 
            }

            /// <summary>
            /// Obtient le type de contenu de la news
            /// </summary>
            public Api.NewsTypes GetNewsType()
            {
                // Enum.IsDefined needs the value's type to match the enum's underlying type. A
                // byte passed in here throws unless NewsTypes is itself declared as byte. Unknown
                // values fall back to Message.
                return Enum.IsDefined(typeof(Api.NewsTypes), this.NewsType) ? (Api.NewsTypes)this.NewsType : Api.NewsTypes.Message;
            }

            /// <summary>
            /// Obtient la dangerosité de la news
            /// </summary>
            public Api.NewsImportances GetImportance()
            {
                // Unknown importance levels fall back to Normal, so a new level added on the
                // server shows as Normal on older clients.
                return Enum.IsDefined(typeof(Api.NewsImportances), this.Importance) ? (Api.NewsImportances)this.Importance : Api.NewsImportances.Normal;
            }
        }
    }
}

using System;

using Ixviro.Core.Exceptions;

namespace Ixviro.Cooltweak.Web.Responses
{
	#region ApiResponseException
	/// <summary>
	/// Exception propre à l'API Web
	/// </summary>
	public abstract class ApiResponseException : WrappedErrorException
	{
		#region ApiResponseErrorTypes
		/// <summary>
		/// Type d'erreur retourné par l'API
		/// </summary>
		public enum ApiResponseErrorTypes
		{
			/// <summary>
			/// Type d'erreur non défini
			/// </summary>
			Undefined = 0,

			/// <summary>
			/// Erreur provenant du réseau
			/// </summary>
			NetworkError = 1,

			/// <summary>
			/// Erreur HTTP provenant de la réponse du serveur
			/// </summary>
			InvalidHttpStatus = 2,

			/// <summary>
			/// La Réponse ne contient aucunes données
			/// </summary>
			EmptyResponseData = 3,

			/// <summary>
			/// Les données de la réponse sont invalides
			/// </summary>
			InvalidResponseDataCast = 4,

			/// <summary>
			/// Le type de réponse ne correspond pas à celui attendu
			/// </summary>
			InvalidSpecificDataCast = 5,

			/// <summary>
			/// Exception remontée par les serveurs Cooltweak
			/// </summary>
			ServerManagedError = 6,
		}
		#endregion

        #region Members
		/// <summary>
		/// Stored in a field with a private setter, so the error type can only be set through the
		/// constructor.
		/// </summary>
		private ApiResponseErrorTypes _errorType;
        private ApiResponse _response;
        #endregion

        #region Properties
        /// <summary>
        /// Type d'erreur renvoyé par l'API
        /// </summary>
        public ApiResponseErrorTypes ErrorType
        {
            get { return _errorType; }
            private set { _errorType = value; }
        }

        /// <summary>
        /// Réponse brute de l'API
        /// </summary>
        public ApiResponse Response
        {
            // Public setter, unlike ErrorType, so the raw response can be attached after the
            // exception has been constructed.
            get { return _response; }
            set { _response = value; }
        }

        /// <summary>
        /// Détermine si on peut faire un rapport d'erreur sur le type d'erreur
        /// </summary>
        public bool IsReportableErrorType
        {
            // Network, HTTP status, server-managed and undefined errors are excluded. That leaves
            // only empty data, invalid response cast and invalid specific cast as reportable. A
            // new enum value counts as reportable unless it is added to this list.
            get
            {
                return
                    this.ErrorType != ApiResponseErrorTypes.NetworkError &&
                    this.ErrorType != ApiResponseErrorTypes.InvalidHttpStatus &&
                    this.ErrorType != ApiResponseErrorTypes.ServerManagedError &&
                    this.ErrorType != ApiResponseErrorTypes.Undefined;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="code">Code d'erreur</param>
        /// <param name="errorType">Type d'erreur</param>
        /// <param name="ex">Exception interne</param>
        public ApiResponseException(string code, ApiResponseErrorTypes errorType, Exception ex) : base(code, ex == null ? null : ex.Message, ex)
		{
            // Set after the base constructor has run, which passes the inner exception's message,
            // or null when there is none.
            this.ErrorType = errorType;
		}
		#endregion
	}

    /// <summary>
    /// Exception propre à l'API Web
    /// </summary>
    /// <typeparam name="T">Type des données spécifiques à envoyer</typeparam>
	public class ApiResponseException<T> : ApiResponseException where T : class
	{
		#region Properties
        /// <summary>
        /// Données de requête spécifiques
        /// </summary>
        public T ResponseData { get; set; }
		#endregion

        #region Constructor
        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="code">Code d'erreur</param>
        /// <param name="errorType">Type d'erreur</param>
        /// <param name="ex">Exception interne</param>
        public ApiResponseException(string code, ApiResponseErrorTypes errorType, Exception ex) : base(code, errorType, ex)
		{
		}
		#endregion
    }
	#endregion
}

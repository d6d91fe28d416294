/*
 * Exception for provider web failures that carries an error code, a message and an ErrorTypes
 * category. GetErrorTypes classifies a caught exception into one of those categories.
 * GetDescription turns a category into a translated text looked up by key, so a caller can wrap an
 * exception and show a localized reason for it.
 */
using Ixviro.Cooltweak.Common;
namespace Ixviro.Cooltweak.UI.Services
{
    using System;
    using System.IO;
    using System.Net;
    using System.Security;
    using Ixviro.Cooltweak.Configuration;
    using Ixviro.Core.Exceptions;

    public class ProviderWebException : BaseException
    {
        #region enums

        public enum ErrorTypes
        {
            Undefined,
            Network,
            IO,
            BadRequest,
            BadResponse,
            Security,
            Timeout
        }
        #endregion

        #region public properties

        public ErrorTypes ErrorType { get; protected set; }
        #endregion

        #region codes

        /// <summary> A service called before the account is signed in. </summary>
        public const string BaseAppSecurityExceptionError = "BaseAppSecurityException";
        /// <summary> A call to the service's web interface that failed. </summary>
        public const string GenericApiError_Code = "GenericApiError";
        public const string GenericApiError_Message = "The service's web interface answered with an error.";
        #endregion

        #region constructors

        public ProviderWebException(String code, ErrorTypes type, String message) : base(code, message) { ErrorType = type; }

        public ProviderWebException(String code, ErrorTypes type, String message, Exception ex) : base(code, message, ex) { ErrorType = type; }
        #endregion

        /// <summary>
        /// WebException is checked first: a timeout status maps to Timeout and every other status
        /// maps to Network. IOException and its subclasses, such as FileNotFoundException, map to
        /// IO, and SecurityException maps to Security. Null and anything else give Undefined, and
        /// BadRequest and BadResponse are never returned here.
        /// </summary>
        public static ErrorTypes GetErrorTypes(Exception ex)
        {
            if (ex == null) return ErrorTypes.Undefined;

            var wex = ex as WebException;
            if (wex != null)
            {
                switch (wex.Status)
                {
                    case WebExceptionStatus.Timeout:
                        return ErrorTypes.Timeout;
                    default:
                        return ErrorTypes.Network;
                }
            }

            if (ex is IOException)
            {
                return ErrorTypes.IO;
            }

            if (ex is SecurityException)
            {
                return ErrorTypes.Security;
            }

            return ErrorTypes.Undefined;
        }

        public static string GetDescription(ErrorTypes type)
        {
            const string I18N_PREFIX = "ProviderWebException";
            // The key is the prefix, an underscore and the enum member's name; for example,
            // Timeout gives ProviderWebException_Timeout.
            return Translator.TryGetString(I18N_PREFIX + "_" + type);
        }
    }
}

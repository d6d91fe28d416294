/*
 * Shares its name with System.InvalidOperationException, but inside this namespace the name refers
 * to this type. The two-argument form records task ParametersCheck, and the domain and gravity
 * forms record CredentialsCheck, with gravity Error unless one is passed.
 */
namespace Ixviro.Core.Exceptions {
    using System;
    using Ixviro.Core.Enums;
    

    public class InvalidOperationException : BaseException {
        
        public InvalidOperationException(string code, string message)
                : 
                base(code, ErrorGravities.Error, TaskDescriptions.ParametersCheck, message) {
        }
        
        public InvalidOperationException(string code, string message, FunctionalDomains domain)
                : 
                base(code, ErrorGravities.Error, TaskDescriptions.CredentialsCheck, domain, message) {
        }
        
        public InvalidOperationException(string code, string message, ErrorGravities gravity)
                : 
                base(code, gravity, TaskDescriptions.CredentialsCheck, FunctionalDomains.None, message) {
        }
    }
}

/*
 * Exception for denied access, built on BaseException with gravity Error unless a gravity is
 * passed. The two-argument form records task ParametersCheck. The forms taking a domain or a
 * gravity record CredentialsCheck, and the gravity form leaves the domain None.
 */
namespace Ixviro.Core.Exceptions {
    using Ixviro.Core.Enums;
    

    public class AuthorizationException : BaseException {
        
        public AuthorizationException(string code, string message)
                : 
                base(code, ErrorGravities.Error, TaskDescriptions.ParametersCheck, message) {
        }
        
        public AuthorizationException(string code, string message, FunctionalDomains domain)
                : 
                base(code, ErrorGravities.Error, TaskDescriptions.CredentialsCheck, domain, message) {
        }
        
        public AuthorizationException(string code, string message, ErrorGravities gravity)
                : 
                base(code, gravity, TaskDescriptions.CredentialsCheck, FunctionalDomains.None, message) {
        }
    }
}

/*
 * Exception for rejected input. Every constructor records task ParametersCheck, gravity Error
 * unless one is passed and domain None unless one is passed.
 */
namespace Ixviro.Core.Exceptions {
    using Ixviro.Core.Enums;
    

    public class InvalidArgumentException : BaseException {
        
        public InvalidArgumentException(string code, string message)
                : 
                base(code, ErrorGravities.Error, TaskDescriptions.ParametersCheck, message) {
        }
        
        public InvalidArgumentException(string code, string message, FunctionalDomains domain)
                : 
                base(code, ErrorGravities.Error, TaskDescriptions.ParametersCheck, domain, message) {
        }
        
        public InvalidArgumentException(string code, string message, ErrorGravities gravity)
                : 
                base(code, gravity, TaskDescriptions.ParametersCheck, FunctionalDomains.None, message) {
        }
    }
}

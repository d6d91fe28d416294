/*
 * Exception for unreadable file content. Every constructor records task IOTask, gravity Error
 * unless one is passed and domain None unless one is passed.
 */
namespace Ixviro.Core.Exceptions {
    using Ixviro.Core.Enums;
    

    public class InvalidFileFormatException : BaseException {
        
        public InvalidFileFormatException(string code, string message)
                : 
                base(code, ErrorGravities.Error, TaskDescriptions.IOTask, message) {
        }
        
        public InvalidFileFormatException(string code, string message, FunctionalDomains domain)
                : 
                base(code, ErrorGravities.Error, TaskDescriptions.IOTask, domain, message) {
        }
        
        public InvalidFileFormatException(string code, string message, ErrorGravities gravity)
                : 
                base(code, gravity, TaskDescriptions.IOTask, FunctionalDomains.None, message) {
        }
    }
}

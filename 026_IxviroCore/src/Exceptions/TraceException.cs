/*
 * Exception with a caller-chosen gravity and message, recording no task and no functional domain.
 */
namespace Ixviro.Core.Exceptions {
    using Ixviro.Core.Enums;
    

    public class TraceException : BaseException {
        
        public TraceException(string code, ErrorGravities severity, string message)
                : 
                base(code, severity, TaskDescriptions.None, message) {
        }
    }
}

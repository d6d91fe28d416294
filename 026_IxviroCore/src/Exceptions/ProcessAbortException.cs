/*
 * Exception carrying only a code and message; gravity, task and domain stay None.
 */
namespace Ixviro.Core.Exceptions {
    using Ixviro.Core.Enums;


    public class ProcessAbortException : BaseException {
        
        public ProcessAbortException(string code, string message) : 
                base(code, message) {
        }
    }
}

/*
 * Exception type that only forwards a code and message to BaseException.
 */
namespace Ixviro.Core.Exceptions
{
    public class ProcessAbortException : BaseException
    {
        public ProcessAbortException(string code, string message)
            : base(code, message)
        {
        }
    }
}

/*
 * Exception that forwards its code, severity and message to BaseException, with the task fixed to
 * TaskDescriptions.None.
 */
using Ixviro.Core.Enums;

namespace Ixviro.Core.Exceptions
{
    public class TraceException : BaseException
    {
        public TraceException(string code, ErrorGravities severity, string message)
            : base(code, severity, TaskDescriptions.None, message)
        {
        }
    }
}

/*
 * Wraps another exception as a BaseException and uses the inner exception's message when no
 * message is given. The three-argument constructor, which the shorter overloads chain to, copies
 * gravity, task and domain from an inner BaseException. It takes the inner error code only when no
 * code was given, and any other non-null inner exception gets Error gravity.
 */
using System;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;

namespace Ixviro.Core.Exceptions
{
    public class WrappedErrorException : BaseException
    {
        public WrappedErrorException(string code, string message, Exception ex, TaskDescriptions task) : base(code, string.IsNullOrEmpty(message) ? ex == null ? null : ex.Message : message, ex)
        {
            this.task = task;
        }

        public WrappedErrorException(string code, string message, Exception ex) : base(code, string.IsNullOrEmpty(message) ? ex == null ? null : ex.Message : message, ex)
        {
            if (ex != null)
            {
                if (ex is BaseException)
                {
                    BaseException exc = (BaseException)ex;

                    // Example: new WrappedErrorException(ex) passes a null code, so the inner
                    // exception's ErrorCode is kept.
                    if (string.IsNullOrEmpty(code))
                    {
                        this.errorCode = exc.ErrorCode;
                    }

                    this.Gravity = exc.Gravity;
                    this.Task = exc.Task;
                    this.Domain = exc.Domain;
                }
                else
                {
                    this.Gravity = ErrorGravities.Error;
                }
            }
        }

        /// <summary>
        /// Unlike the three-argument form, the task and domain overloads copy nothing from the
        /// inner exception.
        /// </summary>
        public WrappedErrorException(string code, string message, Exception ex, FunctionalDomains domain) : base(code, string.IsNullOrEmpty(message) ? ex == null ? null : ex.Message : message, ex)
        {
            this.domain = domain;
        }

        public WrappedErrorException(string code, Exception ex, FunctionalDomains domain) : base(code, ex == null ? null : ex.Message, ex)
        {
            this.errorCode = code;
            this.domain = domain;
        }

        public WrappedErrorException(string code, Exception ex) : this(code, null, ex)
        {
        }

        public WrappedErrorException(Exception ex, string message) : this(null, message, ex)
        {
        }

        public WrappedErrorException(Exception ex) : this(null, null, ex)
        {
        }
    }
}

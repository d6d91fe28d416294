/*
 * Wraps another exception in a BaseException and uses the inner exception's message when no
 * message is given. One constructor also takes the code, gravity, task and domain from a wrapped
 * BaseException.
 */
using System;

namespace Ixviro.Core.Exceptions
{
	using Enums;

	public class WrappedErrorException : BaseException
	{
		public WrappedErrorException(string code, string message, Exception ex, TaskDescriptions task) : base(code, string.IsNullOrEmpty(message) ? (ex == null ? null : ex.Message) : message, ex)
		{
			this.task = task;
		}

		/// <summary>
		/// When the inner exception is a BaseException, an empty code falls back to its ErrorCode,
		/// and its gravity, task and domain are copied. Any other inner exception gets Error
		/// gravity, and a null one leaves the defaults.
		/// </summary>
		public WrappedErrorException(string code, string message, Exception ex) : base(code, string.IsNullOrEmpty(message) ? (ex == null ? null : ex.Message) : message, ex)
		{
			if (ex == null)
				return;

			if (ex is BaseException)
			{
				var be = (BaseException)ex;

				if (string.IsNullOrEmpty(code))
					errorCode = be.ErrorCode;

				Gravity = be.Gravity;
				Task = be.Task;
				Domain = be.Domain;

			}
			else Gravity = ErrorGravities.Error;
		}

		public WrappedErrorException(string code, string message, Exception ex, FunctionalDomains domain) : base(code, string.IsNullOrEmpty(message) ? (ex == null ? null : ex.Message) : message, ex)
		{
			this.domain = domain;
		}

		public WrappedErrorException(string code, Exception ex, FunctionalDomains domain) : base(code, ex == null ? null : ex.Message, ex)
		{
			errorCode = code;
			this.domain = domain;
		}

		public WrappedErrorException(string code, Exception ex) : this(code, null, ex) { }

		public WrappedErrorException(Exception ex, string message) : this(null, message, ex) { }

		public WrappedErrorException(Exception ex) : this(null, null, ex) { }
	}
}

using System;

namespace Ixviro.Core.Utils
{
	/// <summary>
	/// EventArgs with generic value
	/// </summary>
	public class EventArgs<T> : EventArgs
	{
		public T Value { get; set; }

		public EventArgs(T value)
		{
			this.Value = value;
		}

		/// <summary>
		/// Leaves Value at default(T), e.g. null for reference types.
		/// </summary>
		public EventArgs() { }
	}
}

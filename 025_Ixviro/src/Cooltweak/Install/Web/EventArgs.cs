/*
 * Event argument carrying one typed value, settable or passed at construction.
 */
using System;

namespace Ixviro.Cooltweak.Install.Web
{
	public class EventArgs<T>:EventArgs
	{
		public T Value { get; set; }

		public EventArgs(T value)
		{
			Value = value;
		}
		public EventArgs()
		{
		}
	}
}

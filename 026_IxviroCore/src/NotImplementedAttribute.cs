/*
 * A marker attribute with no data that may be placed several times on one method.
 */
using System;

namespace Ixviro.Core
{
	[AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = true)]
	public sealed class NotImplementedAttribute : Attribute
	{
		#region - Constructors -

		public NotImplementedAttribute()
		{
		}

		#endregion
	}
}

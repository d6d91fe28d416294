/*
 * Lists all values of enum type T in Enum.GetValues order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixviro.Core.IIS
{
	public static class Enums
	{
		public static IEnumerable<T> Get<T>()
		{
			return Enum.GetValues(typeof(T)).Cast<T>();
		}
	}
}

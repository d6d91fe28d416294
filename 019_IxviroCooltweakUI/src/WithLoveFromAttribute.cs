/*
 * Internal attribute taking one string argument, which its constructor discards without storing.
 */
using System;

internal class WithLoveFromAttribute : Attribute
{
	public WithLoveFromAttribute(string value)
	{ }
}

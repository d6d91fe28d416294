/*
 * Declares an attribute whose constructor accepts a name but never stores it.
 */
using System;

class WithLoveFromAttribute:Attribute
{
	public WithLoveFromAttribute(String name)
	{
	}
}

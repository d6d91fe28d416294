/*
 * Attribute whose constructor takes a string and keeps nothing.
 */
using System;

class WithLoveFromAttribute : Attribute
{
    public WithLoveFromAttribute(string value)
    {
    }
}

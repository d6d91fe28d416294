/*
 * Declares an internal attribute whose constructor takes a names string.
 */
using System;

internal class WithLoveFromAttribute : Attribute
{
    public WithLoveFromAttribute(string names){ }
}

/*
 * Attribute whose constructor discards its string argument and stores nothing.
 */
using System;

internal class WithLoveFromAttribute : Attribute
{
    public WithLoveFromAttribute(string dest) { }
}

/*
 * Attribute usable on any target; its constructor ignores the given name.
 */
using System;
using System.Linq;

[AttributeUsage(AttributeTargets.All)]
class WithLoveFromAttribute : Attribute
{
    public WithLoveFromAttribute(String name)
    {
    }
}

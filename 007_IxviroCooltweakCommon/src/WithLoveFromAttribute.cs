using System;

/// <summary>
/// The With Love From attribute.
/// </summary>
internal class WithLoveFromAttribute : Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="WithLoveFromAttribute"/> class.
    /// </summary>
    /// 
    /// <param name="a">
    /// The a.
    /// </param>
    public WithLoveFromAttribute(string a)
    {
    }
}

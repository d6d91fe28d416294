namespace Ixviro.Core
{
    /// <summary>
    /// One rule of an IPRuleSet: a single address or a range.
    /// </summary>
    public interface IIPRules
    {
        bool Contains(IP ip);
    }
}

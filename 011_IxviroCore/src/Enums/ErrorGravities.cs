namespace Ixviro.Core.Enums
{
    /// <summary>
    /// How serious an error is, from none to blocking. The callers of the different versions
    /// name the levels differently; each name they use stands here, ordered by weight.
    /// </summary>
    public enum ErrorGravities
    {
        None = 0,
        Info,
        Low,
        Normal,
        Moderate,
        Warning,
        Important,
        High,
        Error,
        IndependentTransaction,
        Severe,
        Critical,
        CriticalError,
        Fatal,
        Blocking,
    }
}

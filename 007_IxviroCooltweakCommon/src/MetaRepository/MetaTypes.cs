/*
 * Names seven metadata kinds numbered implicitly in order, Title 0 through People 6.
 */
namespace Ixviro.Cooltweak.Common.MetaRepository
{
    /// <summary>
    ///     Common meta types.
    /// </summary>
    public enum MetaTypes
    {
        Title,
        Authors,
        Keywords,
        Description,
        Subject,
        Copyright,
        People
    }
}

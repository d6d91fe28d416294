/*
 * Names nine metadata fields as enum values numbered implicitly from zero, DateTaken 0 through
 * GpsLocation 8.
 */
namespace Ixviro.Cooltweak.Common
{
    /// <summary>
    ///     Common meta fields.
    /// </summary>
    public enum CommonMetaFields
    {
        DateTaken,
        Title,
        Authors,
        Keywords,
        Rating,
        Description,
        Subject,
        Copyright,
        GpsLocation
    }
}

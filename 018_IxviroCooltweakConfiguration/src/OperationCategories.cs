namespace Ixviro.Cooltweak.Configuration
{
    /// <summary>
    /// Describes a list of operation categories.
    /// </summary>
    public enum OperationCategories
    {
        /// <summary>
        /// The general category.
        /// </summary>
        General = 0,

        /// <summary>
        /// Image tools category.
        /// </summary>
        ImageTools
    }
}

namespace Ixviro.Cooltweak.Localization
{
    /// <summary>
    /// Read-only view of a single translation; ContributorId points into the package's Contributors
    /// dictionary.
    /// </summary>
    public interface ILocalizedValue
    {
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        string Value { get; }
        /// <summary>
        /// Gets the contributor id.
        /// </summary>
        /// <value>The contributor id.</value>
        long ContributorId { get; }
        /// <summary>
        /// Gets a value indicating whether this instance is empty.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is empty; otherwise, <c>false</c>.
        /// </value>
        bool IsEmpty { get; }
        /// <summary>
        /// Gets a value indicating whether this instance is validated.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is validated; otherwise, <c>false</c>.
        /// </value>
        bool IsValidated { get; }
    }
}

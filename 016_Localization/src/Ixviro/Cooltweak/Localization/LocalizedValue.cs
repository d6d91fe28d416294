namespace Ixviro.Cooltweak.Localization
{
    /// <summary>
    /// One translated text with its translator. All members are fixed at construction, so changing
    /// a translation means replacing the entry in the package's Values dictionary.
    /// </summary>
    public class LocalizedValue : ILocalizedValue
    {
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        public string Value { get; private set; }
        /// <summary>
        /// Gets the contributor id.
        /// </summary>
        /// <value>The contributor id.</value>
        public long ContributorId { get; private set; }
        /// <summary>
        /// Gets a value indicating whether this instance is validated.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is validated; otherwise, <c>false</c>.
        /// </value>
        public bool IsValidated { get; private set; }
        /// <summary>
        /// Gets a value indicating whether this instance is empty.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is empty; otherwise, <c>false</c>.
        /// </value>
        public bool IsEmpty { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizedValue"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="contributorId">The contributor id.</param>
        /// <param name="isEmpty">if set to <c>true</c> [is empty].</param>
        /// <param name="isValidated">if set to <c>true</c> [is validated].</param>
        public LocalizedValue(string value, long contributorId, bool isEmpty, bool isValidated)
        {
            // Value is stored as given; IsEmpty is passed in separately and is not derived from
            // it, so an empty string with IsEmpty false is possible.
            Value = value;
            // Refers to a key in the owning package's Contributors dictionary; nothing here checks
            // that the key exists.
            ContributorId = contributorId;
            IsEmpty = isEmpty;
            IsValidated = isValidated;
        }
    }
}

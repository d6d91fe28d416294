namespace Ixviro.Cooltweak.Localization
{
    /// <summary>
    /// A translator's details as exposed by a package. Id and Label are read-only through this
    /// interface; the other members can be set by any holder.
    /// </summary>
    public interface IContributor
    {
        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>The id.</value>
        long Id { get; }
        /// <summary>
        /// Gets the label.
        /// </summary>
        /// <value>The label.</value>
        string Label { get; }
        /// <summary>
        /// Gets or sets the first name.
        /// </summary>
        /// <value>The first name.</value>
        string FirstName { get; set; }
        /// <summary>
        /// Gets or sets the last name.
        /// </summary>
        /// <value>The last name.</value>
        string LastName { get; set; }
        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>The URL.</value>
        string Url { get; set; }
        /// <summary>
        /// Gets or sets the profile image URL.
        /// </summary>
        /// <value>The profile image URL.</value>
        string ProfileImageUrl { get; set; }
        /// <summary>
        /// Gets or sets the translation string count.
        /// </summary>
        /// <value>The translation string count.</value>
        int TranslationStringCount { get; set; }
        /// <summary>
        /// Gets or sets the translation string percent.
        /// </summary>
        /// <value>The translation string percent.</value>
        int TranslationStringPercent { get; set; }
    }
}

namespace Ixviro.Cooltweak.Localization
{
    /// <summary>
    /// A translator known to a package. Id and Label are fixed at construction; the name, links and
    /// string statistics are settable so they can be filled in after creation. Nothing here ties
    /// the count or percent to a package's values, and the percent is not range checked.
    /// </summary>
    public class Contributor : IContributor
    {
        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>The id.</value>
        public long Id { get; private set; }

        /// <summary>
        /// Gets the label.
        /// </summary>
        /// <value>The label.</value>
        public string Label { get; private set; }

        /// <summary>
        /// Gets or sets the first name.
        /// </summary>
        /// <value>The first name.</value>
        public string FirstName { get; set; }
        /// <summary>
        /// Gets or sets the last name.
        /// </summary>
        /// <value>The last name.</value>
        public string LastName { get; set; }
        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>The URL.</value>
        public string Url { get; set; }
        /// <summary>
        /// Gets or sets the profile image URL.
        /// </summary>
        /// <value>The profile image URL.</value>
        public string ProfileImageUrl { get; set; }
        /// <summary>
        /// Gets or sets the translation string count.
        /// </summary>
        /// <value>The translation string count.</value>
        public int TranslationStringCount { get; set; }
        /// <summary>
        /// Gets or sets the translation string percent.
        /// </summary>
        /// <value>The translation string percent.</value>
        public int TranslationStringPercent { get; set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="Contributor"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="label">The label.</param>
        public Contributor(long id, string label)
        {
            // Id is the key used in a package's Contributors dictionary and in each value's
            // ContributorId.
            Id = id;
            Label = label;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;

namespace Ixviro.Cooltweak.Localization
{
    /// <summary>
    /// A translation package for one culture. Id, culture, label and version are fixed at
    /// construction, while the value and contributor maps are created once and filled in place by
    /// callers.
    /// </summary>
    public class LocalizedPackage : ILocalizedPackage
    {
        /// <summary>
        /// Keyed by text key; the dictionary rejects a duplicate key on Add but the indexer
        /// overwrites it silently.
        /// </summary>
        private readonly IDictionary<string, ILocalizedValue> _values = new Dictionary<string, ILocalizedValue>();
        /// <summary>
        /// Keyed by contributor id, matching LocalizedValue.ContributorId.
        /// </summary>
        private readonly IDictionary<long, IContributor> _contributors = new Dictionary<long, IContributor>();

        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>The id.</value>
        public string Id { get; private set; }
        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>The version.</value>
        public string Version { get; private set; }
        /// <summary>
        /// Gets or sets the date creation.
        /// </summary>
        /// <value>The date creation.</value>
        public DateTime DateCreation { get; set; }
        /// <summary>
        /// Gets the culture.
        /// </summary>
        /// <value>The culture.</value>
        public CultureInfo Culture { get; private set; }
        /// <summary>
        /// Gets the culture label.
        /// </summary>
        /// <value>The culture label.</value>
        public string CultureLabel { get; private set; }
        /// <summary>
        /// Gets or sets the flag path.
        /// </summary>
        /// <value>The flag path.</value>
        public string FlagPath { get; set; }
        /// <summary>
        /// Gets or sets the completion percent.
        /// </summary>
        /// <value>The completion percent.</value>
        public int CompletionPercent { get; set; }
        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <value>The values.</value>
        public IDictionary<string, ILocalizedValue> Values
        {
            // Hands out the live dictionary, not a copy, so callers add entries through this
            // property.
            get { return _values; }
        }
        /// <summary>
        /// Gets the contributors.
        /// </summary>
        /// <value>The contributors.</value>
        public IDictionary<long, IContributor> Contributors
        {
            get { return _contributors; }
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="LocalizedPackage"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="culture">The culture.</param>
        /// <param name="cultureLabel">The culture label.</param>
        /// <param name="version">The version.</param>
        public LocalizedPackage(string id, CultureInfo culture, string cultureLabel, string version)
        {
            Id = id;
            Culture = culture;
            CultureLabel = cultureLabel;
            Version = version;
            // Stamped in UTC at construction; a loader may overwrite it through the public setter
            // with the package's own date.
            DateCreation = DateTime.UtcNow;
        }
    }
}

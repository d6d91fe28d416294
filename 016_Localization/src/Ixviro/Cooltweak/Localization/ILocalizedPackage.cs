using System;
using System.Collections.Generic;
using System.Globalization;

namespace Ixviro.Cooltweak.Localization
{  
    /// <summary>
    /// Read-only view of a translation package. The dictionaries are still mutable, and FlagPath,
    /// DateCreation and CompletionPercent are settable on the concrete class.
    /// </summary>
    public interface ILocalizedPackage
    {
        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>The id.</value>
        string Id { get; }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>The version.</value>
        string Version { get; }

        /// <summary>
        /// Gets the date creation.
        /// </summary>
        /// <value>The date creation.</value>
        DateTime DateCreation { get;  }

        /// <summary>
        /// Gets the culture.
        /// </summary>
        /// <value>The culture.</value>
        CultureInfo Culture { get; }
        /// <summary>
        /// Gets the culture label.
        /// </summary>
        /// <value>The culture label.</value>
        string CultureLabel { get; }
        /// <summary>
        /// Gets the flag path.
        /// </summary>
        /// <value>The flag path.</value>
        string FlagPath { get; }
        /// <summary>
        /// Gets the completion percent.
        /// </summary>
        /// <value>The completion percent.</value>
        int CompletionPercent { get;  }

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <value>The values.</value>
        IDictionary<string, ILocalizedValue> Values { get; }

        /// <summary>
        /// Gets the contributors.
        /// </summary>
        /// <value>The contributors.</value>
        IDictionary<long, IContributor> Contributors { get; }
    }
}

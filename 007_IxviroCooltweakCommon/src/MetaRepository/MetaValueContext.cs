/*
 * Holds the inputs for one kind of metadata value: its fixed MetaTypes kind, a settable culture,
 * and lists of colours and GPS locations. Each list is created once, and callers fill it through
 * the property.
 */
using System.Collections.Generic;
using Ixviro.Media.Metadata.Gps;
using System.Windows.Media;
using Ixviro.Core;

namespace Ixviro.Cooltweak.Common.MetaRepository
{
    public class MetaValueContext
    {
        public MetaTypes MetaType { get; private set; }

        public string Culture { get; set; }

        /// <summary>
        /// The list is created here and never replaced, so the property always returns the same
        /// instance.
        /// </summary>
        private readonly IList<Color> colors = new List<Color>();
        public IList<Color> Colors { get { return this.colors; } }

        private readonly IList<GeoLocation> locations = new List<GeoLocation>();
        public IList<GeoLocation> Locations { get { return this.locations; } }


        // -----------
        public MetaValueContext(MetaTypes metaType)
        {
            MetaType = metaType;
        }
    }
}

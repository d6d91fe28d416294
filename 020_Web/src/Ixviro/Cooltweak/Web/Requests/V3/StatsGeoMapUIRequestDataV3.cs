using System;
using System.Linq;

namespace Ixviro.Cooltweak.Web.Requests.V3
{
    /// <summary>
    /// Usage of the map dialog; the counters are signed and start at zero, and the flags record
    /// only whether something happened at least once.
    /// </summary>
    [Serializable]
    public class StatsGeoMapUIRequestDataV3
    {
        /// <summary>
        /// True if the dialog is opened
        /// </summary>
        public bool IsOpen { get; set; }

        /// <summary>
        /// How many times a search for coordinates was launched
        /// </summary>
        public int SearchCount { get; set; }

        /// <summary>
        /// True if command was launched from the favorites
        /// </summary>
        public bool IsFavoriteSelected { get; set; }

        /// <summary>
        /// True if command was launched from an item
        /// </summary>
        public bool IsItemSelected { get; set; }

        /// <summary>
        /// How many times a favorite was added to location list
        /// </summary>
        public int FavoriteAddCount { get; set; }

        /// <summary>
        /// How many times a favorite is renamed
        /// </summary>
        public int FavoriteRenameCount { get; set; }

        /// <summary>
        /// How many times a favorite is removed
        /// </summary>
        public int FavoriteRemoveCount { get; set; }

        /// <summary>
        /// True if validation was done (using a location or an geo-location)
        /// </summary>
        public bool IsValidated { get; set; }

        /// <summary>
        /// True if right-click in the screen is used
        /// </summary>
        public bool IsRightClicked { get; set; }

        /// <summary>
        /// True if double-click in the screen is used
        /// </summary>
        public bool IsDoubleClicked { get; set; }

        /// <summary>
        /// How much map tiles are downloaded
        /// </summary>
        public int TileLoadCount { get; set; }

        /// <summary>
        /// True if zoom level is changed
        /// </summary>
        public bool IsZoomChanged { get; set; }

        /// <summary>
        /// True if coordinates are copied by context menu
        /// </summary>
        public bool IsLocationCopied { get; set; }
    }
}

// Stand-in for the maker's Ixviro.Web.Social.Nominatim library (not served by any registry): the
// search criteria and results that 019's map and metadata view models and 007's auto-completion
// read, named as the geocoder sends them.
using System.Collections.Generic;
using System.Linq;

namespace Ixviro.Web.Social.Nominatim
{
    public static class NominatimProxy
    {
        public class ApiSearchCriteria
        {
            public string Words { get; set; }
            public bool IsAddressDetailled { get; set; }
            public int MaxResultCount { get; set; }
        }

        public class ApiReverseSearchCriteria
        {
            public double Latitude { get; set; }
            public double Longitude { get; set; }
            /// <summary>0 (the world) to 18 (a building): how near a place must be to be found.</summary>
            public int Zoom { get; set; }
            public bool IsAddressDetailled { get; set; }
            public int MaxResultCount { get; set; }
        }

        public class ApiAddress
        {
            public string city { get; set; }
            public string town { get; set; }
            public string county { get; set; }
            public string state { get; set; }
            public string postcode { get; set; }
            public string country_code { get; set; }
        }

        public class ApiResult
        {
            public string display_name { get; set; }
            public double lat { get; set; }
            public double lon { get; set; }
            public ApiAddress address { get; set; }

            /// <summary>The parts of the display name, e.g. "A, B, C" gives A, B and C; null without a name.</summary>
            public IList<string> GetComponents()
            {
                if (string.IsNullOrEmpty(this.display_name)) return null;
                return this.display_name.Split(',').Select(c => c.Trim()).Where(c => c.Length > 0).ToList();
            }
        }

        /// <summary>What a search hands its callback.</summary>
        public class ApiSearchResult
        {
            public bool IsSuccess { get; set; }
            public IList<ApiResult> Data { get; set; }
        }
    }
}

/*
 * Converts metadata values between objects and strings according to MetaCommonDataTypes. Serialize
 * produces the stored form: dates as tick counts, keywords joined by the first delimiter, ratings
 * as numbers with "-1" for none, and GPS locations in the "d" format. SerializeToNativeValue
 * produces the format tied to one metadata definition, GetLabelFromValue produces display text,
 * and Deserialize turns stored strings back into DateTime?, string lists, ints or GeoLocation. All
 * four rely on ParseDate, ParseRating and ParseStringArray, which return null instead of throwing
 * on input they cannot read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixviro.Core.Exceptions;
using Ixviro.Media.Metadata.Gps;

namespace Ixviro.Media.Metadata
{
  public static class MetadataSerializer
  {
    /// <summary>
    /// Splitting accepts both characters, but joining uses only the first one, so the order of this
    /// list sets the stored separator.
    /// </summary>
    private static readonly IList<char> _arrayDelimiters = new List<char>{
      ',',
      ';'
    };

    public static IList<char> ArrayDelimiters
    {
      get
      {
        return _arrayDelimiters;
      }
    }
    /// <summary>
    /// Returns null for a null value or an unhandled data type. For example, keywords given as " a
    /// ; b,," are trimmed, empty entries are dropped, and the result is stored as "a,b".
    /// </summary>
    public static string Serialize( MetaCommonDataTypes dataType, object value ) 
    {
      DateTime? date = null;
      var       intDate = (long)0;
      GeoLocation location = null;
      IEnumerable<string> strings = null;

      string result = null;

      if ( value == null ) 
      {
        return null;
      }

      switch ( dataType ) {
        case MetaCommonDataTypes.DateTime:
          date = null;

          if ( value.GetType() == typeof( DateTime ) ) {
            date = ( DateTime )value;
          }
          else {
            // The value is not a DateTime here, so its text form goes through the same parser that
            // reads stored tick strings back.
            date = ParseDate( string.Concat( value ) );
          }

          intDate = ( date == null ) ? 0 : date.Value.Ticks;

          // A date that cannot be parsed gives null rather than "0", so no empty date is written.
          result = ( date == null ) ? null : intDate.ToString();

          break;

        case MetaCommonDataTypes.String:
          result = string.Concat( value );
          break;

        case MetaCommonDataTypes.Keywords:
          // A plain string does not match IEnumerable<string>, so delimited text falls through to
          // ParseStringArray.
          strings = value as IEnumerable<string> ?? ParseStringArray( string.Concat( value ) );

          var list = (strings == null) ? null : TryNormalizeStrings( strings ).ToList();
          result = (list == null) ? null : string.Join( ArrayDelimiters.First().ToString(), list );
          break;

        case MetaCommonDataTypes.Rating:
          int? rat = ParseRating( string.Concat( value ) );
          // An unreadable rating is stored as "-1". A parsed 0 is kept as "0".
          result = ( rat == null ) ? "-1" : ( (int)rat ).ToString();
          break;

        case MetaCommonDataTypes.GpsLocation:
          location = value as GeoLocation;

          if ( location == null ) {
            // Set reports success, so text that cannot be read as a location serializes to null.
            var parsedLocation = new GeoLocation();
            location = parsedLocation.Set( string.Concat( value ) ) ? parsedLocation : null;
          }

          result = ( location == null ) ? null : location.ToString( "d" );
          break;

      }
      return result;
    }

    /// <summary>
    /// Dates are written in the format that MetadataDefinitions gives for this definition's
    /// MetadataType, using the invariant culture. Date text that cannot be parsed is returned
    /// unchanged instead of being dropped.
    /// </summary>
    public static string SerializeToNativeValue( MetadataItemDefinition metaDefinition, MetaCommonDataTypes dataType, object value )
    {
      DateTime? date = null;

      if ( value == null ) 
      {
        return null;
      }

      switch ( dataType ) {
        case MetaCommonDataTypes.DateTime:
          date = null;

          if ( value.GetType() != typeof( DateTime ) ) 
          {
            date = ParseDate( string.Concat( value ) );
          }
          else 
          {
            date = ( DateTime )value;
          }

          return ( date == null )
                   ? string.Concat( value )
                   : ( ( (DateTime)date ).ToString( MetadataDefinitions.GetConceptualDataSerializationFormat( metaDefinition.MetadataType, MetaConceptualDataTypes.DateTime ),
                                                    CultureInfo.InvariantCulture ) );
        case MetaCommonDataTypes.String:
          return string.Concat( value );

        case MetaCommonDataTypes.Keywords:
          return Serialize( dataType, value );

        case MetaCommonDataTypes.Rating:
          int? value1 = ParseRating( string.Concat( value ) );
          // Unlike Serialize, any rating below 1, including 0, becomes "-1" here.
          return ( value1 == null || value1 < 1 ) ? "-1" : value1.Value.ToString();

        case MetaCommonDataTypes.GpsLocation:
          return Serialize( dataType, value );
      }
      return null;
    }

    /// <summary>
    /// Null or empty input comes back as it is, and values that cannot be parsed fall back to the
    /// raw text. The output is meant for display only, so dates use the current culture and a
    /// missing rating shows as "0".
    /// </summary>
    public static string GetLabelFromValue( MetaCommonDataTypes dataType, string value )
    {
      DateTime? date = null;

      if ( !string.IsNullOrEmpty( value ) ) 
      {
        switch ( dataType ) {
          case MetaCommonDataTypes.DateTime:
            date = ParseDate( value );
          
            return ( date == null ) ? value : date.Value.ToString();

          case MetaCommonDataTypes.String:
            return value;

          case MetaCommonDataTypes.Keywords:
            var array = ParseStringArray( value ) ?? new List<string>();

            return string.Join( Language.WordTags, array );

          case MetaCommonDataTypes.Rating:
            int? rat = ParseRating( value );
            return ( rat == null ) ? "0" : rat.Value.ToString();

          case MetaCommonDataTypes.GpsLocation:
            var geoLocation = new GeoLocation();
            return ( geoLocation.Set( value ) ) ? geoLocation.ToString( "s" ) : value;
        }
      }

      return value;
    }

    /// <summary>
    /// Reverses Serialize. A rating that cannot be read becomes a boxed 0, not null. An unknown
    /// data type throws here, while the other methods return null or the input.
    /// </summary>
    public static object Deserialize( MetaCommonDataTypes dataType, string value )
    {
      DateTime? date = null;
      GeoLocation location = null;
      object result = null;

      if ( string.IsNullOrEmpty( value ) ) 
      {
        return null;
      }

      switch ( dataType ) {
        case MetaCommonDataTypes.DateTime:
          date = ParseDate( value );
          result = date;
          break;

        case MetaCommonDataTypes.String:
          result = value;
          break;

        case MetaCommonDataTypes.Keywords:
          result = ParseStringArray( value );
          break;

        case MetaCommonDataTypes.Rating:
          int? rat = ParseRating( value );
          result = ( ( rat == null ) ? 0 : ( (int)rat ) );
          break;

        case MetaCommonDataTypes.GpsLocation:
          location = new GeoLocation();
          result = ( location.Set( value ) ? location : null );
          break;

        default:
          throw new InvalidArgumentException( "dataType", string.Format( Language.NotImplementedForArgument_I, dataType ) );
      }
      return result;
    }

    /// <summary>
    /// Try to parse a string into a date.
    /// </summary>
    /// <param name="date">Date in a string representation.</param>
    /// <returns>Returns an instance of the date or null.</returns>
    public static DateTime? ParseDate( string date )
    {
      DateTime testDate = DateTime.MinValue;
      long     value    = 0;

      if ( string.IsNullOrEmpty( date ) ) 
      {
        return null;
      }

      // A positive integer is read first as a tick count, the form Serialize writes. After that
      // the invariant-culture general parser is tried, and then the colon-separated "yyyy:MM:dd
      // HH:mm:ss" pattern.
      if ( long.TryParse( date, out value ) && value > 0 ) 
      {
        testDate = new DateTime( value ); // No specific DateTimeKind
      }
      else if ( DateTime.TryParse(date, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeLocal | DateTimeStyles.AllowTrailingWhite | 
                DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowInnerWhite, 
                out testDate ) ){}
      else if ( DateTime.TryParseExact(	date, "yyyy:MM:dd HH:mm:ss",
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeLocal | DateTimeStyles.AllowTrailingWhite | 
                DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowInnerWhite, 
                out testDate ) ){}

            

      // A failed TryParse leaves testDate at MinValue, so every failure ends up here as null. A
      // date that really is MinValue is also reported as null.
      return ( testDate == DateTime.MinValue ) ? (DateTime?)null : testDate;
    }

    /// <summary>
    /// Try to parse a string into a rating.
    /// </summary>
    /// <param name="rating">Raiting in a string representation.</param>
    /// <returns>Returns a value up to 5, with percentages mapped onto 1 to 5, or null if not specified or not a number.</returns>
    public static int? ParseRating( string rating ) 
    {
      int result;

      if ( string.IsNullOrEmpty( rating ) ) 
      {
        return null;
      }

      if ( !int.TryParse( rating, out result ) ) 
      {
        return null;
      }

      // Values above 5 are treated as percentages: 6–12 → 1, 13–37 → 2, 38–62 → 3, 63–87 → 4, and
      // 88 or more → 5. For example, 50 becomes 3. Values of 5 or less, including 0 and negatives
      // such as -1, pass through unchanged.
      if ( result > 5 ) 
      {
        if ( result <= 12 )
        {
          result = 1;
        } else if (result <= 37)
        {
          result = 2;
        }
        else if (result <= 62)
        {
          result = 3;
        }
        else if (result <= 87)
        {
          result = 4;
        }
        else
        {
          result = 5;
        }
      }

      return result;
    }

    /// <summary>
    /// Parse a serialized string array into an array of string.
    /// </summary> 
    /// <param name="array"> A string containing a serialized array. Example: "array1,array2" </param>
    /// <returns> Returns an IList of strings. </returns>
    public static IList<string> ParseStringArray( string array )
    {
      IList<string> result = null;
      if ( array == null ) 
      {
        return result;
      }

      result = new List<string>();

      // Null input gives null but empty input gives an empty list. For example, "a, ,b;c" splits
      // on both delimiters into ["a","b","c"].
      result = ( array == string.Empty ) 
        ? new List<string>() 
        : TryNormalizeStrings(
                array.Split( ArrayDelimiters.ToArray(), StringSplitOptions.RemoveEmptyEntries ) 
              ).ToList();
      return result;
    }

    #region Helper Methods

    /// <summary>
    /// The Where drops null, empty and whitespace-only entries before Select trims the rest, so
    /// Trim is never called on null. The result is materialized, so it is enumerated only once.
    /// </summary>
    private static IList<string> TryNormalizeStrings( IEnumerable<string> stringsToParse )
    {
      return stringsToParse
        .Where( s => !String.IsNullOrEmpty( (s ?? "").Trim() ) )
        .Select( s => s.Trim() )
        .ToList();
    }

    #endregion
  }
}

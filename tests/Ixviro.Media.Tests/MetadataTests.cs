using Ixviro.Media.Metadata;
using Ixviro.Media.Metadata.Gps;
using Xunit;

namespace Ixviro.Media.Tests
{
    public class MetadataTests
    {
        [Fact]
        public void ValuesParseAndSerializeByDataType()
        {
            var exif = new Ixviro.Media.Metadata.Exif.DateTime("2020:05:17 13:45:10");

            Assert.True(exif.IsValid);
            Assert.Equal("2020-05-17 13:45:10", exif.ToString());
            Assert.False(new Ixviro.Media.Metadata.Exif.DateTime("not a date").IsValid);
            Assert.Equal("a,b,c", MetadataSerializer.Serialize(MetaCommonDataTypes.Keywords, "a; b ;;c"));
            Assert.Equal("-1", MetadataSerializer.Serialize(MetaCommonDataTypes.Rating, "many"));
            Assert.Equal(3, MetadataSerializer.Deserialize(MetaCommonDataTypes.Rating, "3"));
        }

        [Fact]
        public void GpsCoordinatesParseAndFormat()
        {
            var location = new GeoLocation();

            Assert.True(location.Set("46°32.991' N 06°57.861' W"));
            var parts = location.ToString("longitudeLatitude").Split(',');
            Assert.Equal(46.54985, double.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture), 3);
            Assert.Equal(-6.96435, double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture), 3);
            Assert.False(new GeoLocation().Set("somewhere"));
        }
    }
}

using System.Linq;
using Ixviro.Core.Enums;
using Ixviro.Media.Metadata;
using Ixviro.Media.Metadata.Exif;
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
        public void IptcDateIsWrittenInTheGregorianCalendarWhateverTheCulture()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("th-TH");
            try
            {
                Assert.Equal("20150307", new Ixviro.Media.Metadata.Iptc.Date(new System.DateTime(2015, 3, 7)).ToString());
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void DefinitionTablesGiveEachFormatItsMarkupsAndQueries()
        {
            var jpeg = MetadataDefinitions.GetMetadataFromFormat(FileFormats.Jpeg);

            Assert.True(new[] { MetaMarkupTypes.Exif, MetaMarkupTypes.Gps, MetaMarkupTypes.Iptc, MetaMarkupTypes.XmpDublinCore, MetaMarkupTypes.MetadataPoliciesProperties }.All(jpeg.ContainsKey));
            Assert.False(jpeg.ContainsKey(MetaMarkupTypes.tEXt));
            var exposure = jpeg[MetaMarkupTypes.Exif][MetadataDefinitions.ExifProperties.ImageExposureTime];
            Assert.Equal("/app1/ifd/exif/{ushort=33434}", exposure.Query);
            Assert.Equal(typeof(URational), exposure.ObjectType);
            Assert.Equal(new[] { MetaMarkupTypes.tEXt, MetaMarkupTypes.MetadataPoliciesProperties }, MetadataDefinitions.GetMetaMarkupTypesFromFormat(FileFormats.Png));
            Assert.Empty(MetadataDefinitions.GetMetadataFromFormat(FileFormats.Pdf));
            Assert.Equal("/app1/ifd/{ushort=274}", MetadataDefinitions.GetPropertyDefinitions(MetaMarkupTypes.Exif, MetadataDefinitions.ExifProperties.Orientation).Single().Query);

            // The four position fields, the coordinates as three rationals.
            var gps = MetadataDefinitions.GetGpsPropertyDefinitions();
            Assert.Equal(4, gps.Count);
            Assert.Equal(typeof(Coordinate), gps.Single(d => d.CommonProperty == MetaCommonProperties.GpsLatitude).ObjectType);
            Assert.Equal("/app1/ifd/gps/{ushort=2}", gps.Single(d => d.CommonProperty == MetaCommonProperties.GpsLatitude).Query);
        }

        [Fact]
        public void CommonPropertiesFindTheirDefinitionsAndDataTypes()
        {
            Assert.Equal(new[] { "/app1/ifd/{ushort=40094}", "/app13/irb/8bimiptc/iptc/Keywords", "/xmp/dc:subject", "System.Keywords" },
                MetadataDefinitions.GetPropertyDefinitions(MetaCommonProperties.Keywords).Select(d => d.Query));
            // A policy is preferred, then Exif, then whatever maps the property.
            Assert.Equal("System.Keywords", MetadataDefinitions.GetMetadataDefinitionByPriority(MetaCommonProperties.Keywords).Single().Query);
            Assert.Equal("/app1/ifd/exif/{ushort=36867}", MetadataDefinitions.GetMetadataDefinitionByPriority(MetaCommonProperties.DateTaken).Single().Query);
            Assert.Equal(new[] { "/app13/irb/8bimiptc/iptc/Date Created", "/xmp/xmp:CreateDate", "/xmp/photoshop:DateCreated" },
                MetadataDefinitions.GetMetadataDefinitionByPriority(MetaCommonProperties.DateCreated).Select(d => d.Query));
            Assert.Null(MetadataDefinitions.GetMetadataDefinitionByPriority(MetaCommonProperties.ProductName));

            Assert.Equal(MetaCommonDataTypes.DateTime, MetadataDefinitions.GetMetaCommonDataTypes(MetaCommonProperties.DateTaken));
            Assert.Equal(MetaCommonDataTypes.Keywords, MetadataDefinitions.GetMetaCommonDataTypes(MetaCommonProperties.Keywords));
            Assert.Equal(MetaCommonDataTypes.String, MetadataDefinitions.GetMetaCommonDataTypes(MetaCommonProperties.Title));
        }

        [Fact]
        public void RemovingOneValueKeepsTheOtherValuesOfItsFamily()
        {
            var exif = MetadataDefinitions.GetMetadataFromFormat(FileFormats.Jpeg)[MetaMarkupTypes.Exif];
            var orientation = exif[MetadataDefinitions.ExifProperties.Orientation];
            var file = new UnknownFileMetaData("photo.jpg", FileFormats.Jpeg);
            file.SetMetadataValue(null, new MetadataItemValue { Definition = orientation, Value = (ushort)1 });
            file.SetMetadataValue(null, new MetadataItemValue { Definition = exif[MetadataDefinitions.ExifProperties.ImageExposureTime], Value = null });

            file.RemoveMetadata(true, orientation);

            Assert.Empty(file.GetMetadataValues(true, orientation));
            Assert.Single(file.GetMetadataValues(true, exif[MetadataDefinitions.ExifProperties.ImageExposureTime]));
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

            // Decimal degrees are stored once scaled, and a seconds pattern without marks is refused.
            Assert.True(location.Set("46.5497 N 6.9643 E"));
            Assert.Equal("46.5497,6.9643", location.ToString("longitudeLatitude"));
            Assert.False(new GeoLocation().Set("46.5 N′6.9 E"));
        }

        [Fact]
        public void GpsCoordinatesWithMixedFormsOrZeroDegreesKeepTheirPosition()
        {
            // Half a degree south, and a longitude of whole degrees beside a latitude with minutes.
            var latitude = new Coordinate(0, 30, 0) { IsNegative = true };
            var location = new GeoLocation(latitude, new Coordinate(6, 0, 0));
            var parts = location.ToString("longitudeLatitude").Split(',');

            Assert.Equal(-0.5, double.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture), 3);
            Assert.Equal(6, double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture), 3);
            Assert.StartsWith("-030+6", location.ToString("iso6709_2"));
        }

        [Fact]
        public void GpsLocationWrittenToTheTagsIsReadBackOnceTheCacheIsCleared()
        {
            var file = new UnknownFileMetaData("photo.jpg", FileFormats.Jpeg);
            file.SetGpsLocation(new GeoLocation(new Coordinate(46, 30, 0), new Coordinate(6, 0, 0)));
            // The reference letters are read through WPF's metadata types, which do not load here.
            foreach (var definition in MetadataDefinitions.GetGpsPropertyDefinitions().Where(d => d.ObjectType != typeof(Coordinate)))
                file.RemoveMetadata(true, definition);
            file.ClearCache();

            var parts = file.GetGpsLocation().ToString("longitudeLatitude").Split(',');
            Assert.Equal(46.5, double.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture), 3);
            Assert.Equal(6, double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture), 3);
        }
    }
}

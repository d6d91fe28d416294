/*
 * Exercises SQLiteMetaDataRepository against a SQLite file of its own. xUnit builds a new instance
 * per test, so every test starts from an empty database with the schema already created. The tests
 * cover localized labels for places, lookups of stored values by their contexts' places and
 * colours, and use counting when a value is added twice. Dispose closes the proxy first and only
 * then deletes the database file.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Media;
using Ixviro.Cooltweak.Common.MetaRepository;
using Ixviro.Database.SQLite;
using Ixviro.Media.Metadata.Gps;
using Xunit;

namespace Ixviro.Cooltweak.Common.Tests
{
    /// <summary>
    /// The metadata repository on a temporary database file; values are added as the editor adds
    /// them, with the colours and places of their contexts.
    /// </summary>
    public class MetaRepositoryTests : IDisposable
    {
        /// <summary>
        /// The Guid in "N" form (32 hex digits, no hyphens) gives each test instance its own file.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), "meta-" + Guid.NewGuid().ToString("N") + ".db");
        private readonly SQLiteProxy proxy;
        private readonly SQLiteMetaDataRepository repository;

        public MetaRepositoryTests()
        {
            SQLiteProxy.CreateDb(path);
            proxy = new SQLiteProxy(path);
            repository = new SQLiteMetaDataRepository(proxy, "session");
            repository.CreateDatabaseSchema();
        }

        public void Dispose()
        {
            proxy.Dispose();
            File.Delete(path);
        }

        [Fact]
        public void SchemaHoldsEveryTableAndLabelsAreFoundByItemAndText()
        {
            // The constructor has already built the schema, so this second call checks that
            // repeating it succeeds and leaves every table in place.
            repository.CreateDatabaseSchema();
            foreach (var table in new[] { "MetaValue", "MetaContext", "MetaContextItem", "MetaColor", "MetaLocation", "MetaLocalizedLabel" })
                Assert.True(proxy.IsExistingTable(table), table);

            var paris = repository.AddLocationEntry(Place(48.8566f, 2.3522f), "Paris", "Ile-de-France", "FR", "fr-FR");
            // GetCityId is static and takes only the name, so the expected id is computed without
            // the stored row.
            var cityId = SQLiteMetaDataRepository.GetCityId("Paris");

            Assert.Equal(cityId, paris.CityId);
            Assert.Equal("Paris", repository.GetLocalizedLabel(DbMetaLocalizedLabel.ItemTypes.City, cityId, "fr-FR").Label);
            // A label is only found for a culture it was stored under, so "de-DE" gives null.
            Assert.Null(repository.GetLocalizedLabel(DbMetaLocalizedLabel.ItemTypes.City, cityId, "de-DE"));
            // Without a culture, the lookup works from the label text and returns the item's id.
            Assert.Equal(cityId, repository.GetLocalizedLabel(DbMetaLocalizedLabel.ItemTypes.City, "Paris").ItemId);
            Assert.Equal("Ile-de-France", repository.GetLocalizedLabel(DbMetaLocalizedLabel.ItemTypes.Region, SQLiteMetaDataRepository.GetCountyId("Ile-de-France")).Label);

            // A second label for the same item and culture keeps the first one.
            Assert.Equal("Paris", repository.AddLocalizedLabel(DbMetaLocalizedLabel.ItemTypes.City, cityId, "fr-FR", "Lutece").Label);
            // Item id 0 matches no label and gives null.
            Assert.Null(repository.GetLocalizedLabel(DbMetaLocalizedLabel.ItemTypes.City, 0));
        }

        [Fact]
        public void ValuesAreFoundByThePlacesOfTheirContextsWithinTheRadius()
        {
            // Louvre and Eiffel lie about 0.043 degrees apart in longitude, which the radii below
            // either separate or cover.
            Value("Louvre", Place(48.8606f, 2.3376f), Colors.White);
            Value("Eiffel", Place(48.8584f, 2.2945f), Colors.Black);

            // A point within the default radius reuses the stored place.
            var stored = repository.GetLocationEntry(Place(48.8606f, 2.3376f));
            // The new point is 0.00002 away in each coordinate, so the stored place's Id comes
            // back instead of a new row.
            Assert.Equal(stored.Id, repository.AddLocationEntry(Place(48.86062f, 2.33762f)).Id);
            // These overloads take longitude first, then latitude, then a radius. An offset of
            // 0.0002 in both coordinates falls within 0.001 but not within 0.0001.
            Assert.Equal(stored.Id, repository.GetLocationEntry(2.3378f, 48.8608f, 0.001f).Id);
            Assert.Null(repository.GetLocationEntry(2.3378f, 48.8608f, 0.0001f));

            // The point is 0.0004 from the Louvre in each coordinate, inside 0.001, while the
            // Eiffel is about 0.0435 away in longitude.
            var near = repository.GetMetaValueEntriesByLocation(MetaTypes.Keywords, new[] { Place(48.8610f, 2.3380f) }, 0.001f, null, null, null);
            Assert.Equal(new[] { "Louvre" }, near.Select(v => v.Label));

            // From longitude 2.3200, the Louvre is 0.0176 away and the Eiffel 0.0255 away, so both
            // fall within 0.05.
            var both = repository.GetMetaValueEntriesByLocation(MetaTypes.Keywords, new[] { Place(48.8600f, 2.3200f) }, 0.05f, null, null, null);
            Assert.Equal(new[] { "Eiffel", "Louvre" }, both.Select(v => v.Label).OrderBy(l => l));
            Assert.Empty(repository.GetMetaValueEntriesByLocation(MetaTypes.Title, new[] { Place(48.8606f, 2.3376f) }, 0.001f, null, null, null));
            // Passing "Louvre" in the second-to-last list removes the only match that the same
            // search would otherwise find.
            Assert.Empty(repository.GetMetaValueEntriesByLocation(MetaTypes.Keywords, new[] { Place(48.8606f, 2.3376f) }, 0.001f, null, new[] { "Louvre" }, null));
            Assert.Equal(new[] { "Eiffel" }, repository.GetMetaValueEntriesByColor(MetaTypes.Keywords, new[] { Colors.Black }, null, null, null).Select(v => v.Label));

            // Error paths: nothing to search, an unsaved value, an unknown context.
            Assert.Null(repository.GetMetaValueEntriesByLocation(MetaTypes.Keywords, new GeoLocation[0], 0.001f, null, null, null));
            // The extra trailing 0 makes the search that found the Louvre above return null.
            Assert.Null(repository.GetMetaValueEntriesByLocation(MetaTypes.Keywords, new[] { Place(48.8606f, 2.3376f) }, 0.001f, null, null, null, 0));
            // Context ids 0 and 999 match no stored context, so both calls return null rather than
            // throwing.
            Assert.Null(repository.AddMetaContext(0));
            Assert.Null(repository.AddContextLocation(999, Place(1f, 1f)));
        }

        [Fact]
        public void AValueAddedAgainCountsOneUseAndReturnsTheStoredRow()
        {
            var context = new MetaValueContext(MetaTypes.Keywords) { Culture = "fr-FR" };
            Assert.Equal(1, repository.AddMetaValueEntry(context, "Louvre").UseCount);

            // Adding the same label with the same context returns the existing row with its count
            // raised, not a second row.
            var again = repository.AddMetaValueEntry(context, "Louvre");

            Assert.Equal(2, again.UseCount);
            // Reading the row back by Id shows the count of 2 was stored, not just set on the
            // returned object.
            Assert.Equal(2, repository.GetMetaValueEntry(again.Id).UseCount);
        }

        /// <summary>
        /// Gives the value a context with exactly one place and one colour, so it can be found by
        /// either.
        /// </summary>
        private void Value(string label, GeoLocation place, Color color)
        {
            var context = new MetaValueContext(MetaTypes.Keywords) { Culture = "fr-FR" };
            context.Locations.Add(place);
            context.Colors.Add(color);
            repository.AddMetaValueEntry(context, label);
        }

        private static GeoLocation Place(float latitude, float longitude)
        {
            return new GeoLocation(new GeoLocation.LongitudeLatitude(latitude, longitude));
        }
    }
}

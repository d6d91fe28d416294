/*
 * Maps one row of the MetaLocation SQLite table, holding a coordinate pair as floats plus optional
 * links to city, county and country records. Every constructor chains to the parameterless one,
 * which stamps DateCreated with the local time.
 */
using System;
using Ixviro.Database.SQLite;
using SQLite;
using Ixviro.Media.Metadata.Gps;

namespace Ixviro.Cooltweak.Common.MetaRepository
{
	[Table("MetaLocation")]
	[System.Diagnostics.DebuggerDisplay("Id:{Id}, Latitude:{Latitude}, Longitude:{Longitude}, CityId:{CityId}, CountyId:{CountyId}, CountryId:{CountryId}")]
	public class DbMetaLocation
	{
		[PrimaryKey]
		[AutoIncrement]
		public int Id { get; set; }

		[NotNull]
		public DateTime DateCreated { get; set; }

		[NotNull]
		public float Latitude { get; set; }

		[NotNull]
		public float Longitude { get; set; }

		public int CityId { get; set; }

		public int CountyId { get; set; }

		[Collation("NOCASE")]
		public string CountryId { get; set; }

		public DbMetaLocation()
		{
			this.DateCreated = DateTime.Now;
		}

		public DbMetaLocation(GeoLocation geoLoc) : this()
		{
			// A null geoLoc leaves Latitude and Longitude at 0.
			if (geoLoc != null)
			{
				GeoLocation.LongitudeLatitude loc = geoLoc.ToLongitudeLatitude();
				this.Latitude = loc.Latitude;
				this.Longitude = loc.Longitude;
			}
		}

		public DbMetaLocation(float latitude, float longitude) : this()
		{
			this.Latitude = latitude;
			this.Longitude = longitude;
		}
	}
}

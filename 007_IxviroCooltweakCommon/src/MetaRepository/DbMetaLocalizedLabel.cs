/*
 * Maps one row of the MetaLocalizedLabel SQLite table: a label text in one culture, attached to an
 * item identified by its numeric id together with its kind. Both constructors stamp DateCreated
 * with the local time.
 */
using System;
using Ixviro.Database.SQLite;
using SQLite;

namespace Ixviro.Cooltweak.Common.MetaRepository
{
	[Table("MetaLocalizedLabel")]
	[System.Diagnostics.DebuggerDisplay("Id:{Id}, ItemId:{ItemId}, ItemType:{ItemType}, Label:{Label}, Culture:{Culture}")]
	public class DbMetaLocalizedLabel
	{
		[PrimaryKey]
		[AutoIncrement]
		public int Id { get; set; }

		[NotNull]
		public DateTime DateCreated { get; set; }

		[NotNull]
		[Indexed]
		public int ItemId { get; set; }

		[NotNull]
		public ItemTypes ItemType { get; set; }

		/// <summary>
		/// NOCASE makes SQLite compare culture codes ignoring ASCII case, so "en-US" and "en-us"
		/// match.
		/// </summary>
		[NotNull]
		[Collation("NOCASE")]
		public string Culture { get; set; }

		[NotNull]
		[Collation("NOCASE")]
		public string Label { get; set; }

		public DbMetaLocalizedLabel()
		{
			this.DateCreated = DateTime.Now;
		}

		public DbMetaLocalizedLabel(ItemTypes itemType, int itemId, string culture, string label):this()
		{
			this.ItemType = itemType;
			this.ItemId = itemId;
			this.Culture = culture;
			this.Label = label;
		}

		public enum ItemTypes
		{
			None,
			Place,
			City,
			Region,
			Country,
			Continent
		}
	}
}

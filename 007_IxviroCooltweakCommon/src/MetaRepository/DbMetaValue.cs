/*
 * SQLite row for a labelled metadata value of one MetaType and culture, with label and culture
 * compared case-insensitively. It also records a creation time, a last-use time and a use count.
 */
using System;
using Ixviro.Database.SQLite;
using SQLite;
using System.Diagnostics;

namespace Ixviro.Cooltweak.Common.MetaRepository
{
	[Table("MetaValue")]
	[DebuggerDisplay("Id:{Id}, MetaType:{MetaType}, Label:{Label}, Culture:{Culture}")]
	public class DbMetaValue
	{
		[PrimaryKey, AutoIncrement, NotNull, Unique]
		public int Id { get; set; }

		[NotNull]
		public MetaTypes MetaType { get; set; }

		[NotNull, Collation("NOCASE")]
		public string Label { get; set; }
		
		[NotNull, Collation("NOCASE")]
		public string Culture { get; set; }
		
		[NotNull]
		public DateTime DateCreated { get; set; }

		[NotNull]
		public DateTime DateLastUse { get; set; }

		[NotNull]
		public int UseCount { get; set; }


		public DbMetaValue()
		{
			// Both dates come from separate DateTime.Now calls, so they can differ slightly.
			DateCreated = DateTime.Now;
			DateLastUse = DateTime.Now;
		}

		/// <summary>
		/// Label and culture are stored exactly as passed, with no trimming or check, and UseCount
		/// keeps its default of 0.
		/// </summary>
		public DbMetaValue(MetaTypes metaType, string label, string culture)
			: this()
		{
			MetaType = metaType;
			Label = label;
			Culture = culture;
		}
	}
}

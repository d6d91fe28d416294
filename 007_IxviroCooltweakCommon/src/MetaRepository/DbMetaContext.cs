/*
 * SQLite row that ties a MetaValue id to a session key, with the key compared case-insensitively,
 * and is stamped with local time on creation.
 */
using System;
using Ixviro.Database.SQLite;
using SQLite;
using System.Diagnostics;

namespace Ixviro.Cooltweak.Common.MetaRepository
{
	[Table("MetaContext")]
	[DebuggerDisplay("Id:{Id}, MetaValueId:{MetaValueId}")]
	public class DbMetaContext
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }

		[NotNull, Indexed]
		public int MetaValueId { get; set; }

		[NotNull]
		public DateTime Date { get; set; }

		[NotNull, Collation("NOCASE")]
		public string SessionKey { get; set; }

		public DbMetaContext()
		{
			Date = DateTime.Now;
		}
	}
}

/*
 * SQLite row that links a context id to a stored colour or location. ItemId alone cannot tell
 * which table it points into, so ItemType records the kind.
 */
using System;
using Ixviro.Database.SQLite;
using SQLite;
using System.Diagnostics;

namespace Ixviro.Cooltweak.Common.MetaRepository
{
	[Table("MetaContextItem")]
	[DebuggerDisplay("Id:{Id}, ContextId:{ContextId}, ItemId:{ItemId}, ItemType:{ItemType}")]
	public class DbMetaContextItem
	{
		/// <summary>
		/// The members take their default numbering, with Color as 0 and Location as 1, so
		/// reordering them changes the meaning of stored rows.
		/// </summary>
		public enum ItemTypes
		{
			Color,
			Location
		}

		[AutoIncrement, PrimaryKey]
		public int Id { get; set; }

		[NotNull, Indexed]
		public int ContextId { get; set; }

		[NotNull, Indexed]
		public int ItemId { get; set; }

		[NotNull]
		public ItemTypes ItemType { get; set; }

		public DbMetaContextItem()
		{ }

		public DbMetaContextItem(int contextId, DbMetaColor color)
			: this()
		{
			// A null item is rejected before any field is set.
			if (color == null)
				throw new ArgumentNullException("color");
			ContextId = contextId;
			// Copies the colour's current Id, so the colour must already be inserted; an unsaved
			// one still carries the default 0.
			ItemId = color.Id;
			ItemType = ItemTypes.Color;
		}

		public DbMetaContextItem(int contextId, DbMetaLocation location)
			: this()
		{
			if (location == null)
				throw new ArgumentNullException("location");
			ContextId = contextId;
			ItemId = location.Id;
			ItemType = ItemTypes.Location;
		}
	}
}

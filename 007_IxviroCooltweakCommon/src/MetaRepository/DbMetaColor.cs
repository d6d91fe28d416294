/*
 * Maps one row of a SQLite MetaColor table that holds an RGB colour, an auto-assigned id and a
 * local creation time. It converts to and from WPF Color values, and alpha is neither stored nor
 * restored.
 */
using System;
using System.Diagnostics;
using System.Windows.Media;
using Ixviro.Database.SQLite;
using SQLite;

namespace Ixviro.Cooltweak.Common.MetaRepository
{
	[Table("MetaColor")]
	[DebuggerDisplay("Id:{Id}, R:{R}, G:{G}, B:{B}")]
	public class DbMetaColor
	{
		private const string _ToString = "R:{0}, G:{1}, B:{2}, Id:{3}";

		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		
		[NotNull]
		public DateTime DateCreated { get; set; }

		[NotNull]
		public byte R { get; set; }
		
		[NotNull]
		public byte G { get; set; }

		[NotNull]
		public byte B { get; set; }
	
		public DbMetaColor()
		{
			// Every constructor goes through here, so each new instance is stamped with local
			// time.
			DateCreated = DateTime.Now;
		}

		public DbMetaColor(byte r, byte g, byte b)
			: this()
		{
			R = r;
			G = g;
			B = b;
		}

		/// <summary>
		/// The alpha of color is dropped, and ToColor rebuilds the colour as fully opaque through
		/// FromRgb.
		/// </summary>
		public DbMetaColor(Color color)
			: this()
		{
			R = color.R;
			G = color.G;
			B = color.B;
		}

		public Color ToColor()
		{
			return Color.FromRgb(R, G, B);
		}

		public override string ToString()
		{
			return string.Format(_ToString, R, G, B, Id);
		}
	}
}

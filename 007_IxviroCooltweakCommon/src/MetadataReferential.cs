using System.Collections.Generic;
using System.Linq;
using Ixviro.Cooltweak.Configuration;
using Ixviro.Media.Metadata;
using static Ixviro.Cooltweak.Configuration.RenameOutputRule;
using Ixviro.Cooltweak.Common.Resources;

namespace Ixviro.Cooltweak.Common
{
	/// <summary>
	/// Static Class holding metadata field name mappings
	/// </summary>
	public static class MetadataReferential
	{
		/// <summary>
		/// Dictionary mapping a <see cref="CommonMetaFields"/> to a <see cref="MetadataPoliciesProperties"/>
		/// </summary>
		private static readonly IDictionary<CommonMetaFields, MetadataPoliciesProperties> MetadataPoliciesPropertiesMapping =
			new Dictionary<CommonMetaFields, MetadataPoliciesProperties>
			{
				{CommonMetaFields.Authors, MetadataPoliciesProperties.ConstructionOnly},
				{CommonMetaFields.Copyright, MetadataPoliciesProperties.CompletelyImmutable},
				{CommonMetaFields.DateTaken, MetadataPoliciesProperties.AllowOverwrittingIfNotNull},
				{CommonMetaFields.Description, MetadataPoliciesProperties.AllowOverwritting},
				{CommonMetaFields.Keywords, MetadataPoliciesProperties.AllowAppend},
				{CommonMetaFields.Rating, MetadataPoliciesProperties.AllowTypedOverwritting},
				{CommonMetaFields.Subject, MetadataPoliciesProperties.TypedCompletelyImmutable},
				{CommonMetaFields.Title, MetadataPoliciesProperties.ConstructionOrTypedOverwrite},
			};

		/// <summary>
		/// Dictionary mapping the <see cref="CommonMetaFields"/> to a <see cref="MetaCommonProperties"/>
		/// </summary>
		private static readonly IDictionary<CommonMetaFields, MetaCommonProperties> MetadataMapping =
			new Dictionary<CommonMetaFields, MetaCommonProperties>
			{
				{ CommonMetaFields.Authors, MetaCommonProperties.Author },
				{ CommonMetaFields.Copyright, MetaCommonProperties.Copyright },
				{ CommonMetaFields.DateTaken, MetaCommonProperties.DateTaken },
				{ CommonMetaFields.Description, MetaCommonProperties.Description },
				{ CommonMetaFields.Keywords, MetaCommonProperties.Keywords },
				{ CommonMetaFields.Rating, MetaCommonProperties.Rating },
				{ CommonMetaFields.Subject, MetaCommonProperties.Subject },
				{ CommonMetaFields.Title, MetaCommonProperties.Title },
				{ CommonMetaFields.GpsLocation, MetaCommonProperties.GpsLatitude },
			};

		/// <summary>
		/// Dictionary mapping a <see cref="CommonMetaFields"/> to the <see cref="MetaCommonDataTypes"/>
		/// </summary>
		private static readonly IDictionary<CommonMetaFields, MetaCommonDataTypes> MetadataTypeMapping =
			new Dictionary<CommonMetaFields, MetaCommonDataTypes>
			{
				{ CommonMetaFields.DateTaken, MetaCommonDataTypes.DateITem },
				{ CommonMetaFields.Title, MetaCommonDataTypes.SingleString },
				{ CommonMetaFields.Authors, MetaCommonDataTypes.SetStrings },
				{ CommonMetaFields.Keywords, MetaCommonDataTypes.SetStrings },
				{ CommonMetaFields.Rating, MetaCommonDataTypes.ByteValue },
				{ CommonMetaFields.Description, MetaCommonDataTypes.SingleString },
				{ CommonMetaFields.Subject, MetaCommonDataTypes.SingleString },
				{ CommonMetaFields.Copyright, MetaCommonDataTypes.SingleString },
				{ CommonMetaFields.GpsLocation, MetaCommonDataTypes.GpsLocation }
			};
		/// <summary>
		/// Dictionary mapping a <see cref="CommonMetaFields"/> to a list of <see cref="RenamePatterns"/>
		/// </summary>
		private static readonly IDictionary<CommonMetaFields, IList<RenamePatterns>> MetadataTypeRenamePatternMapping =
			new Dictionary<CommonMetaFields, IList<RenamePatterns>>
			{
				{CommonMetaFields.DateTaken, new List<RenamePatterns>{RenamePatterns.DateTaken}},
				{CommonMetaFields.Title, new List<RenamePatterns>{RenamePatterns.Title}},
				{CommonMetaFields.Authors, new List<RenamePatterns>{RenamePatterns.Author}},
				{CommonMetaFields.Keywords, new List<RenamePatterns>{}},
				{CommonMetaFields.Rating, new List<RenamePatterns>{RenamePatterns.Rating}},
				{CommonMetaFields.Description, new List<RenamePatterns>{}},
				{CommonMetaFields.Subject, new List<RenamePatterns>{RenamePatterns.Subject}},
				{CommonMetaFields.Copyright, new List<RenamePatterns>{RenamePatterns.Copyright}},
				{CommonMetaFields.GpsLocation, new List<RenamePatterns>{RenamePatterns.GpsLatitude, RenamePatterns.GpsLongitude}},
			};

		/// <summary>
		/// Gets the <see cref="CommonMetaFields"/> associated with the given <see cref="MetaCommonProperties"/> 
		/// </summary>
		/// <param name="property"></param>
		public static CommonMetaFields GetCommonMetaField(MetaCommonProperties property)
		{
			// Reverse lookup by linear scan over the nine pairs; First throws
			// InvalidOperationException when no field maps to the property, so only GpsLatitude
			// stands for GpsLocation and GpsLongitude has no reverse entry.
			return MetadataMapping.Where(p => p.Value == property).Select(p => p.Key).First();
		}

		/// <summary>
		/// Gets a list of <see cref="RenamePatterns"/> suitable with the given <see cref="CommonMetaFields"/>
		/// </summary>
		/// <param name="field"></param>
		/// <returns>A list of <see cref="RenamePatterns"/></returns>
		public static IList<RenamePatterns> GetRenamePatterns(CommonMetaFields field)
		{
			// Unlike the other getters this never throws: an unmapped field gets a fresh empty
			// list, while Keywords and Description get their shared, mapped empty lists.
			return MetadataTypeRenamePatternMapping.ContainsKey(field)
				? MetadataTypeRenamePatternMapping[field]
				: new List<RenamePatterns>();
		}

		/// <summary>
		/// Gets the <see cref="MetaCommonProperties"/> for the given <see cref="CommonMetaFields"/>
		/// </summary>
		/// <param name="field"></param>
		/// <returns></returns>
		public static MetaCommonProperties GetCommonProperty(CommonMetaFields field)
		{
			// Indexer throws KeyNotFoundException for a field with no entry; every field listed in
			// the type mapping also has an entry here.
			return MetadataMapping[field];
		}

		/// <summary>
		/// Gets the types of policies for one given <see cref="CommonMetaFields"/>
		/// </summary>
		/// <param name="field"></param>
		/// <returns></returns>
		public static MetadataPoliciesProperties GetMetadataPoliciesProperty(CommonMetaFields field)
		{
			// GpsLocation has no policy entry, so asking for it throws KeyNotFoundException;
			// callers must filter it out or catch.
			return MetadataPoliciesPropertiesMapping[field];
		}

		/// <summary>
		/// Gets the <see cref="MetaCommonDataTypes"/> for the given <see cref="CommonMetaFields"/>
		/// </summary>
		/// <param name="field"></param>
		/// <returns></returns>
		public static MetaCommonDataTypes GetCommonMetaDataTypes(CommonMetaFields field)
		{
			// Throws KeyNotFoundException for any field missing from the type mapping.
			return MetadataTypeMapping[field];
		}

		/// <summary>
		/// Gets a dictionary <see cref="CommonMetaFields"/>, <see cref="MetaCommonDataTypes"/>
		/// </summary>
		/// <returns></returns>
		public static IDictionary<CommonMetaFields, MetaCommonDataTypes> GetMetadataTypeMappings()
		{
			// Returns the live static dictionary, not a copy, so a caller that adds or removes
			// entries changes the lookups for the whole process.
			return MetadataTypeMapping;
		}
	}
}

namespace Ixviro.Cooltweak.Common
{
	/// <summary>
	/// How a metadata field may be changed once a file has a value for it (see
	/// <see cref="MetadataReferential"/>). Distinct from the WIC policy names of
	/// <c>Ixviro.Media.Metadata.MetadataDefinitions.MetadataPoliciesProperties</c>.
	/// </summary>
	public enum MetadataPoliciesProperties
	{
		ConstructionOnly,
		CompletelyImmutable,
		AllowOverwrittingIfNotNull,
		AllowOverwritting,
		AllowAppend,
		AllowTypedOverwritting,
		TypedCompletelyImmutable,
		ConstructionOrTypedOverwrite
	}
}

namespace ZalroNo.Section.PrefabCatalog;

/// <summary>
/// A catalog slot left empty on purpose, with the reason for its absence.
/// </summary>
public sealed record AbsentProfile
{
	/// <summary>
	/// Initializes a new instance of the <see cref="AbsentProfile"/> class.
	/// </summary>
	public AbsentProfile()
	{
	}

	/// <summary>
	/// Keyed the same way as HollowCoreProfile.Drawing.
	/// </summary>
	public required string Drawing { get; init; }

	public required string Designation { get; init; }

	public required string Reason { get; init; }
}

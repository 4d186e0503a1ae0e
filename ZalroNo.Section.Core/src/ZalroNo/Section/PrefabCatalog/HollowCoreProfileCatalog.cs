using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace ZalroNo.Section.PrefabCatalog;

/// <summary>
/// The catalog of prefabricated hollow-core profiles across producers.
/// </summary>
public static class HollowCoreProfileCatalog
{
	/// <summary>
	/// The catalog's published revision.
	/// </summary>
	public const int Revision = 5;

	/// <summary>
	/// Melnolin profiles come before Evvera profiles. Lookups return the first id match, so this
	/// order decides which profile wins if an id is duplicated.
	/// </summary>
	public static ImmutableArray<HollowCoreProfile> All { get; } =
		[.. MelnolinHdfProfiles.All, .. EvveraHdfProfiles.All];

	/// <summary>The subset the source volume says the plant still casts.</summary>
	public static ImmutableArray<HollowCoreProfile> Offered { get; } =
		[.. All.Where(p => p.Offering.IsOffered)];

	/// <summary>
	/// Profiles deliberately left out of the catalog, each with its reason; currently none.
	/// </summary>
	public static ImmutableArray<AbsentProfile> DeliberatelyAbsent { get; } = ImmutableArray<AbsentProfile>.Empty;

	/// <summary>The profiles whose manufacturer publishes section properties.</summary>
	public static IEnumerable<HollowCoreProfile> WithPublishedProperties =>
		All.Where(p => p.PublishedProperties is not null);

	/// <summary>The profiles whose manufacturer tabulates shear and moment capacity.</summary>
	public static IEnumerable<HollowCoreProfile> WithPublishedCapacities =>
		All.Where(p => !p.PublishedCapacities.IsEmpty);

	/// <summary>
	/// The comparison is ordinal and case-sensitive. An unknown id gives null here, while Find
	/// throws for it.
	/// </summary>
	public static HollowCoreProfile? TryFind(string profileId) =>
		All.FirstOrDefault(p => string.Equals(p.Id, profileId, StringComparison.Ordinal));

	/// <exception cref="ArgumentOutOfRangeException">profileId is not a known catalog id.</exception>
	public static HollowCoreProfile Find(string profileId) =>
		TryFind(profileId)
		?? throw new ArgumentOutOfRangeException(
			nameof(profileId),
			profileId,
			$"No such prefab profile. The catalog holds: {string.Join(", ", All.Select(p => p.Id))}.");
}

/*
 * Turns hollow-core catalog profiles into hollow-core geometry states, either from the profile's
 * traced boundary or from a slab fitted to a cut. Both paths build an explicit outline plus one
 * explicit void per core. The catalog-facing entry points then stamp a catalog-profile origin
 * carrying the profile id, the catalog's current revision and the source citation, plus the cut
 * when a slab was used. The Try variants return null instead of a state when the id is not in the
 * catalog or no slab fits the cut.
 */
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.PrefabCatalog;

namespace ZalroNo.Section.Core.State;

public static class HollowCoreProfileResolver
{
    public static HollowCoreGeometryState? TryResolve(string profileId)
    {
        var profile = HollowCoreProfileCatalog.TryFind(profileId);
        return profile is null ? null : Resolve(profile);
    }

    public static HollowCoreGeometryState Resolve(string profileId) =>
        Resolve(HollowCoreProfileCatalog.Find(profileId));

    public static HollowCoreGeometryState Resolve(HollowCoreProfile profile)
    {
        ArgumentNullException.ThrowIfNull(profile);
        var state = FromTracedBoundary(profile);
        return state with
        {
            Origin = new GeometryOrigin.CatalogProfile
            {
                ProfileId       = profile.Id,
                CatalogRevision = HollowCoreProfileCatalog.Revision,
                Source          = profile.Source.Citation,
            }
        };
    }

    /// <summary>
    /// A null cut means the uncut profile, resolved exactly as Resolve(profile) does; otherwise a
    /// null SlabOrNull from FittingSlab.Of makes this return null rather than throw.
    /// </summary>
    public static HollowCoreGeometryState? TryResolve(HollowCoreProfile profile, SlabCut? cut)
    {
        ArgumentNullException.ThrowIfNull(profile);

        if (cut is null) return Resolve(profile);
        var slab = FittingSlab.Of(profile, cut).SlabOrNull;
        return slab is null ? null : Resolve(profile, slab);
    }

    public static HollowCoreGeometryState Resolve(HollowCoreProfile profile, FittingSlab slab)
    {
        ArgumentNullException.ThrowIfNull(profile);
        ArgumentNullException.ThrowIfNull(slab);

        var state = FromFittingSlab(slab);
        return state with
        {
            Origin = new GeometryOrigin.CatalogProfile
            {
                ProfileId = profile.Id,
                CatalogRevision = HollowCoreProfileCatalog.Revision,
                Source = profile.Source.Citation,
                Cut = slab.Cut,
            }
        };
    }

    /// <summary>
    /// Builds geometry only and leaves Origin as Create sets it, so callers that need catalog
    /// provenance should go through Resolve(profile, slab).
    /// </summary>
    public static HollowCoreGeometryState FromFittingSlab(FittingSlab slab)
    {
        ArgumentNullException.ThrowIfNull(slab);

        return HollowCoreGeometryState.Create(
            new SectionOutline.Explicit { Boundary_mm = slab.Outline_mm },
            slab.Cores_mm.Select(core => new VoidShape.Explicit { Boundary_mm = core }));
    }

    private static HollowCoreGeometryState FromTracedBoundary(HollowCoreProfile profile) =>
        FromTracedBoundary(profile.Boundary);

    /// <summary>
    /// Same construction as FromFittingSlab but from the traced boundary, so a cut and an uncut
    /// profile yield structurally identical states.
    /// </summary>
    public static HollowCoreGeometryState FromTracedBoundary(TracedProfileBoundary boundary)
    {
        ArgumentNullException.ThrowIfNull(boundary);

        return HollowCoreGeometryState.Create(
            new SectionOutline.Explicit { Boundary_mm = boundary.Outline_mm },
            boundary.Cores_mm.Select(core => new VoidShape.Explicit { Boundary_mm = core }));
    }
}

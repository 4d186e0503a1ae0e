using System.Runtime.CompilerServices;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.PrefabCatalog;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// Grades a section's held outline against the catalog citation it names and
/// turns the verdict into the words the picker shows. Kept apart from
/// <see cref="GeometryOrigin"/> - which holds the truth and nothing else - so
/// the data layer carries no presentation and never reads its own catalog; a
/// view renders the sentence from <see cref="Note(HollowCoreGeometryState)"/>.
/// </summary>
public static class GeometryOriginStandings
{
    /// <summary>
    /// The standing the geometry holds, graded once and remembered against it:
    /// grading a standing that no longer matches the current profile walks the
    /// catalog's published revisions, so the observable surface asks once per
    /// geometry held rather than once per call.
    /// </summary>
    private static readonly ConditionalWeakTable<HollowCoreGeometryState, GradedOrigin> Graded = new();

    public static CatalogOriginStanding? For(HollowCoreGeometryState geometry)
    {
        ArgumentNullException.ThrowIfNull(geometry);
        // The table keys by reference, not by record equality, and keeps an entry only while that
        // geometry is alive. An equal but distinct instance is graded afresh. Under contention the
        // factory may run twice, but only one result is kept.
        return Graded.GetValue(geometry, static held => new GradedOrigin(GradeCitation(held))).Standing;
    }

    /// <summary>
    /// Only a catalog citation is graded. A traced-drawing origin or a missing origin gives null,
    /// so no note is shown.
    /// </summary>
    private static CatalogOriginStanding? GradeCitation(HollowCoreGeometryState geometry) =>
        geometry.Origin?.Match<CatalogOriginStanding?>(
            citation => Grade(geometry, HollowCoreProfileCatalog.TryFind(citation.ProfileId),
                citation.CatalogRevision, citation.Cut),
            static _ => null);

    /// <summary>
    /// The graded standing, keyed to the geometry it was graded from, so a new
    /// geometry is a new entry and an out-of-date answer cannot keep reading as
    /// the truth.
    /// </summary>
    private sealed record GradedOrigin(CatalogOriginStanding? Standing);

    /// <summary>
    /// How the held boundary stands against the one a traced drawing fixed:
    /// the outline and every void are compared point by point with the rings
    /// as they were read.
    /// </summary>
    public static TracedDrawingStanding GradeTracedDrawing(VoidedOutlineGeometryState geometry, GeometryOrigin.TracedDrawing origin)
    {
        ArgumentNullException.ThrowIfNull(geometry);
        ArgumentNullException.ThrowIfNull(origin);
        var asRead = origin.AsRead;
        var asReadVoids = origin.AsReadVoids;
        // The count check has to come before the Zip, because Zip stops at the shorter list and
        // would let an added or dropped void pass. Voids pair up in stored order, so reordering
        // them alone reads as Edited.
        var stands = StandsOn(geometry.Outline.ResolveRing(), asRead)
            && geometry.Voids.Count == asReadVoids.Length
            && geometry.Voids.Zip(asReadVoids).All(hole => StandsOn(hole.First.ResolveRing(), hole.Second));

        return stands ? TracedDrawingStanding.AsImported : TracedDrawingStanding.Edited;
    }

    /// <summary>
    /// Positional: compares the two rings' coordinates, packed flat in
    /// millimetres, element by element.
    /// </summary>
    private static bool StandsOn(BoundaryRing ring, BoundaryRing asRead) =>
        ring.ToFlatMillimeters().AsSpan().SequenceEqual(asRead.ToFlatMillimeters().AsSpan());

    /// <summary>
    /// How a geometry stands against the cataloged shape it says it came from.
    /// <paramref name="savedRevision"/> is the catalog revision the geometry was
    /// saved against. A <see cref="SlabCut"/> grades against the slab that cut
    /// would leave. Stateless: the outcome is returned, never stored.
    /// </summary>
    public static CatalogOriginStanding Grade(HollowCoreGeometryState geometry, HollowCoreProfile citedProfile, int savedRevision, SlabCut cut)
    {
        ArgumentNullException.ThrowIfNull(geometry);
        // A profile the catalog no longer holds cannot be checked, so it grades Unverifiable
        // rather than Modified.
        if (citedProfile is null)
        {
            return CatalogOriginStanding.Unverifiable;
        }
        // The current profile is tried first. A match is AsPublished, or Cut when the citation
        // names a cut.
        if (MatchesShape(geometry, citedProfile.Boundary, cut)) {
            return cut is null ? CatalogOriginStanding.AsPublished : CatalogOriginStanding.Cut;
        }
        // Revisions above 5 are not replayed against the history. Such a geometry stays
        // Unverifiable and is never called Modified.
        if (savedRevision > 5)
        {
            return CatalogOriginStanding.Unverifiable;
        }
        var published = ProfileGeometryHistory.PublishedAt(citedProfile, savedRevision);
        // With no shape recorded for the saved revision, nothing can vouch for the geometry, so it
        // reads as Modified.
        if (published is null)
        {
            return CatalogOriginStanding.Modified;
        }
        // Matching the shape published at the saved revision but not the current one reads
        // Unverifiable. Matching neither reads Modified.
        return !MatchesShape(geometry, published, cut)
            ? CatalogOriginStanding.Modified
            : CatalogOriginStanding.Unverifiable;
    }

    /// <summary>
    /// The id of the cataloged profile a geometry names, regardless of the
    /// revision a project saved against - so a view can ask the catalog which
    /// revisions that profile has since spoken through, rather than re-deriving
    /// the citation. Null for a hand-drawn boundary, which cites nothing.
    /// </summary>
    public static string? CitedProfileId(GeometryState geometry) =>
        CitationOf(geometry)?.ProfileId;

    /// <summary>
    /// The published-profile citation a geometry names, or null for a traced
    /// drawing or any geometry that is not a hollow-core unit.
    /// </summary>
    public static GeometryOrigin.CatalogProfile? CitationOf(this GeometryState geometry) =>
        geometry is HollowCoreGeometryState state
            ? state.Origin?.Match(citation => citation, static _ => null)
            : null;

    /// <summary>
    /// The catalog profile a geometry names by id regardless of the revision
    /// it saved against. Null for a hand-drawn boundary, which cites nothing.
    /// </summary>
    public static HollowCoreProfile? CitedProfile(GeometryState geometry)
    {
        // A geometry citing nothing, or one that is not a hollow-core unit, returns null without
        // touching the catalog.
        var id = CitedProfileId(geometry);
        return id is null ? null : HollowCoreProfileCatalog.TryFind(id);
    }

    /// <summary>
    /// Where a published profile's figures come from - its own citation text.
    /// Falls back to the source stored on the citation for a profile the
    /// catalog does not hold.
    /// </summary>
    public static string CitationFor(GeometryOrigin.CatalogProfile origin)
    {
        ArgumentNullException.ThrowIfNull(origin);
        // The catalog's own citation text wins, and the source stored on the citation is read only
        // when the profile is absent.
        return HollowCoreProfileCatalog.TryFind(origin.ProfileId)?.Source.Citation ?? origin.Source;
    }

    /// <summary>
    /// The words the geometry picker shows for a standing, or null where no
    /// note is owed.
    /// </summary>
    public static string? Note(CatalogOriginStanding standing, SlabCut? cut) => standing switch
    {
        CatalogOriginStanding.AsPublished => null,
        CatalogOriginStanding.Cut => SectionPicker.SectionPickerCopy.CatalogShapeSawn(
            cut ?? throw new ArgumentNullException(nameof(cut), "A sawn standing is graded off the cut its citation names.")),
        CatalogOriginStanding.Modified =>
            "These dimensions started as the manufacturer's published profile and have been edited since.",
        CatalogOriginStanding.Unverifiable =>
            "These dimensions were saved as the manufacturer's published profile, which their data no longer confirms.",
    };

    /// <summary>The same notice against a geometry as held, reading its own cut.</summary>
    public static string? Note(HollowCoreGeometryState geometry) =>
        For(geometry) is { } standing ? Note(standing, CitationOf(geometry)?.Cut) : null;

    /// <summary>
    /// The grading independent of where the shape came from: the expected
    /// geometry is resolved from the boundary, or from the slab the
    /// <see cref="SlabCut"/> leaves, and compared outline and voids alike.
    /// </summary>
    public static bool MatchesShape(HollowCoreGeometryState geometry, TracedProfileBoundary boundary, SlabCut? cut)
    {
        ArgumentNullException.ThrowIfNull(geometry);
        // A cut that leaves no slab yields no expected shape, so the geometry can never match.
        var expected = cut is null
            ? HollowCoreProfileResolver.FromTracedBoundary(boundary)
            : FittingSlab.Of(boundary, cut).SlabOrNull is { } trimmed ? HollowCoreProfileResolver.FromFittingSlab(trimmed) : null;
        // The outline compares by value, while voids compare in order, so the same cores listed in
        // a different order do not match.
        return expected is not null
            && expected.Outline == geometry.Outline
            && expected.Voids.SequenceEqual(geometry.Voids);
    }
}

/*
 * Works out how a section's strand pattern stands against where it came from, and turns that
 * standing into a display sentence. The pattern can come from a published hollow-core catalog or
 * from the user's saved library. Published patterns are looked up in HollowCoreProfileCatalog,
 * resolved to a StrandPatternPick, then compared strand by strand. Saved patterns are found by id
 * and compared as a multiset, which allows added strands or layers. Every public method recomputes
 * from the PrestressingState it is given, and the class holds no state.
 */
using ZalroNo.Section.Core.SectionPicker;
using ZalroNo.Section.Core.StrandPatterns;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.PrefabCatalog;

namespace ZalroNo.Section.Core.State;

public static class StrandPatternStandings
{
    /// <summary>
    /// Returns null when the pattern is not from a published catalog. A profile or pick that cannot
    /// be found gives Unverifiable. A full match gives AsPublished, or Cut when the origin records
    /// a cut. A mismatch gives Modified only when the origin's CatalogRevision is 5, and
    /// Unverifiable otherwise.
    /// </summary>
    public static CatalogOriginStanding? PublishedStanding(PrestressingState prestressing)
    {
        ArgumentNullException.ThrowIfNull(prestressing);
        return prestressing.StrandPattern is not StrandPatternOrigin.Published origin
            ? null
            : HollowCoreProfileCatalog.TryFind(origin.ProfileId) is not { } profile
                ? CatalogOriginStanding.Unverifiable
                : StrandPatternPick.Resolve(profile, origin) is not { } pick
                    ? CatalogOriginStanding.Unverifiable
                    : MatchesPublishedPattern(prestressing, pick)
                        ? origin.Cut is null
                            ? CatalogOriginStanding.AsPublished
                            : CatalogOriginStanding.Cut
                        : origin.CatalogRevision == 5
                            ? CatalogOriginStanding.Modified
                            : CatalogOriginStanding.Unverifiable;
    }

    /// <summary>
    /// Returns null when the pattern is not from the saved library; otherwise returns the standing
    /// from Grade and drops the extras count.
    /// </summary>
    public static SavedPatternStanding? SavedStanding(
        PrestressingState prestressing,
        double sectionHeight_mm,
        IReadOnlyList<SavedStrandPattern> library)
    {
        return Grade(prestressing, sectionHeight_mm, library) is { } grade
            ? grade.Standing
            : null;
    }

    /// <summary>
    /// SavedStanding and Sentence both grade through here, so they agree. A saved id that is
    /// missing from the library yields NoLongerInYourLibrary without comparing any layouts.
    /// </summary>
    private static SavedGrade? Grade(
        PrestressingState prestressing,
        double sectionHeight_mm,
        IReadOnlyList<SavedStrandPattern> library)
    {
        ArgumentNullException.ThrowIfNull(prestressing);
        ArgumentNullException.ThrowIfNull(library);
        if (prestressing.StrandPattern is not StrandPatternOrigin.Saved origin)
        {
            return null;
        }

        if (library.FirstOrDefault(p => p.Id == origin.PatternId) is not { } saved)
        {
            return new SavedGrade(SavedPatternStanding.NoLongerInYourLibrary, 0);
        }

        return GradeAgainstEitherAnchoring(prestressing.Layout, saved, sectionHeight_mm);
    }

    /// <summary>
    /// First grades the section against the layout exactly as saved, and retries only a Modified
    /// result. The retry happens when the saved pattern's anchoring groups offer a choice at this
    /// section height. The pattern is then re-anchored to its saved covers and graded again, and
    /// that second grade is returned whatever it is.
    /// </summary>
    private static SavedGrade GradeAgainstEitherAnchoring(
        PrestressLayout section,
        SavedStrandPattern saved,
        double sectionHeight_mm)
    {
        var asSaved = GradeAgainstSavedLayout(section, saved.Layout);
        if (asSaved.Standing != SavedPatternStanding.Modified)
        {
            return asSaved;
        }

        var groups = StrandPatternAnchoring.GroupsOf(saved, sectionHeight_mm);
        if (groups is null || !groups.OffersAChoice)
        {
            return asSaved;
        }

        var anchored = StrandPatternAnchoring.AnchoredTo(
            saved,
            new StrandPatternAnchor.SavedCovers { SectionHeight_mm = sectionHeight_mm });
        return GradeAgainstSavedLayout(section, anchored);
    }

    /// <summary>
    /// Returns null when the state has no strand pattern. Match sends the published case to
    /// PublishedSentence and the saved case to SavedSentence, passing the latter the grade from
    /// Grade.
    /// </summary>
    public static string? Sentence(
        PrestressingState prestressing,
        double sectionHeight_mm,
        IReadOnlyList<SavedStrandPattern> library)
    {
        ArgumentNullException.ThrowIfNull(prestressing);
        ArgumentNullException.ThrowIfNull(library);
        return prestressing.StrandPattern?.Match(
            _ => PublishedSentence(prestressing),
            origin => SavedSentence(origin, prestressing.Layout, Grade(prestressing, sectionHeight_mm, library)));
    }

    /// <summary>
    /// Returns null unless the origin is published. The citation is bound once and passed to
    /// whichever SectionPickerCopy sentence fits the standing from PublishedStanding.
    /// </summary>
    public static string? PublishedSentence(PrestressingState prestressing)
    {
        ArgumentNullException.ThrowIfNull(prestressing);
        return prestressing.StrandPattern is not StrandPatternOrigin.Published origin
            ? null
            : PublishedStanding(prestressing) is not { } standing
                ? null
                : CitationFor(origin) is var citation
                    ? standing switch
                    {
                        CatalogOriginStanding.AsPublished => SectionPickerCopy.StrandPatternAsPublished(origin.Rung, citation),
                        CatalogOriginStanding.Cut => SectionPickerCopy.StrandPatternSawn(origin.Rung, citation),
                        CatalogOriginStanding.Modified => SectionPickerCopy.StrandPatternModified(origin.Rung, citation),
                        CatalogOriginStanding.Unverifiable => SectionPickerCopy.StrandPatternUnverifiable(origin.Rung, citation),
                    }
                    : null;
    }

    private static string SavedSentence(
        StrandPatternOrigin.Saved origin,
        PrestressLayout layout,
        SavedGrade? grade)
    {
        // Grade is null only when the pattern is not saved, so a null here means the saved branch
        // was reached wrongly, and it throws.
        var graded = grade ?? throw new InvalidOperationException(
            "A saved strand pattern grades on read; a sentence for one asked for no standing.");
        var standing = graded.Standing switch
        {
            SavedPatternStanding.AsSaved => SectionPickerCopy.StrandPatternAsSaved(origin.Name, origin.SavedOn),
            SavedPatternStanding.AsSavedWithExtras => layout.Match(
                _ => SectionPickerCopy.StrandPatternAsSavedWithExtraStrands(origin.Name, origin.SavedOn, graded.Extras),
                _ => SectionPickerCopy.StrandPatternAsSavedWithExtraLayers(origin.Name, origin.SavedOn, graded.Extras)),
            SavedPatternStanding.Modified => SectionPickerCopy.StrandPatternSavedThenEdited(origin.Name, origin.SavedOn),
            SavedPatternStanding.NoLongerInYourLibrary => SectionPickerCopy.StrandPatternNoLongerInYourLibrary(origin.Name, origin.SavedOn),
        };
        // An origin note, when present, is appended after a single space.
        return origin.Note is not { } note
            ? standing
            : standing + " " + SectionPickerCopy.StrandPatternYourNote(note);
    }

    /// <summary>
    /// True exactly when TestedLayout finds some producer evidence.
    /// </summary>
    public static bool HasTestEvidenceLatitude(PrestressingState prestressing) =>
        TestedLayout(prestressing) is not null;

    /// <summary>
    /// Only a pre-tensioned system with at least one discrete strand qualifies; anything else gives
    /// null. A non-published origin falls back to a producer the engineer stated, if there is one.
    /// A published origin qualifies only when its profile and pick resolve and the count,
    /// positions, diameter and area match. Unlike PublishedStanding, strand grade and initial
    /// stress are not compared, so a published pattern at a different stress still yields Published
    /// evidence.
    /// </summary>
    public static ProducersEvidence? TestedLayout(PrestressingState prestressing)
    {
        ArgumentNullException.ThrowIfNull(prestressing);
        return prestressing.System is not TendonSystem.PreTensioned
            || prestressing.Layout is not DiscreteStrands { Strands: { IsEmpty: false } }
            ? null
            : prestressing.StrandPattern is not StrandPatternOrigin.Published origin
                ? prestressing.ProducersOwn is not ProducersOwnPattern.Stated stated
                    ? null
                    : new ProducersEvidence.StatedByTheEngineer(stated.Producer)
                : HollowCoreProfileCatalog.TryFind(origin.ProfileId) is not { } profile
                    ? null
                    : StrandPatternPick.Resolve(profile, origin) is not { } pick
                        ? null
                        : !MatchesPublishedPositionsAndDiameter(prestressing, pick)
                            ? null
                            : new ProducersEvidence.Published(new PublishedPattern(
                                profile.Manufacturer,
                                origin.Rung,
                                CitationFor(origin)));
    }

    /// <summary>
    /// Prefers the catalog profile's drawing number. When the profile is not in the catalog, falls
    /// back to the source text stored on the origin.
    /// </summary>
    public static string CitationFor(StrandPatternOrigin.Published origin)
    {
        ArgumentNullException.ThrowIfNull(origin);
        return HollowCoreProfileCatalog.TryFind(origin.ProfileId) is { } profile
            ? profile.DrawingNumber
            : origin.Source;
    }

    /// <summary>
    /// Adds two optional checks to the position and diameter check. The strand grade must equal the
    /// pick's published grade, when one is given. Every initial stress in the layout must equal the
    /// stress the pick derives from force, when that is given. An absent value skips its check.
    /// </summary>
    private static bool MatchesPublishedPattern(PrestressingState prestressing, StrandPatternPick pick)
    {
        if (!MatchesPublishedPositionsAndDiameter(prestressing, pick))
        {
            return false;
        }

        if (pick.Alternative.PublishedGrade is { } grade && prestressing.StrandGrade != grade)
        {
            return false;
        }

        return pick.InitialStressFromForce_MPa is not { } published
               || prestressing.Layout.InitialStresses_MPa.All(stress => stress == published);
    }

    /// <summary>
    /// Requires a discrete layout with one entry per drawn position, the published diameter, and
    /// the published area on every strand. Zip pairs entries with positions in order, so the same
    /// strands listed in a different order do not match. Each entry must be a single strand at
    /// exactly the drawn X and Y, compared as exact doubles.
    /// </summary>
    private static bool MatchesPublishedPositionsAndDiameter(
        PrestressingState prestressing,
        StrandPatternPick pick)
    {
        return prestressing.Layout is DiscreteStrands discrete
               && discrete.Strands.Count == pick.Positions.Length
               && discrete.IndividualStrandDiameter_mm == pick.Alternative.Diameter_mm
               && discrete.Strands.All(s => s.A_p_strand_mm2 == pick.Alternative.AreaPerStrand_mm2)
               && discrete.Strands.Zip(pick.Positions, (placed, drawn) =>
                   placed.StrandCount == 1 && placed.X == drawn.X_mm && placed.Y == drawn.Y_mm).All(same => same);
    }

    /// <summary>
    /// A change of layout kind grades as Modified at once, as does a different strand diameter on a
    /// discrete layout. Otherwise ExtrasBeyond matches the strands or layers.
    /// </summary>
    private static SavedGrade GradeAgainstSavedLayout(PrestressLayout section, PrestressLayout saved)
    {
        return section.Match(
            placed => saved is not DiscreteStrands savedGrid
                      || placed.IndividualStrandDiameter_mm != savedGrid.IndividualStrandDiameter_mm
                ? Moved
                : ExtrasBeyond(placed.Strands, savedGrid.Strands, SameUnit),
            placed => saved is not SmearedSlabStrands savedGrid
                ? Moved
                : ExtrasBeyond(placed.Layers, savedGrid.Layers, SameLayer));
    }

    /// <summary>
    /// A fresh Modified grade with no extras, returned for every mismatch.
    /// </summary>
    private static SavedGrade Moved => new(SavedPatternStanding.Modified, 0);

    /// <summary>
    /// Treats kept as a multiset that must be contained in placed. Each kept unit removes one equal
    /// unit from a working copy, so duplicates need as many copies. Fewer placed than kept, or any
    /// kept unit without a match, gives Modified. For example, five placed strands against three
    /// kept, all found, leave two and give AsSavedWithExtras with 2.
    /// </summary>
    private static SavedGrade ExtrasBeyond<TUnit>(
        IReadOnlyList<TUnit> placed,
        IReadOnlyList<TUnit> kept,
        Func<TUnit, TUnit, bool> same)
    {
        if (placed.Count < kept.Count)
        {
            return Moved;
        }

        // ToList makes a new list, so the removals below leave the input list untouched.
        var remaining = placed.ToList();
        foreach (var savedUnit in kept)
        {
            var match = remaining.FindIndex(unit => same(unit, savedUnit));
            if (match < 0)
            {
                return Moved;
            }

            remaining.RemoveAt(match);
        }

        return remaining.Count == 0
            ? new(SavedPatternStanding.AsSaved, 0)
            : new(SavedPatternStanding.AsSavedWithExtras, remaining.Count);
    }

    /// <summary>
    /// Units match only when position, strand count, area and initial stress are all exactly equal.
    /// </summary>
    private static bool SameUnit(StrandState placed, StrandState kept) =>
        placed.X == kept.X && placed.Y == kept.Y && placed.StrandCount == kept.StrandCount
        && placed.A_p_strand_mm2 == kept.A_p_strand_mm2 && placed.InitialStress_MPa == kept.InitialStress_MPa;

    /// <summary>
    /// Layers match only when area, diameter, spacing, depth and initial stress are all exactly
    /// equal.
    /// </summary>
    private static bool SameLayer(SlabPrestressLayer placed, SlabPrestressLayer kept) =>
        placed.A_p_strand_mm2 == kept.A_p_strand_mm2 && placed.Diameter_mm == kept.Diameter_mm
        && placed.Spacing_mm == kept.Spacing_mm && placed.Depth_Y_mm == kept.Depth_Y_mm
        && placed.InitialStress_MPa == kept.InitialStress_MPa;

    /// <summary>
    /// Extras is nonzero only for AsSavedWithExtras, where it counts the leftover strands or
    /// layers.
    /// </summary>
    private readonly record struct SavedGrade(SavedPatternStanding Standing, int Extras);
}

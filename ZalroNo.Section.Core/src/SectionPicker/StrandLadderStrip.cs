/*
 * Builds the strand-pattern tab for one hollow-core profile. For reads the profile's strand ladder
 * and picks an alternative, then a pattern from the rung choice. It yields a leading "No strands"
 * row, one row per distinct pattern, and the area, force, release-strength and provenance lines
 * that go with the selection. The record is never changed in place: AppraisedBy and Answering
 * return copies through `with`, the first filling each rung's standing, the second dropping or
 * rebuilding lines once the engineer has typed his own values. OfferedPatterns relies on
 * StrandAreaByRung_mm2, which For fills from the same alternative as the rungs.
 */
using System.Collections.Immutable;
using System.Globalization;
using System.Runtime.CompilerServices;
using ZalroNo.Section.Core.State;
using static ZalroNo.Section.DomainObjects.Materials.Prestress.TransferBasis;
using ZalroNo.Section.PrefabCatalog;

namespace ZalroNo.Section.Core.SectionPicker;

// The producer's strand patterns - the companion tab the engineer picks a pattern FROM.
// ONE ROW PER ALTERNATIVE STRAND. One alternative is one initial-stress calculation: every
// rung under it carries that alternative's area, that alternative's standard, and - per pattern -
// the force THIS drawing states for THAT pattern.
public sealed record StrandLadderStrip
{
    public required string Heading { get; init; }

    public required string Attribution { get; init; }
    public string Provenance => ProvenanceWith(null);

    /// <summary>
    /// Joins attribution, source note, boundary and the applied pattern with a blank line between
    /// each; OfType&lt;string&gt; drops whichever of them are null, so no empty paragraphs appear.
    /// </summary>
    public string ProvenanceWith(string? appliedPattern) => string.Join(
        $"{Environment.NewLine}{Environment.NewLine}",
        new[] { Attribution, StrandSourceNote, TranscriptionBoundary, appliedPattern }.OfType<string>());

    public required ImmutableArray<StrandAlternativeRow> Alternatives { get; init; }

    /// <summary>
    /// True only when the ladder holds more than one alternative.
    /// </summary>
    public required bool OffersAlternatives { get; init; }

    /// <summary>
    /// The first row always has a null Rung and stands for "No strands"; every later row names a
    /// pattern of the selected alternative.
    /// </summary>
    public required ImmutableArray<StrandRungRow> Rungs { get; init; }
    public required string SelectedAlternativeSymbol { get; init; }
    public required StrandPatternRef? Selected { get; init; }
    public required string? SelectedPatternDetails { get; init; }

    /// <summary>
    /// Kept so Answering can rebuild the details line from a typed stress without the profile at
    /// hand; null when no pattern is selected.
    /// </summary>
    private string? SelectedTotalArea { get; init; }

    // Set only where a cut plate decides the count: there, and only there, the read-back
    // tells what the section HAS left.
    private int? SawnStrandsLeft { get; init; }

    public required string StrandLine { get; init; }

    public required string? StrandSourceNote { get; init; }

    public required string? ForceLine { get; init; }

    public required string? InitialStressDerivation { get; init; }

    public required string? InitialStressSource { get; init; }

    public required string? ReleaseStrengthLine { get; init; }

    // Where THIS pattern's printed truth ends and the engineer's own guess begins - beside
    // the same row of producer numbers, so the boundary the transcription holds is in plain
    // sight. States the PRODUCER'S bound: the engineer may still supply the
    // initial stress this drawing does not state, under his own origin.
    public required string TranscriptionBoundary { get; init; }

    /// <summary>
    /// Returns null when the profile has no ladder or its ladder has no alternatives; a null
    /// profile throws.
    /// </summary>
    public static StrandLadderStrip? For(
        HollowCoreProfile profile, StrandRungChoice? rung = null, string? alternativeSymbol = null,
        PrestressingState? section = null, PrestressingState? landsOn = null,
        bool keepsTheEngineersTransferBasis = false)
    {
        ArgumentNullException.ThrowIfNull(profile);

        // section wins over landsOn for the typed premises, but the cut plate below is read from
        // section alone.
        var lands = section ?? landsOn;
        var ladder = profile.StrandLadder;
        if (ladder is null || ladder.Alternatives.IsEmpty) { return null; }

        // A null symbol, or one BySymbol does not resolve, falls back to the first alternative.
        var alternative = alternativeSymbol is null ? null : ladder.BySymbol(alternativeSymbol);
        alternative ??= ladder.Alternatives[0];

        var pattern = rung switch
        {
            StrandRungChoice.Rung named => alternative.Pattern(named.Name),

            // THE MEMBER'S OWN SCHEDULE CITES ITS PATTERN BY NAME, and that citation is the
            // authority: twelve 13-mm strands in the 200 series tension to a different
            // force than twelve in the 250 series - same total area, different engine.
            StrandRungChoice.TheMembersOwn own =>
                (own.Cited is not null ? alternative.Pattern(own.Cited) : null)
                ?? alternative.Patterns.FirstOrDefault(p => p.StrandCount == own.Strands),

            StrandRungChoice.NoStrands => null,
            null => null
        };

        // Resolved only when a pattern was chosen, so every later use of picked is null-guarded.
        var picked = pattern is null ? null : StrandPatternPick.Resolve(profile, new StrandPatternRef(pattern.Name, alternative.Symbol));

        // The row the table drew, never the catalogue's intact count: where a cut plate
        // decides, the read-back IS the premises - the strands left, and force, area
        // and every position below and on the sheet cover THAT count.
        var sawnBy = (section?.StrandPattern as StrandPatternOrigin.Published)?.Cut;
        // With a cut, the count is the positions left after SawnWith; e.g. a 12-strand pattern
        // whose cut keeps 10 positions gives 10. Without one, the pattern's own count stands.
        var strandsLeft = sawnBy is not null
            ? picked?.SawnWith(sawnBy)?.Positions.Length
            : pattern?.StrandCount;
        var typedPattern = lands?.StrandPattern as StrandPatternOrigin.Published;
        // The typed force is honoured only when the typed published pattern belongs to this
        // profile and this alternative, and its initial stress came from other drawings.
        var typedForce = typedPattern is not null && typedPattern.ProfileId == profile.Id
                         && typedPattern.AlternativeSymbol == alternative.Symbol
            ? PrestressPremises.For(lands!).InitialStressOrigin as InitialStressOrigin.OnOtherDrawings
            : null;

        // The pattern's printed force per strand comes first; the other-drawings force fills in
        // only when the pattern prints none.
        var force = pattern?.ForcePerStrand_kN ?? (typedForce is not null ? picked?.InitialStressOnOtherDrawings?.Force_kN : null);

        var rows = new List<StrandRungRow>();
        
        // Selected for an explicit NoStrands choice, or when the section has neither a pattern nor
        // a layout.
        rows.Add(new StrandRungRow(Rung: null, Label: "No strands", IsSelected: rung is StrandRungChoice.NoStrands || section is { StrandPattern: null, Layout.IsEmpty: true }, Standing: new RungStanding.NotAppraised()));
        
        // Duplicates collapse to one row, but the selected pattern always gets its row, so
        // IsSelected can match by name.
        rows.AddRange(DistinctOffers(alternative, pattern)
            .Select(p => new StrandRungRow(p.Name, RungLabel(profile, p, alternative), IsSelected: p.Name == pattern?.Name, Standing: new RungStanding.NotAppraised())));

        return new StrandLadderStrip
        {
            Heading = "Strand patterns",
            Attribution = SectionPickerCopy.StrandPatternsPublishedBy(profile.Manufacturer),
            Alternatives = ladder.Alternatives
                .Select(a => new StrandAlternativeRow(
                    a.Symbol,
                    SectionPickerCopy.StrandDiameterLabel(PickedProfileSheet.Number(a.Diameter_mm)),
                    IsSelected: a.Symbol == alternative.Symbol))
                .ToImmutableArray(),

            OffersAlternatives = ladder.Alternatives.Length > 1,
            SelectedAlternativeSymbol = alternative.Symbol,

            Rungs = rows.ToArray().ToImmutableArray(),
            StrandAreaByRung_mm2 = alternative.Patterns.ToImmutableDictionary(p => p.Name, p => p.StrandCount * alternative.AreaPerStrand_mm2, StringComparer.Ordinal),
            Selected = pattern is null ? null : new(pattern.Name, alternative.Symbol),

            SelectedTotalArea = pattern is not null && strandsLeft is { } left
                ? PickedProfileSheet.Number(left * alternative.AreaPerStrand_mm2)
                : null,
            SawnStrandsLeft = sawnBy is not null ? strandsLeft : null,

            SelectedPatternDetails = pattern is not null && strandsLeft is { } left2
                ? SawnOrWhole(sawnBy, left2, SectionPickerCopy.SelectedStrandPatternDetails(
                    PickedProfileSheet.Number(left2 * alternative.AreaPerStrand_mm2),
                    force is { } kN ? PickedProfileSheet.Number(left2 * kN) : null))
                : null,

            StrandLine = SectionPickerCopy.StrandLine(StrandLabel(alternative), alternative.Standard),

            StrandSourceNote = alternative.TheDrawingSpellsOutTheStrand
                ? null
                : "The area and standard are read from the producer's own legend, not from this drawing.",

            ForceLine = typedForce is not null
                ? SectionPickerCopy.StrandForceFromOtherDrawingsKept(typedForce.Producer)
                : ForceLineFor(alternative, profile.DrawingNumber, lands is not null && PrestressPremises.InitialStressIsTyped(lands)),

            InitialStressDerivation = picked?.InitialStressDerivation?.ToDerivation(),

            InitialStressSource = picked?.InitialStressSource,
            ReleaseStrengthLine = ladder.ReleaseStrength_MPa is { } release
                ? SectionPickerCopy.ReleaseStrengthStated(PickedProfileSheet.Number(release), profile.DrawingNumber)
                : lands is not null && PrestressPremises.StrengthAtTransferIsTyped(lands)
                    ? "This drawing states no release strength, so the strength at transfer you entered is kept."
                    : keepsTheEngineersTransferBasis && lands?.TransferBasis is ByAge
                    && StrengthAtTransferOrigin.Read(lands) is null
                        ? null
                        : "This drawing states no release strength, so the strength at transfer is cleared: enter it.",

            TranscriptionBoundary = SectionPickerCopy.StrandTranscriptionBoundary(
                profile.DrawingNumber, EveryPatternPublishesAForce(alternative))
        };
    }

    public required ImmutableDictionary<string, double> StrandAreaByRung_mm2 { get; init; }

    /// <summary>
    /// False until AppraisedBy has run.
    /// </summary>
    public bool IsAppraised { get; init; }

    /// <summary>
    /// Skips the "No strands" row and orders the named rungs by total strand area, smallest first;
    /// each rung must be a key of StrandAreaByRung_mm2.
    /// </summary>
    public System.Collections.Generic.IEnumerable<StrandPatternRef> OfferedPatterns =>
        Rungs
            .Select(row => row.Rung)
            .OfType<string>()
            .OrderBy(rung => StrandAreaByRung_mm2[rung])
            .Select(rung => new StrandPatternRef(rung, SelectedAlternativeSymbol));

    /// <summary>
    /// Named rows get the caller's standing under the selected alternative's symbol; the "No
    /// strands" row is marked NotMeasured.
    /// </summary>
    public StrandLadderStrip AppraisedBy(Func<StrandPatternRef, RungStanding> standingOf) => this with
    {
        IsAppraised = true,
        Rungs = Rungs
            .Select(row => row with
            {
                Standing = row.Rung is { } name
                    ? standingOf(new StrandPatternRef(name, SelectedAlternativeSymbol))
                    : new RungStanding.NotMeasured()
            })
            .ToArray()
            .ToImmutableArray()
    };

    /// <summary>
    /// A typed initial stress removes the force line and rebuilds the details from the stored area;
    /// a typed transfer strength removes the release-strength line. Untyped values leave their
    /// lines as they were.
    /// </summary>
    public StrandLadderStrip Answering(RungPremises typed)
    {
        ArgumentNullException.ThrowIfNull(typed);

        return this with
        {
            ForceLine = typed.InitialStress_MPa is null ? ForceLine : null,
            ReleaseStrengthLine = typed.StrengthAtTransfer_MPa is null ? ReleaseStrengthLine : null,
            SelectedPatternDetails = typed.InitialStress_MPa is { } stress && SelectedTotalArea is { } area
                ? SawnOrWhole(SawnStrandsLeft, SectionPickerCopy.SelectedStrandPatternDetailsTyped(area, PickedProfileSheet.Number(stress)))
                : SelectedPatternDetails
        };
    }

    /// <summary>
    /// Wraps the totals in the sawn wording only when For stored a sawn count.
    /// </summary>
    static string SawnOrWhole(int? sawnStrandsLeft, string totals) =>
        sawnStrandsLeft is { } left ? SectionPickerCopy.SawnStrandPatternDetails(left, totals) : totals;

    static string SawnOrWhole(SlabCut? sawnBy, int strands, string totals) =>
        sawnBy is not null ? SectionPickerCopy.SawnStrandPatternDetails(strands, totals) : totals;

    /// <summary>
    /// Yields patterns in catalogue order, keeping the first of each identical Offer key; a later
    /// duplicate still comes through when it is the selected pattern.
    /// </summary>
    internal static System.Collections.Generic.IEnumerable<StrandPattern> DistinctOffers(StrandAlternative alternative, StrandPattern? selected)
    {
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var pattern in alternative.Patterns)
        {
            if (seen.Add(Offer(pattern)) || ReferenceEquals(pattern, selected))
            {
                yield return pattern;
            }
        }
    }

    // identical patterns cost one line
    static string Offer(StrandPattern pattern)
    {
        // The key is the force, or "-" without one, followed by the sorted depths rounded to 0.1
        // mm; e.g. 100 kN with strands at 40.04 and 40 gives "100|40.0|40.0". Only Y is compared,
        // and the strand count shows as the number of depths.
        const string fieldDelimiter = "|";
        var depths = pattern.Positions
            .Select(strand => Math.Round(strand.Y_mm, 1))
            .Order()
            .Select(depth => depth.ToString("0.0", CultureInfo.InvariantCulture));

        return string.Join(fieldDelimiter, depths.Prepend(pattern.ForcePerStrand_kN?.ToString(CultureInfo.InvariantCulture) ?? "-"));
    }

    internal static string ForceLineFor(StrandAlternative alternative, string drawingNumber, bool keepsTypedStress)
    {
        // Null is one of the distinct values, so patterns lacking a force count as a separate
        // case.
        var distinct = alternative.Patterns.Select(p => p.ForcePerStrand_kN).Distinct().ToList();

        // Matches exactly one distinct, non-null force shared by every pattern.
        if (distinct is [{ } one])
        {
            return SectionPickerCopy.StrandForceStated(
                PickedProfileSheet.Number(one), drawingNumber);
        }

        // No patterns or all forces missing gives the no-force prompt; any mix, including one
        // force beside a missing one, gives the differs message.
        return distinct is [] or [null]
            ? keepsTypedStress
                ? "This drawing states no force per strand, so the initial stress you entered is kept."
                : "This drawing states no force per strand, so the initial stress is cleared: enter it."
            : "The tensioning force differs by pattern here - select one for its total initial prestress.";
    }

    /// <summary>
    /// False for an alternative with no patterns; each force must be present and finite.
    /// </summary>
    internal static bool EveryPatternPublishesAForce(StrandAlternative alternative) =>
        !alternative.Patterns.IsEmpty && alternative.Patterns.All(p
            => p is { ForcePerStrand_kN: { } caught } && double.IsFinite(caught));

    // A short row name that RENDERS as the count itself is dropped: the count label alone stands.
    static string RungLabel(HollowCoreProfile profile, StrandPattern pattern, StrandAlternative alternative)
    {
        var shortened = ShortRung(profile, pattern.Name);
        var count = SectionPickerCopy.StrandPatternLabel(
            pattern.StrandCount.ToString(CultureInfo.InvariantCulture),
            PickedProfileSheet.Number(alternative.Diameter_mm));

        // E.g. designation "HC 200/f" gives lead "HC200"; rung "HC200-12" shortens to "12", which
        // matches a count of 12, so only the count label shows; "HC200-12a" keeps "12a" beside the
        // count.
        return shortened == pattern.StrandCount.ToString(CultureInfo.InvariantCulture)
            ? count
            : SectionPickerCopy.NamedStrandPatternLabel(shortened, count);
    }

    // A row whose name does not lead with the designation is kept whole.
    static string ShortRung(HollowCoreProfile profile, string rung)
    {
        // Strips "/f" and every space before comparing.
        var lead = profile.Designation.Replace("/f", string.Empty, StringComparison.Ordinal).Replace(" ", string.Empty, StringComparison.Ordinal);

        // The name must start with the lead followed by a hyphen; otherwise it is returned
        // unchanged.
        return rung.StartsWith(lead + "-", StringComparison.Ordinal) ? rung[(lead.Length + 1)..] : rung;
    }

    /// <summary>
    /// Formats diameter and area per strand through the same number formatter as the rest of the
    /// sheet.
    /// </summary>
    static string StrandLabel(StrandAlternative alternative) => SectionPickerCopy.StrandLabel(
        PickedProfileSheet.Number(alternative.Diameter_mm),
        PickedProfileSheet.Number(alternative.AreaPerStrand_mm2));
}

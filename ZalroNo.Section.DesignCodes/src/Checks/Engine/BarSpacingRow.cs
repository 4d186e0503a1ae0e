using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>
/// The row answering whether the bars are spaced clearly enough: the
/// longitudinal bars and, on a stirrup cage, the links.
/// </summary>
internal static class BarSpacingRow
{
    /// <summary>
    /// The longitudinal bars, judged for the gap between neighbours and the
    /// smallest clear gap, together with the links when the member hosts a
    /// stirrup cage. The worst of them governs the row.
    /// </summary>
    public static DesignCheckResult ForBeam(
        SectionCheckInput basis, RichResultsBuilder rich, bool hostsStirrupCage,
        int numBars, double sectionWidth_mm, double cover_mm, double stirrupDiameter_mm,
        MemberOrientation orientation)
    {
        var project = basis.Project;
        var checkContext = CheckContext<SectionCheckInput, IDesignCase>.For(
            basis, rich, DesignCheckType.DetailingBarSpacing);

        var aggregateSize_mm = project.MaxAggregateSize_mm;
        var k1 = basis.DesignCode.NationalAnnex.BarClearSpacingK1;
        var laps = project.Detailing.Value.Laps;
        var gapNotes = LapRules.GapNotes(basis.Section, laps);
        var layeredShareCaveat = LapRules.LayeredShareCaveat(basis.Section, laps, orientation);

        // Longitudinal bars: spacing between neighbours, plus their contiguity.
        MinimumBarSpacingResult? head = null, contiguity = null;

        // With fewer than two bars there is no gap between neighbours, so both results stay null.
        if (numBars >= 2)
        {
            (head, contiguity) = LongitudinalBars(
                basis, numBars, sectionWidth_mm, cover_mm, stirrupDiameter_mm,
                aggregateSize_mm, k1, orientation, laps);
        }

        // Published whatever governs below, so it stays set even when a link row takes the row
        // over; null when no pair was measured.
        rich.BarClearSpacing = contiguity;

        string? headOverlapCaveat = null, headOverlapNote = null;

        if (head?.S_provided.Value.Millimeters is { } headGap_mm)
        {
            headOverlapCaveat = EC2DetailingChecker.OverlapCaveat(headGap_mm);
            headOverlapNote = EC2DetailingChecker.OverlapDetailNote(headGap_mm);
        }

        var governing = head;

        // Link populations, when the element is a stirrup cage.
        foreach (var linkRow in LinkPopulations(project.Detailing.Value, hostsStirrupCage,
            aggregateSize_mm, k1))
        {
            // The negated test lets a link take over only when strictly worse, or when either
            // ratio is NaN. An equal ratio, say 0.8 against 0.8, keeps the longitudinal bars.
            if (governing is null || !(linkRow.UtilizationRatio <= governing.UtilizationRatio))
            {
                governing = linkRow;
                // The overlap notes belong to the longitudinal bars' gap alone.
                headOverlapCaveat = headOverlapNote = null;
            }
        }

        if (governing is null)
        {
            const string nothingNeedsTwo = "Needs at least two bars";
            const string nothingLapped = "Only lapped bars, which may touch";

            // Laps being present while nothing governs means the measured pairs were all set
            // aside; otherwise there were simply too few bars or no gap to judge.
            var reason = numBars < 2 || laps.IsEmpty
                ? nothingNeedsTwo
                : layeredShareCaveat is { } lifted
                    ? $"{nothingLapped}. {lifted}"
                    : nothingLapped;

            return LapRules.WithDetailNote(
                checkContext.NothingToCheck(reason, null, null, null), gapNotes);
        }

        return checkContext.WithLappedShareOverLayeredLimit(
            checkContext.GeometryRow(governing.UtilizationRatio, governing,
                LapRules.JoinedNotes([headOverlapNote, gapNotes]),
                headOverlapCaveat),
            layeredShareCaveat);
    }

    /// <summary>
    /// The longitudinal bars — the spacing of each bar from the next, and the
    /// smallest clear gap between any pair. On a drawn section both are
    /// measured from the bars themselves; otherwise the spacing follows from
    /// the average bar diameter and the width left between the links, shared
    /// across the gaps between the bars, and one result serves both.
    /// </summary>
    private static (MinimumBarSpacingResult? Head, MinimumBarSpacingResult? Contiguity) LongitudinalBars(
        SectionCheckInput basis, int numBars, double sectionWidth_mm, double cover_mm,
        double stirrupDiameter_mm, double aggregateSize_mm, BarClearSpacingK1 k1,
        MemberOrientation orientation, SectionLaps laps)
    {
        // Either measured pair may come back null, and then its result is null too.
        if (basis.Section is { } drawn)
        {
            return (BuildMeasured(
                    BarSpacingEvaluator.Evaluate(drawn, aggregateSize_mm, k1, orientation, laps),
                    aggregateSize_mm, k1),
                BuildMeasured(
                    BarSpacingEvaluator.SmallestClearGapPair(drawn, orientation, laps),
                    aggregateSize_mm, k1));
        }

        // Average throws on an empty sequence, so without a drawn section the detailing must list
        // at least one bar.
        var barDiameter_mm = basis.Project.Detailing.Value.Bars.Average(b => b.Diameter_mm);
        // Example: width 300, cover 30, links 8, four bars of 20 give 300 − 2·38 − 4·20 = 144 mm,
        // shared over 3 gaps as 48 mm each.
        var gapBetweenBars_mm = sectionWidth_mm
            - 2 * (cover_mm + stirrupDiameter_mm) - numBars * barDiameter_mm;
        var span = EC2DetailingChecker.BuildMinimumBarSpacing(
            barDiameter_mm, gapBetweenBars_mm / (numBars - 1), aggregateSize_mm, k1,
            BarLayerRelation.Within);
        return (span, span);
    }

    private static MinimumBarSpacingResult? BuildMeasured(
        BarSpacingEvaluator.GoverningBarPair? pair, double aggregateSize_mm, BarClearSpacingK1 k1)
        => pair is { } gap
            ? EC2DetailingChecker.BuildMinimumBarSpacing(gap, aggregateSize_mm, k1)
            : null;

    /// <summary>
    /// The spacing populations of the links — the successive link spacing,
    /// and for a closed link the spacing of its transverse legs.
    /// </summary>
    private static IEnumerable<MinimumBarSpacingResult> LinkPopulations(
        DetailingReading detailing, bool hostsStirrupCage,
        double aggregateSize_mm, BarClearSpacingK1 k1)
    {
        // Nothing is yielded unless the member is a cage with enabled links of positive diameter.
        if (!hostsStirrupCage || !detailing.Links.IsEnabled
            || detailing.Links.Diameter_mm <= 0)
        {
            yield break;
        }

        var links = detailing.Links;

        // The successive link spacing is judged only when one has been entered.
        if (links.Spacing_mm > 0)
        {
            yield return EC2DetailingChecker.BuildMinimumSuccessiveLinkSpacing(
                links.Diameter_mm, links.Spacing_mm, aggregateSize_mm, k1);
        }

        // Only a closed link has transverse legs to judge.
        if (links is not LinksReading.ClosedLink closedLink) yield break;

        // The transverse legs are judged only when the placed cage leaves a
        // span for them.
        if (detailing.PlacedCage.Value is { TransverseLegSpan_mm: > 0 } cage)
        {
            yield return EC2DetailingChecker.BuildMinimumStirrupLegSpacing(
                closedLink.Diameter_mm, cage.TransverseLegSpan_mm, closedLink.LegCount,
                aggregateSize_mm, k1);
        }
    }
}

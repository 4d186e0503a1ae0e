using ZalroNo.Section.Core.Localization;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Validation;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// Projects the section's geometry findings onto the selected arrangement's per-bar dots, so that each bar's tooltip and the arrangement's one message apply the same rules and agree with each other.
/// </summary>
public static class ReinforcementPlacementDotsProjection
{
    /// <summary>
    /// A pair of disks count as lying on one row when their depths differ by no more than this, because the depths are exact-decimal millimetres held as floating point.
    /// </summary>
    private const double RowDepthQuantum = 0.01;

    /// <summary>
    /// Projects the section against the arrangement's disks.
    /// </summary>
    /// <param name="problems">The section's geometry problems.</param>
    /// <param name="disks">The arrangement's nominal reinforcement disks.</param>
    /// <param name="convention">The active coordinate convention.</param>
    /// <param name="surfaceIds">The arrangement's bar-disk ids.</param>
    /// <param name="surfaceKind">The arrangement's element kind.</param>
    /// <param name="vocabulary">The consumer's wording family.</param>
    /// <returns>The defective bars of the arrangement together with the arrangement's one message.</returns>
    public static Result Compute(
        IReadOnlyList<GeometryProblem> problems,
        IReadOnlyList<OccupancyDisk> disks,
        CoordinateConvention convention,
        IReadOnlySet<Guid> surfaceIds,
        ElementKind surfaceKind,
        PlacementDotVocabulary vocabulary)
    {
        // All disks are indexed, not only the arrangement's, so that partners from any arrangement
        // or element kind resolve.
        var disksById = new Dictionary<Guid, OccupancyDisk>();
        foreach (var disk in disks)
        {
            // When an id repeats, the first disk is kept and later ones are ignored.
            disksById.TryAdd(disk.Id, disk);
        }

        var perPiece = new Dictionary<Guid, Accumulator>();
        // Each value holds the reporting bar's centre, then the partner's centre, then whether the
        // partner also belongs to this arrangement. Only pairs with that last flag set get named
        // with coordinates in the message, while the pair count still includes every pair.
        var overlapPairs = new Dictionary<(Guid, Guid), (double, double, double, double, bool)>();
        var tooClosePairs = new Dictionary<(Guid, Guid), (double, double, double, double, bool)>();

        foreach (var problem in problems)
        {
            // Only this arrangement's own bars collect findings. Problems reported against unknown
            // disks or other arrangements' disks are skipped, though their disks can still appear
            // as partners.
            if (!disksById.TryGetValue(problem.PieceId, out var surface) || !surfaceIds.Contains(surface.Id))
            {
                continue;
            }

            switch (problem)
            {
                case GeometryProblem.Outside:
                    // A flag is set once however many times the same cause is reported, so bar
                    // counts never double.
                    Accumulate(perPiece, surface).IsOutside = true;
                    break;
                case GeometryProblem.NoCover:
                    Accumulate(perPiece, surface).HasNoCover = true;
                    break;
                // This guarded case must stay above the general overlap case. A link overlap only
                // sets a flag and never enters the partner list or overlapPairs, which is also why
                // no link appears among a row's non-bar partners.
                case GeometryProblem.Overlap overlap when overlap.OtherKind == ElementKind.Link:
                    Accumulate(perPiece, surface).ClashesWithLink = true;
                    break;
                case GeometryProblem.Overlap overlap:
                    Accumulate(perPiece, surface).Overlaps.Add(Describe(disksById, overlap.OtherId));
                    // The ordered key stores a pair once even when both bars report each other,
                    // and the centres kept are those of the first report. The partner must be
                    // among the disks, because the indexer throws KeyNotFoundException for an
                    // unknown id.
                    overlapPairs.TryAdd(Pair(surface.Id, overlap.OtherId), (surface.X_mm, surface.Y_mm, disksById[overlap.OtherId].X_mm, disksById[overlap.OtherId].Y_mm, surfaceIds.Contains(overlap.OtherId)));
                    break;
                case GeometryProblem.TooClose tooClose:
                    Accumulate(perPiece, surface).TooClose.Add(Describe(disksById, tooClose.OtherId));
                    tooClosePairs.TryAdd(Pair(surface.Id, tooClose.OtherId), (surface.X_mm, surface.Y_mm, disksById[tooClose.OtherId].X_mm, disksById[tooClose.OtherId].Y_mm, surfaceIds.Contains(tooClose.OtherId)));
                    break;
            }
        }

        // Every entry has at least one finding, because accumulators are only created when a
        // problem is accumulated.
        var pieces = perPiece.ToDictionary(kv => kv.Key, kv => new PieceDot(kv.Value.Kind, kv.Value.IsOutside, kv.Value.ClashesWithLink, kv.Value.HasNoCover, kv.Value.Overlaps, kv.Value.TooClose, Tooltip(kv.Value, convention, vocabulary)));
        var message = GlobalMessage(perPiece, overlapPairs, tooClosePairs, convention, surfaceKind, vocabulary);
        // AnyError is true exactly when at least one arrangement bar has a dot.
        return new Result(pieces, surfaceKind, message, pieces.Count > 0);
    }

    /// <summary>
    /// Returns the bar's accumulator, creating it on its first finding.
    /// </summary>
    private static Accumulator Accumulate(Dictionary<Guid, Accumulator> perPiece, OccupancyDisk disk)
    {
        if (!perPiece.TryGetValue(disk.Id, out var accumulator))
        {
            // The depth is captured here so that smeared-layer tooltips can state where the layer
            // lies.
            accumulator = new Accumulator(disk.Kind, disk.Y_mm);
            perPiece[disk.Id] = accumulator;
        }

        return accumulator;
    }

    /// <summary>
    /// Orders a pair of identifiers so that each pair is keyed once whichever side reports it.
    /// </summary>
    private static (Guid, Guid) Pair(Guid a, Guid b) =>
        a.CompareTo(b) < 0 ? (a, b) : (b, a);

    /// <summary>
    /// Returns the counted wording, or null when nothing is counted.
    /// </summary>
    private static string? OrAbsent(int count, Func<int, ElementKind, string> word, ElementKind kind) =>
        count <= 0 ? null : word(count, kind);

    /// <summary>
    /// Walks the ranked causes once, joining the segment each cause contributes.
    /// </summary>
    /// <param name="segment">The segment of one finding cause, or its absence.</param>
    /// <returns>The non-empty segments joined by sentence breaks.</returns>
    private static string JoinByCause(Func<GeometryProblem.Cause, string?> segment) =>
        string.Join(". ", GeometryProblem.RankedCauses.Select(segment).Where(s => !string.IsNullOrEmpty(s)));

    /// <summary>
    /// Composes one bar's tooltip from ranked causes, each reporting its own counterpart message.
    /// </summary>
    /// <param name="piece">The bar's accumulated findings.</param>
    /// <param name="c">The active coordinate convention.</param>
    /// <param name="vocabulary">The consumer's wording family.</param>
    private static string Tooltip(Accumulator piece, CoordinateConvention c, PlacementDotVocabulary vocabulary) =>
        JoinByCause(cause => cause switch
        {
            GeometryProblem.Cause.Outside when piece.IsOutside => vocabulary switch
            {
                PlacementDotVocabulary.DiscretePieces => "Outside section bounds",
                PlacementDotVocabulary.SmearedLayers => ReinforcementValidationStrings.OutsideTooltipAtDepth(c, piece.Y_mm),
            },
            GeometryProblem.Cause.LinkClash when piece.ClashesWithLink => "Clashes with the shear links",
            GeometryProblem.Cause.NoCover when piece.HasNoCover => vocabulary switch
            {
                PlacementDotVocabulary.DiscretePieces => ReinforcementValidationStrings.BarTooltipNoCover,
                PlacementDotVocabulary.SmearedLayers => ReinforcementValidationStrings.NoCoverTooltipAtDepth(c, piece.Y_mm),
            },
            GeometryProblem.Cause.Overlap when piece.Overlaps.Count == 1 =>
                ReinforcementValidationStrings.BarTooltipOverlapSingle(c, piece.Overlaps[0].Kind, piece.Overlaps[0].X_mm, piece.Overlaps[0].Y_mm),
            GeometryProblem.Cause.Overlap when piece.Overlaps.Count > 1 =>
                ReinforcementValidationStrings.BarTooltipOverlapMany(piece.Overlaps.Count, piece.Overlaps.Select(p => p.Kind).ToList()),
            GeometryProblem.Cause.TooClose when piece.TooClose.Count == 1 =>
                ReinforcementValidationStrings.BarTooltipSingle(c, piece.TooClose[0].Kind, piece.TooClose[0].X_mm, piece.TooClose[0].Y_mm),
            GeometryProblem.Cause.TooClose when piece.TooClose.Count > 1 =>
                ReinforcementValidationStrings.BarTooltipMany(piece.TooClose.Count, piece.TooClose.Select(p => p.Kind).ToList()),
            _ => null,
        });

    /// <summary>
    /// Composes the arrangement's one message by walking the finding ladder once, each present finding contributing its message followed by its remedy and each absent one contributing nothing.
    /// </summary>
    /// <param name="perPiece">The arrangement's bars that are defective one way or another, keyed by identifier.</param>
    /// <param name="overlapPairs">The arrangement's overlapping pairs, deduplicated.</param>
    /// <param name="tooClosePairs">The arrangement's close-clearance pairs, deduplicated.</param>
    /// <param name="c">The active coordinate convention.</param>
    /// <param name="kind">The bars' element kind.</param>
    /// <param name="vocabulary">The consumer's wording family.</param>
    private static string GlobalMessage(
        Dictionary<Guid, Accumulator> perPiece,
        Dictionary<(Guid, Guid), (double, double, double, double, bool)> overlapPairs,
        Dictionary<(Guid, Guid), (double, double, double, double, bool)> tooClosePairs,
        CoordinateConvention c,
        ElementKind kind,
        PlacementDotVocabulary vocabulary)
    {
        // With no default arm, a vocabulary value outside the two named ones throws
        // SwitchExpressionException. The smeared-layer wording ignores the element kind.
        Func<int, ElementKind, string> outsideCount = vocabulary switch
        {
            PlacementDotVocabulary.DiscretePieces => ReinforcementValidationStrings.OutsideCount,
            PlacementDotVocabulary.SmearedLayers => (n, _) => ReinforcementValidationStrings.LayerOutsideCount(n),
        };
        Func<int, ElementKind, string> noCoverCount = vocabulary switch
        {
            PlacementDotVocabulary.DiscretePieces => ReinforcementValidationStrings.NoCoverCount,
            PlacementDotVocabulary.SmearedLayers => (n, _) => ReinforcementValidationStrings.LayerNoCoverCount(n),
        };
        // Cover, link and outside findings are counted per bar, and overlap and clearance findings
        // per deduplicated pair. For example, when bars A and B each report overlapping the other,
        // each bar's tooltip lists one partner but this count is 1.
        int Count(GeometryProblem.Cause cause) => cause switch
        {
            GeometryProblem.Cause.Outside => perPiece.Values.Count(b => b.IsOutside),
            GeometryProblem.Cause.LinkClash => perPiece.Values.Count(b => b.ClashesWithLink),
            GeometryProblem.Cause.NoCover => perPiece.Values.Count(b => b.HasNoCover),
            GeometryProblem.Cause.Overlap => overlapPairs.Count,
            GeometryProblem.Cause.TooClose => tooClosePairs.Count,
        };
        // Overlap and clearance are not passed through OrAbsent, so they drop out only when their
        // builder returns null or empty for zero pairs. The builder gets only the named pairs plus
        // the full count, so it can report more pairs than it names.
        string? Finding(GeometryProblem.Cause cause) => cause switch
        {
            GeometryProblem.Cause.Outside => OrAbsent(perPiece.Values.Count(b => b.IsOutside), outsideCount, kind),
            GeometryProblem.Cause.LinkClash => OrAbsent(perPiece.Values.Count(b => b.ClashesWithLink), ReinforcementValidationStrings.LinkClashCount, kind),
            GeometryProblem.Cause.NoCover => OrAbsent(perPiece.Values.Count(b => b.HasNoCover), noCoverCount, kind),
            GeometryProblem.Cause.Overlap => ReinforcementValidationStrings.BuildOverlapMessage(c, NamedPairs(overlapPairs), overlapPairs.Count, kind),
            GeometryProblem.Cause.TooClose => ReinforcementValidationStrings.BuildClearanceMessage(c, NamedPairs(tooClosePairs), tooClosePairs.Count, kind),
        };
        string? Segment(GeometryProblem.Cause cause)
        {
            var finding = Finding(cause);
            // Each present finding is followed by its remedy, which is scaled by the same count
            // the finding reports.
            return string.IsNullOrEmpty(finding) ? null : finding + ". " + ReinforcementValidationStrings.PlacementRemedy(cause, Count(cause));
        }

        var headline = JoinByCause(Segment);
        // The closing period is added only when something was reported, so a defect-free
        // arrangement gets an empty message. For example, segments "A. RA" and "B. RB" become "A.
        // RA. B. RB."
        return headline.Length == 0 ? headline : headline + ".";
    }

    /// <summary>
    /// Keeps only the named pairs of one finding family.
    /// </summary>
    private static List<(double, double, double, double)> NamedPairs(Dictionary<(Guid, Guid), (double, double, double, double, bool)> pairs) =>
        pairs.Values.Where(p => p.Item5).Select(p => (p.Item1, p.Item2, p.Item3, p.Item4)).ToList();

    /// <summary>
    /// Composes one row's dot tooltip: each ranked cause shared by the row's own bars contributes the shared count of that cause, or for clearance causes where the partners lie, as one fragment.
    /// </summary>
    /// <param name="result">The arrangement's defect substrate computed from every problem the analysis provides.</param>
    /// <param name="rowY_mm">The depth of the row the dot stands on.</param>
    /// <param name="rowBarIds">The identifiers of the bars the row carries.</param>
    /// <param name="c">The active coordinate convention.</param>
    /// <returns>The row's aggregated tooltip.</returns>
    public static string RowTooltip(Result result, double rowY_mm, IReadOnlyList<Guid> rowBarIds, CoordinateConvention c)
    {
        // Row counts always use the discrete-piece wording, whatever vocabulary built the result.
        int outside = 0, linkClash = 0, noCover = 0;
        var overlaps = new RowFamily();
        var tooClose = new RowFamily();
        var kind = result.SurfaceKind;
        foreach (var id in rowBarIds)
        {
            // Bars that have no finding, or that are not in the result, have no dot and add
            // nothing to the row.
            if (!result.Pieces.TryGetValue(id, out var dot))
            {
                continue;
            }

            if (dot.IsOutside) { outside++; }
            if (dot.ClashesWithLink) { linkClash++; }
            if (dot.HasNoCover) { noCover++; }
            // Partners are not deduplicated across the row's bars. Two row bars overlapping the
            // same non-bar element add it twice to NonBarPartners, while the SortedSet collapses
            // only exactly equal cross-row depths.
            foreach (var partner in dot.OverlapPartners) { overlaps.Add(partner, rowY_mm); }
            foreach (var partner in dot.TooClosePartners) { tooClose.Add(partner, rowY_mm); }
        }

        // With a single other row, Min is simply that row's depth.
        return JoinByCause(cause => cause switch
        {
            GeometryProblem.Cause.Outside => OrAbsent(outside, ReinforcementValidationStrings.OutsideCount, kind),
            GeometryProblem.Cause.LinkClash => OrAbsent(linkClash, ReinforcementValidationStrings.LinkClashCount, kind),
            GeometryProblem.Cause.NoCover => OrAbsent(noCover, ReinforcementValidationStrings.NoCoverCount, kind),
            GeometryProblem.Cause.Overlap => JoinSegments(
                overlaps.WithinRow ? "Bars within this row overlap" : null,
                overlaps.CrossRowDepths.Count switch
                {
                    0 => null,
                    1 => ReinforcementValidationStrings.RowTooltipOverlapOtherRow(c, overlaps.CrossRowDepths.Min),
                    _ => ReinforcementValidationStrings.RowTooltipOverlapOtherRows(c, overlaps.CrossRowDepths),
                },
                overlaps.NonBarPartners.Count is 0 ? null : ReinforcementValidationStrings.BarTooltipOverlapMany(overlaps.NonBarPartners.Count, overlaps.NonBarPartners.Select(p => p.Kind).ToList())),
            GeometryProblem.Cause.TooClose => JoinSegments(
                tooClose.WithinRow ? ReinforcementValidationStrings.RowTooltipWithinRow : null,
                tooClose.CrossRowDepths.Count switch
                {
                    0 => null,
                    1 => ReinforcementValidationStrings.RowTooltipOtherRow(c, tooClose.CrossRowDepths.Min),
                    _ => ReinforcementValidationStrings.RowTooltipOtherRows(c, tooClose.CrossRowDepths),
                },
                tooClose.NonBarPartners.Count is 0 ? null : ReinforcementValidationStrings.BarTooltipMany(tooClose.NonBarPartners.Count, tooClose.NonBarPartners.Select(p => p.Kind).ToList())),
        });
    }

    /// <summary>
    /// Joins the non-empty sentence-whole segments of one ranked cause, or returns null when no segment remains.
    /// </summary>
    private static string? JoinSegments(params string?[] segments)
    {
        // Null segments are filtered out before the cast, so the cast cannot meet null.
        var kept = segments.Where(s => s is not null).Cast<string>().ToList();
        return kept.Count == 0 ? null : string.Join(". ", kept);
    }

    /// <summary>
    /// Describes the disk with the given identifier as a partner.
    /// </summary>
    private static Partner Describe(Dictionary<Guid, OccupancyDisk> disksById, Guid id)
    {
        // The id must be among the disks, because the indexer throws for an unknown id.
        var disk = disksById[id];
        return new Partner(disk.Kind, disk.X_mm, disk.Y_mm);
    }

    /// <summary>
    /// One arrangement bar's accumulated findings between a tooltip and the arrangement's overall result.
    /// </summary>
    /// <param name="kind">The bar's element kind.</param>
    /// <param name="y_mm">The bar's section-local depth.</param>
    private sealed class Accumulator(ElementKind kind, double y_mm)
    {
        public ElementKind Kind { get; } = kind;
        public double Y_mm { get; } = y_mm;
        public bool IsOutside;
        public bool ClashesWithLink;
        public bool HasNoCover;
        /// <summary>
        /// Partners keep the order in which problems were reported, which fixes which partner a
        /// single-partner tooltip names.
        /// </summary>
        public readonly List<Partner> Overlaps = new();
        public readonly List<Partner> TooClose = new();
    }

    /// <summary>
    /// One family (one ranked cause) of a row dot's findings, kept apart from the bars the row itself carries so the row's message can say where the partner lies.
    /// </summary>
    private sealed class RowFamily
    {
        /// <summary>
        /// Whether any member's partner within the cause stands on this row.
        /// </summary>
        public bool WithinRow;

        /// <summary>
        /// The depths of the members' bar partners that stand on other rows.
        /// </summary>
        public readonly SortedSet<double> CrossRowDepths = new();

        /// <summary>
        /// The members' non-bar partners, reported without a depth.
        /// </summary>
        public readonly List<Partner> NonBarPartners = new();

        /// <summary>
        /// Records one member's partner, classified against the row's own depth.
        /// </summary>
        /// <param name="partner">The member's partner.</param>
        /// <param name="rowY_mm">The depth of the row.</param>
        public void Add(Partner partner, double rowY_mm)
        {
            // A bar partner within 0.01 mm of the row depth counts as on this row. For example,
            // with the row at 45.0, a partner at 45.008 sets WithinRow, while one at 45.02 is
            // recorded as another row at 45.02. Non-bar partners are never classified by depth.
            if (partner.Kind != ElementKind.Rebar)
            {
                NonBarPartners.Add(partner);
            }
            else if (Math.Abs(partner.Y_mm - rowY_mm) <= RowDepthQuantum)
            {
                WithinRow = true;
            }
            else
            {
                CrossRowDepths.Add(partner.Y_mm);
            }
        }
    }

    /// <summary>
    /// One bar's partner: its kind and centre, so a finding can be reported against its element kind and, where the element kind is bars, its depth.
    /// </summary>
    /// <param name="Kind">The partner's element kind.</param>
    /// <param name="X_mm">The partner's section-local horizontal position.</param>
    /// <param name="Y_mm">The partner's section-local depth.</param>
    public sealed record Partner(ElementKind Kind, double X_mm, double Y_mm);

    /// <summary>
    /// One arrangement bar's defect status, for the arrangement's own per-bar dots.
    /// </summary>
    /// <param name="Kind">The arrangement's bar-disk element kind.</param>
    /// <param name="IsOutside">Whether the bar lies outside the section bounds.</param>
    /// <param name="ClashesWithLink">Whether the bar overlaps a shear link of the section.</param>
    /// <param name="HasNoCover">Whether the bar lacks the required cover.</param>
    /// <param name="OverlapPartners">The elements whose nominal discs overlap this bar's disc.</param>
    /// <param name="TooClosePartners">The elements whose nominal discs are within the rule-derived clear spacing of this bar's disc without overlapping.</param>
    /// <param name="Tooltip">The bar's defects, joined into one ranked sentence, empty when none applies.</param>
    public sealed record PieceDot(ElementKind Kind, bool IsOutside, bool ClashesWithLink, bool HasNoCover, IReadOnlyList<Partner> OverlapPartners, IReadOnlyList<Partner> TooClosePartners, string? Tooltip)
    {
        /// <summary>
        /// Whether the bar overlaps or is too close to another element.
        /// </summary>
        public bool HasClearanceProblem => OverlapPartners.Count > 0 || TooClosePartners.Count > 0;
    }

    /// <summary>
    /// The geometry's projection onto one selected arrangement.
    /// </summary>
    /// <param name="Pieces">The arrangement's defective bars keyed by disk identifier, each carrying its defects and its tooltip.</param>
    /// <param name="SurfaceKind">The element kind of the selected arrangement's own disks.</param>
    /// <param name="GlobalMessage">The arrangement's one message: each finding this arrangement's bars report, in ranked order and followed by its remedy, sentence-whole, empty when the bars are defect-free.</param>
    /// <param name="AnyError">Whether any of this arrangement's bars carries a finding.</param>
    public sealed record Result(IReadOnlyDictionary<Guid, PieceDot> Pieces, ElementKind SurfaceKind, string GlobalMessage, bool AnyError);
}

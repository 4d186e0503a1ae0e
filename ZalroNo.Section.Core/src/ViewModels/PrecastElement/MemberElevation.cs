using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
///     One member's elevation at the stage being viewed: its length, its supports, its loads, its section cells, its cut blocks and the probe at the picked cut.
/// </summary>
/// <param name="Cells">
///     The reading at the viewed stage with its fill and band taken from the last stage in order, so one run keeps one colour whatever the viewed stage.
/// </param>
public sealed record MemberElevation(double Length_m, ImmutableArray<TextPart> Drawn, string SpanLabel, double LeftSupport_m, double RightSupport_m, StageLoads Loads, ImmutableArray<SectionCell> Cells,
    ImmutableArray<ElevationBlock> Blocks, double? PickedX_m, ImmutableArray<TextPart> ProbeParts)
{
    /// <summary>
    /// Tolerance in metres, 0.000001 m being one micrometre. It is used both for matching lengths
    /// and for matching cut positions.
    /// </summary>
    const double SameLength_m = 0.000001;

    /// <summary>The pick in the long, as words.</summary>
    public string? Probe => ProbeParts.IsEmpty ? null : PrecastElementCopy.Plain(ProbeParts);

    /// <summary>The member's fail zones, read against the last stage. Empty when the member has not been read.</summary>
    public ImmutableArray<FailZone> Zones { get; init; } = ImmutableArray<FailZone>.Empty;

    /// <summary>The probe's reading at the picked cut, or nothing when no cut is picked.</summary>
    public ProbeReading? Reading { get; init; }

    /// <summary>Eta against x at the viewed stage. Empty when the member has not been read.</summary>
    public ImmutableArray<EtaPoint> EtaCurve { get; init; } = ImmutableArray<EtaPoint>.Empty;

    /// <summary>The caption the curve is shown under.</summary>
    public string EtaCaption { get; init; } = "";

    /// <summary>Every link spacing laid on the member, left to right along the long, held to the member's length. Empty when none is laid.</summary>
    public ImmutableArray<ElevationLinkZone> LinkZones { get; init; } = ImmutableArray<ElevationLinkZone>.Empty;

    /// <summary>The link zone that was picked, or nothing when none was picked.</summary>
    public int? PickedLinkZone { get; init; }

    /// <summary>The worst spot of the curve, a failed spot over a passing one, or nothing when the curve is empty or flat.</summary>
    public EtaPoint? EtaPeak
    {
        get
        {
            // A curve whose every eta equals the first, by exact equality, has no peak to show.
            if (EtaCurve.IsEmpty || EtaCurve.All(point => point.Eta == EtaCurve[0].Eta))
                return null;

            // Any failing spot wins over a passing one, even when the passing spot has the higher
            // utilisation. With no failing spot this is null, and the highest utilisation overall
            // is taken.
            var failed = EtaCurve.Where(point => point.Fails).MaxBy(point => point.Utilization);

            return failed ?? EtaCurve.MaxBy(point => point.Utilization);
        }
    }

    /// <summary>Where the curve stands over one longitudinal spot, for reading the value back at the plan's own cursor.</summary>
    public EtaPoint? EtaNearest(double x_m) => EtaCurve.IsEmpty ? null : EtaCurve.MinBy(point => Math.Abs(point.X_m - x_m));

    /// <summary>The curve's spot at the picked cut, or nothing when there is no pick, no spot there, or the spot is the peak itself.</summary>
    public EtaPoint? EtaAtCursor => PickedX_m is { } picked && EtaCurve.Where(point => Math.Abs(point.X_m - picked) <= SameLength_m).FirstOrDefault() is { } point && (EtaPeak is not { } peak || Math.Abs(peak.X_m - point.X_m) > SameLength_m) ? point : null;

    /// <summary>Whether the pick sits where the governing zone's own worst cut does, with the same check, stage and eta.</summary>
    public bool ProbeRepeatsGoverning => Reading is { } reading && Zones.FirstOrDefault(zone => zone.Governs) is { } zone && zone.Check == reading.Check && zone.Stage == reading.Stage && zone.Eta == reading.Eta && Math.Abs(zone.Peak_m - reading.X_m) <= SameLength_m;

    /// <summary>Builds one member's elevation, staging its own section reading for the picked cut.</summary>
    /// <returns>The elevation.</returns>
    public static MemberElevation Of(PrecastMember member, Stage stage, MemberReading? reading, ElevationShown shown, int? picked, ImmutableArray<CutRefusal> refusals, string? profileRefusal)
    {
        ArgumentNullException.ThrowIfNull(member);
        ArgumentNullException.ThrowIfNull(shown);

        var supports = member.Stages.SupportsAt(stage);
        // A reading only counts when its length matches the member's to within SameLength_m. A
        // reading left from another length drops the cells, loads, zones, curve and pick rather
        // than drawing them against the wrong span.
        var read = reading is not null && Math.Abs(reading.Length_m - member.Length_m) <= SameLength_m;
        // The last stage in order is the one colours and fail zones are read against.
        var worst = Stages.InOrder[^1];

        // Zip pairs cells by position, and each cell takes its fill and band from the last stage.
        // A run therefore keeps one colour as the viewed stage changes.
        var cells = read
            ? SectionCells.Of(reading!, stage, shown.Utilisation).Zip(SectionCells.Of(reading!, worst, shown.Utilisation), (staged, atWorst) => staged with { Fill = atWorst.Fill, Band = atWorst.Band }).ToImmutableArray()
            : ImmutableArray<SectionCell>.Empty;
        var loads = StageLoads.Of(member, stage, read ? reading : null);
        // A negative or out-of-range pick gives no cut, so WithPick clears the probe. The
        // null-forgiving reading is sound here because read already proved it non-null.
        var cut = read && picked is { } at && at >= 0 && at < reading!.Sections.Length ? reading!.Sections[at] : null;

        // Block and link zone ends are clamped to the member's length. Refusals list blocks from
        // 1, hence index + 1.
        return new MemberElevation
        (
            member.Length_m,
            read ? MemberDrawingCopy.Drawn(stage) : profileRefusal is { Length: > 0 } refused ? MemberDrawingCopy.RefusedCaption(refused) : ImmutableArray<TextPart>.Empty,
            MemberDrawingCopy.Span(supports.Right.X_m - supports.Left.X_m),
            supports.Left.X_m,
            supports.Right.X_m,
            loads,
            cells,
            member.CutBlocks.Select((block, index) => new ElevationBlock(Math.Min(block.FromX_m, member.Length_m), Math.Min(block.ToX_m, member.Length_m), PlanCopy.Labelled(index, block), refusals.Any(refusal => refusal.Blocks.Contains(index + 1)))).ToImmutableArray(),
            null,
            ImmutableArray<TextPart>.Empty
        )
        {
            // Zones read the last stage, but the curve reads the viewed stage.
            Zones = read ? SectionCells.ZonesOf(reading!, worst, cells) : ImmutableArray<FailZone>.Empty,
            EtaCurve = read ? SectionCells.CurveIn(reading!, stage) : ImmutableArray<EtaPoint>.Empty,
            EtaCaption = MemberDrawingCopy.EtaIn(stage),
            LinkZones = member.LinkZones.Select((zone, index) => new ElevationLinkZone(Math.Min(zone.From_m, member.Length_m), Math.Min(zone.To_m, member.Length_m), zone.Spacing_mm, LinkZonesCopy.Short(index + 1), LinkZonesCopy.Cage(zone))).ToImmutableArray()
        }.WithPick(cut, stage, reading);
    }

    /// <summary>
    ///     Puts the picked cut on the elevation: its position, the probe's words and the probe's reading, or clears them when nothing is picked.
    /// </summary>
    internal MemberElevation WithPick(SectionReading? picked, Stage stage, MemberReading? reading)
        => this with
        {
            PickedX_m = picked?.X_m,
            ProbeParts = picked is null ? ImmutableArray<TextPart>.Empty : SectionCells.Probe(picked, stage, reading!.OncePerMember),
            Reading = picked is null ? null : SectionCells.ReadingAt(picked, stage, reading!.OncePerMember)
        };
}

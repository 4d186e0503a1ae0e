using System.Collections.Immutable;
using System.Globalization;

using ZalroNo.DesignCodes.Reinforcement;
using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// The breadth-wise picture of one precast element — what
/// <see cref="ElevationPlan"/> is for the span: cores, strands with their bonded
/// and debonded runs, cut blocks, loads and the labelled edges.
/// </summary>
public sealed partial record MemberPlan(
    double Length_m,
    double Width_mm,
    string LengthLabel,
    string WidthLabel,
    ImmutableArray<PlanBand> Cores,
    ImmutableArray<PlanStrand> Strands,
    ImmutableArray<PlanBlock> Blocks,
    ImmutableArray<PlanLoad> Loads,
    string LeftEdgeLabel,
    string RightEdgeLabel)
{
    public ImmutableArray<PlanBarLevel> BarLevels { get; init; } = ImmutableArray<PlanBarLevel>.Empty;

    /// <remarks>
    /// Only the loads whose window covers <paramref name="stage"/> are drawn.
    /// </remarks>
    /// <param name="freeEdges">Which edges are free; shown on the diagram's left
    /// and right ends.</param>
    public static MemberPlan Of(
        PrecastMember member, int? selected,
        ImmutableArray<CutRefusal> refusals, Stage stage,
        PrecastFreeEdges freeEdges)
    {
        ArgumentNullException.ThrowIfNull(member);
        var across = SlabAcross.Of(member.Section);
        // The switch has no default arm, so an undefined enum value throws.
        var (leftFree, rightFree) = freeEdges switch
        {
            PrecastFreeEdges.NotStated or PrecastFreeEdges.None => (false, false),
            PrecastFreeEdges.Left => (true, false),
            PrecastFreeEdges.Right => (false, true),
            PrecastFreeEdges.Both => (true, true),
        };
        var length_m = member.Length_m;
        var blocks = member.CutBlocks;
        // Labels use the invariant culture, so the decimal point is always '.'. Refusals number
        // blocks from one, hence index + 1.
        return new MemberPlan(
            Length_m: length_m,
            Width_mm: across.Width_mm,
            LengthLabel: string.Create(CultureInfo.InvariantCulture, $"{member.Length_m:0.###} m"),
            WidthLabel: string.Create(CultureInfo.InvariantCulture, $"{across.Width_mm:0} mm"),
            Cores: across.Cores,
            Strands: [.. across.Strands.Select(strand => new PlanStrand(
                strand.Across_mm,
                Runs(
                    length_m, strand.Debonding,
                    blocks.Where(block => block.Cuts(strand.Across_mm, across.StrandFootprint_mm)))))],
            Blocks: [.. blocks.Select((block, index) => new PlanBlock(
                Index: index,
                Name: PlanCopy.Name(index),
                FromX_m: block.FromX_m,
                ToX_m: block.ToX_m,
                // A block described for a wider breadth is drawn clamped to the
                // current one.
                FromY_mm: Math.Min(block.FromLeftEdge_mm, across.Width_mm),
                ToY_mm: Math.Min(block.ToLeftEdge_mm, across.Width_mm),
                IsSelected: index == selected,
                IsRefused: refusals.Any(refusal => refusal.Blocks.Contains(index + 1))))],
            Loads: [.. member.Loads
                .Where(load => load.Window.Covers(stage))
                .Select(load => PlanLoad.Of(load, length_m, across.Width_mm))
                .OfType<PlanLoad>()],
            // The ticks sit at the diagram's own ends, and the nearer side is left.
            LeftEdgeLabel: PlanCopy.Edge("left edge", leftFree),
            RightEdgeLabel: PlanCopy.Edge("right edge", rightFree))
        {
            // Bars are grouped by height in ascending order; each level records whether any top
            // and any other bar lies there.
            BarLevels = [.. across.Bars
                .GroupBy(bar => bar.Y_mm)
                .OrderBy(level => level.Key)
                .Select(level => new PlanBarLevel(
                    level.Key,
                    PlanCopy.BarLayers(
                        level.Any(bar => bar.Top),
                        level.Any(bar => !bar.Top))))],
        };
    }

    /// <summary>
    /// The strand's runs along the member: the debonded ends and the bonded run
    /// between them, interrupted wherever a cut block takes the strand.
    /// </summary>
    private static ImmutableArray<PlanRun> Runs(
        double length_m,
        DebondedLengths lengths,
        IEnumerable<PrecastCutBlock> cutting)
    {
        var runs = ImmutableArray.CreateBuilder<PlanRun>();

        void AddRuns(double from, double to)
        {
            // Splits the stretch from..to into a left debonded end, a bonded middle and a right
            // debonded end; each piece is added only when it has positive length. For a 6 m member
            // with 1 m left and 0.5 m right debonded, 0..6 gives debonded 0–1, bonded 1–5.5 and
            // debonded 5.5–6.
            var fromX_m = Math.Min(to, lengths.Left_m);
            if (from < fromX_m) runs.Add(new PlanRun.Debonded(from, fromX_m));
            var bondedFromX_m = Math.Max(from, lengths.Left_m);
            var bondedToX_m = Math.Min(to, length_m - lengths.Right_m);
            if (bondedFromX_m < bondedToX_m) runs.Add(new PlanRun.Bonded(bondedFromX_m, bondedToX_m));
            var rightFromX_m = Math.Max(from, length_m - lengths.Right_m);
            if (rightFromX_m < to) runs.Add(new PlanRun.Debonded(rightFromX_m, to));
        }

        var from = 0.0;
        // Blocks are taken in order of their start, so each gap between blocks is added once, left
        // to right.
        foreach (var block in cutting.OrderBy(block => block.FromX_m))
        {
            // A block starting past the end is clamped to the length. A block starting before
            // from, because it overlaps an earlier one, gives from > to, and then nothing is
            // added.
            AddRuns(from, Math.Min(block.FromX_m, length_m));
            // Max keeps from from moving backwards when a block ends inside an earlier, longer
            // one.
            from = Math.Max(from, block.ToX_m);
        }
        // The stretch after the last block; with no cutting blocks this is the whole length.
        AddRuns(from, length_m);
        return runs.ToImmutable();
    }
}

/// <summary>
/// One load on the member, for the diagram to draw where it lies rather than just
/// how high. A strip is centred on the middle of the breadth shifted by its offset,
/// as wide as it reaches, and clipped to the breadth.
/// </summary>
public sealed record PlanLoad(
    string Name, double FromX_m, double ToX_m,
    double FromY_mm, double ToY_mm, bool IsPoint)
{
    /// <summary>The load as drawn on the plan, or null where it has no strip
    /// across the breadth to draw — a ledge line, say.</summary>
    public static PlanLoad? Of(PrecastLoad load, double length_m, double width_mm)
    {
        ArgumentNullException.ThrowIfNull(load);
        // Uniform and trapezoid loads not placed as a strip return null and are dropped from the
        // plan.
        return load.Shape switch
        {
            PrecastLoadShape.Point point => Placed(load.Name, point.X_m, point.X_m, point.Across, isPoint: true),
            PrecastLoadShape.Line line => Spread(load.Name, line.Along, line.Across),
            PrecastLoadShape.Uniform { Across: PrecastPlacement.Strip strip } uniform
                => Spread(load.Name, uniform.Along, strip),
            PrecastLoadShape.Trapezoid { Across: PrecastPlacement.Strip strip } trapezoid
                => Spread(load.Name, trapezoid.Along, strip),
            PrecastLoadShape.Uniform or PrecastLoadShape.Trapezoid or PrecastLoadShape.LedgeLine => null,
        };

        PlanLoad Spread(
            string name, PrecastExtent along, PrecastPlacement.Strip strip) => along switch
            {
                PrecastExtent.FullLength => Placed(name, 0, length_m, strip, isPoint: false),
                PrecastExtent.Between { Start_m: var start, End_m: var end }
                    => Placed(name, start, Math.Min(end, length_m), strip, isPoint: false),
            };

        PlanLoad Placed(
            string name, double fromX_m, double toX_m,
            PrecastPlacement.Strip strip, bool isPoint)
        {
            // Offset and strip width are in metres, the breadth in millimetres; half is half the
            // strip width. With a 1200 mm breadth, a 0.3 m offset and a 0.4 m strip, the centre is
            // 900 and the strip spans 700–1100 mm.
            var centre = width_mm / 2 + strip.Offset_m * 1000;
            var half = strip.Width_m * 500;
            // A strip lying wholly off the breadth clamps to a zero-width strip at that edge.
            return new PlanLoad(
                Name: name,
                FromX_m: fromX_m, ToX_m: toX_m,
                FromY_mm: Math.Clamp(centre - half, 0, width_mm),
                ToY_mm: Math.Clamp(centre + half, 0, width_mm),
                IsPoint: isPoint);
        }
    }
}

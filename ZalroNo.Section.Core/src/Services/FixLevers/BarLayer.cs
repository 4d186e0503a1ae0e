using ZalroNo.Section.Core.State;
using System.Collections.Immutable;
using System.Runtime.InteropServices;

namespace ZalroNo.Section.Core.Services.FixLevers;

/// <summary>
/// Which row of a beam's bars a lever works on. The count and size levers act on one outer row and leave
/// the other bars alone.
/// </summary>
/// <param name="Face">The face of the section the row lies against.</param>
/// <param name="Bars">That row's bars, nearest x first; a row is countable only when every bar on it is one diameter.</param>
internal sealed record BarLayer(LayerFace Face, ImmutableArray<ReinforcementBarState> Bars)
{
    /// <summary>
    /// Bars whose heights differ by less than this count as one row. The same tolerance decides
    /// whether the whole section has only one row.
    /// </summary>
    private const double SameRow_mm = 1d;

    /// <summary>
    /// The diameter every bar on the row shares — what the size lever steps from.
    /// </summary>
    public double Diameter_mm => Bars[0].Diameter;

    /// <summary>
    /// Returns an empty result for slabs and for fewer than two bars. A row that Usable rejects is
    /// left out, so the result may hold zero, one or two rows.
    /// </summary>
    public static ImmutableArray<BarLayer> OuterLayersOf(ApplicationState state)
    {
        ImmutableList<ReinforcementBarState> bars = state.Reinforcement.Bars;
        if (state.IsSlab || bars.Count < 2) return [];

        double bottom = bars.Min(b => b.Y);
        double top = bars.Max(b => b.Y);
        // When every bar lies within the tolerance of one height there is only one row. It counts
        // as the top face if it sits above half the overall height.
        if (top - bottom < SameRow_mm)
        {
            double y = bottom;
            return Usable(RowAt(bars, y, y > state.Geometry.OverallHeight / 2 ? LayerFace.Top.Instance : LayerFace.Bottom.Instance));
        }

        // Bottom row first, then top.
        return [.. Usable(RowAt(bars, bottom, LayerFace.Bottom.Instance)), .. Usable(RowAt(bars, top, LayerFace.Top.Instance))];
    }

    private static BarLayer RowAt(IEnumerable<ReinforcementBarState> bars, double y, LayerFace face) =>
        new(face, [.. bars.Where(b => Math.Abs(b.Y - y) < SameRow_mm).OrderBy(b => b.X)]);

    /// <summary>
    /// At least two bars are needed so the row has two ends to spread between. Diameters must match
    /// exactly, since the size lever steps from one shared diameter.
    /// </summary>
    private static ImmutableArray<BarLayer> Usable(BarLayer layer) =>
        layer.Bars.Length >= 2 && layer.Bars.All(b => b.Diameter.Equals(layer.Diameter_mm))
            ? [layer]
            : ImmutableArray<BarLayer>.Empty;

    /// <summary>
    /// The state with <paramref name="added"/> bars on this row, all bars spread evenly between the row's
    /// outer bars.
    /// </summary>
    public LeverStep WithBarsAdded(ApplicationState state, int added)
    {
        int count = Bars.Length + added;
        double first = Bars[0].X;
        // Worked example: bars at x 50, 150 and 250 with 2 added gives count 5 and pitch 50. The
        // existing bars take slots 0 and 1, the last bar slot 4, and the new bars slots 2 and 3.
        double pitch = (Bars[^1].X - first) / (count - 1);
        double Slot(int slot) => first + slot * pitch;

        // The bars are keyed by Id so WithBars replaces them in place and keeps the order of the
        // other bars.
        Dictionary<Guid, ReinforcementBarState> moved = Bars
            .Select((bar, i) => bar with { X = Slot(i == Bars.Length - 1 ? count - 1 : i) })
            .ToDictionary(b => b.Id);
        double y = Bars[0].Y;
        // New bars take the row's height and the first bar's anchorage.
        IEnumerable<ReinforcementBarState> extra = Enumerable.Range(Bars.Length - 1, added)
            .Select(slot => ReinforcementBarState.Create(Slot(slot), y, Diameter_mm) with { Anchorage = Bars[0].Anchorage });
        return new LeverStep(new LeverChange.BarsAdded(Face, Diameter_mm, Bars.Length, count), WithBars(state, moved, extra));
    }

    /// <summary>
    /// The state with every bar on this row at <paramref name="diameter_mm"/>, each moved inward by half the
    /// change so the row keeps its outer faces.
    /// </summary>
    public LeverStep AtDiameter(ApplicationState state, double diameter_mm)
    {
        // Worked example: going from 16 to 20 mm gives half = 2. A bottom bar's centre rises 2, so
        // its underside stays at y − 8. The end bars move 2 toward the middle. A smaller diameter
        // gives a negative half, and the bars move outward.
        double half = (diameter_mm - Diameter_mm) / 2;
        double inward = Face is LayerFace.Bottom ? half : -half;
        Dictionary<Guid, ReinforcementBarState> moved = Bars
            .Select((bar, i) => bar with
            {
                Diameter = diameter_mm,
                Y = bar.Y + inward,
                X = i == 0 ? bar.X + half : i == Bars.Length - 1 ? bar.X - half : bar.X
            })
            .ToDictionary(b => b.Id);
        return new LeverStep(new LeverChange.LayerDiameter(Face, Bars.Length, Diameter_mm, diameter_mm), WithBars(state, moved, []));
    }

    /// <summary>The state with <paramref name="moved"/> applied to the bars they key and <paramref name="added"/> appended.</summary>
    private static ApplicationState WithBars(
        ApplicationState state,
        IReadOnlyDictionary<Guid, ReinforcementBarState> moved,
        IEnumerable<ReinforcementBarState> added) =>
        state with
        {
            Reinforcement = state.Reinforcement with
            {
                Bars = [.. state.Reinforcement.Bars.Select(b => moved.GetValueOrDefault(b.Id, b)), .. added]
            }
        };
}

namespace ZalroNo.Section.Core.ViewModels.Reinforcement;

using System.Collections.Immutable;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;

/// <summary>
/// Adds one reinforcing bar to the rows of a simple beam. The bar never goes beyond the
/// outermost bars of the bottom row. It is kept clear of the links and at a clear spacing
/// from the bars beside it.
/// </summary>
/// <remarks>
/// The bar goes into the first row, in order of height, that has room for it. Each row is
/// laid out again evenly when it takes the new bar. The bottom row keeps its two end bars
/// where they are. When no row has room, a new row is started one clear spacing beyond the
/// last row.
/// </remarks>
internal static class BeamBottomBarPlacement
{
    /// <summary>
    /// Bars within this distance below the top of the region count as top bars and never take the
    /// new bar.
    /// </summary>
    private const double BarRowTolerance = 5;
    private const double MinimumClearCover = 20;
    private const double AggregateAllowance = 5;
    private const double Tolerance = 1e-6;

    /// <summary>
    /// The state with one more bar added, or <see langword="null"/> when there is no bottom
    /// row of at least two bars, or when no row has room for another bar.
    /// </summary>
    public static ReinforcementState? AddTo(ApplicationState state, double cover)
    {
        ReinforcementState reinforcement = state.Reinforcement;
        double diameter = reinforcement.DefaultDiameter;
        BarCentreRegion? region = BarCentreRegion.Of(state.Geometry, diameter, cover);
        if (region is null)
        {
            return null;
        }

        // Bars below the top of the region, grouped into rows by height and ordered by
        // height. Each row is sorted from left to right.
        ReinforcementBarState[][] rows = [.. reinforcement.Bars
            .Where(bar => bar.Y < region.TopY - BarRowTolerance)
            .GroupBy(bar => Math.Round(bar.Y / 5))
            .OrderBy(row => row.Key)
            .Select(row => row.OrderBy(bar => bar.X).ToArray())];

        ReinforcementBarState[]? bottom = rows.FirstOrDefault();
        // The bottom row's end bars bound every row, so fewer than two bars leave no span.
        if (bottom is null || bottom.Length < 2)
        {
            return null;
        }

        double left = bottom[0].X;
        double right = bottom[^1].X;
        // For a 16 bar and 20 aggregate this gives 25. For a 32 bar and 10 aggregate it gives 32.
        double clear = Math.Max(MinimumClearCover, Math.Max(diameter, state.Concrete.MaxAggregateSize_mm + AggregateAllowance));
        ObstacleRegion? link = ReinforcementOccupancy.LinkRegion(StirrupCage.For(state));

        foreach (ReinforcementBarState[] row in rows)
        {
            double y = row.Average(bar => bar.Y);
            ReinforcementState? added = Place(row, y);
            if (added is not null)
            {
                return added;
            }
        }

        // No row had room, so start a new row one clear spacing beyond the last row.
        // When that is not below the top of the region, no bar can be added.
        double y0 = rows[^1].Max(bar => bar.Y + bar.Diameter / 2) + clear + diameter / 2;
        if (y0 >= region.TopY)
        {
            return null;
        }

        return Place([], y0);

        ReinforcementState? Place(ReinforcementBarState[] row, double y)
        {
            if (region.SpanAt(y) is not (double regionLeft, double regionRight))
            {
                return null;
            }

            // The bottom row runs between its own end bars. Every other row is also kept
            // inside the region's span at its height.
            double lo = row == bottom ? left : Math.Max(left, regionLeft);
            double hi = row == bottom ? right : Math.Min(right, regionRight);
            if (hi <= lo)
            {
                return null;
            }

            int count = row.Length + 1;
            // The new bar takes slot count / 2. In a row of three it takes slot 2 of 0 to 3, and
            // with lo 40 and hi 260 the slots sit at 40, 113.3, 186.7 and 260.
            int insertion = count / 2;
            double XOf(int index) => count == 1 ? (lo + hi) / 2 : lo + ((hi - lo) * index) / (count - 1);

            double middle = (lo + hi) / 2;
            double Settle(double x, double y, double barDiameter)
            {
                if (link is not ObstacleRegion cage || !Clashes(x))
                {
                    return x;
                }

                // The search steps one unit each way, up to a bar diameter plus the clear spacing.
                // When nothing is free, the bar keeps its first position.
                for (double step = 1; step <= barDiameter + clear; step++)
                {
                    foreach (double candidate in new[] { x - step, x + step }.OrderBy(at => Math.Abs(at - middle)))
                    {
                        if (!Clashes(candidate))
                        {
                            return candidate;
                        }
                    }
                }

                return x;

                bool Clashes(double at) => ReinforcementPlacementValidator.ClashesWith(
                    new OccupancyDisk(Guid.Empty, at, y, barDiameter, ElementKind.Rebar), cage);
            }

            // The new bar goes into the middle of the row, and the row's other bars are
            // spaced evenly around it. A bar that clashes with a link is moved along the row
            // to the nearest free place, toward the middle first.
            ReinforcementBarState candidate = ReinforcementBarState.Create(Settle(XOf(insertion), y, diameter), y, diameter);
            // Bars other than the bottom end bars skip the new bar's slot and take the row's mean
            // height.
            List<ReinforcementBarState> newRow = [.. row.Select((bar, index) =>
                row == bottom && (index == 0 || index == row.Length - 1)
                    ? bar
                    : bar with { X = Settle(XOf(index < insertion ? index : index + 1), y, bar.Diameter), Y = y })];
            newRow.Insert(insertion, candidate);

            // Neighbouring centres must be at least the two radii plus the clear spacing apart.
            // Two 16 bars with clear 25 need 41. Tolerance lets an exact fit pass despite
            // rounding.
            if (newRow.Zip(newRow.Skip(1), (a, b) => (a, b)).Any(pair => pair.b.X - pair.a.X < (pair.a.Diameter + pair.b.Diameter) / 2 + clear - Tolerance))
            {
                return null;
            }

            HashSet<Guid> moved = [.. row.Select(bar => bar.Id)];
            // The row's own bars are left out, so their old positions are not checked against
            // their new ones.
            ReinforcementBarState[] others = [.. reinforcement.Bars.Where(bar => !moved.Contains(bar.Id))];
            if (!BarSetPlacement.AllFit(newRow, others, state))
            {
                return null;
            }

            Dictionary<Guid, ReinforcementBarState> replacements = newRow.ToDictionary(bar => bar.Id);
            return reinforcement with
            {
                Bars = [.. reinforcement.Bars.Select(bar => replacements.GetValueOrDefault(bar.Id, bar)), candidate],
            };
        }
    }
}

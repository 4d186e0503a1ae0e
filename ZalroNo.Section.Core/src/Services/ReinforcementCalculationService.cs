using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;

namespace ZalroNo.Section.Core.Services
{
    /// <summary>
    /// Service for calculating reinforcement layouts and positions
    /// </summary>
    public static class ReinforcementCalculationService
    {
        /// <summary>
        /// Calculates the bar positions for a row of reinforcement bars
        /// </summary>
        public static IReadOnlyList<ReinforcementBarState> CalculateRowBars(double y, int barCount, double diameter, double sectionWidth, double sideCover)
        {
            if (barCount <= 0)
                return Array.Empty<ReinforcementBarState>();

            var bars = new List<ReinforcementBarState>(barCount);
            // Cover is measured to the bar face, so each end bar centre sits half a diameter
            // further in. With width 300, cover 40 and diameter 20, centres run from 50 to 250,
            // and three bars sit at 50, 150 and 250.
            var startX = sideCover + diameter / 2;
            var endX = sectionWidth - sideCover - diameter / 2;

            // A single bar is centred on the width regardless of cover, and this also keeps the
            // spacing below from dividing by zero.
            if (barCount == 1)
            {
                bars.Add(ReinforcementBarState.Create(sectionWidth / 2, y, diameter));
            }
            else
            {
                var spacing = (endX - startX) / (barCount - 1);
                for (var i = 0; i < barCount; i++)
                {
                    var x = startX + i * spacing;
                    bars.Add(ReinforcementBarState.Create(x, y, diameter));
                }
            }

            return bars;
        }

        /// <summary>
        /// Calculates the effective cover for a row of bars
        /// </summary>
        public static double CalculateEffectiveCover(double y, double diameter, double sectionHeight, bool isTop)
        {
            // This is the distance from the bar face to the nearer edge. A top bar at y 450 of
            // diameter 20 in a 500 deep section has cover 40.
            return isTop 
                ? sectionHeight - y - diameter / 2 
                : y - diameter / 2;
        }

        /// <summary>
        /// Checks if two bars are below the required clearance
        /// </summary>
        public static bool AreBarsBelowClearance(ReinforcementBarState bar1, ReinforcementBarState bar2)
        {
            return ReinforcementPlacementValidator.IsBelowClearance(Disk(bar1), Disk(bar2), PlacementEnvironment.MinimumClearance_mm);
        }

        private static OccupancyDisk Disk(ReinforcementBarState bar) =>
            new(bar.Id, bar.X, bar.Y, bar.Diameter, ElementKind.Rebar);

        /// <summary>
        /// Checks if any bars in a collection are below clearance
        /// </summary>
        public static bool HasAnyBarsBelowClearance(IReadOnlyList<ReinforcementBarState> bars)
        {
            // Checks every pair once and stops at the first clash. An empty list or a single bar
            // gives false.
            for (var i = 0; i < bars.Count; i++)
            {
                for (var j = i + 1; j < bars.Count; j++)
                {
                    if (AreBarsBelowClearance(bars[i], bars[j]))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Groups bars by their Y position
        /// </summary>
        public static IReadOnlyList<IGrouping<double, ReinforcementBarState>> GroupBarsByY(IReadOnlyList<ReinforcementBarState> bars)
        {
            // Grouping uses exact double equality, so rows whose Y differs only by rounding stay
            // separate. Groups are returned by ascending Y.
            return bars.GroupBy(b => b.Y).OrderBy(g => g.Key).ToList();
        }

        /// <summary>
        /// Calculates the X positions for bars in a row
        /// </summary>
        public static IReadOnlyList<double> CalculateBarXPositions(int barCount, double sectionWidth, double sideCover, double diameter)
        {
            // This repeats the layout in CalculateRowBars, so both must change together. Note that
            // the parameter order differs.
            if (barCount <= 0)
                return Array.Empty<double>();

            var positions = new List<double>(barCount);
            var startX = sideCover + diameter / 2;
            var endX = sectionWidth - sideCover - diameter / 2;

            if (barCount == 1)
            {
                positions.Add(sectionWidth / 2);
            }
            else
            {
                var spacing = (endX - startX) / (barCount - 1);
                for (var i = 0; i < barCount; i++)
                {
                    positions.Add(startX + i * spacing);
                }
            }

            return positions;
        }
    }
}

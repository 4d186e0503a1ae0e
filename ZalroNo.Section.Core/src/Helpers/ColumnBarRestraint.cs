using System;
using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Loads;

namespace ZalroNo.Section.Core.Helpers;

/// <summary>
/// Which bars a construction link's corners and legs hold, and how far compressed bars
/// sit from them.
/// </summary>
public static class ColumnBarRestraint
{
    /// <summary>
    /// The bars in compression for any of <paramref name="ulsCases"/>: for each case whose
    /// design actions do not put the whole section in tension, every bar outside that
    /// case's tension partition.
    /// </summary>
    public static IReadOnlySet<ReinforcementBarState> CompressedBars(
        ConcreteSection section,
        IReadOnlyList<ReinforcementBarState> bars,
        MemberType memberType,
        MinimumEccentricityMode minimumEccentricity,
        IEnumerable<IDesignCase> ulsCases)
    {
        // A set, so a bar compressed in several cases is counted once.
        var compressed = new HashSet<ReinforcementBarState>();
        foreach (IDesignCase designCase in ulsCases)
        {
            UlsDesignActions actions = UlsDesignActions.For(designCase, section, memberType, minimumEccentricity);
            TensionPartition partition = section.PartitionTensionBars(actions.N, actions.Mx, actions.My);
            // A case that puts the whole section in tension adds no bars.
            if (!partition.IsWhollyTensile)
            {
                compressed.UnionWith(bars.Where(b => !partition.BarIds.Contains(b.Id)));
            }
        }
        return compressed;
    }

    /// <summary>
    /// The largest distance from a compressed bar's centre to the nearest bar the cage
    /// holds. Zero with no compressed bars.
    /// </summary>
    public static double FarthestFromAHeldBar_mm(
        IReadOnlyList<ReinforcementBarState> bars,
        IReadOnlySet<ReinforcementBarState> compressed,
        StirrupCage.Placed cage,
        int legs)
    {
        // Empty compressed bars give 0 through DefaultIfEmpty. Otherwise each compressed bar's
        // distance is to its nearest held bar, and a held bar is at 0.
        var held = HeldByTheCage(bars, cage, legs);
        return compressed
            .Select(b => held.Min(h => Distance(b, h)))
            .DefaultIfEmpty(0)
            .Max();
    }

    private static double Distance(ReinforcementBarState a, ReinforcementBarState b) =>
        Math.Sqrt(Math.Pow(a.X - b.X, 2) + Math.Pow(a.Y - b.Y, 2));

    /// <summary>
    /// The bars a cage holds: the bar nearest each corner of the link's centreline, and
    /// the lowest and highest bar on each intermediate leg.
    /// </summary>
    private static HashSet<ReinforcementBarState> HeldByTheCage(IReadOnlyList<ReinforcementBarState> bars, StirrupCage.Placed cage, int legs)
    {
        StirrupGeometry.CenterlineRect run = cage.Centerline;
        ReinforcementBarState Nearest(double x, double y) =>
            bars.MinBy(b => Math.Pow(b.X - x, 2) + Math.Pow(b.Y - y, 2))!;

        // A bar nearest to two corners is held once.
        var held = new HashSet<ReinforcementBarState>
        {
            Nearest(run.Left, run.Bottom),
            Nearest(run.Left + run.Width, run.Bottom),
            Nearest(run.Left, run.Bottom + run.Height),
            Nearest(run.Left + run.Width, run.Bottom + run.Height),
        };

        foreach (double legX in cage.IntermediateLegXs_mm(legs))
        {
            // A bar is on a leg when its centre is within half its diameter plus half the link
            // diameter of the leg's x. Example: a 20 bar and a 10 link give 15 mm.
            List<ReinforcementBarState> onLeg = bars.Where(b => Math.Abs(b.X - legX) <= (b.Diameter + cage.Diameter_mm) / 2).ToList();
            // A leg that touches no bar holds nothing.
            if (onLeg.Count == 0)
            {
                continue;
            }
            // Only the lowest and highest bar on each leg count as held. Bars between them do not.
            held.Add(onLeg.MinBy(b => b.Y)!);
            held.Add(onLeg.MaxBy(b => b.Y)!);
        }

        return held;
    }
}

using System.Diagnostics;

using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;
using static ZalroNo.Section.DesignCodes.Eurocode2.TendonSpacingEvaluator;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// Supplies the tendon spacing check with the rule and the
/// tendon footprints it checks the clear spacing against, and
/// with the governing clear spacing of a smeared slab layout.
/// </summary>
public static class TendonSpacingProjection
{
    /// <summary>
    /// The rule that decides what a tendon group's clear
    /// spacing has to clear.
    /// </summary>
    public static TendonSpacingRule Rule(TendonSystem system) => system switch
    {
        TendonSystem.PreTensioned => TendonSpacingRule.PreTensionedStrands,
        TendonSystem.PostTensionedBonded => TendonSpacingRule.PostTensionedDucts,
        TendonSystem.PostTensionedUnbonded => TendonSpacingRule.PostTensionedDucts,

        _ => throw new ArgumentOutOfRangeException(
            nameof(system), system, "Unknown tendon system"),
    };

    /// <summary>
    /// The tendons the occupancy pass has placed, as the
    /// footprints those rules are checked over.
    /// </summary>
    public static IReadOnlyList<TendonDisk> Disks(PrestressingState prestress)
        => [.. ReinforcementOccupancy.PrestressDisks(prestress)
            .Select(d => new TendonDisk(d.X_mm, d.Y_mm, d.Diameter_mm))];

    /// <summary>
    /// The critical clear spacing of a smeared slab layout: the
    /// clear run along each layer, and the clear depth between
    /// each pair of layers, each layer's diameter read through
    /// its strand footprint. Nothing for a discrete layout or a
    /// slab with no layers.
    ///
    /// <para>
    /// A limit grows with the diameter, so the gap with the
    /// highest utilization is the governing one, not the one
    /// with the fewest millimetres beside it, and it takes its
    /// clear spacing's own limit with it. Its
    /// <see cref="SpacingDirection"/> is the run that gap sits
    /// along.
    /// </para>
    /// </summary>
    public static (double Clear, SpacingDirection Direction, double Phi_mm)? GoverningSlabTendonSpacing(
        PrestressingState prestress,
        double aggregateSize_mm)
    {
        // Any other layout type throws rather than quietly yielding nothing, so a new layout needs
        // its own arm here.
        SmearedSlabStrands? slab = prestress.Layout switch
        {
            SmearedSlabStrands smeared => smeared,

            // A discrete layout has no smeared run to measure.
            DiscreteStrands => null,

            _ => throw new UnreachableException(
                $"{prestress.Layout.GetType().Name} is a prestress layout with no " +
                $"{nameof(GoverningSlabTendonSpacing)} arm."),
        };

        if (slab is null || slab.Layers.IsEmpty)
            return null;

        var rule = Rule(prestress.System);

        // Footprint diameters are computed once, in layer order, so diameters[i] stays parallel
        // with Layers[i] in the loops below.
        var diameters = slab.Layers.Select(layer =>
            ReinforcementOccupancy.StrandFootprint(prestress.System, layer.Diameter_mm).footprint_mm).ToList();

        (double Clear, SpacingDirection Direction, double Phi_mm)? worst = null;
        // With worst still null, the first gap considered is always taken, whatever its
        // utilization.
        double worstUtilization = double.NegativeInfinity;

        void consider(double clear_mm, SpacingDirection direction, double phi_mm)
        {
            // Utilization is limit over clear. A 40 mm limit over a 50 mm gap gives 0.8, and over
            // a 20 mm gap gives 2.0, which governs even if a smaller gap has a smaller limit.
            double limit = direction.Limit_mm(rule, phi_mm, aggregateSize_mm);

            // No clear space at all is an unbounded utilization
            // rather than a divide by zero.
            double utilization = clear_mm > 0 ? limit / clear_mm : double.PositiveInfinity;

            // Only a strictly higher utilization replaces the current worst, so ties, including
            // two gaps with no clear space, keep the earlier one.
            if (worst is not null && utilization <= worstUtilization)
                return;

            worstUtilization = utilization;
            worst = (clear_mm, direction, phi_mm);
        }

        for (int i = 0; i < slab.Layers.Count; i++)
        {
            // Centre spacing less one diameter. Spacing 100 mm with a 20 mm footprint leaves an 80
            // mm clear run.
            double runAlong = slab.Layers[i].Spacing_mm - diameters[i];

            consider(runAlong, SpacingDirection.Horizontal, diameters[i]);

            for (int j = i + 1; j < slab.Layers.Count; j++)
            {
                // Abs lets the layers come in any depth order. Depths 50 and 90 with diameters 20
                // and 16 give 40 − 18 = 22 mm clear.
                double clearDepth = Math.Abs(
                    slab.Layers[i].Depth_Y_mm - slab.Layers[j].Depth_Y_mm)
                    - (diameters[i] + diameters[j]) / 2;

                // The limit grows with diameter, so the larger of the pair is checked.
                consider(clearDepth, SpacingDirection.Vertical,
                    Math.Max(diameters[i], diameters[j]));
            }
        }

        return worst;
    }
}

using ZalroNo.Section.Analysis.Solvers;
using UnitsNet;

namespace ZalroNo.Section.Analysis;

public partial class ConcreteSection
{
    /// <summary>
    /// The rank of a balance either side of the pivot switch in the pure-axial solve: the axial force it carries, so
    /// the balance with the smaller resistance is the more conservative.
    /// </summary>
    private static double AbovePivot(UltimateBendingResults state) => Math.Abs(state.N.Newtons);

    /// <summary>
    /// The pure-axial resistance at the balance where the moment about the elastic centroid vanishes: the balance's
    /// axial force, bounded by the fully plastic limit. A balance that carries the other sense of axial force than
    /// the one demanded is no resistance in that sense.
    /// </summary>
    private PureAxialResistance ResistanceAtBalance(UltimateBendingResults state, FullyPlasticAxialResistance fullyPlastic,
        Length maxDepth, Angle theta, int demandSign, string demandedSense, string otherSense, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // The engine's axial force is compression-positive; the resistance is reported with the opposite sign, as the
        // fully plastic one is.
        if (!(demandSign * state.N.Newtons > 0))
        {
            throw new AnalysisError(
                $"Analysis failed. The section's moment about its elastic centroid vanishes only under {otherSense}, " +
                $"so it has no pure {demandedSense} resistance.",
                state.depth_NA.Meters, state.N.Newtons);
        }

        // A balance beyond the fully plastic resistance is held to it.
        if (Math.Abs(state.N.Newtons) >= Math.Abs(fullyPlastic.N_Rd.Newtons))
        {
            return new PureAxialResistance.AtFullyPlasticLimit(fullyPlastic);
        }

        return new PureAxialResistance.AtZeroMoment(-state.N, state.depth_NA, state.M_y, fullyPlastic);
    }

    /// <summary>
    /// The bulge of the held curve at <paramref name="offset_rad"/> along the closing arc: the held component's excess
    /// over its target at the capacity in that direction, oriented by the arc's sense.
    /// </summary>
    private double BulgeOf(Force n, ClosingArc arc, double offset_rad, InteractionSliceConstraint.HeldMoment held, CancellationToken ct) =>
        arc.Sense * held.Residual(UltimateBendingCapacity(n, arc.At(offset_rad), ct));
}

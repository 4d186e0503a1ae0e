namespace ZalroNo.Section.Member;

using ZalroNo.Section.Member.Statics;
using System.Collections.Immutable;
using System.Runtime.InteropServices;

/// <summary>
/// The states across a slab or beam and the loads it is under, fixed once the supports along its opposite edges are
/// known: which edges are free, the concrete that lies between, and the edges' bearings.
/// </summary>
/// <param name="Centre_m">The centre of the slab (or beam) we're designing in metres.</param>
/// <param name="Width_m">The slab's (or beam or foundation's) horizontal width in metres.</param>
/// <param name="NominalToRealWidthOffset_m">The distance (m) between nominal and real width dimensions, that the section of slab covers</param>
/// <param name="JointAllowance_m">The mortar (or equivalent) joint allowance (m)</param>
/// <param name="FreeEdges">Whether the slab is free at the right or left side.</param>
/// <param name="Runs">The state of the spans across the slab's width.</param>
/// <param name="IsBeam">Whether the member is better modelled as a beam instead of a slab. See <see cref="IBuildingMember.IsBeam"/></param>
/// <param name="LedgeBearings">The bearings at the slab's edges.</param>
internal sealed record SlabAcross(
    double Centre_m,
    double Width_m,
    double NominalToRealWidthOffset_m,
    double JointAllowance_m,
    FreeEdges.Stated FreeEdges,
    ImmutableArray<AcrossRun> Runs,
    bool IsBeam,
    LedgeBearings LedgeBearings)
{
    /// <summary>
    /// The smallest difference, in metres, between two spans' edges that's still floating-point error.
    /// </summary>
    public const double RoundOff_m = 1e-9;

    /// <summary>How near an edge a load must reach to be counted as there (metres).</summary>
    public double ReachTolerance_m => NominalToRealWidthOffset_m + RoundOff_m;

    /// <summary>
    /// Puts an eccentric load on each run of the slab (clipping the load to the run's ends), measuring the eccentricity
    /// from the run's own centroid: runs the load doesn't reach are left out.
    /// </summary>
    public ImmutableArray<EccentricLoad> AboutEachRun(BeamLoad load, double eccentricity_m) =>
        ImmutableCollectionsMarshal.AsImmutableArray(
            this.Runs
                .Select(run => (run, part: load.Within(run.From_m, run.To_m)))
                .Where(part => part.part is not null)
                .Select(part => new EccentricLoad(part.part!, eccentricity_m - part.run.Centroid_m))
                .ToArray());

    /// <summary>
    /// Lays a load over the concrete of the width it bears on: the overlap of each of the runs with the load's footprint,
    /// weighted by how wide it is there, plus the footprint's joint allowance spread over the concrete each run bears.
    /// </summary>
    public ImmutableArray<EccentricLoad> OnTheConcrete(BeamLoad.Linear perMetreOfWidth, Footprint across)
    {
        // Throws if a strip's centre is off the slab. The centre is measured from the slab's
        // centre.
        var (center, width) = across.On(this);
        var from_m = center - width / 2;
        var to_m = center + width / 2;
        // This is the slab's joint allowance for a full-width footprint and zero for a strip.
        var joint_m = across.JointOn(this);

        // Runs are kept in order. A run the footprint does not overlap contributes no loads.
        return ImmutableCollectionsMarshal.AsImmutableArray(
            this.Runs
                .SelectMany(run =>
                {
                    // The part of the footprint each concrete span of this run bears.
                    var overlaps = run.Concrete
                        .Select(span => (
                            From_m: Math.Max(from_m, span.From_m),
                            To_m: Math.Min(to_m, span.To_m)))
                        .Where(overlap => overlap.To_m > overlap.From_m)
                        .ToImmutableArray();
                    // An empty overlap list sums to 0. The guard below then keeps the factor at 1
                    // rather than dividing by zero. For example, overlaps of 0.3 m and 0.2 m with
                    // a 0.01 m joint give a factor of 1.02.
                    var width_m = overlaps.Sum(overlap => overlap.To_m - overlap.From_m);
                    // The joint allowance widens the concrete this run bears, shared over its overlaps in proportion.
                    var withJoint = width_m > 0 ? (width_m + joint_m) / width_m : 1.0;

                    // Scaling by each overlap's width times the factor turns the per-metre load
                    // into that overlap's load. In the example the scaled widths are 0.306 m and
                    // 0.204 m, which together equal the 0.51 m the run bears. The eccentricity is
                    // the overlap's midpoint less the run's centroid, so 0.1–0.4 m about a
                    // centroid at 0.2 m gives 0.05 m.
                    return overlaps
                        .Select(overlap => (
                            Load: perMetreOfWidth.Scaled((overlap.To_m - overlap.From_m) * withJoint).Within(run.From_m, run.To_m),
                            Eccentricity_m: (overlap.From_m + overlap.To_m) / 2 - run.Centroid_m))
                        .Where(part => part.Load is not null)
                        .Select(part => new EccentricLoad(part.Load!, part.Eccentricity_m));
                })
                .ToArray());
    }
}

/// <summary>
/// A run across a ``SlabAcross``: a stretch of its width with the same state all along the slab.
/// </summary>
/// <param name="From_m">Where this run begins (m).</param>
/// <param name="To_m">Where this run ends (m).</param>
/// <param name="Centroid_m">The centroid of this run of material (m).</param>
/// <param name="Concrete">The spans of the run that hold concrete.</param>
internal sealed record AcrossRun(double From_m, double To_m, double Centroid_m, ImmutableArray<AcrossSpan> Concrete);

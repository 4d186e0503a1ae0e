/*
 * Computes the moment–axial interaction curves of the ULS section. The axial readout, the
 * emptiness of the combination list and a once-cracked section taken from the prestress ghost are
 * merged into one input value. That value and the ULS section are handed to a demand-gated
 * compute, which runs the build on a background task. Each build yields Mx–N and My–N curves, a
 * biaxial Mx–My ring cut at a constant axial force, and the pure compression and tension tips.
 * When a capped once-cracked section exists, the same curves are built for it and attached as an
 * outline.
 */
using ZalroNo.Desktop.Reactive;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DomainObjects.Axial;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using UnitsNet;

namespace ZalroNo.Section.Core.Services;

public class ZeroSliceProvider : IZeroSliceProvider, IDemandGated, IDisposable
{
    private sealed record ZeroSliceInputs(double SliceN_kN, OnceCrackedSection? OnceCracked);

    private readonly DemandGatedCompute<InteractionCurves> _core;

    public IObservable<Computed<InteractionCurves>> Curves => _core.Output;
    public Computed<InteractionCurves> CurrentCurves => _core.Current;

    public ZeroSliceProvider(
        IConcreteSectionProvider sectionProvider,
        StateStore stateStore,
        ICombinationProvider combinations)
    {
        // The slice force is the readout value only while there are no load combinations, and 0 kN
        // otherwise. For example, a 500 kN readout gives a 500 kN slice with an empty combo list,
        // but 0 once any combos exist. DistinctUntilChanged drops consecutive inputs that are
        // equal by record equality.
        var inputs = stateStore.State
            .Select(s => s.CapacityReadout.AxialForce_kN)
            .CombineLatest(
                combinations.Combos.Select(c => c.IsEmpty),
                sectionProvider.Prestress.Select(c => OnceCrackedSection.From(c.Ghost)),
                (n, noLoadCases, onceCracked) => new ZeroSliceInputs(noLoadCases ? n : 0, onceCracked))
            .DistinctUntilChanged();

        _core = DemandGatedCompute.Create(
            "ZeroSliceProvider",
            sectionProvider.UlsSection,
            Computed.Lift(inputs),
            TimeSpan.Zero,
            (section, sliceInputs, ct) => ComputeCurvesAsync(section, sliceInputs, ct),
            PerformanceLogger.LogInfo);
    }

    public IDisposable RequestDemand(string reason) => _core.RequestDemand(reason);
    public IDisposable RequestDemandWhile(IObservable<bool> condition, string reason) => _core.RequestDemandWhile(condition, reason);

    private async Task<InteractionCurves?> ComputeCurvesAsync(ConcreteSection? section, ZeroSliceInputs? inputs, CancellationToken ct)
    {
        // A missing section, or one without bonded reinforcement, yields null rather than an
        // error.
        if (section is null || !section.HasBondedReinforcement) return null;

        try
        {
            // A missing input record falls back to a 0 kN slice.
            var sliceN = Force.FromKilonewtons(inputs?.SliceN_kN ?? 0);
            return await Task.Run(() =>
            {
                using var _ = PerformanceLogger.Time("ZeroSliceProvider.BuildCurves");
                var curves = BuildCurves(section, sliceN, ct);
                // Capping can be null, and then only the plain curves are returned.
                var capped = inputs?.OnceCracked?.Capping(section);
                if (capped is null) return curves;

                var cracked = BuildCurves(capped, sliceN, ct);
                return curves with
                {
                    OnceCracked = new CrackedOutline([cracked.MxN], [cracked.MyN], cracked.MxMy),
                };
            }, ct);
        }
        catch (OperationCanceledException) { return null; }
    }

    private static InteractionCurves BuildCurves(ConcreteSection section, Force sliceN, CancellationToken ct)
    {
        // A single strain-profile reader feeds every curve and tip, so all their points reference
        // the same snapshot.
        var profiles = new EnvelopeStrainProfileReader(section);

        // The 0° and 180° angles give the positive and negative Mx halves, and 90° and 270° give
        // the My halves.
        var uniaxialMx = BuildUniaxialCurve(
            section, profiles.Snapshot,
            Angle.Zero, Angle.FromDegrees(180),
            r => r.M_x.KilonewtonMeters, ct);

        var uniaxialMy = BuildUniaxialCurve(
            section, profiles.Snapshot,
            Angle.FromDegrees(90), Angle.FromDegrees(270),
            r => r.M_y.KilonewtonMeters, ct);

        // A slice force outside the section's axial range comes back as a cause, whose message is
        // stored with the curves instead of failing the build.
        var (ring, sliceError) = BuildBiaxialRing(section, profiles.Snapshot, sliceN, ct);

        return new InteractionCurves(
            uniaxialMx, uniaxialMy, ring, profiles,
            SolveAxialTip(profiles, AxialSense.Compression, ct),
            SolveAxialTip(profiles, AxialSense.Tension, ct),
            sliceN.Kilonewtons,
            sliceError?.Message);
    }

    private static PureAxialTip? SolveAxialTip(EnvelopeStrainProfileReader profiles, AxialSense sense, CancellationToken ct)
    {
        // A tip the engine cannot solve is left null so the rest of the build survives.
        try { return PureAxialTip.FromEngine(sense, profiles.Section.GetPureAxialResistance(sense, ct), profiles); }
        catch (AnalysisError) { return null; }
    }

    private static List<InteractionPoint> BuildUniaxialCurve(
        ConcreteSection section, SectionSnapshotId snapshot,
        Angle positiveTheta, Angle negativeTheta,
        Func<UltimateBendingResults, double> momentSelector, CancellationToken ct)
    {
        var pos = section.GetInteractionEnvelope(positiveTheta, ct);
        var neg = section.GetInteractionEnvelope(negativeTheta, ct);

        var points = new List<InteractionPoint>();
        // The positive half runs ascending in N and the negative half descending, so the joined
        // list traces one continuous outline, up one side and back down the other.
        points.AddRange(pos.Select(p => InteractionPoint.FromEngine(p, momentSelector, snapshot)).OrderBy(p => p.N_kN));
        points.AddRange(neg.Select(p => InteractionPoint.FromEngine(p, momentSelector, snapshot)).OrderByDescending(p => p.N_kN));
        return points;
    }

    private static (List<IReadOnlyList<BiaxialPoint>>, AxialCapacityExceededError?) BuildBiaxialRing(
        ConcreteSection section, SectionSnapshotId snapshot, Force sliceN, CancellationToken ct)
    {
        var result = section.GetSlicedInteractionCurve(
            new InteractionSliceConstraint.ConstantAxial(sliceN), ct);
        // The slice can come back as several arcs, and each is kept as its own list instead of
        // being joined.
        var arcs = new List<IReadOnlyList<BiaxialPoint>>(result.Arcs.Count);
        foreach (var arc in result.Arcs)
        {
            var arcList = new List<BiaxialPoint>(arc.Vertices.Count);
            foreach (var p in arc.Vertices)
                arcList.Add(BiaxialPoint.FromEngine(p, snapshot));
            arcs.Add(arcList);
        }
        return (arcs, result.OutOfRangeCause);
    }

    public void Dispose() => _core.Dispose();
}

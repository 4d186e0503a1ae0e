using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Axial;
using Serilog;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;


public static class UlsFailureStateResolver
{
    // Near-zero tolerances for axial force and moment.
    internal const double NTolKn = 0.001;
    internal const double MTolKnm = 0.001;

    // Memo is read and written from parallel workers.
    // Sampled UIs can pan without bound; drop fresh entries after this many (still bounded, still lock-free on hits).
    private const int MaxMemoEntriesPerSection = 128;

    /// <summary>
    /// Value equality on raw doubles means loads differing only by rounding get separate entries.
    /// The load path is part of the key because one load resolves differently on each path.
    /// </summary>
    private readonly record struct ResolveKey(double N_kN, double Mx_kNm, double My_kNm, UlsLoadPath LoadPath);

    /// <summary>
    /// Keyed weakly on the section instance, so a section's entries are dropped once the section
    /// itself is collected. No strong reference is held here.
    /// </summary>
    private static readonly ConditionalWeakTable<ConcreteSection, ConcurrentDictionary<ResolveKey, UlsFailureResolution>> Memo =
        new();

    internal static double MomentZeroTolerance(double mxKnm, double myKnm) =>
        ActingLoads.MomentZeroTolerance(mxKnm, myKnm);

    public static Angle BendingAxisFromLoads(Torque Mx_Ed, Torque My_Ed) =>
        ActingLoads.BendingAxisFromLoads(Mx_Ed, My_Ed);

    // Direction of the acting moment vector, from +X toward +Y.
    public static Angle LoadAzimuth(Torque Mx_Ed, Torque My_Ed) =>
        Angle.FromRadians(LoadAzimuthRadians(Mx_Ed.KilonewtonMeters, My_Ed.KilonewtonMeters));

    /// <summary>
    /// Range is (-π, π]. For example, Mx = 0 and My = 10 gives π/2, and Math.Atan2(0, 0) gives 0.
    /// </summary>
    internal static double LoadAzimuthRadians(double mxKnm, double myKnm) => Math.Atan2(myKnm, mxKnm);

    internal static double BendingAxisRadians(double mxKnm, double myKnm) =>
        ActingLoads.BendingAxisRadians(mxKnm, myKnm);

    // Moments on both global axes must exceed the zero tolerance.
    internal static bool IsBiaxial(double mxKnm, double myKnm)
    {
        // One tolerance is derived from both moments and applied to each of them.
        double tol = MomentZeroTolerance(mxKnm, myKnm);
        return Math.Abs(mxKnm) >= tol && Math.Abs(myKnm) >= tol;
    }

    /// <summary>
    /// Coupled bending axes force the directional solve even when only one moment is present.
    /// </summary>
    internal static bool NeedsDirectionalSolve(bool sectionHasCoupledBendingAxes, double mxKnm, double myKnm) =>
        sectionHasCoupledBendingAxes || IsBiaxial(mxKnm, myKnm);

    // Failure state for a complete design action: force, moments, and the load path along which the loads grow.
    public static UlsFailureResolution Resolve(ConcreteSection section, UlsDesignActions actions, UlsLoadPath loadPath,
        CancellationToken ct = default)
        => Resolve(section, actions.N, actions.Mx, actions.My, loadPath, ct);

    // Failure state for a unit moment probe about X at zero axial force, positive for sagging and negative for hogging.
    public static UlsFailureResolution Sagging(ConcreteSection section, UlsLoadPath loadPath,
        CancellationToken ct = default)
        => Resolve(section, Force.Zero, Torque.FromKilonewtonMeters(1), Torque.Zero, loadPath, ct);

    /// <summary>
    /// Same unit probe as Sagging with the sign reversed, so results for the two are cached under
    /// different keys.
    /// </summary>
    public static UlsFailureResolution Hogging(ConcreteSection section, UlsLoadPath loadPath,
        CancellationToken ct = default)
        => Resolve(section, Force.Zero, Torque.FromKilonewtonMeters(-1), Torque.Zero, loadPath, ct);

    // Arm of a case with the highest ULS utilization; arms that cannot be resolved rank last.
    public static UlsDesignActions GoverningArm(ConcreteSection section, UlsDesignActions actions, UlsLoadPath loadPath,
        CancellationToken ct = default)
        => actions.GoverningArm(arm =>
            Resolve(section, arm, loadPath, ct) is UlsFailureResolution.Resolved resolved
                ? resolved.State.Utilization
                : double.NegativeInfinity);

    // The line to draw for a case when no figure is requested. Non-fire cases report the governing arm. Fire
    // combinations report their own declared line, except a pure-compression member, where the least-dimension arm
    // is drawn.
    public static UlsDesignActions DrawnArm(ConcreteSection section, IDesignCase loadCase,
        MemberType memberType, ForceRegimeBasis regimeBasis, UlsDesignActions actions, UlsLoadPath loadPath,
        CancellationToken ct = default)
    {
        if (!loadCase.IsFireCombination)
            return GoverningArm(section, actions, loadPath, ct);

        // A pure-compression fire case ignores its declared line and draws the arm with the
        // smallest eccentricity-floor depth.
        return regimeBasis.IsPureCompressionMember(loadCase, memberType)
            ? LeastDimensionArm(actions)
            : actions.WithoutAlternates();
    }

    // Arm whose minimum-eccentricity floor has the smallest section depth; arms without one rank last.
    private static UlsDesignActions LeastDimensionArm(UlsDesignActions actions) =>
        actions.Arms.MinBy(arm => arm.EccentricityFloor?.SectionDepth.Meters ?? double.PositiveInfinity)!;

    // Memoized per section on the load values and the load path.
    private static UlsFailureResolution Resolve(ConcreteSection section, Force N_Ed, Torque Mx_Ed, Torque My_Ed,
        UlsLoadPath loadPath, CancellationToken ct = default)
    {
        var key = new ResolveKey(N_Ed.Kilonewtons, Mx_Ed.KilonewtonMeters, My_Ed.KilonewtonMeters, loadPath);
        // GetOrCreateValue is thread-safe, so concurrent first calls for one section share a
        // single dictionary.
        ConcurrentDictionary<ResolveKey, UlsFailureResolution> cache = Memo.GetOrCreateValue(section);
        if (cache.TryGetValue(key, out UlsFailureResolution? hit))
            return hit;

        // There is no default arm, so an undefined UlsLoadPath value throws
        // SwitchExpressionException.
        UlsFailureResolution result = loadPath switch
        {
            UlsLoadPath.Proportional  => ResolveProportional(section, N_Ed, Mx_Ed, My_Ed, ct),
            UlsLoadPath.ConstantAxial => ResolveConstantAxial(section, N_Ed, Mx_Ed, My_Ed, ct),
        };
        // Once the cap is reached, fresh results are returned without being stored.
        if (cache.Count < MaxMemoEntriesPerSection)
            cache.TryAdd(key, result);
        return result;
    }

    // Radial line in (N,M) space: the failure state is where the scaled load ray meets the interaction surface. Pure
    // axial forces never scale to a finite failure and are unresolved, not infinite.
    private static UlsFailureResolution ResolveProportional(ConcreteSection section, Force N_Ed, Torque Mx_Ed, Torque My_Ed,
        CancellationToken ct)
    {
        double nKn = N_Ed.Kilonewtons;
        double mxKnm = Mx_Ed.KilonewtonMeters;
        double myKnm = My_Ed.KilonewtonMeters;
        // This is an absolute check on the resultant moment, not the scaled tolerance used by
        // IsBiaxial.
        if (Math.Sqrt(mxKnm * mxKnm + myKnm * myKnm) < MTolKnm) return
            new UlsFailureResolution.Unresolved("Pure axial load has no bending azimuth, so there is no failure state on a load ray");

        Angle momentAxis = BendingAxisFromLoads(Mx_Ed, My_Ed);
        Angle loadAzimuth = LoadAzimuth(Mx_Ed, My_Ed);
        Angle failureAxis = momentAxis;
        double? scale = null;
        bool directional = NeedsDirectionalSolve(section.HasCoupledBendingAxes, mxKnm, myKnm);
        if (!directional)
        {
            List<UltimateBendingResults> diagram;
            try
            {
                diagram = section.GetMomentInteractionDiagram(momentAxis, 24, ct);
            }
            catch (InvalidOperationException ex)
            {
                return new UlsFailureResolution.Unresolved(UlsFailureStateCopy.InteractionDiagramUnavailable(ex.Message));
            }
            // At least two points are needed to bracket a crossing on the curve.
            if (diagram.Count < 2)
                return new UlsFailureResolution.Unresolved(UlsFailureStateCopy.InteractionCurveTooShort(diagram.Count));

            scale = InteractionRaySolver.FindRadialScale(diagram, nKn, mxKnm, myKnm);
            if (scale is not null)
            {
                // The sampled-diagram scale is only a first estimate. If the refinement at fixed
                // axial returns null, that estimate stands.
                scale = InteractionRaySolver.RadialScaleAtFixedAxial(section, momentAxis, nKn, mxKnm, myKnm, scale.Value, ct)
                    ?? scale.Value;
            }
        }

        // A directional load is solved on the biaxial surface. When the uniaxial curve is missed,
        // the biaxial solver is tried instead, and it may also move the failure axis.
        if (scale is null)
        {
            InteractionRaySolver.BiaxialRadialSolution? biaxial;
            try
            {
                biaxial = InteractionRaySolver.FindRadialScaleBiaxial(section, nKn, mxKnm, myKnm, ct);
            }
            catch (InvalidOperationException ex)
            {
                return new UlsFailureResolution.Unresolved(UlsFailureStateCopy.InteractionDiagramUnavailable(ex.Message));
            }
            // A null solution means the scaled ray never crosses the surface.
            if (biaxial is not { } solved)
                return new UlsFailureResolution.Unresolved(directional ? "Load ray missed the interaction surface" : "Load ray missed the interaction curve");
            scale = solved.Scale;
            failureAxis = solved.FailureBendingAxis;
        }

        // Every branch that reaches here has assigned a non-null scale.
        double scaleValue = scale!.Value;
        // All loads scale by one factor. For example, N = -500 kN and Mx = 100 kNm with scale 2.5
        // fail at N = -1250 kN and Mx = 250 kNm, giving utilization 0.4.
        Force nForm = Force.FromKilonewtons(scaleValue * nKn);
        UltimateBendingResults? capacity = null;
        // Unlike the constant-axial path, a capacity failure here is only logged. The state still
        // resolves, just without a neutral axis.
        try { capacity = section.UltimateBendingCapacity(nForm, failureAxis, ct); }
        catch (AnalysisError ex)
        {
            Log.ForContext(typeof(UlsFailureStateResolver))
                .Warning(ex, "Ultimate solve failed at the capacity point; ULS failure state carries no neutral axis.");
        }
        UltimateStrainState? strainState = null;
        try
        {
            // A strain state needs the neutral-axis depth, so it is skipped when no capacity was
            // found.
            if (capacity is { } resolved)
                strainState = section.GetUltimateStrainState(resolved.depth_NA, failureAxis);
        }
        catch (Exception ex)
        {
            Log.ForContext(typeof(UlsFailureStateResolver))
                .Warning(ex, "Ultimate strain-state computation failed; omitted from the ULS failure state.");
        }
        var failureState = new UlsFailureState(
            UlsLoadPath.Proportional,
            nForm,
            Torque.FromKilonewtonMeters(scaleValue * mxKnm),
            Torque.FromKilonewtonMeters(scaleValue * myKnm),
            1 / scaleValue,
            UlsUtilizationBasis.ProportionalScale,
            null,
            capacity,
            strainState)
        {
            LoadAzimuth = loadAzimuth,
            BendingAxis = momentAxis,
            FailureBendingAxis = failureAxis,
        };

        return new UlsFailureResolution.Resolved(failureState);
    }

    // Axial force held at N_Ed while the moment grows along the load azimuth; utilization is the larger of the
    // moment and axial factors.
    private static UlsFailureResolution ResolveConstantAxial(ConcreteSection section, Force N_Ed, Torque Mx_Ed, Torque My_Ed,
        CancellationToken ct)
    {
        double nKn = N_Ed.Kilonewtons;
        double mxKnm = Mx_Ed.KilonewtonMeters;
        double myKnm = My_Ed.KilonewtonMeters;
        double magnitude = Math.Sqrt(mxKnm * mxKnm + myKnm * myKnm);
        if (magnitude < MTolKnm)
            return new UlsFailureResolution.Unresolved(
                "Pure axial load has no bending azimuth, so there is no moment direction to increase to failure");

        Angle momentAxis = BendingAxisFromLoads(Mx_Ed, My_Ed);
        Angle loadAzimuth = LoadAzimuth(Mx_Ed, My_Ed);
        // This starts on the moment axis and is replaced only when a directional reading crosses
        // at another axis.
        Angle failureAxis = momentAxis;
        double? capacityMag;
        if (NeedsDirectionalSolve(section.HasCoupledBendingAxes, mxKnm, myKnm))
        {
            // Moment capacity along the load azimuth at the held axial force.
            InteractionRaySolver.DirectionalReading reading;
            try
            {
                reading = InteractionRaySolver.DirectionalMomentCapacity(section, nKn, loadAzimuth.Radians, ct);
            }
            catch (InvalidOperationException ex)
            {
                return new UlsFailureResolution.Unresolved(UlsFailureStateCopy.InteractionDiagramUnavailable(ex.Message));
            }

            switch (reading)
            {
                case InteractionRaySolver.DirectionalReading.Crossed crossed:
                    capacityMag = crossed.MagnitudeKnm;
                    failureAxis = crossed.FailureBendingAxis;
                    break;
                // Zero capacity along the load makes the moment factor positive infinity, because
                // the moment magnitude is at least MTolKnm.
                case InteractionRaySolver.DirectionalReading.NoneAlongTheLoad:
                    capacityMag = 0.0;
                    break;
                case InteractionRaySolver.DirectionalReading.NoRing:
                    return new UlsFailureResolution.Unresolved(
                        "The section cannot hold the applied axial force in every bending direction");
                // Other readings fall through to projecting the single-axis capacity onto the load
                // direction.
                default:
                    capacityMag = null;
                    break;
            }
        }
        else
            capacityMag = null;

        UltimateBendingResults capacity;
        // Capacity is taken at the held N_Ed, not at a scaled force. A solver error here leaves
        // the whole state unresolved.
        try { capacity = section.UltimateBendingCapacity(N_Ed, failureAxis, ct); }
        catch (AnalysisError ex)
        {
            return new UlsFailureResolution.Unresolved(UlsFailureStateCopy.NoMomentCapacityAtAxial(ex.Message));
        }

        // The projection is clamped at zero. For example, capacity Mx = 200, My = 0 at azimuth 0
        // gives 200, and a 50 kNm load then gives a factor of 0.25.
        double capacityMagnitude = capacityMag is { } measured
            ? measured
            : Math.Max(0.0, InteractionRaySolver.MagnitudeSignedAlong(
                capacity.M_x.KilonewtonMeters, capacity.M_y.KilonewtonMeters,
                Math.Cos(loadAzimuth.Radians), Math.Sin(loadAzimuth.Radians)));
        // Capacity results are reported only when some capacity acts along the load.
        UltimateBendingResults? capacityResults = capacityMagnitude > 0 ? capacity : null;
        double momentFactor = magnitude / capacityMagnitude;

        double axialFactor = 0;
        PureAxialResistance? pureAxialResistance = null;
        // Below NTolKn the axial factor stays 0, so the moment basis governs.
        if (Math.Abs(nKn) >= NTolKn)
        {
            PureAxialResolution axialResolution = ResolvePureAxialResistance(section, nKn, ct);
            if (axialResolution is PureAxialResolution.Unavailable unavailable)
                return new UlsFailureResolution.Unresolved(unavailable.Reason);

            PureAxialResistance resistance = ((PureAxialResolution.Resolved)axialResolution).Resistance;
            double resistanceKn = resistance.ReportedResistance.Kilonewtons;
            if (Math.Abs(resistanceKn) <= NTolKn)
                return new UlsFailureResolution.Unresolved(
                    "The section has no axial capacity to measure the applied axial force against");

            pureAxialResistance = resistance;
            // For example, N = -800 kN against a resistance of -3200 kN gives 0.25.
            axialFactor = Math.Abs(nKn) / Math.Abs(resistanceKn);
        }

        // Exact factor ties keep the moment basis.
        bool momentGoverns = !(axialFactor > momentFactor);
        UlsUtilizationBasis basis = momentGoverns ? UlsUtilizationBasis.MomentAtHeldAxial : UlsUtilizationBasis.AxialForce;
        double utilization = momentGoverns ? momentFactor : axialFactor;
        UltimateStrainState? strainState = null;
        try
        {
            strainState = capacityResults is null
                ? null
                : section.GetUltimateStrainState(capacityResults.depth_NA, failureAxis);
        }
        catch (Exception ex)
        {
            Log.ForContext(typeof(UlsFailureStateResolver))
                .Warning(ex, "Ultimate strain-state computation failed; omitted from the ULS failure state.");
        }
        // The reported moments are the capacity along the load azimuth, not the applied moments,
        // while N is the applied force.
        var failureState = new UlsFailureState(
            UlsLoadPath.ConstantAxial,
            N_Ed,
            Torque.FromKilonewtonMeters(capacityMagnitude * Math.Cos(loadAzimuth.Radians)),
            Torque.FromKilonewtonMeters(capacityMagnitude * Math.Sin(loadAzimuth.Radians)),
            utilization,
            basis,
            pureAxialResistance,
            capacityResults,
            strainState)
        {
            LoadAzimuth = loadAzimuth,
            BendingAxis = momentAxis,
            FailureBendingAxis = failureAxis,
        };

        return new UlsFailureResolution.Resolved(failureState);
    }

    // Pure axial resistance in the sense of the applied axial force.
    internal static PureAxialResolution ResolvePureAxialResistance(ConcreteSection section, double nEdKn,
        CancellationToken ct = default)
    {
        // Negative means compression, and zero counts as tension. Callers here pass only forces of
        // at least NTolKn.
        AxialSense sense = nEdKn < 0 ? AxialSense.Compression : AxialSense.Tension;
        try
        {
            return new PureAxialResolution.Resolved(section.GetPureAxialResistance(sense, ct));
        }
        catch (Exception ex) when (ex is InvalidOperationException or AnalysisError)
        {
            // Only these two exception types become Unavailable. Any other exception propagates.
            return new PureAxialResolution.Unavailable(UlsFailureStateCopy.AxialCapacityUnavailable(ex.Message));
        }
    }
}

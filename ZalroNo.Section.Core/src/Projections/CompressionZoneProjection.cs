using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Loads;

using MemberType = ZalroNo.Section.DesignCodes.Loads.MemberType;

using UnitsNet;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// What the compression zone inspector draws for one member: the compression zone of the
/// cross-section, either in its Stage III failure state for the selected ultimate forces or
/// at the service load in Stage I or II.
/// </summary>
public readonly record struct CompressionZoneProjection(
    Length NeutralAxisDepth,
    Angle BendingAxis,
    Angle AppliedMomentAxis,
    bool IsBiaxial,
    AnalysisStage Stage,
    Interaction3DPoint? CapacityPoint)
{
    /// <summary>
    /// The neutral axis depth: at the failure state the depth of the ultimate bending result;
    /// at the service load the elastic depth, or half the extreme fibre distance when the
    /// analysis gives none.
    /// </summary>
    public Length NeutralAxisDepth { get; init; } = NeutralAxisDepth;

    /// <summary>
    /// The bending axis of the drawn state. At the failure state it is the resolved failure
    /// bending axis when there is one; otherwise it is the applied moment axis.
    /// </summary>
    public Angle BendingAxis { get; init; } = BendingAxis;

    /// <summary>
    /// The axis of the applied moment.
    /// </summary>
    public Angle AppliedMomentAxis { get; init; } = AppliedMomentAxis;

    /// <summary>
    /// True iff the applied moment is biaxial (both Mx and My non-zero).
    /// </summary>
    public bool IsBiaxial { get; init; } = IsBiaxial;

    /// <summary>
    /// The stage of the drawn state. Only <see cref="AnalysisStage.III"/> is a failure state.
    /// </summary>
    public AnalysisStage Stage { get; init; } = Stage;

    /// <summary>
    /// The failure point against the section's ultimate bending capacity. Only present at a
    /// failure state, so <c>null</c> in Stage I and II.
    /// </summary>
    public Interaction3DPoint? CapacityPoint { get; init; } = CapacityPoint;

    /// <summary>
    /// Resolves the tab's content at the failure state from the loaded section and the
    /// selected case. Returns <c>null</c> when the section has no moment resistance in the
    /// direction of the applied moment.
    /// </summary>
    public static CompressionZoneProjection? FromUls(
        ConcreteSection section,
        LoadCombinationState loadCase,
        MemberType memberType,
        MinimumEccentricityMode minimumEccentricityMode,
        UlsLoadPath loadPath,
        ForceRegimeBasis regimeBasis)
    {
        // The design actions here are built with the minimum eccentricity mode. FromSls instead
        // takes the cached forces as they are, so the two stages can start from different moments.
        var drawn = UlsFailureStateResolver.DrawnArm(section, loadCase, memberType, regimeBasis, UlsDesignActions.For(loadCase, section, memberType, minimumEccentricityMode),
            loadPath);
        // The axis and the biaxial flag come from the drawn moments, not the raw case forces, so
        // they describe the same actions the failure state is resolved for.
        var appliedMomentAxis = UlsFailureStateResolver.BendingAxisFromLoads(drawn.Mx, drawn.My);
        var biaxial = UlsFailureStateResolver.IsBiaxial(drawn.Mx.KilonewtonMeters, drawn.My.KilonewtonMeters);

        var failureState = ComputeFailureStateActions(section, drawn, appliedMomentAxis, loadPath);
        if (failureState is not { } resolved)
        {
            // With no moment resistance in the applied moment's direction there is no failure
            // state to draw, and the caller gets no projection at all.
            return null;
        }

        var (bendingAxis, failureCapacity) = resolved;

        return new CompressionZoneProjection(
            NeutralAxisDepth: failureCapacity.depth_NA,
            BendingAxis: bendingAxis,
            AppliedMomentAxis: appliedMomentAxis,
            IsBiaxial: biaxial,
            Stage: AnalysisStage.III,
            CapacityPoint: Interaction3DPoint.FromEngine(failureCapacity));
    }

    /// <summary>
    /// Resolves the Stage I / Stage II content. The neutral axis depth is the value from the
    /// stress analysis at the service load, or half the extreme fibre distance when it has none.
    /// </summary>
    public static CompressionZoneProjection FromSls(
        ConcreteSection section,
        LoadCombinationState loadCase,
        MemberType memberType,
        StressAnalysisResult sls)
    {
        var actions = DesignActions.For<Forces>(loadCase.CachedForces, memberType);
        var appliedMomentAxis = UlsFailureStateResolver.BendingAxisFromLoads(actions.Mx, actions.My);
        var biaxial = UlsFailureStateResolver.IsBiaxial(actions.Mx.KilonewtonMeters, actions.My.KilonewtonMeters);
        // Only the second item of the extreme fibre result is used. It backs the fallback depth
        // below: a 500 mm distance gives a 250 mm depth.
        var extremeFibre = ConcreteSection.CalculateExtremeFibre_Local(section.Points, appliedMomentAxis).Item2;

        return new CompressionZoneProjection(
            NeutralAxisDepth: sls.NeutralAxisDepth ?? extremeFibre / 2,
            BendingAxis: appliedMomentAxis,
            AppliedMomentAxis: appliedMomentAxis,
            IsBiaxial: biaxial,
            Stage: sls.IsCracked ? AnalysisStage.II : AnalysisStage.I,
            CapacityPoint: null);
    }

    /// <summary>
    /// Returns null only for a resolved state with no moment resistance in the loads' sense. Every
    /// other outcome yields an axis and a capacity.
    /// </summary>
    private static (Angle BendingAxis, UltimateBendingResults Capacity)? ComputeFailureStateActions(
        ConcreteSection section, UlsDesignActions actions, Angle appliedMomentAxis, UlsLoadPath loadPath)
    {
        var resolution = UlsFailureStateResolver.Resolve(section, actions, loadPath);
        // Arm order matters: the no-resistance arm must come before the capacity arm, or a state
        // matching both would be drawn. A resolved state without a capacity, and an unresolved
        // one, both fall back to the capacity at design N about the applied moment axis.
        return resolution switch
        {
            UlsFailureResolution.Resolved { State: { HasNoMomentResistanceInTheLoadsSense: true } }
                => null,
            UlsFailureResolution.Resolved { State: { Capacity: { } capacity, FailureBendingAxis: var axis } }
                => (axis, capacity),
            UlsFailureResolution.Resolved
                => (appliedMomentAxis, section.UltimateBendingCapacity(actions.N, appliedMomentAxis)),
            UlsFailureResolution.Unresolved
                => (appliedMomentAxis, section.UltimateBendingCapacity(actions.N, appliedMomentAxis)),
            _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(resolution),
        };
    }
}

using ZalroNo.Section.DomainObjects.Axial;

namespace ZalroNo.Section.Analysis;

/// <summary>
///     Why a moment–curvature run has no curve.
/// </summary>
public abstract record NoMomentCurvatureCurve
{
    /// <summary>
    /// The private constructor means only the nested records can derive from this type, so the set
    /// of reasons is closed and a switch can list every case.
    /// </summary>
    private NoMomentCurvatureCurve() { }

    /// <summary>
    ///     The section has no reinforcement bars.
    /// </summary>
    public sealed record NoReinforcementBars : NoMomentCurvatureCurve;

    /// <summary>
    ///     The axial force reaches the section's axial resistance in the given sense.
    /// </summary>
    public sealed record AxialForceReachesTheAxialResistance(AxialSense Sense) : NoMomentCurvatureCurve;

    /// <summary>
    ///     The failure curvature could not be determined.
    /// </summary>
    public sealed record FailureCurvatureUndetermined : NoMomentCurvatureCurve;
}

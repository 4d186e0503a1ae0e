using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

namespace ZalroNo.Section.Core.Services;

using UnitsNet;

/// <summary>
/// One solved point of the envelope: its strain plane, the governing strains, the failure mode
/// and the control point it belongs to.
/// </summary>
/// <param name="Snapshot">
/// The snapshot of the run that solved this point.
/// </param>
public sealed record EnvelopePointState(
    SectionSnapshotId Snapshot,
    Angle Theta,
    Length DepthNA,
    double ConcreteStrainAtExtremeFibre,
    double SteelStrainAtExtremeBar,
    BendingFailureMode FailureMode,
    EnvelopeControlPoint ControlPoint)
{
    /// <summary>
    /// Neutral-axis depth in millimetres. Re-derived from <see cref="DepthNA"/>
    /// rather than stored independently so the two can never disagree.
    /// </summary>
    public double DepthNA_mm => DepthNA.Millimeters;

    /// <summary>
    /// Strain-plane angle in degrees. Re-derived from <see cref="Theta"/> for the
    /// same reason as <see cref="DepthNA_mm"/>.
    /// </summary>
    public double Theta_deg => Theta.Degrees;

    /// <summary>
    /// The key under which this point's thumbnail and strain state are read.
    /// </summary>
    public EnvelopeReplayKey ReplayKey => new(Snapshot, Theta, DepthNA);

    /// <summary>
    /// The point exactly as the loop reported it, stamped with the run's <paramref name="snapshot"/>.
    /// </summary>
    public static EnvelopePointState FromEngine(SolvedEnvelopePoint p, SectionSnapshotId snapshot)
    {
        // The same bar supplies both the stored steel strain and the failure classification, so
        // the two always describe one bar.
        var s = p.MostTensileReinforcement;
        // The snapshot comes from the caller, not the engine point. Passing the wrong run's id
        // makes readers refuse this point's ReplayKey.
        return new EnvelopePointState(
            snapshot,
            p.Theta,
            p.Forces.depth_NA,
            p.ConcreteStrainAtExtremeFibre,
            s.Strain,
            BendingFailureMode.ClassifyAtExtremeReinforcement(
                p.Forces.depth_NA,
                p.EffectiveDepthToExtremeTensionReinforcement,
                s,
                p.BarAtStrainLimit,
                () => null),
            p.ControlPoint);
    }
}

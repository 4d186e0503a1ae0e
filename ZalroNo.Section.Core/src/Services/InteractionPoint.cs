/*
 * Maps solved engine envelope points onto 2D records. One holds the axial force with a moment
 * chosen by the caller, the other holds the Mx and My pair. Each carries a state bound to a
 * snapshot.
 */
using ZalroNo.Section.Analysis;
using System;

namespace ZalroNo.Section.Core.Services;

public record InteractionPoint(double N_kN, double M_kNm, EnvelopePointState? State = null)
{
    /// <summary>
    /// The caller's momentSelector decides which moment value becomes M_kNm, used as returned. N is
    /// negated here as well.
    /// </summary>
    public static InteractionPoint FromEngine(
        SolvedEnvelopePoint p, Func<UltimateBendingResults, double> momentSelector, SectionSnapshotId snapshot) =>
        new(-p.Forces.N.Kilonewtons,
            momentSelector(p.Forces),
            EnvelopePointState.FromEngine(p, snapshot));
}

public record BiaxialPoint(double Mx_kNm, double My_kNm, EnvelopePointState? State = null)
{
    public static BiaxialPoint FromEngine(SolvedEnvelopePoint p, SectionSnapshotId snapshot) =>
        new(p.Forces.M_x.KilonewtonMeters,
            p.Forces.M_y.KilonewtonMeters,
            EnvelopePointState.FromEngine(p, snapshot));
}

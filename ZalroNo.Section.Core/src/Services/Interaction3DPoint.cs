/*
 * Converts solved engine envelope points and ultimate bending results into N–Mx–My points in kN
 * and kNm. It also defines a plane made of point arcs paired with a single held value.
 */
using ZalroNo.Section.Analysis;

namespace ZalroNo.Section.Core.Services;

public record Interaction3DPoint(double N_kN, double Mx_kNm, double My_kNm, EnvelopePointState? State = null)
{
    /// <summary>
    /// N is negated, so the point's sign for axial force is the reverse of the engine's. State
    /// links the point to the given snapshot.
    /// </summary>
    public static Interaction3DPoint FromEngine(
        SolvedEnvelopePoint p, SectionSnapshotId snapshot) =>
        new(-p.Forces.N.Kilonewtons,
            p.Forces.M_x.KilonewtonMeters,
            p.Forces.M_y.KilonewtonMeters,
            EnvelopePointState.FromEngine(p, snapshot));

    public static Interaction3DPoint FromEngine(UltimateBendingResults r) =>
        new(-r.N.Kilonewtons, r.M_x.KilonewtonMeters, r.M_y.KilonewtonMeters);
}

public sealed record CapacityPlane<TPoint>(
    System.Collections.Generic.IReadOnlyList<System.Collections.Generic.IReadOnlyList<TPoint>> Arcs,
    double Held_kN_kNm);

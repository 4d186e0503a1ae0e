/*
 * Builds a polar N–Mx–My surface for a section with bonded reinforcement. The envelope is solved
 * in parallel at 36 angles spaced 10° apart, requesting 24 points each. Every raw curve is then
 * linearly resampled to 50 points so all curves have equal length. If any angle yields no points,
 * or there is no bonded reinforcement, null is returned instead of a surface.
 */
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnitsNet;

namespace ZalroNo.Section.Core.Services;

public static class InteractionSurfaceBuilder
{
    private const int ThetaCount = 36;
    private const int TargetPointsPerCurve = 50;
    private const int RawPointsPerCurve = 24;

    public static Interaction3DSurface? Build(
        ZalroNo.Section.Analysis.ConcreteSection section,
        CancellationToken ct)
    {
        if (!section.HasBondedReinforcement)
            return null;

        var rawCurves = new Interaction3DPoint[ThetaCount][];
        // The value -1 means no failure. CompareExchange records only the first failing index
        // written.
        int failedIndex = -1;
        var profiles = new EnvelopeStrainProfileReader(section);

        var workOptions = BackgroundWork.Options(ct);
        // Each iteration writes only its own slot of rawCurves, so the array needs no locking.
        Parallel.For(0, ThetaCount, workOptions, (i, state) =>
        {
            // The lower priority is restored in finally because the worker thread goes back to the
            // pool and is reused.
            System.Threading.Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
            try
            {
                var theta = Angle.FromDegrees(i * 360.0 / ThetaCount);
                var pts = section.GetInteractionEnvelope(theta, RawPointsPerCurve, ct);
                if (pts.Count == 0)
                {
                    Interlocked.CompareExchange(ref failedIndex, i, -1);
                    // Stop halts the remaining iterations and can leave slots null, which is why
                    // the failure check comes before resampling.
                    state.Stop();
                    return;
                }
                rawCurves[i] = pts.Select(p => Interaction3DPoint.FromEngine(p, profiles.Snapshot)).ToArray();
            }
            finally
            {
                System.Threading.Thread.CurrentThread.Priority = ThreadPriority.Normal;
            }
        });
        if (failedIndex >= 0) return null;

        var resampled = new Interaction3DPoint[ThetaCount][];
        for (int i = 0; i < ThetaCount; i++)
            resampled[i] = ResampleCurve(rawCurves[i], TargetPointsPerCurve);

        return new Interaction3DSurface(resampled, ThetaCount, TargetPointsPerCurve, profiles);
    }

    private static Interaction3DPoint[] ResampleCurve(Interaction3DPoint[] curve, int targetCount)
    {
        if (curve.Length == targetCount) return curve;
        // A single-point curve is repeated targetCount times. Empty curves never reach this point
        // because Build returns null for them first.
        if (curve.Length < 2) return Enumerable.Repeat(curve[0], targetCount).ToArray();

        var result = new Interaction3DPoint[targetCount];
        for (int k = 0; k < targetCount; k++)
        {
            // Example with 24 raw points and 50 targets: k=1 gives f=23/49≈0.469, so lo=0 and
            // t≈0.469, which blends points 0 and 1. k=49 gives f=23 and takes the last point.
            double f   = (double)k / (targetCount - 1) * (curve.Length - 1);
            int    lo  = (int)f;
            double t   = f - lo;
            if (lo >= curve.Length - 1)
            {
                result[k] = curve[curve.Length - 1];
            }
            else if (t == 0)
            {
                result[k] = curve[lo];
            }
            else
            {
                var p0 = curve[lo]; var p1 = curve[lo + 1];
                // Interpolated points are created without a State, so only points copied unchanged
                // keep theirs.
                result[k] = new Interaction3DPoint(
                    p0.N_kN + t * (p1.N_kN - p0.N_kN),
                    p0.Mx_kNm + t * (p1.Mx_kNm - p0.Mx_kNm),
                    p0.My_kNm + t * (p1.My_kNm - p0.My_kNm));
            }
        }
        return result;
    }
}

using System.Collections.Immutable;

namespace ZalroNo.Section.Cad;

/// <summary>Whether a boundary whose two ends stand apart may still be closed, and to whom.</summary>
public abstract record CadClosurePolicy
{
    /// <summary>
    /// Private, so the three nested records are the only policies there can be, and a switch over
    /// them covers every case.
    /// </summary>
    private CadClosurePolicy()
    {
    }

    public sealed record RefuseAnOpenBoundary : CadClosurePolicy;

    /// <summary>
    /// Carries no tolerance. ToleranceFor gives 0.4 mm for a 400 mm diagonal, and stays at 1.0 from
    /// 1000 mm up.
    /// </summary>
    public sealed record SnapANearlyClosedBoundary : CadClosurePolicy;

    /// <summary>Close only these, where the drafter has <i>recorded</i> that they stand where
    /// closed — it holds no tolerance of its own.</summary>
    public sealed record CloseTheseNamedBoundaries(ImmutableArray<CadRecordedClosure> Closures)
        : CadClosurePolicy;

    /// <summary>The agreement a boundary must reach to be treated as closed when there is no
    /// statement of that closure anywhere — not when the drafter has made one.</summary>
    public static double ToleranceFor(double boundingDiagonal_mm)
        => Math.Min(1.0, 0.001 * boundingDiagonal_mm);
}

using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.Core.Models.Section;

namespace ZalroNo.Section.Core.Models.Design;

/// <summary>
/// The nearest miss relative to the outer layout-search window — the smallest standard dimensions whose
/// scaled per-node demand passes every enabled check would have needed. Width and height scale
/// independently, so a candidate may carry an aspect ratio the "Expand Palette" cube-like grid never
/// emits; that matching grid slot can be genuinely globally infeasible on its own converged moments,
/// which is why this surfaces here — attributed as the closest real miss, never the resolution — rather
/// than serving as the grid's dimensional ceiling. The per-node moments are held at demand-level
/// (compression at Concrete/Steel and shear at Concrete bar in this engine), so both residual targets
/// are dimension-invariant: passing Concrete/Steel axial compression and Concrete shear does not fall
/// out of a width/height scale at all, only of a request that sizes the support or relaxes that bar.
/// </summary>
public sealed record ClosestCandidate
{
    /// <summary>Scaled candidate post-level width, mm.</summary>
    public required double Width_mm { get; init; }

    /// <summary>Scaled candidate post-level height, mm.</summary>
    public required double Height_mm { get; init; }

    /// <summary>The headline check that binds the failing node demand.</summary>
    public required DesignCheckType BindingCheck { get; init; }

    /// <summary>Human-readable name of that check.</summary>
    public required string BindingCheckName { get; init; }

    /// <summary>The governing EN 1992-1-1 (or EN 1995-1-1) clause number of that check.</summary>
    public required string BindingClause { get; init; }

    /// <summary>The failing per-node utilization against the scaled section, &gt; 1.0.</summary>
    public required double Utilization { get; init; }

    /// <summary>
    /// The slenderness cap that keeps this candidate's honest lower bound from closing, or
    /// <see cref="Core.Models.Design.SlendernessCap.None" /> when the minimum rectilinear envelope is
    /// itself the nearest miss.
    /// </summary>
    public required SlendernessCap OnTheCap { get; init; }
}

using ZalroNo.Section.Core.Charts;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The creep and shrinkage development for one concrete under A.2.2: the creep
/// coefficient <c>φ(t, t₀)</c> and the shrinkage strain <c>ε_cs(t, t₀)</c> against <c>t</c>, presented
/// as charts the chart owner columns and draws. Cross-check only: EN 1992-1-1 lets the code
/// supply either value,
/// and the stress analyses take one long-term value at <c>t = ∞</c>. An empty
/// spec in a column marks a load age the concrete cannot produce.
/// </summary>
public sealed record CreepDevelopment(ChartSpec Creep, ChartSpec Shrinkage)
{
    /// <summary>The development before a creep calculation has any grounds to stand on.</summary>
    public static CreepDevelopment Empty { get; } = new(ChartSpec.Empty, ChartSpec.Empty);
}

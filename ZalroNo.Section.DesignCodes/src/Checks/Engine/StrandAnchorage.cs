using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects.Expressions;
using System.Collections.Immutable;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>
/// The anchorage-zone splitting-tension capability, as the
/// <c>PrestressedSample.StrandAnchorage</c> channel expects — mirrors
/// <seealso cref="DifferentialShrinkage"/> one level up because the capped
/// branch needs the deck geometry the engine lacks.
/// </summary>
public abstract record StrandAnchorage
{
    /// <summary>
    /// The private constructor seals the hierarchy, so only the nested Developed and Capped records
    /// can derive from it.
    /// </summary>
    private StrandAnchorage() { }

    /// <summary>The developed branch.</summary>
    public sealed record Developed : StrandAnchorage;

    /// <summary>The capped branch: the bed-resolved development lengths plus the strand caps.</summary>
    public sealed record Capped(BondedLengths BondedLengths,
                                ImmutableArray<StepExpr> Caps,
                                PrestressedSection Section)
        : StrandAnchorage;
}

/// <summary>
/// The bed development length of every stacking layer from the same DES.3
/// evaluation the check runs.
/// </summary>
public sealed record BondedLengths
{
    /// <summary>
    /// An empty array is accepted, since All holds vacuously, and AreUniform then reports true
    /// because zero distinct lengths is at most one.
    /// </summary>
    public BondedLengths(ImmutableArray<Length> perLayer)
    {
        // Zero passes and only a negative length throws, with the whole array reported as the
        // offending value.
        if (!perLayer.All(l => l >= Length.Zero))
            throw new ArgumentOutOfRangeException(nameof(perLayer), perLayer,
                "A bonded length cannot be negative.");

        PerLayer = perLayer;
    }

    /// <summary>
    /// Index-aligned to <see cref="PrestressedSection.Raw"/>.<c>StackPositions</c>.
    /// </summary>
    public ImmutableArray<Length> PerLayer { get; }

    /// <summary>
    /// Whether every layer shares one length — the QA.3.5.5 uniform branch.
    /// </summary>
    public bool AreUniform => PerLayer.Select(l => l.Millimeters).Distinct().Count() <= 1;
}

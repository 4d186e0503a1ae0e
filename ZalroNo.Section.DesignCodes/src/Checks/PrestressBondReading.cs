using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>One bond line's reading.</summary>
/// <param name="Line">The name of the bond line.</param>
/// <param name="Walk">The steps walked for this reading; empty when no walk ran.</param>
public sealed record PrestressBondReading(string Line, ImmutableArray<StepExpr> Walk)
{
    /// <summary>The input this reading was taken at.</summary>
    public ICheckInput ReadAt { get; init; }

    /// <summary>The characteristic prestress reading behind this resolution.</summary>
    public CharacteristicPrestressReading Characteristic { get; init; }

    /// <summary>
    /// The limit check this reading resolves to.
    /// </summary>
    public LimitCheck Gate { get; init; }
}

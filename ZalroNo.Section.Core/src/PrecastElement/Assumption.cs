/*
 * Pairs a value assumed for a still-awaited input with the design check it affects, and bundles
 * those assumptions with the precast member they apply to.
 */
using System.Collections.Immutable;
using ZalroNo.Section.Core.ViewModels.PrecastElement;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.PrecastElement;

public abstract record AwaitedInput
{
    /// <summary>
    /// The private constructor means only the nested records below can derive from AwaitedInput, so
    /// the set of kinds stays closed.
    /// </summary>
    private AwaitedInput() { }

    public sealed record ReleaseTensileStrength : AwaitedInput;
    public sealed record FinalBearings : AwaitedInput;
    public sealed record SlabSpan : AwaitedInput;
    public sealed record BeamEndBars(bool Left) : AwaitedInput;
    public sealed record FireExposure : AwaitedInput;
    public sealed record StrengthAtTransfer : AwaitedInput;
}

public sealed record Assumption(AwaitedInput Input, DesignCheckType Check, string Value)
{
    /// <summary>
    /// Recomputed on each access rather than stored, from the input kind and the assumed value.
    /// </summary>
    public string Line => PrecastElementCopy.AssumedLine(Input, Value);
}

public sealed record AssumedMember(PrecastMember Member, ImmutableArray<Assumption> Assumed);

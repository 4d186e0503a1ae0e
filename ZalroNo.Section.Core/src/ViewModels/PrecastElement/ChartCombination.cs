namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

using System;
using ZalroNo.Section.DesignCodes.Combinations;

/// <summary>
/// A load offered for selection in the load view.
/// </summary>
public sealed record LoadChoice(
    string Name,
    bool IsAll = false)
{
    /// <summary>
    /// The name as shown; no decoration is added.
    /// </summary>
    public string AccessibleName => Name;

    /// <summary>
    /// The group label: empty when <see cref="IsAll"/> is set, otherwise
    /// the load is shown alone and unfactored.
    /// </summary>
    public string Group => IsAll
        ? ""
        : "One load alone, unfactored";

    /// <summary>
    /// The note shown beside the load: only set when <see cref="IsAll"/> is set.
    /// </summary>
    public string Note => IsAll
        ? "in the combination"
        : "";
}

/// <summary>
/// A design load's identity for the diagram panel.
/// </summary>
public sealed record DiagramLoad(
    Guid Id,
    string Name);

/// <summary>
/// What the load view envelopes: one solved combination equation, or the
/// ultimate or serviceability envelope.
/// </summary>
public abstract record ChartCombination
{
    /// <summary>
    /// The private constructor closes the hierarchy: only records nested inside this one can call
    /// it, so Equation, UltimateEnvelope and ServiceabilityEnvelope are the only kinds of
    /// ChartCombination that can exist. A switch that handles those three therefore covers every
    /// value. A new kind has to be declared here as another nested record, and every such switch
    /// then needs a case for it. Making this constructor protected or public would let outside code
    /// add kinds those switches don't expect.
    /// </summary>
    private ChartCombination() { }

    /// <summary>
    /// One of the already-solved combination equations, identified by its key.
    /// </summary>
    public sealed record Equation(
        CombinationEquationKey Key) : ChartCombination;

    /// <summary>
    /// The envelope of the ultimate combinations.
    /// </summary>
    public sealed record UltimateEnvelope : ChartCombination;

    /// <summary>
    /// The envelope of the serviceability combinations — see
    /// <see cref="UltimateEnvelope"/>.
    /// </summary>
    public sealed record ServiceabilityEnvelope : ChartCombination;
}

/// <summary>
/// The combination governing the envelope at one position.
/// </summary>
public sealed record EnvelopeBy(
    string Combination,
    bool Favourable,
    string Full);

/// <summary>
/// The envelope's upper and lower values at one position along the member,
/// each with the combination that governs it.
/// </summary>
public sealed record EnvelopeAt(
    double X,
    double Upper,
    EnvelopeBy UpperBy,
    double Lower,
    EnvelopeBy LowerBy);

/// <summary>
/// A member's moment, shear and deflection envelopes for the hover display.
/// </summary>
public sealed record MemberEnvelopeHover(
    System.Collections.Immutable.ImmutableArray<EnvelopeAt> Moment,
    System.Collections.Immutable.ImmutableArray<EnvelopeAt> Shear,
    System.Collections.Immutable.ImmutableArray<EnvelopeAt> Deflection);

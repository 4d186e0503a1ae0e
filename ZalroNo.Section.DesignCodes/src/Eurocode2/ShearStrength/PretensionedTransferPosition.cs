using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>
/// The prestress force of a pretensioned tendon layer as the concrete transfers it: a bond-bearing layer first applies
/// no prestress and builds it up over its transmission length (EN 1992-1-1 8.10.2.2), so the force at a position depends
/// on how far it is from where the tendon is released rather than on the design value alone (EN 1992-1-1 8.10.2.3(1)).
/// </summary>
/// <param name="UpperTransmissionLength">
/// The transmission length of the layer, 1.2 times the basic transmission length (EN 1992-1-1 8.10.2.2(2)); α_l is
/// measured against it from either end.
/// </param>
/// <param name="Force">The prestress force the layer transfers there.</param>
/// <param name="Start">Where the transmission path runs from.</param>
public sealed record StrandLayerTransfer(CalcValue<Length> UpperTransmissionLength, Force Force, TransferStart Start)
{
    /// <summary>
    /// The transmission length of the layer, 1.2 times the basic transmission length (EN 1992-1-1 8.10.2.2(2)); α_l is
    /// measured against it from either end.
    /// </summary>
    public CalcValue<Length> UpperTransmissionLength
    {
        // With only a get accessor, a with expression cannot replace this length, so the
        // positivity check holds for every instance, including those built by the two-argument
        // constructor, which chains here. Force and Start keep init accessors and can be swapped
        // by with without any check. Zero is rejected as well as negative values, because α_l is
        // measured against this length. The check reads the CalcValue's Value, so a bad length
        // throws ArgumentOutOfRangeException at construction rather than later, when α_l is worked
        // out.
        get;
    } = UpperTransmissionLength.Value > Length.Zero
        ? UpperTransmissionLength
        : throw new ArgumentOutOfRangeException(
            nameof(UpperTransmissionLength),
            UpperTransmissionLength.Value,
            "The transmission length must be positive: α_l is measured against it.");

    /// <summary>The prestress force the layer transfers there.</summary>
    public Force Force { get; init; } = Force;

    /// <summary>Where the transmission path runs from, and so its pull as α_l approaches 0.67 (EN 1992-1-1 8.10.2.3(2)).</summary>
    public TransferStart Start { get; init; } = Start;

    /// <summary>A layer whose transmission path runs from the member end.</summary>
    /// <param name="UpperTransmissionLength">The transmission length of the layer.</param>
    /// <param name="Force">The prestress force the layer transfers there.</param>
    public StrandLayerTransfer(CalcValue<Length> UpperTransmissionLength, Force Force)
        : this(UpperTransmissionLength, Force, new TransferStart.MemberEnd())
    {
    }
}

/// <summary>
/// The prestressing layers present at one position along a pretensioned member (EN 1992-1-1 8.10.2.3(1)), each carrying
/// the force it transfers there. Strongly typed: the position has at least one layer, and distances are real lengths.
/// </summary>
/// <param name="DistanceFromMemberEnd">The position along the member the layers are present at.</param>
/// <param name="Layers">The prestressing layers present there, in any order: their forces add.</param>
public sealed record PretensionedTransferPosition(Length DistanceFromMemberEnd, ImmutableArray<StrandLayerTransfer> Layers)
{
    /// <summary>The position along the member the layers are present at.</summary>
    public Length DistanceFromMemberEnd { get; } = DistanceFromMemberEnd >= Length.Zero
        ? DistanceFromMemberEnd
        : throw new ArgumentOutOfRangeException(
            nameof(DistanceFromMemberEnd), DistanceFromMemberEnd, "The distance from the member end cannot be negative.");

    /// <summary>The prestressing layers present there, in any order: their forces add.</summary>
    public ImmutableArray<StrandLayerTransfer> Layers { get; } = Layers.IsDefaultOrEmpty
        ? throw new ArgumentException("A transfer position needs at least one strand layer.", nameof(Layers))
        : Layers;
}

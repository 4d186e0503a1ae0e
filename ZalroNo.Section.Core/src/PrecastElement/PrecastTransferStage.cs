using ZalroNo.Section.DomainObjects.Materials.Prestress;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// The point a precast member becomes what it finishes its life as: its tendons are handed over and
/// no longer working against a bed.
/// </summary>
public sealed record PrecastTransferStage
{
    public required TransferBasis Basis { get; init; }

    public required TransferBasisSetBy BasisSetBy { get; init; }

    public required TransferAgeSetBy AgeSetBy { get; init; }

    // Transfer states both bearing lengths: no stage stands before it to carry one from.
    public required PrecastSupports Supports
    {
        get;
        // The check sits in the init accessor, so object initialisers and with-expressions that
        // set Supports both pass through it. A Carried length on either side throws.
        init => field = value is
        {
            Left.BearingLength: PrecastBearingLength.Stated,
            Right.BearingLength: PrecastBearingLength.Stated,
        }
            ? value
            : throw new ArgumentException(
                "Transfer states its bearing lengths: no stage stands before it to carry one from.",
                nameof(value));
    }

    public bool AllowPretensionedTransferCompressionIncrease { get; init; }

    /// <summary>
    /// Where creep is counted from.
    /// </summary>
    public CreepFromTransferAge CreepCountedFrom { get; init; } = CreepFromTransferAge.ClockAge;
}

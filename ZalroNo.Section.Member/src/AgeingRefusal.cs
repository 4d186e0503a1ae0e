namespace ZalroNo.Section.Member;

/// <summary>
/// One inconsistency between the stages' stored φ or ε_cs along the chain, with its reason.
/// </summary>
public abstract record AgeingRefusal
{
    /// <summary>
    /// Private, so TransferHasNoDuration, NoDuration and Falls are the only kinds of refusal.
    /// </summary>
    private AgeingRefusal(AgeingQuantity quantity, string reason)
    {
        Quantity = quantity;
        Reason = reason;
    }

    public AgeingQuantity Quantity { get; }

    public string Reason { get; }

    /// <summary>
    /// Whether the refusal is about this quantity in this stage: the stage whose value is refused, or the one
    /// it was compared with.
    /// </summary>
    public abstract bool Concerns(AgeingQuantity quantity, Stage stage);

    /// <summary>Transfer has zero duration, so its φ must be 0.</summary>
    public sealed record TransferHasNoDuration(AgeingQuantity Kind, double Value, string Why) : AgeingRefusal(Kind, Why)
    {
        public override bool Concerns(AgeingQuantity quantity, Stage stage) =>
            quantity == Quantity && stage == Stage.Transfer;
    }

    /// <summary>A stage of zero duration whose value differs from the stage before it.</summary>
    public sealed record NoDuration(AgeingQuantity Kind, Stage Stage, Stage Before, double BeforeValue, string Why)
        : AgeingRefusal(Kind, Why)
    {
        public override bool Concerns(AgeingQuantity quantity, Stage stage) =>
            quantity == Quantity && (stage == Stage || stage == Before);
    }

    /// <summary>A value that falls back from the earlier stage's, where it can only accumulate.</summary>
    public sealed record Falls(AgeingQuantity Kind, Stage Stage, Stage Before, double Value, double BeforeValue, string Why)
        : AgeingRefusal(Kind, Why)
    {
        public override bool Concerns(AgeingQuantity quantity, Stage stage) =>
            quantity == Quantity && (stage == Stage || stage == Before);
    }
}

using ZalroNo.Section.Core.PrecastElement;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// Editable draft of the support bedding dimension: not stated, dry, or bedded at a strength that
/// may not yet be given. The Bedded strength is a cell's draft value, not a persisted document.
/// </summary>
public abstract record BeddingDraft
{
    /// <summary>
    /// The private constructor limits subclasses to the nested records, so the switches here cover
    /// every draft.
    /// </summary>
    private BeddingDraft()
    {
    }

    public abstract string Label { get; }

    /// <summary>The authored bedding this draft names, or null when its strength is not yet given.</summary>
    internal abstract PrecastBedding? ToBedding();

    /// <summary>
    /// There is no default arm, so an unlisted bedding variant throws at runtime.
    /// </summary>
    public static BeddingDraft Of(PrecastBedding bedding) => bedding switch
    {
        PrecastBedding.NotStated => new NotStated(),
        PrecastBedding.Dry => new Dry(),
        PrecastBedding.Bedded bedded => new Bedded(bedded.BeddingStrength_MPa)
    };

    public sealed record NotStated : BeddingDraft
    {
        public override string Label => "Not stated";

        internal override PrecastBedding ToBedding() => new PrecastBedding.NotStated();
    }

    public sealed record Dry : BeddingDraft
    {
        public override string Label => "Dry";

        internal override PrecastBedding ToBedding() => new PrecastBedding.Dry();
    }

    public sealed record Bedded(double? Strength_MPa) : BeddingDraft
    {
        public override string Label => "Bedded";

        /// <summary>
        /// A bedded draft without a strength converts to null, not to a default strength.
        /// </summary>
        internal override PrecastBedding? ToBedding()
            => Strength_MPa is { } strength ? new PrecastBedding.Bedded(strength) : null;
    }
}

/// <summary>
/// Editable draft of the in-core concrete fill, flattening <see cref="PrecastCoreFill"/>'s filled
/// variant with its length in millimetres; a draft with no cores stands for no fill.
/// </summary>
public sealed record FillDraft(
    int Cores,
    double? Length_mm,
    DomainObjects.Materials.ConcreteGrade? Grade)
{
    public static FillDraft Of(PrecastCoreFill fill) => fill switch
    {
        PrecastCoreFill.None => new FillDraft(0, null, null),
        PrecastCoreFill.Filled filled => new FillDraft(filled.Cores, filled.Length_m * 1000, filled.Grade)
    };

    internal PrecastCoreFill? ToFill()
    {
        // Zero or negative cores mean no fill, whatever length or grade the draft still holds.
        if (Cores < 1)
            return new PrecastCoreFill.None();

        // The negated comparison also rejects NaN, not just zero and negative lengths. A null
        // result marks the draft as incomplete rather than as no fill.
        if (Length_mm is not { } mm || Grade is null || !(mm > 0))
            return null;

        // Converts back to metres, e.g. 450 mm becomes 0.45 m.
        return new PrecastCoreFill.Filled(Cores, mm / 1000, Grade);
    }
}

/// <summary>
/// One support option, drawn as a combobox item and labelled by its draft's own
/// <see cref="Label"/>.
/// </summary>
public sealed record SupportChoice(SupportDraft Draft, bool IsSelected) : IChoiceOption
{
    public string Label => Draft.Label;
}

/// <summary>
/// One bedding option, drawn as a combobox item and labelled by its draft's own
/// <see cref="Label"/>.
/// </summary>
public sealed record BeddingChoice(BeddingDraft Draft, bool IsSelected) : IChoiceOption
{
    public string Label => Draft.Label;
}

/// <summary>
/// One support reinforcement layout, drawn as a combobox item and typed by the choice's own
/// <see cref="Label"/>.
/// </summary>
public sealed record ReinforcementChoice(SupportReinforcement Reinforcement, bool IsSelected) : IChoiceOption
{
    public string Label => StageGridCopy.ReinforcementLabel(Reinforcement);
}

/// <summary>
/// One stipulated support casting, drawn as a combobox item and typed by the choice's own
/// <see cref="Label"/>.
/// </summary>
public sealed record CastingChoice(SupportCasting Casting, bool IsSelected) : IChoiceOption
{
    public string Label => StageGridCopy.CastingLabel(Casting);
}

namespace ZalroNo.Section.Core.SectionPicker;

/// <summary>
/// The two premises a rung's ratio depends on: the section's initial stress and concrete
/// strength at transfer.
/// </summary>
public sealed record RungPremises(double? InitialStress_MPa, double? StrengthAtTransfer_MPa)
{
    /// <summary>
    /// Both premises unknown. This equals any rung masked with AwaitedPremises.Neither, since
    /// masking keeps only the awaited premises and nulls the rest.
    /// </summary>
    public static RungPremises None { get; } = new(null, null);

    /// <summary>
    /// This rung's premises keeping only those the given set still awaits.
    /// </summary>
    public RungPremises Masked(AwaitedPremises awaited) => new(
        awaited.InitialStress ? InitialStress_MPa : null,
        awaited.StrengthAtTransfer ? StrengthAtTransfer_MPa : null);
}

/// <summary>
/// Which of a rung's two premises are still awaited.
/// </summary>
public sealed record AwaitedPremises(bool InitialStress, bool StrengthAtTransfer)
{
    /// <summary>
    /// True when at least one premise is still awaited. Neither is the only value for which it is
    /// false.
    /// </summary>
    public bool Any => InitialStress || StrengthAtTransfer;

    public static AwaitedPremises Neither { get; } = new(false, false);
}

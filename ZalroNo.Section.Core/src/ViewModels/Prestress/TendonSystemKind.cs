namespace ZalroNo.Section.Core.ViewModels.Prestress;

/// <summary>
/// The tendon system as the prestressing screen picks it; the view's system list follows this order.
/// A post-tensioned kind carries a duct diameter in <see cref="State.TendonSystem"/>.
/// </summary>
public enum TendonSystemKind
{
    PreTensioned,
    PostTensionedBonded,
    PostTensionedUnbonded,
}

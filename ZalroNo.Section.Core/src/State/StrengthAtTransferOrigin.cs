/*
 * Records that a section's strength at transfer was not stated, together with the age assumed
 * instead; JSON marks the variant with originType.
 */
using System.Text.Json.Serialization;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DomainObjects.Materials.Prestress;

namespace ZalroNo.Section.Core.State;

[JsonPolymorphic(TypeDiscriminatorPropertyName = "originType")]
[JsonDerivedType(typeof(NotStated), "NotStated")]
public abstract record StrengthAtTransferOrigin
{
    /// <summary>
    /// The private constructor leaves NotStated as the only variant.
    /// </summary>
    private StrengthAtTransferOrigin()
    {
    }

    /// <summary>
    /// Keeps a stored NotStated only while the transfer basis still equals ByAge at its recorded
    /// age; any other basis gives null.
    /// </summary>
    internal static StrengthAtTransferOrigin? Read(PrestressingState prestressing) =>
        prestressing.StrengthAtTransferOrigin?.Match<StrengthAtTransferOrigin?>(
            unstated => prestressing.TransferBasis == new TransferBasis.ByAge(unstated.AgeAtTransfer_days)
                ? unstated : null);

    /// <summary>
    /// A typed strength keeps the current basis and records no origin. Otherwise the basis becomes
    /// ByAge at the current age, paired with a NotStated of that age.
    /// </summary>
    internal static (TransferBasis Basis, StrengthAtTransferOrigin? Origin)
        OnADrawingStatingNone(PrestressingState prestressing)
    {
        var age = prestressing.TransferBasis.AgeAtTransfer_days;
        return PrestressPremises.StrengthAtTransferIsTyped(prestressing)
            ? (prestressing.TransferBasis, null)
            : (new TransferBasis.ByAge(age), new NotStated(age));
    }

    public abstract TResult Match<TResult>(Func<NotStated, TResult> notStated);

    public sealed record NotStated(double AgeAtTransfer_days) : StrengthAtTransferOrigin
    {
        public override TResult Match<TResult>(Func<NotStated, TResult> notStated) => notStated(this);
    }
}

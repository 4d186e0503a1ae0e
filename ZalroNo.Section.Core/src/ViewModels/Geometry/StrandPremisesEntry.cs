using ZalroNo.Section.Core.SectionPicker;

using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.Geometry;

/// <summary>
/// The two numbers the strand picker is read with, as the user's page holds them while it
/// is typed into: the stress the reported system stresses its strands to, and the strength
/// they carry at the transfer. They are the picker's <see cref="RungPremises"/>.
///
/// They are the user's to state nowhere else. <see cref="SectionGeometryPageViewModel"/>'s
/// apply had stated the stress on its own, and nothing owned the transfer strength; the
/// picker already owned both. One holder and reading both from it is what makes the section
/// in the shared state and its ≥ shown to the picker one section.
/// </summary>
public sealed partial class StrandPremisesEntry : ReactiveObject {
    /// <summary>The highest <see cref="StrengthAtTransfer_MPa"/> that <see cref="Of"/> reads as a number. See <see cref="RungPremises"/>.</summary>
    public const double MaximumStrengthAtTransfer_MPa = 90.0;

    /// <summary>
    /// What the controls read back from this holder, as the user would read it: a number
    /// that is not positive and finite is no number at all, and a transfer strength above
    /// <see cref="MaximumStrengthAtTransfer_MPa"/> is none either. The holder keeps what was
    /// typed.
    /// </summary>
    public static RungPremises Of(double? initialStress_MPa, double? strengthAtTransfer_MPa) {
        // NaN, either infinity, zero and negatives all read as no stress. There is no upper bound,
        // so 1500 reads as 1500.
        var stress = initialStress_MPa is { } s && double.IsFinite(s) && s > 0.0 ? s : (double?)null;
        // The transfer strength also has a ceiling: 90 reads as 90, and 90.5 as none.
        var strength = strengthAtTransfer_MPa is { } f
            && double.IsFinite(f) && f > 0.0 && f <= MaximumStrengthAtTransfer_MPa
            ? f
            : (double?)null;
        return new RungPremises(stress, strength);
    }

    /// <summary>
    /// The fields hold what was typed, in range or not. Only Of filters, so the page can show the
    /// input unchanged.
    /// </summary>
    [Reactive]
    private double? _initialStress_MPa;

    [Reactive]
    private double? _strengthAtTransfer_MPa;

    /// <summary>
    /// What the picker had answered when this page opened on one: the idle estimate on the
    /// first open, the page's own numbers on every open after. <see cref="SectionGeometryPageViewModel"/>
    /// owns what counts as an open, and is what sets this.
    /// </summary>
    [Reactive]
    private AwaitedPremises _awaited = AwaitedPremises.Neither;

    /// <summary>
    /// Takes the page's own numbers as this holder's: the ones the shared state dictated,
    /// which the apply carries back unchanged. A number the state does not state stays
    /// without a value to show rather than a value that is a guess.
    /// </summary>
    /// <param name="own">The numbers the state being opened on puts on the page.</param>
    public void StartFrom(RungPremises own) {
        ArgumentNullException.ThrowIfNull(own);
        // Each assignment raises its own change, so an observer can see the new stress beside the
        // old strength before the next line runs.
        InitialStress_MPa = own.InitialStress_MPa;
        StrengthAtTransfer_MPa = own.StrengthAtTransfer_MPa;
    }
}

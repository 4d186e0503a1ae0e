/*
 * Defines the display data for a precast section and the per-check inspector entries beside it.
 * SectionLook is an immutable bundle of drawing, captions, strand data, stage chain and values,
 * with optional topping, bars and stirrups. InspectorCheck wraps a design check row and exposes
 * reactive properties for its place, grouping, failure state, torsion text and awaited end-bar
 * input. Static helpers decide whether a row can take a new result in place and load the row's
 * details lazily once it is opened. Locate, ReadTorsion and ReadEndBars refresh the derived
 * properties from a place or a check result.
 */
using System.Collections.Immutable;
using System.Reactive.Linq;
using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Results;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.EN1168;
using ZalroNo.Section.DomainObjects.Formatting;
using ReactiveUI;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

public sealed record SectionFact(string Label, string Value, bool IsCode = false);

/// <summary>
/// IdentityFacts defaults to a default ImmutableArray, so callers should check IsDefault before
/// enumerating it.
/// </summary>
public sealed record SectionLook(
    SectionDrawing Drawing,
    ImmutableArray<TextPart> Caption,
    ImmutableArray<TextPart> StrandsHere,
    double StrandStrength_MPa,
    PrecastStageChain Stages,
    SectionValues Values,
    StructuralToppingState? Topping = null,
    IReadOnlyList<BarDisplayData>? Bars = null,
    StirrupDisplayData? Stirrups = null,
    ImmutableArray<SectionFact> IdentityFacts = default);

#region Inspection checks and awaited input

public sealed partial class InspectorCheck : ReactiveUI.ReactiveObject
{
    [ReactiveUI.SourceGenerators.Reactive]
    private string _place = null!;

    [ReactiveUI.SourceGenerators.Reactive] private string _placeShort;
    [ReactiveUI.SourceGenerators.Reactive] private System.Windows.Input.ICommand? _picksPlace;

    [ReactiveUI.SourceGenerators.Reactive] private string _pickName;

    [ReactiveUI.SourceGenerators.Reactive]
    private ZalroNo.Section.Core.PrecastElement.AwaitedInput.BeamEndBars? _endBarsInput;

    [ReactiveUI.SourceGenerators.Reactive] private string? _endBarsInputName;

    [ReactiveUI.SourceGenerators.Reactive] private int _displayOrder;

    [ReactiveUI.SourceGenerators.Reactive]
    private string _groupHeading = null!;

    [ReactiveUI.SourceGenerators.Reactive] private bool _fails;

    [ReactiveUI.SourceGenerators.Reactive] private string _basis = null!;

    [ReactiveUI.SourceGenerators.Reactive]
    private ImmutableArray<TextPart>? _torsion;

    public DesignCheckRowViewModel Row { get; }

    /// <summary>
    /// Only Row is set here; the other properties keep their defaults until Locate and the Read
    /// methods fill them.
    /// </summary>
    public InspectorCheck(DesignCheckRowViewModel row)
    {
        Row = row;
    }

    internal void Locate(string place, string placeShort, System.Windows.Input.ICommand? picks)
    {
        Place = place;
        PlaceShort = placeShort;
        PicksPlace = picks;
        // PickName is left null whenever there is no pick command or no place, so a name is only
        // shown alongside a usable command.
        PickName = picks is null || place is null ? null : GoverningTableCopy.GoTo(Row.DisplayName, place);
    }

    /// <summary>
    /// Returns true only when type, name and activation all match and the row has no loaded details
    /// or is being viewed. For example, a matching row with loaded details that is closed and
    /// unpinned returns false.
    /// </summary>
    internal static bool TakesInPlace(DesignCheckRowViewModel row, DesignCheckResult check) =>
        row.CheckType == check.CheckType &&
        row.DisplayName == check.DisplayName &&
        row.IsActivated == check.IsActivated &&
        (row.Details is null || row.IsAnyPopupOpen || row.IsPinned);

    /// <summary>
    /// A null row counts as touched, so it returns false.
    /// </summary>
    internal static bool IsUntouched(DesignCheckRowViewModel? row) =>
        row is not null && row.Details is null && !row.IsAnyPopupOpen && !row.IsPinned;

    internal void ReadTorsion(DesignCheckResult check)
    {
        var torsion = TorsionOf(check);
        // ImmutableArray equality compares the underlying array reference, so SameParts compares
        // elements instead. This avoids raising a change for equal text.
        if (!SameParts(Torsion, torsion)) Torsion = torsion;
    }

    /// <summary>
    /// Two values are equal only when both hold equal sequences or both are null.
    /// </summary>
    private static bool SameParts(ImmutableArray<TextPart>? held, ImmutableArray<TextPart>? next) =>
        held is { } a && next is { } b ? a.SequenceEqual(b) : held is null && next is null;

    internal static IObservable<bool> Opened(DesignCheckRowViewModel row) =>
        row.WhenAnyValue(x => x.IsAnyPopupOpen, x => x.IsPinned,
            (open, pinned) => open || pinned);

    /// <summary>
    /// The caller owns the returned subscription. Details are computed only while the row is shown
    /// and still empty, so reopening does not recompute them.
    /// </summary>
    internal static IDisposable LoadsDetailsWhenOpened(DesignCheckRowViewModel row) =>
        Opened(row)
            .Where(shown => shown && row.Details is null)
            .Subscribe(_ => row.UpdateDetails(MemberDerivations.Check(row.Result)));

    /// <summary>
    /// Only a failing check whose popup is a beam-end anchorage result yields awaited bars, built
    /// from its left end. Any other check, including null, clears both the bars and their name.
    /// </summary>
    internal void ReadEndBars(DesignCheckResult? check) =>
        EndBarsInputName = (EndBarsInput =
            check is { Status: DesignCheckStatus.Fail,
                       Popup: ZalroNo.Section.DesignCodes.Checks.MemberRows.BeamEndAnchorageResult a }
                ? new ZalroNo.Section.Core.PrecastElement.AwaitedInput.BeamEndBars(a.LeftEnd)
                : null) is { } b
            ? PrecastElementCopy.AwaitedNoun(b)
            : null;

    /// <summary>
    /// Torsion text appears only for hollow-core web shear results whose torque does not display as
    /// zero.
    /// </summary>
    public static ImmutableArray<TextPart>? TorsionOf(DesignCheckResult check) =>
        check.Popup is HollowCoreWebShearResult { T_Ed: { } torque } &&
        !ForcesPagePrecision.ShowsAsZero(torque.Evaluate())
            ? SectionPanelCopy.IncludesTorsion(torque)
            : null;
}
#endregion

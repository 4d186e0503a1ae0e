using System.Collections.Immutable;
using ZalroNo.Section.Core.Models;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// Record equality compares the sets and dictionaries here by reference. Two states holding equal
/// contents in separate instances are unequal, so keep the same instance when nothing changed.
/// </summary>
public sealed record UiState
{
    public Guid?
        SelectedLoadCombinationId
    {
        get;
        init;
    }

    public Guid?
        SelectedBasicLoadId
    {
        get;
        init;
    }

    /// <summary>
    /// Defaults to an explicit "no grouping" value rather than null, so readers match on a case
    /// instead of null-checking.
    /// </summary>
    public LoadGroupingSelection
        SelectedLoadGrouping { get; init; } = LoadGroupingSelection.None.Instance;

    /// <summary>
    ///     The id of the case the user explicitly pinned the UC readout to with the run toolbar's "Pick envelope case".
    /// </summary>
    public Guid?
        ManuallyPickedCaseId
    {
        get;
        init;
    }

    public InspectedCheck?
        InspectedCheck
    {
        get;
        init;
    }

    /// <summary>
    ///     The bars double-clicked on the section picture, per the '不参与控制截面配筋率与受压区高度计算' edit.
    ///     It is a PREVIEW, not the edit: a bar is only added once the user confirms, and it lands in
    ///     <c>SectionDesign.ExcludedReinforcementIds</c>.
    ///     Ephemeral, and not a validation scope.
    /// </summary>
    public ImmutableHashSet<Guid>
        SelectedReinforcementBarIds { get; init; } = ImmutableHashSet<Guid>.Empty;

    /// <summary>
    ///     The rows the shell is about to merge behind the confirm popup
    ///     (‘弹出窗口，选择是否更新“集合名称”列’), or <c>null</c> for no popup.
    /// </summary>
    public PendingRowMerge?
        PendingRowMerge { get; init; }

    public Guid?
        SelectedDesignCheckId
    {
        get;
        init;
    }

    /// <summary>
    /// A plain string that nothing here checks against a list of tabs. A fresh state opens on
    /// "DesignForces".
    /// </summary>
    public string
        ActiveForcesTab { get; init; } = "DesignForces";

    // Ids of saved-case envelopes whose row the user has expanded, so the layer begins loading their member
    // cases' forces — collapsed rows never pull their secondary source in. Ephemeral and not a validation
    // scope, like the rest of this record.
    public ImmutableHashSet<Guid>
        ExpandedEnvelopeIds { get; init; } = ImmutableHashSet<Guid>.Empty;

    /// <summary>
    ///     The duplicate-case sets the user dismissed the duplicate popup for.
    /// </summary>
    public DuplicateSetKey
        DismissedDuplicateDesignForces { get; init; } = DuplicateSetKey.None;

    /// <summary>
    /// None means no basic-load duplicate set has been dismissed. This is the counterpart of the
    /// design-forces key above.
    /// </summary>
    public DuplicateSetKey
        DismissedDuplicateBasicLoads { get; init; } = DuplicateSetKey.None;

    /// <summary>
    /// Null means nothing is dismissed. Only one value is held, so dismissing another correction
    /// replaces the earlier one.
    /// </summary>
    public string?
        DismissedProfileCorrection
    {
        get;
        init;
    }

    /// <summary>
    ///     The suggested annex the user dismissed the offer for.
    /// </summary>
    public string?
        DismissedAnnexOffer
    {
        get;
        init;
    }

    /// <summary>
    ///     Forces checkbox: "Highlight maximum and minimum in forces grid" — marks the governing
    ///     row against the axial force, the bending moment and their combination. Defaults on,
    ///     exactly as the sketch shows it checked.
    /// </summary>
    public bool
        HighlightMaxMinInForcesGrid { get; init; } = true;

    /// <summary>
    ///     Forces checkbox: "Hide deactivated checks in Output".
    /// </summary>
    public bool
        HideDeactivatedChecks { get; init; }

    /// <summary>
    ///     Right-click the governing case in the results legend → 'Show Governing Load Case'. Off hides the
    ///     governing case's force-arrow rows there.
    /// </summary>
    public bool
        ShowGoverningLoadCase { get; init; } = true;

    /// <summary>
    ///     Offsets applied on top of the automatically placed force-annotation labels, dragged into place on the
    ///     section picture. An entry left here for an annotation that no longer appears on the picture is simply
    ///     not drawn.
    /// </summary>
    public ImmutableDictionary<string, Point2D>
        ForceArrowLabelOverrides { get; init; } = ImmutableDictionary<string, Point2D>.Empty;

    /// <summary>
    ///     Offsets applied on top of the automatically placed dimension-annotation labels, dragged into place on
    ///     the section picture. These are the measured-line labels such as <c>H = 850</c> and <c>b3 = 400</c>:
    ///     moving them changes the screen presentation only.
    /// </summary>
    public ImmutableDictionary<string, Point2D>
        DimensionLabelOverrides { get; init; } = ImmutableDictionary<string, Point2D>.Empty;

    public NotCheckedPanelUiState
        NotCheckedPanel { get; init; } = NotCheckedPanelUiState.Default;

    /// <summary>
    /// Each access builds a new instance, but the defaults are the shared empty collections, so two
    /// Empty states compare equal.
    /// </summary>
    public static UiState
        Empty => new();

    /// <summary>
    /// Defaults to an empty page state, never null.
    /// </summary>
    public DesignPageUiState
        DesignPage { get; init; } = DesignPageUiState.Empty;
}

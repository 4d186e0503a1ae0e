namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

using System.Collections.Immutable;
using ZalroNo.Section.Member;
using ReactiveUI.SourceGenerators;

/// <summary>
/// The page's reactive state. Every number a control writes is declared nullable, so an emptied field
/// reads as <c>null</c>.
/// </summary>
public sealed partial class LoadEditorViewModel
{
    // ---- the draft ------------------------------------------------------------

    [Reactive] private string _name;
    /// <summary>
    /// Set in the constructor from the first offered kind or by Fill.
    /// </summary>
    [Reactive] private LoadKind _kind;

    // ---- what each control offers, right now ---------------------------------

    /// <summary>The kinds on offer, the picked one marked.</summary>
    [Reactive] private ImmutableArray<LoadKindOption> _kinds = [];

    /// <summary>
    /// Matches the text Refresh shows while no category is picked.
    /// </summary>
    [Reactive] private string _categoryLine = "Pick a category";
    [Reactive] private bool _isCategoryMissing = true;
    [Reactive] private bool _takesTypedPsi;
    [Reactive] private double? _psi0;
    [Reactive] private double? _psi1;
    [Reactive] private double? _psi2;
    [Reactive] private double? _value;
    [Reactive] private double? _endValue;
    /// <summary>
    /// Both ledge reactions start at zero rather than empty, so a ledge left untouched adds nothing
    /// to the sum LedgeShape checks.
    /// </summary>
    [Reactive] private double? _leftLedgeValue = 0.0;
    [Reactive] private double? _rightLedgeValue = 0.0;

    /// <summary>The slab span against each ledge's downward reaction — left, then right.</summary>
    [Reactive] private double? _leftSlabSpan;
    [Reactive] private double? _rightSlabSpan;
    /// <summary>
    /// Refresh replaces this with the picked kind's unit.
    /// </summary>
    [Reactive] private string _unit = "kN/m²";

    /// <summary>
    /// Both ends are set in the constructor, to 0 and the member length.
    /// </summary>
    [Reactive] private double? _start_m;
    [Reactive] private double? _end_m;

    /// <summary>The category picked.</summary>
    /// <remarks>The first-load defaults see <see cref="LoadEditorViewModel(StageGridViewModel,
    /// PrecastMember, PrecastLoad?, LoadField)"/>.</remarks>
    [Reactive] private LoadCategoryChoice _category = null!;

    /// <summary>The category's family.</summary>
    [Reactive] private LoadFamily _family = null!;

    /// <summary>Families on offer — the same whatever the kind; a kind shapes a load, not the use it comes from.</summary>
    [Reactive] private ImmutableArray<LoadFamilyOption> _families = [];

    /// <summary>The family's own categories on offer — empty where there is only one.</summary>
    [Reactive] private ImmutableArray<LoadSubcategoryOption> _subcategories = [];
    [Reactive] private bool _hasSubcategories;
    [Reactive] private bool _isTrapezoid;
    [Reactive] private bool _isPoint;
    /// <summary>
    /// New loads default to the full length and, below, the full width.
    /// </summary>
    [Reactive] private bool _isFullLength = true;
    [Reactive] private ImmutableArray<LoadExtentOption> _extents = [];
    [Reactive] private double? _x_m;
    [Reactive] private bool _actsOnTheTopFace;
    [Reactive] private bool _offersFullWidth = true;
    [Reactive] private bool _isFullWidth = true;
    [Reactive] private ImmutableArray<LoadPlacementOption> _placements = [];
    [Reactive] private double? _offset_m = 0.0;

    /// <summary>
    /// Picking "Strip" starts a 0.1 m strip at offset 0.
    /// </summary>
    [Reactive] private double? _width_m = NewStripWidth_m;
    [Reactive] private bool _isLedgeReaction;
    [Reactive] private bool _showsLeftLedge;
    [Reactive] private bool _showsRightLedge;
    [Reactive] private bool _showsStrip;

    /// <summary>The width a new strip starts with.</summary>
    private const double NewStripWidth_m = 0.1;

    // ---- Stage 2 -------------------------------------------------------------

    /// <summary>The window picked on the page, from its start stage to its end stage; <c>null</c> until
    /// one is picked.</summary>
    [Reactive] private StageWindow? _chosenWindow;

    /// <summary>Whether the page has a window to show — and so whether the stage drop-downs stand.</summary>
    [Reactive] private bool _hasWindow;
    /// <summary>
    /// Both lists are empty whenever there is no window to show.
    /// </summary>
    [Reactive] private ImmutableArray<LoadStageOption> _fromStages = [];
    [Reactive] private ImmutableArray<LoadStageOption> _toStages = [];

    // ---- the page's refusals, each drawn over the field it speaks of ----------

    /// <summary>The refusal none of the fields below carries.</summary>
    [Reactive] private string? _refusal;
    [Reactive] private string? _nameRefusal;
    [Reactive] private string? _categoryRefusal;
    [Reactive] private string? _valueRefusal;
    [Reactive] private string? _alongRefusal;
    [Reactive] private string? _acrossRefusal;
}

using System;
using System.Linq;
using System.Reactive.Disposables;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Localization;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Slab;
using ZalroNo.Section.DesignCodes;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.Prestress;

/// <summary>
/// One slab prestress layer as its own reactive object. Holds the live
/// <see cref="SlabPrestressLayer"/>: every numeric is an editable property whose setter commits
/// through the <see cref="SlabPrestressViewModel.Edits"/> surface, and the row is re-projected via
/// <see cref="UpdateFrom"/>. <see cref="Id"/> is the detail/removal key and
/// <see cref="CanBeFixed"/> drives the Fix-button enablement.
/// </summary>
public partial class SlabPrestressLayerViewModel : ReactiveObject, IDisposable
{
    private readonly RowSource<SlabPrestressLayer> _source;
    private readonly SlabPrestressViewModel _owner;
    private readonly CompositeDisposable _subscriptions = new();
    /// <summary>
    /// Changed only by UpdateFrom. Face and FaceLabel read it together with Depth.
    /// </summary>
    private double _sectionHeight;

    [Reactive]
    private string _validationError = string.Empty;

    [Reactive]
    private bool _hasValidationError;

    /// <summary>
    /// Numeric changes of 0.0001 or less count as unchanged in UpdateFrom and raise no
    /// notification.
    /// </summary>
    private const double ValueTolerance = 0.0001;

    public SlabPrestressLayerViewModel(SlabPrestressLayer initial, double sectionHeight, SlabPrestressViewModel owner)
    {
        _source = new RowSource<SlabPrestressLayer>(initial);
        _sectionHeight = sectionHeight;
        _owner = owner;

        // ApPerMetre/Face/FaceLabel are pure derivations (never stored, no backing property), so
        // they are re-raised whenever the inputs move. ApPerMetre derives from spacing/strand-area;
        // Face/FaceLabel from depth.
        this
            .WhenAnyValue(x => x.StrandArea, x => x.Spacing, x => x.Depth)
            .Subscribe(_ =>
            {
                // WhenAnyValue also emits once on subscribe, so these fire during construction as
                // well as after each StrandArea, Spacing or Depth notification.
                this.RaisePropertyChanged(nameof(ApPerMetre));
                this.RaisePropertyChanged(nameof(Face));
                this.RaisePropertyChanged(nameof(FaceLabel));
            })
            .DisposeWith(_subscriptions);
    }

    /// <summary>
    /// Fresh-seed entry: equivalent to the main ctor.
    /// </summary>
    public static SlabPrestressLayerViewModel FromState(SlabPrestressLayer state, double sectionHeight, SlabPrestressViewModel owner) => new(state, sectionHeight, owner);

    /// <summary>The live state snapshot.</summary>
    public SlabPrestressLayer ToState() => _source.Value;

    // --- structural columns sourced from the live state ---------------------------------------

    /// <summary>Stable identity — the grid's detail/removal key.</summary>
    public Guid Id => _source.Value.Id;

    // --- numerics + derived reads --------------------------------------------------------------
    //
    // Getters read the live state; setters commit the new value by Id through the owner's Edits
    // surface and never write the live state directly.

    public double StrandArea
    {
        get => _source.Value.A_p_strand_mm2;
        // Setters only route the value to the owner by Id. The getter keeps returning the old
        // value until the owner pushes it back through UpdateFrom, or calls NotifyEditRejected if
        // it refuses the edit.
        set => _owner.Edits.EditLayerArea(Id, value);
    }

    public double Diameter
    {
        get => _source.Value.Diameter_mm;
        set => _owner.Edits.EditLayerDiameter(Id, value);
    }

    public double InitialStress
    {
        get => _source.Value.InitialStress_MPa;
        set => _owner.Edits.EditLayerInitialStress(Id, value);
    }

    public double Spacing
    {
        get => _source.Value.Spacing_mm;
        set => _owner.Edits.EditLayerSpacing(Id, value);
    }

    /// <summary>Stored section-Y coordinate.</summary>
    public double Depth
    {
        get => _source.Value.Depth_Y_mm;
        set => _owner.Edits.EditLayerDepth(Id, value);
    }

    /// <summary>
    /// Cover column — the provided cover from this layer's <see cref="SlabLayerCoverContext"/>.
    /// </summary>
    public double Cover
    {
        // Reads the provided cover from the owner's context rather than a layer field, so edits
        // made elsewhere in the owner's cover state show here only after NotifyCoverChanged.
        get => CoverContext.Provided_mm;
        set => _owner.Edits.EditLayerCover(Id, value);
    }

    /// <summary>
    /// Equivalent prestressing-steel area (mm²/m) — derived, never stored
    /// (read from <see cref="SlabPrestressLayer.ApPerMetre_mm2"/>).
    /// </summary>
    public double ApPerMetre => _source.Value.ApPerMetre_mm2;

    // --- cover legibility -----------------------------------------------------------------------

    private SlabLayerCoverContext CoverContext => _owner.Cover.ContextFor(_source.Value);

    public bool IsCoverViolating => CoverContext.IsShort;

    /// <summary>
    /// A violation the owner has ignored for the session stays violating but hides its chip.
    /// </summary>
    public bool ShowCoverViolationChip =>
        IsCoverViolating && !_owner.Cover.IsSessionIgnored(Id);

    public string CoverViolationDetail
    {
        get
        {
            // Reads the context once so that IsShort and both values come from the same snapshot.
            SlabLayerCoverContext ctx = CoverContext;
            return ctx.IsShort ? ReinforcementCoverStrings.MinCoverShortfall(ctx.Provided_mm, ctx.Minimum_mm) : string.Empty;
        }
    }

    public string CoverColumnTooltip => ReinforcementCoverStrings.CoverColumnTooltipFor(CoverContext.Kind);

    // --- parameterised cover-violation surface ---------------------------------------------------

    /// <summary>Parameterised Fix command (argument: <see cref="Id"/>), owned by
    /// <see cref="SlabPrestressViewModel.Cover"/>.</summary>
    public ReactiveCommand<Guid, System.Reactive.Unit> FixCoverViolationCommand => _owner.Cover.FixLayerCoverViolationCommand;

    public ReactiveCommand<Guid, System.Reactive.Unit> IgnoreCoverViolationCommand => _owner.Cover.IgnoreLayerCoverViolationCommand;

    /// <summary>Bound as the CommandParameter on the badge + Ignore link; read from the live
    /// <see cref="Id"/> each time, never cached.</summary>
    public object CoverViolationCommandParameter => Id;

    public string CoverViolationChipName => "Show the cover violation for this layer";

    public string CoverViolationAutomationPrefix => "Slab";

    /// <summary>Fix enablement — the refusal is computed on every read, not remembered, so a later
    /// edit unlocks the button without a re-seed.</summary>
    public bool CanBeFixed => _owner.Cover.SectionRefusalFor(_source.Value) is null;

    /// <summary>Refusal explanation, or bare "Fix cover" when actionable.</summary>
    public string FixCoverViolationTooltip => _owner.Cover.SectionRefusalFor(_source.Value) ?? "Fix cover";

    /// <summary>
    /// Which exposed face this layer couples to, derived from its depth and the section height.
    /// </summary>
    public SlabFace Face => SlabReinforcementLayerProjection.FaceOf(Depth, _sectionHeight);

    /// <summary>The face as a visible label.</summary>
    public string FaceLabel => SlabReinforcementLayerProjection.FaceRegionOf(Depth, _sectionHeight) switch
    {
        SlabFaceRegion.Bottom => "Bottom",
        SlabFaceRegion.Top => "Top",
        _ => "Middle"
    };

    // --- owner-pushed re-read ------------------------------------------------------------------

    /// <summary>
    /// Owner-pushed re-read: project the fresh layer + the section height onto this VM and raise
    /// the numeric properties whose source values changed, then the derived and cover groups.
    /// </summary>
    public void UpdateFrom(SlabPrestressLayer layer, double sectionHeight)
    {
        // Snapshot the OLD layer + height before the emit and compare after.
        SlabPrestressLayer oldState = _source.Value;
        double oldSectionHeight = _sectionHeight;
        // Emitting replaces _source.Value, so the old layer and height must be captured above
        // first; otherwise every comparison below would see equal values and nothing would be
        // raised.
        _source.Emit(layer);
        _sectionHeight = sectionHeight;

        // Editable numerics — a layer whose numerics didn't move raises no numeric notification.
        if (Math.Abs(oldState.A_p_strand_mm2 - layer.A_p_strand_mm2) > ValueTolerance)
        {
            this.RaisePropertyChanged(nameof(StrandArea));
        }

        if (Math.Abs(oldState.Diameter_mm - layer.Diameter_mm) > ValueTolerance)
        {
            this.RaisePropertyChanged(nameof(Diameter));
        }

        if (Math.Abs(oldState.Spacing_mm - layer.Spacing_mm) > ValueTolerance)
        {
            this.RaisePropertyChanged(nameof(Spacing));
        }

        if (Math.Abs(oldState.InitialStress_MPa - layer.InitialStress_MPa) > ValueTolerance)
        {
            this.RaisePropertyChanged(nameof(InitialStress));
        }

        if (Math.Abs(oldState.Depth_Y_mm - layer.Depth_Y_mm) > ValueTolerance)
        {
            this.RaisePropertyChanged(nameof(Depth));
        }

        // A Depth change needs no explicit Face/FaceLabel raise here, because raising Depth
        // reaches the constructor's subscription. A change in height alone does not, so it is
        // raised here.
        if (Math.Abs(oldSectionHeight - sectionHeight) > ValueTolerance)
        {
            // Face/FaceLabel also depend on the section height — a height-only move can shift the
            // region with the depth unchanged.
            this.RaisePropertyChanged(nameof(Face));
            this.RaisePropertyChanged(nameof(FaceLabel));
        }

        // Raised on every update without a tolerance check. ApPerMetre is read from the layer and
        // is not compared here.
        this.RaisePropertyChanged(nameof(ApPerMetre));
        // Cover state comes from the owner's cover context, not only from this layer's numbers, so
        // it is re-raised on every update.
        NotifyCoverChanged();
    }

    /// <summary>
    /// Re-raises this layer's cover-related properties.
    /// </summary>
    public void NotifyCoverChanged()
    {
        // Covers every property that reads CoverContext or the owner's ignore and refusal state. A
        // new property of that kind must be added here or it will go stale.
        this.RaisePropertyChanged(nameof(Cover));
        this.RaisePropertyChanged(nameof(IsCoverViolating));
        this.RaisePropertyChanged(nameof(ShowCoverViolationChip));
        this.RaisePropertyChanged(nameof(CoverViolationDetail));
        this.RaisePropertyChanged(nameof(CoverColumnTooltip));
        this.RaisePropertyChanged(nameof(CanBeFixed));
        this.RaisePropertyChanged(nameof(FixCoverViolationTooltip));
    }

    // --- parameter-round-trip -----------------------------------------------------------------

    /// <summary>
    /// Rejection revert: raise only the refused field so the view re-reads the unchanged live state.
    /// </summary>
    public void NotifyEditRejected(string field) => this.RaisePropertyChanged(field);

    /// <summary>
    /// Sets (or clears, with an empty text) the validation tooltip and the has-error flag for this row.
    /// Touches <see cref="ValidationError"/>/<see cref="HasValidationError"/> only.
    /// </summary>
    public void SetPlacementFault(string tooltip)
    {
        ValidationError = tooltip;
        // An empty tooltip clears the flag. A null tooltip throws here.
        HasValidationError = tooltip.Length > 0;
    }

    /// <summary>
    /// Disposes only the constructor's subscription. The commands belong to the owner and are not
    /// disposed here.
    /// </summary>
    public void Dispose() => _subscriptions.Dispose();
}

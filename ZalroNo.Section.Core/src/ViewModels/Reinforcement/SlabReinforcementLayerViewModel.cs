using System;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using ZalroNo.Section.Core.Localization;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.ViewModels.Slab;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.Formatting;
using ReactiveUI;
using System.Reactive;

namespace ZalroNo.Section.Core.ViewModels.Reinforcement;

/// <summary>One reinforcement layer on a slab section. Wraps the immutable state record; diameter, spacing, depth and cover are editable, and the derived columns (cover, face, A_s/m) are re-raised whenever the layer or the section height changes.</summary>
public class SlabReinforcementLayerViewModel : ReactiveObject, IDisposable
{
    /// <summary>
    /// The tolerance is in millimetres. Changes smaller than this raise no notification, so
    /// floating-point noise from a state round-trip doesn't churn the grid.
    /// </summary>
    private const double ValueTolerance = 1e-4;

    /// <summary>
    /// This holds the current layer record. It is seeded in the constructor, so Value is always
    /// available.
    /// </summary>
    private readonly BehaviorSubject<SlabReinforcementLayer> _source;
    private readonly SlabReinforcementViewModel _owner;
    private double _sectionHeight;

    public Guid Id => _source.Value.Id;

    public double Diameter
    {
        get => _source.Value.Diameter_mm;
        // Setters never change _source. They ask the owner to edit, and the new value shows only
        // once the owner pushes the resulting state back through UpdateFrom.
        set => _owner.EditLayerDiameter(Id, value);
    }

    /// <summary>The diameter column's bound text, formatted as a bar diameter.</summary>
    public string DiameterText
    {
        get => DisplayFormat.AsBarDiameter(Diameter);
        set
        {
            if (BarDiameterChoices.TryParse(value, out var parsed))
                _owner.EditLayerDiameter(Id, parsed);
            else
                // The commit wasn't a valid diameter: snap the cell back to its last good value rather than holding the rejected text.
                this.RaisePropertyChanged(nameof(DiameterText));
        }
    }

    public double Spacing
    {
        get => _source.Value.Spacing_mm;
        set => _owner.EditLayerSpacing(Id, value);
    }

    public double Depth
    {
        get => _source.Value.Depth_Y_mm;
        set => _owner.EditLayerDepth(Id, value);
    }

    /// <summary>The engineer's notation: clear distance from the nearest face. It is a                                             per-layer column, but its truth is the row's depth — whatever ends an                                             edit here round-trips through depth, so every layer sharing that row                                             reads the same cover back.</summary>
    public double Cover
    {
        // Height comes from the cached _sectionHeight, which only UpdateFrom changes.
        get => SlabReinforcementLayerProjection.CoverFromDepth(Depth, Diameter, _sectionHeight);
        set => _owner.EditLayerCover(Id, value);
    }

    /// <summary>This layer's cover facts; <see cref="SlabLayerCoverContext.None"/> when the owner has no cover view model.</summary>
    private SlabLayerCoverContext CoverContext => _owner.Cover?.ContextFor(_source.Value) ?? SlabLayerCoverContext.None;

    /// <summary>True when the layer's clear cover is below the minimum.</summary>
    public bool IsCoverViolating => CoverContext.IsShort;

    /// <summary>Whether to draw the chip: a violating layer the engineer hasn't told us to ignore.</summary>
    public bool ShowCoverViolationChip => IsCoverViolating && !(_owner.Cover?.IsSessionIgnored(Id) ?? false);

    public string CoverViolationDetail
    {
        get
        {
            var ctx = CoverContext;
            return ctx.IsShort ? ReinforcementCoverStrings.MinCoverShortfall(ctx.Provided_mm, ctx.Minimum_mm) : string.Empty;
        }
    }

    /// <summary>
    /// This is null when the owner has no cover view model. The command parameter is the layer Id.
    /// </summary>
    public ReactiveCommand<Guid, Unit>? FixCoverViolationCommand => _owner.Cover?.FixLayerCoverViolationCommand;
    public ReactiveCommand<Guid, Unit>? IgnoreCoverViolationCommand => _owner.Cover?.IgnoreLayerCoverViolationCommand;
    /// <summary>
    /// This is boxed so the view can pass it straight to the Guid-typed commands.
    /// </summary>
    public object? CoverViolationCommandParameter => Id;
    public string CoverViolationChipName => "Show the cover violation for this layer";
    /// <summary>The AutomationId prefix for this layer's cover violation chip.</summary>
    public string CoverViolationAutomationPrefix => "Slab";

    /// <summary>
    /// With no cover view model, the refusal is null, so the layer counts as fixable and the
    /// tooltip reads "Fix cover".
    /// </summary>
    public bool CanBeFixed => _owner.Cover?.SectionRefusalFor(_source.Value) == null;
    public string FixCoverViolationTooltip => _owner.Cover?.SectionRefusalFor(_source.Value) ?? "Fix cover";

    /// <summary>Which face this layer sits nearest, derived from its row's depth.</summary>
    public SlabFace Face => SlabReinforcementLayerProjection.FaceOf(Depth, _sectionHeight);

    /// <summary>
    /// Any region other than Bottom or Top, including values added later, reads as Middle.
    /// </summary>
    public string FaceLabel => SlabReinforcementLayerProjection.FaceRegionOf(Depth, _sectionHeight) switch
    {
        SlabFaceRegion.Bottom => "Bottom",
        SlabFaceRegion.Top => "Top",
        _ => "Middle",
    };

    public double AsPerMetre => _source.Value.AsPerMetre_mm2;

    public string SteelGrade => _owner.CurrentSteelGrade;

    private readonly CompositeDisposable _subscriptions = new();

    public SlabReinforcementLayerViewModel(SlabReinforcementLayer initial, double sectionHeight, SlabReinforcementViewModel owner)
    {
        _source = new BehaviorSubject<SlabReinforcementLayer>(initial);
        _sectionHeight = sectionHeight;
        _owner = owner;

        // This fires once on subscribe and again whenever Diameter, Spacing or Depth is raised by
        // UpdateFrom. It then re-raises every column derived from them.
        this.WhenAnyValue(x => x.Diameter, x => x.Spacing, x => x.Depth)
            .Subscribe(_ =>
            {
                this.RaisePropertyChanged(nameof(DiameterText));
                this.RaisePropertyChanged(nameof(AsPerMetre));
                this.RaisePropertyChanged(nameof(Cover));
                this.RaisePropertyChanged(nameof(Face));
                this.RaisePropertyChanged(nameof(FaceLabel));
                NotifyCoverChanged();
            })
            .DisposeWith(_subscriptions);
    }

    public static SlabReinforcementLayerViewModel FromState(SlabReinforcementLayer state, double sectionHeight, SlabReinforcementViewModel owner) =>
        new(state, sectionHeight, owner);

    /// <summary>
    /// This returns the last state pushed in, not any edit still in flight through the owner.
    /// </summary>
    public SlabReinforcementLayer ToState() => _source.Value;

    /// <summary>Refresh from new state, raising change notifications only for the values that actually moved.</summary>
    public void UpdateFrom(SlabReinforcementLayer layer, double sectionHeight)
    {
        var previous = _source.Value;
        var previousSectionHeight = _sectionHeight;

        // The new record and height must be stored before anything is raised, so handlers read the
        // new values.
        _source.OnNext(layer);
        _sectionHeight = sectionHeight;

        if (Math.Abs(previous.Diameter_mm - layer.Diameter_mm) > ValueTolerance) this.RaisePropertyChanged(nameof(Diameter));
        if (Math.Abs(previous.Spacing_mm - layer.Spacing_mm) > ValueTolerance) this.RaisePropertyChanged(nameof(Spacing));
        if (Math.Abs(previous.Depth_Y_mm - layer.Depth_Y_mm) > ValueTolerance) this.RaisePropertyChanged(nameof(Depth));

        // A height change alone moves none of the three inputs above. The height-dependent columns
        // therefore have to be raised here.
        if (Math.Abs(previousSectionHeight - sectionHeight) > ValueTolerance)
        {
            this.RaisePropertyChanged(nameof(Cover));
            this.RaisePropertyChanged(nameof(Face));
            this.RaisePropertyChanged(nameof(FaceLabel));
        }

        // AsPerMetre is read straight from the record, and cover facts depend on the owner too.
        // Both are re-raised on every update, regardless of tolerance.
        this.RaisePropertyChanged(nameof(AsPerMetre));
        NotifyCoverChanged();
    }

    /// <summary>
    /// The owner calls this when minimum cover or ignore state changes while the layer itself is
    /// unchanged.
    /// </summary>
    public void NotifyCoverChanged()
    {
        this.RaisePropertyChanged(nameof(Cover));
        this.RaisePropertyChanged(nameof(IsCoverViolating));
        this.RaisePropertyChanged(nameof(ShowCoverViolationChip));
        this.RaisePropertyChanged(nameof(CoverViolationDetail));
        this.RaisePropertyChanged(nameof(CanBeFixed));
        this.RaisePropertyChanged(nameof(FixCoverViolationTooltip));
    }

    /// <summary>Re-fires one column's notification after a declined commit, so the cell snaps back to its persisted value even though no state moved.</summary>
    internal void NotifyEditRejected(string propertyName) => this.RaisePropertyChanged(propertyName);

    public void Dispose() => _subscriptions.Dispose();
}

/*
 * Wraps one reinforcement bar's immutable state in a BehaviorSubject, reads X, Y and Diameter from
 * the latest state, and hands every edit to the owning bars view model instead of changing that
 * state itself. The owner pushes the accepted state back through UpdateFromState, which raises
 * change notifications only for values that moved beyond a small tolerance. Reactive pipelines
 * built in the constructor derive cover, movability, area, weight, violation flags and tooltip
 * texts from those values, the cover resolver and the minimum cover. Validation flags arrive from
 * outside through SetValidation, and Dispose tears down every pipeline at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using ZalroNo.DesignCodes.Reinforcement;
using ZalroNo.Section.Core.Localization;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services.CoverFix;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DomainObjects.Formatting;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.Reinforcement;

public partial class ReinforcementBarViewModel : ReactiveObject, IDisposable
{
    /// <summary>
    /// Differences at or below this size between old and new X, Y or Diameter raise no property
    /// change, so tiny floating-point drift stays silent.
    /// </summary>
    private const double ValueTolerance = 0.0001;

    private const string SawnStrandTooltip =
        "The saw left this strand short of splitting cover to the sawn face. It was cast before the slab was sawn, so Fix cover leaves it where it is.";

    /// <summary>
    /// Holds the latest accepted state; the coordinate getters and ToState read its current value.
    /// </summary>
    private readonly BehaviorSubject<ReinforcementBarState> _source;
    /// <summary>
    /// Receives every edit and command from this bar, keyed by Id.
    /// </summary>
    private readonly ReinforcementBarsViewModel _owner;
    private readonly CompositeDisposable _subscriptions = new();

    [Reactive] private bool _isTooClose;

    [Reactive] private bool _isOutsideSection;

    [Reactive] private bool _hasValidationError;

    [Reactive]
    private string _validationError = string.Empty;

    [Reactive]
    private CoverMinimum _coverMinimum;

    [Reactive] private bool _isSessionIgnored;

    [Reactive] private string? _seatNote;

    /// <summary>
    /// Gives the note only when barIds is non-empty and each id is in the set, so ids {a, b} with
    /// both present yield the note, while a missing b or an empty collection yields null.
    /// </summary>
    internal static string? SeatNoteFor(
        IReadOnlySet<Guid> cornersBesideTheirRow,
        IReadOnlyCollection<Guid> barIds) =>
        barIds.Count > 0 && barIds.All(id => cornersBesideTheirRow.Contains(id))
            ? FailureStateWalkCopy.Joined(
                $"Corner bars, seated in the link's bend: further from the nearest face than the row's middle bars.",
                "Tangent to the inner arc of the link's mandrel (EC2 8.3(2)).")
            : null;

    [ObservableAsProperty] private double _cover;

    [ObservableAsProperty] private BarCoverMovability? _coverMovability;

    [Reactive] private IBarCoverResolver _coverResolver;

    [ObservableAsProperty] private double _area;

    [ObservableAsProperty] private double _weight;

    [ObservableAsProperty] private bool _isCoverViolating;

    [ObservableAsProperty] private bool _showCoverViolationChip;

    private readonly ObservableAsPropertyHelper<double> _coverHelper;
    private readonly ObservableAsPropertyHelper<BarCoverMovability?> _coverMovabilityHelper;
    private readonly ObservableAsPropertyHelper<double> _areaHelper;
    private readonly ObservableAsPropertyHelper<double> _weightHelper;
    private readonly ObservableAsPropertyHelper<bool> _isCoverViolatingHelper;
    private readonly ObservableAsPropertyHelper<bool> _showCoverViolationChipHelper;

    [ObservableAsProperty] private string _coverViolationDetail = string.Empty;

    private readonly ObservableAsPropertyHelper<string> _coverViolationDetailHelper;
    [ObservableAsProperty] private bool _canBeFixed;
    private readonly ObservableAsPropertyHelper<bool> _canBeFixedHelper;

    [ObservableAsProperty]
    private string _coverColumnTooltip = "Clear cover to the nearest concrete face. Editing moves the bar.";

    private readonly ObservableAsPropertyHelper<string> _coverColumnTooltipHelper;

    [ObservableAsProperty] private string _fixCoverViolationTooltip = "Fix cover";

    private readonly ObservableAsPropertyHelper<string> _fixCoverViolationTooltipHelper;

    public ReinforcementBarViewModel(ReinforcementBarState initial, ReinforcementBarsViewModel owner)
    {
        Id = initial.Id;
        _source = new BehaviorSubject<ReinforcementBarState>(initial);
        _owner = owner;

        // Recomputed whenever position, diameter or resolver changes; with no resolver the cover
        // reads as 0.
        _coverHelper = this.WhenAnyValue(x => x.X, x => x.Y, x => x.Diameter, x => x.CoverResolver)
            .Select(_ => CoverResolver?.GetMinClearCover(X, Y, Diameter) ?? 0)
            .ToProperty(this, x => x.Cover)
            .DisposeWith(_subscriptions);

        // Null when there is no resolver or no minimum cover above zero, which leaves CanBeFixed
        // false and both tooltips at their default text.
        _coverMovabilityHelper = this.WhenAnyValue(
                x => x.X, x => x.Y, x => x.Diameter, x => x.CoverResolver, x => x.CoverMinimum)
            .Select(_ => CoverResolver is null || MinimumCover_mm <= 0
                ? null
                : CoverResolver.MovabilityAt(X, Y, Diameter, MinimumCover_mm))
            .ToProperty(this, x => x.CoverMovability)
            .DisposeWith(_subscriptions);

        // DesiredCover has no backing field of its own, so it is announced whenever Cover changes.
        this.WhenAnyValue(x => x.Cover)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(DesiredCover)))
            .DisposeWith(_subscriptions);

        // DiameterText is formatted from Diameter and would otherwise never report a change.
        this.WhenAnyValue(x => x.Diameter)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(DiameterText)))
            .DisposeWith(_subscriptions);

        _areaHelper = this.WhenAnyValue(x => x.Diameter)
            .Select(ReinforcementBarCatalog.BarAreaMm2)
            .ToProperty(this, x => x.Area)
            .DisposeWith(_subscriptions);

        // Turns area into weight by a fixed factor, so an area of 314.16 gives 314.16 × 7850 / 1e6
        // ≈ 2.466.
        _weightHelper = this.WhenAnyValue(x => x.Area)
            .Select(a => a * 7850 / 1e6)
            .ToProperty(this, x => x.Weight)
            .DisposeWith(_subscriptions);

        // A missing minimum or resolver counts as no violation rather than an error.
        _isCoverViolatingHelper = this.WhenAnyValue(x => x.Cover, x => x.CoverMinimum, x => x.CoverResolver)
            .Select(_ => CoverResolver is not null && (CoverMinimum?.IsShortAt(Cover) ?? false))
            .ToProperty(this, x => x.IsCoverViolating)
            .DisposeWith(_subscriptions);

        // The chip hides once the violation is ignored for the session, even though
        // IsCoverViolating stays true.
        _showCoverViolationChipHelper = this.WhenAnyValue(
                x => x.IsCoverViolating,
                x => x.IsSessionIgnored,
                (violating, ignored) => violating && !ignored)
            .ToProperty(this, x => x.ShowCoverViolationChip)
            .DisposeWith(_subscriptions);

        // Uses the same conditions as IsCoverViolating, so the detail is empty exactly when no
        // violation is flagged.
        _coverViolationDetailHelper = this.WhenAnyValue(x => x.Cover, x => x.CoverMinimum, x => x.CoverResolver)
            .Select(_ => FormatViolationDetail(Cover, CoverMinimum, CoverResolver, ElementKind.Rebar))
            .ToProperty(this, x => x.CoverViolationDetail)
            .DisposeWith(_subscriptions);

        // A null movability, meaning no resolver or no positive minimum, means nothing to fix.
        _canBeFixedHelper = this.WhenAnyValue(x => x.CoverMovability)
            .Select(movability => movability?.CanMove ?? false)
            .ToProperty(this, x => x.CanBeFixed)
            .DisposeWith(_subscriptions);

        // The movability's Match picks one of four texts; the later ones explain why no position
        // was found or why a sawn strand stays put, and a null movability falls back to the plain
        // description.
        _coverColumnTooltipHelper = this.WhenAnyValue(x => x.CoverMovability, x => x.CoverMinimum, x => x.Diameter)
            .Select(_ => CoverMovability?.Match(
                () => "Clear cover to the nearest concrete face. Editing moves the bar.",
                () => ReinforcementCoverStrings.NoPositionInSection(ElementKind.Rebar, MinimumCover_mm, Diameter),
                () => ReinforcementCoverStrings.NoPositionNearThisBar(ElementKind.Rebar, MinimumCover_mm),
                () => SawnStrandTooltip)
                ?? "Clear cover to the nearest concrete face. Editing moves the bar.")
            .ToProperty(this, x => x.CoverColumnTooltip)
            .DisposeWith(_subscriptions);

        // Same four-way choice as the cover column tooltip, but the first case labels the fix
        // action.
        _fixCoverViolationTooltipHelper = this.WhenAnyValue(x => x.CoverMovability, x => x.CoverMinimum, x => x.Diameter)
            .Select(_ => CoverMovability?.Match(
                () => "Fix cover",
                () => ReinforcementCoverStrings.NoPositionInSection(ElementKind.Rebar, MinimumCover_mm, Diameter),
                () => ReinforcementCoverStrings.NoPositionNearThisBar(ElementKind.Rebar, MinimumCover_mm),
                () => SawnStrandTooltip)
                ?? "Fix cover")
            .ToProperty(this, x => x.FixCoverViolationTooltip)
            .DisposeWith(_subscriptions);
    }

    public Guid Id { get; }

    public double X
    {
        get => _source.Value.X;
        // The setter changes nothing locally; the getter keeps returning the old X until the owner
        // calls UpdateFromState.
        set => _owner.EditBarX(Id, value);
    }

    public double Y
    {
        get => _source.Value.Y;
        set => _owner.EditBarY(Id, value);
    }

    public double Diameter
    {
        get => _source.Value.Diameter;
        set => _owner.EditBarDiameter(Id, value);
    }

    public string DiameterText
    {
        get => Diameter.AsBarDiameter();
        set
        {
            // Text that does not parse is passed on unchanged to the owner's refusal handler
            // instead of being dropped.
            if (BarDiameterChoices.TryParse(value, out var diameter))
            {
                _owner.EditBarDiameter(Id, diameter);
            }
            else
            {
                _owner.RefuseBarDiameterText(Id, value);
            }
        }
    }

    // 0 while none is known yet, so a bar without a minimum cover neither marks a violation nor counts as
    // one to fix.
    private double MinimumCover_mm => CoverMinimum?.Mm ?? 0;

    /// <summary>
    /// Reading gives the computed clear cover; writing asks the owner to move the bar until it has
    /// that cover.
    /// </summary>
    public double DesiredCover
    {
        get => Cover;
        set => _owner.EditBarDesiredCover(Id, value);
    }

    public ICommand FixCoverViolationCommand => _owner.Cover.FixBarCoverViolationCommand;

    public ICommand IgnoreCoverViolationCommand => _owner.Cover.IgnoreBarCoverViolationCommand;

    /// <summary>
    /// The shared owner commands receive this view model so they know which bar to fix or ignore.
    /// </summary>
    public object CoverViolationCommandParameter => this;

    public string CoverViolationChipName => "Show the cover violation for this bar";

    public string CoverViolationAutomationPrefix => "Bar";

    /// <summary>
    /// Empty unless both minimum and resolver exist and the cover is short; then Match chooses
    /// between a plain shortfall against the owed millimetres and a shortfall below the depth under
    /// the link.
    /// </summary>
    internal static string FormatViolationDetail(
        double cover,
        CoverMinimum? minimum,
        IBarCoverResolver? resolver,
        ElementKind kind) =>
        minimum is not null && resolver is not null && minimum.IsShortAt(cover)
            ? minimum.Match(
                owed => ReinforcementCoverStrings.MinCoverShortfall(cover, owed.Mm),
                link => ReinforcementCoverStrings.ShortOfTheDepthUnderTheLink(cover, kind, link))
            : string.Empty;

    public static ReinforcementBarViewModel FromState(ReinforcementBarState state, ReinforcementBarsViewModel owner) =>
        new(state, owner);

    public ReinforcementBarState ToState() => _source.Value;

    public void UpdateFromState(ReinforcementBarState state)
    {
        // Captured before OnNext so the old and new values can still be compared afterwards.
        var previous = _source.Value;
        // Published before any notification so that handlers reading X, Y or Diameter already see
        // the new state.
        _source.OnNext(state);

        // A move from 10.0 to 10.00005 raises nothing, while a move to 10.01 raises X.
        if (Math.Abs(previous.X - state.X) > ValueTolerance)
        {
            this.RaisePropertyChanged(nameof(X));
        }

        if (Math.Abs(previous.Y - state.Y) > ValueTolerance)
        {
            this.RaisePropertyChanged(nameof(Y));
        }

        if (Math.Abs(previous.Diameter - state.Diameter) > ValueTolerance)
        {
            this.RaisePropertyChanged(nameof(Diameter));
        }
    }

    /// <summary>
    /// HasValidationError follows the message text, so calling with the default empty error clears
    /// it.
    /// </summary>
    public void SetValidation(bool isTooClose, bool isOutsideSection, string error = "")
    {
        IsTooClose = isTooClose;
        IsOutsideSection = isOutsideSection;
        ValidationError = error;
        HasValidationError = error.Length > 0;
    }

    /// <summary>
    /// Re-raising an unchanged property makes bindings read the stored value again, reverting what
    /// the user typed.
    /// </summary>
    public void NotifyEditRejected(string propertyName) => this.RaisePropertyChanged(propertyName);

    /// <summary>
    /// Prints X under the label Y and Y under the label Z, each to one decimal in the display
    /// culture.
    /// </summary>
    public override string ToString() =>
        $"Y {X.ToString("F1", DisplayDecimals.TextCulture)}, Z {Y.ToString("F1", DisplayDecimals.TextCulture)}, φ {DiameterText}";

    /// <summary>
    /// Ends all derived-property pipelines and subscriptions created in the constructor.
    /// </summary>
    public void Dispose() => _subscriptions.Dispose();
}

using System.Collections.Immutable;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZalroNo.DesignCodes.Reinforcement;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Localization;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Design;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using ZalroNo.Section.DomainObjects.Formatting;
using QuickLayout = ZalroNo.Section.Core.Services.Design.ReinforcementLayoutGenerator;

namespace ZalroNo.Section.Core.ViewModels.Reinforcement;

/// <summary>
/// ViewModel for the "Quick patterns…" dialog: lays longitudinal bars in one
/// of the patterns the section type offers (see
/// <see cref="QuickPatternAvailability"/>), previews them with the bars that
/// collide with existing ones, and remembers the last-used settings.
/// </summary>
public partial class QuickPatternsDialogViewModel : ReactiveObject, IDisposable
{
    private readonly CompositeDisposable _subscriptions = new();
    private readonly GeometryState _geometry;
    private readonly QuickPatternAvailability _patterns;

    /// <summary>
    /// Captured at construction; <see cref="HasExistingBars"/> reads it to
    /// enable the Replace toggle, and <see cref="AppendMode"/> controls
    /// whether existing bars should be preserved as extras during Apply.
    /// </summary>
    private readonly ImmutableList<ReinforcementBarState> _existingBars;

    /// <summary>
    /// The live pattern's remembered request, so quick patterns re-opens on
    /// the layout already on the page.
    /// </summary>
    private readonly ReinforcementLayout.Pattern? _livePattern;

    /// <summary>
    /// The cross-section's layout seat — whether the cover field is the link
    /// cover, the cover for a chosen diameter, and the bend for the request.
    /// </summary>
    private readonly LayoutSeat _seat;

    /// <summary>
    /// Shared collision cause across the blocked preview bars, or null when
    /// the blocked bars collided for more than one reason (or nothing is
    /// blocked) — the default note wording then applies.
    /// </summary>
    private GeometryProblem.Cause? _collisionSharedCause;

    /// <summary>
    /// Both lists are replaced whole on each preview, never changed in place, so a list handed out
    /// by CollidingBars or AllPreviewBars stays as it was when read.
    /// </summary>
    private List<BarDisplayData> _previewBars = [];
    private List<BarDisplayData> _collidingBars = [];

    /// <summary>
    /// Pattern keys are plain strings, compared exactly by the row computations below.
    /// </summary>
    [Reactive] private string _selectedPattern = "4Corner";
    [Reactive] private double _cover = 40;
    [Reactive] private double _diameter = 16;
    [Reactive] private double _topDiameter = 16;
    [Reactive] private int _topBars = 3;
    [Reactive] private int _bottomBars = 3;
    [Reactive] private int _slabBottomBars = 3;
    [Reactive] private int _sideBars = 2;
    [Reactive] private int _topLayers = 2;
    [Reactive] private int _bottomLayers = 1;
    [Reactive] private double _spacing = 150;
    [Reactive] private int _stackBars = 4;
    [Reactive] private string _stackPosition = "BothSides";
    [Reactive] private bool _replaceMode = true;

    /// <summary>
    /// These bounds are checked only on typed diameter text, never on remembered or preloaded
    /// diameters.
    /// </summary>
    public const double MaxDiameter_mm = 55;
    public const double MinDiameter_mm = 10;

    /// <summary>
    /// Left out of the preview inputs, so toggling these never regenerates bars. They are still
    /// saved with the other settings.
    /// </summary>
    [Reactive] private bool _showDimensionLines;
    [Reactive] private bool _showBarLabels;

    [ObservableAsProperty] private string _barCountText = "";
    [ObservableAsProperty] private string _diameterText = "";
    [ObservableAsProperty] private string _areaText = "";
    [ObservableAsProperty] private string _previewNoteText = "";
    [ObservableAsProperty] private bool _hasPreviewNote;
    [ObservableAsProperty] private bool _canApply;
    [ObservableAsProperty] private string _patternNameText = "";
    [ObservableAsProperty] private string _diameterLabel = "Diameter (mm)";
    [ObservableAsProperty] private string _topBarsLabel = "Top bars";
    [ObservableAsProperty] private string _sideBarsLabel = "Side bars between corners";
    [ObservableAsProperty] private int _maxTopBars;
    [ObservableAsProperty] private int _maxBottomBars;
    [ObservableAsProperty] private int _maxSlabBottomBars;
    [ObservableAsProperty] private int _maxSideBars;
    [ObservableAsProperty] private int _maxStackBars;

    [ObservableAsProperty] private bool _showTopBarsRow;
    [ObservableAsProperty] private bool _showTopDiameterRow;
    [ObservableAsProperty] private bool _showSlabBottomBarsRow;
    [ObservableAsProperty] private bool _showBottomBarsRow;
    [ObservableAsProperty] private bool _showSideBarsRow;
    [ObservableAsProperty] private bool _showTopLayersRow;
    [ObservableAsProperty] private bool _showBottomLayersRow;
    [ObservableAsProperty] private bool _showSpacingRow;
    [ObservableAsProperty] private bool _showStackBarsRow;
    [ObservableAsProperty] private bool _showStackPositionRow;

    public IObservable<Unit> PreviewChanged { get; }

    /// <summary>
    /// Fires on Bar labels or Dimension lines toggles only — counts,
    /// positions, or diameters change the displayed bars themselves and
    /// never reach this stream.
    /// </summary>
    public IObservable<Unit> DisplayOptionsChanged { get; }

    /// <summary>Display records for every generated bar this press would add — colliding ones excluded.</summary>
    public IReadOnlyList<BarDisplayData> PreviewBars => _previewBars.Where(b => !_collidingBars.Contains(b)).ToList();

    /// <summary>Generated bars blocked by an occupant, which get dropped at Apply.</summary>
    public IReadOnlyList<BarDisplayData> CollidingBars => _collidingBars;

    /// <summary>Every bar the chosen pattern generates, including any that would collide, for the live preview drawing — unlike <see cref="PreviewBars"/>, which excludes them.</summary>
    public IReadOnlyList<BarDisplayData> AllPreviewBars => _previewBars;

    /// <summary>
    /// True when generation should add to the existing bars rather than
    /// replace them.
    /// </summary>
    public bool AppendMode => !ReplaceMode;

    /// <summary>
    /// The list given at construction; it is never reassigned, so later page changes are not seen
    /// here.
    /// </summary>
    public ImmutableList<ReinforcementBarState> ExistingBars => _existingBars;
    public bool HasExistingBars => !_existingBars.IsEmpty;

    /// <summary>
    /// The geometry the dialog was opened with, shared with its preview
    /// drawing — mirrors <see cref="ExistingBars"/>'s pattern.
    /// </summary>
    public GeometryState Geometry => _geometry;

    /// <summary>
    /// Preset bar diameters and display formatting — the single source for
    /// every longitudinal-bar-diameter dropdown on the page (this dialog and
    /// the single-bar add/edit dialog); see
    /// <see cref="BarDiameterChoices.LongitudinalOffers_mm"/>.
    /// </summary>
    public ImmutableArray<double> DiameterOffers => BarDiameterChoices.LongitudinalOffers_mm;

    /// <summary>
    /// Mirrors <see cref="Diameter"/> as its display string for the Diameter
    /// dropdown's text box.
    /// </summary>
    public string DiameterInputText
    {
        get => DisplayFormat.AsBarDiameter(Diameter);
        set
        {
            // Typed text outside 10–55 mm, or text that does not parse, leaves Diameter unchanged.
            // Raising the change makes the box re-read the getter and show the last accepted
            // diameter again. Example: "60" reverts to the previous value.
            if (BarDiameterChoices.TryParse(value, out var parsed)
                && parsed >= MinDiameter_mm && parsed <= MaxDiameter_mm)
                Diameter = parsed;
            else
                this.RaisePropertyChanged(nameof(DiameterInputText));
        }
    }

    /// <summary>
    /// Mirrors <see cref="TopDiameter"/> as its display string, for the
    /// Top-row diameter dropdown (see <see cref="ShowTopDiameterRow"/>).
    /// </summary>
    public string TopDiameterInputText
    {
        get => DisplayFormat.AsBarDiameter(TopDiameter);
        set
        {
            // Same rule as DiameterInputText, applied to the top-row diameter.
            if (BarDiameterChoices.TryParse(value, out var parsed)
                && parsed >= MinDiameter_mm && parsed <= MaxDiameter_mm)
                TopDiameter = parsed;
            else
                this.RaisePropertyChanged(nameof(TopDiameterInputText));
        }
    }

    /// <summary>
    /// The bars AppendMode/ReplaceMode Apply adds — colliding bars already
    /// excluded, exactly what the live preview draws.
    /// </summary>
    public IReadOnlyList<ReinforcementBarState> GeneratedBars =>
        _previewBars.Where(b => !_collidingBars.Contains(b))
            .Select(b => ReinforcementBarState.Create(b.X, b.Y, b.Diameter))
            .ToList();

    public bool ShowPattern4Corner { get; }
    public bool ShowPatternSimpleBeam { get; }
    public bool ShowPatternPerimeter { get; }
    public bool ShowPatternMultiLayer { get; }
    public bool ShowPatternSlabStrip { get; }
    public bool ShowPatternVerticalStack { get; }
    public ReactiveCommand<string, Unit> SelectPatternCommand { get; }

    public string BottomBarsLabel { get; }

    /// <summary>
    /// Builds the dialog; its settings are read from and written back to
    /// <see cref="IAppSettingsService"/>.
    /// </summary>
    /// <param name="startFromLivePattern">
    /// True when the dialog should open preloaded with the live pattern's
    /// request, overriding the remembered last-used values.
    /// </param>
    public QuickPatternsDialogViewModel(
        GeometryState geometry,
        LayoutSeat seat,
        ImmutableList<ReinforcementBarState> existingBars,
        BarFaces faces,
        IAppSettingsService appSettings,
        ReinforcementLayout.Pattern? livePattern = null,
        bool startFromLivePattern = false)
    {
        _geometry = geometry;
        _existingBars = existingBars;
        _livePattern = livePattern;
        _seat = seat;

        // Sets the backing field directly, before any subscription exists, so this seed raises no
        // change and runs no preview. The settings load below may replace it.
        _cover = seat.CoverForDiameter(_diameter);
        _patterns = QuickPatternAvailability.For(geometry);
        ShowPattern4Corner = _patterns.FourCorner;
        ShowPatternSimpleBeam = _patterns.SimpleBeam;
        ShowPatternPerimeter = _patterns.Perimeter;
        ShowPatternMultiLayer = _patterns.MultiLayer;
        ShowPatternSlabStrip = _patterns.SlabStrip;
        ShowPatternVerticalStack = _patterns.VerticalStack;
        BottomBarsLabel = _patterns.BottomLabel;
        // Sets the pattern as given; the command does not check it against the patterns this
        // section offers.
        SelectPatternCommand = ReactiveCommand.Create<string>(c => SelectedPattern = c);
        SelectPatternCommand.DisposeWith(_subscriptions);

        var patternChanged = this.WhenAnyValue(x => x.SelectedPattern)
            .Select(p => p);

        _showTopBarsRowHelper = patternChanged
            .Select(ComputeShowTopBarsRow)
            .ToProperty(this, x => x.ShowTopBarsRow);

        _showTopDiameterRowHelper = patternChanged
            .Select(ComputeShowTopDiameterRow)
            .ToProperty(this, x => x.ShowTopDiameterRow);

        // "Bottom diameter" appears only when the top row has its own diameter field.
        _diameterLabelHelper = patternChanged.Select(p => ComputeShowTopDiameterRow(p) ? "Bottom diameter (mm)" : "Diameter (mm)")
            .ToProperty(this, x => x.DiameterLabel);

        // Renamed per the placement rule when the pattern's rows follow
        // the faces; otherwise the pattern's own top label.
        var alongTheFaces = faces.Match(() => false, () => true);
        // The faces wording applies only to patterns that show the side-bars row; every other
        // pattern uses the section's own top label.
        _topBarsLabelHelper = patternChanged
            .Select(p => !ComputeShowSideBarsRow(p) ? _patterns.TopLabel
                : alongTheFaces ? "Bars along b (incl. corners)" : "Top and bottom bars (incl. corners)")
            .ToProperty(this, x => x.TopBarsLabel);

        // Ignores the pattern, since the label is only visible while the side-bars row is.
        _sideBarsLabelHelper = patternChanged
            .Select(_ => alongTheFaces ? "Bars along h between corners" : "Side bars between corners")
            .ToProperty(this, x => x.SideBarsLabel);

        _showSlabBottomBarsRowHelper = patternChanged
            .Select(ComputeShowSlabBottomBarsRow)
            .ToProperty(this, x => x.ShowSlabBottomBarsRow);

        _showBottomBarsRowHelper = patternChanged
            .Select(ComputeShowBottomBarsRow)
            .ToProperty(this, x => x.ShowBottomBarsRow);

        _showSideBarsRowHelper = patternChanged
            .Select(ComputeShowSideBarsRow)
            .ToProperty(this, x => x.ShowSideBarsRow);

        _showTopLayersRowHelper = patternChanged
            .Select(ComputeShowLayersRows)
            .ToProperty(this, x => x.ShowTopLayersRow);

        _showBottomLayersRowHelper = patternChanged
            .Select(ComputeShowLayersRows)
            .ToProperty(this, x => x.ShowBottomLayersRow);

        _showSpacingRowHelper = patternChanged
            .Select(ComputeShowSpacingRow)
            .ToProperty(this, x => x.ShowSpacingRow);

        _showStackBarsRowHelper = patternChanged
            .Select(ComputeShowStackRows)
            .ToProperty(this, x => x.ShowStackBarsRow);
        _showStackPositionRowHelper = patternChanged
            .Select(ComputeShowStackRows)
            .ToProperty(this, x => x.ShowStackPositionRow);

        // Count/geometry-driving inputs only — never the display-option
        // checkboxes (ShowDimensionLines, ShowBarLabels), which don't
        // change what _previewBars holds, so toggling either leaves the
        // DXF canvas untouched.
        var patternParams = this.WhenAnyValue(
            x => x.SelectedPattern, x => x.Cover, x => x.Diameter,
            x => x.TopBars, x => x.BottomBars, x => x.SlabBottomBars)
            .Select(_ => Unit.Default);
        var layerParams = this.WhenAnyValue(
            x => x.SideBars, x => x.TopLayers, x => x.BottomLayers, x => x.Spacing)
            .Select(_ => Unit.Default);
        var stackParams = this.WhenAnyValue(x => x.StackBars, x => x.StackPosition, x => x.TopDiameter)
            .Select(_ => Unit.Default);
        var replaceModeParam = this.WhenAnyValue(x => x.ReplaceMode)
            .Select(_ => Unit.Default);

        // Do runs GeneratePreview once per input change, before anything downstream sees the tick,
        // so every helper below reads fresh _previewBars and _collidingBars. Replay(1).RefCount()
        // shares that single run among all subscribers and hands late subscribers the latest tick
        // without regenerating.
        PreviewChanged = patternParams.Merge(layerParams).Merge(stackParams).Merge(replaceModeParam)
            .Do(_ => GeneratePreview())
            .Replay(1)
            .RefCount();

        // Counts every generated bar, blocked ones included, the same set AllPreviewBars draws.
        _barCountTextHelper = PreviewChanged
            .Select(_ => $"{_previewBars.Count} bar{(_previewBars.Count == 1 ? "" : "s")}")
            .ToProperty(this, x => x.BarCountText);

        // Request.TopDiameter equals Diameter for patterns without their own top diameter, so only
        // a real split shows two diameters.
        _diameterTextHelper = PreviewChanged
            .Select(_ => QuickPatternsCopy.Diameters(Diameter, Request.TopDiameter))
            .ToProperty(this, x => x.DiameterText);

        // Sums the area of all generated bars, blocked ones included.
        _areaTextHelper = PreviewChanged
            .Select(_ => QuickPatternsCopy.TotalAreaSummary(
                _previewBars.Sum(b => ReinforcementBarCatalog.BarAreaMm2(b.Diameter))))
            .ToProperty(this, x => x.AreaText);

        // Describes the bars that would NOT be added — the same subtraction
        // CanApply and GeneratedBars already apply, where appendable = total − colliding:
        // * a pattern that places none at all (geometry too small for its
        //   cover + diameter) — named plainly, never with an empty "Cannot
        //   add" list;
        // * every placed spot blocked: "None of the N bars fit here";
        // * part blocked: "K of the N bars would not be placed" (plus the
        //   shared collision reason).
        _previewNoteTextHelper = PreviewChanged
            .Select(_ =>
            {
                var total = _previewBars.Count;
                var blocked = _collidingBars.Count;
                // This check must come first: with no bars, blocked == total also holds (0 == 0),
                // and the "none fit" wording would show for a pattern that placed nothing.
                if (total == 0)
                    return QuickPatternsCopy.PlacesNoBars(QuickPatternAvailability.NameOf(_geometry, SelectedPattern));
                if (blocked == 0)
                    return "";
                // Example: 8 generated, 3 blocked gives the "3 … would not be placed" note; 8 of 8
                // blocked gives "none fit".
                return blocked == total
                    ? ReinforcementValidationStrings.NoneFit(_collisionSharedCause)
                    : ReinforcementValidationStrings.WouldNotPlaceCountAndBeSkipped(blocked, _collisionSharedCause);
            })
            .ToProperty(this, x => x.PreviewNoteText);

        // An empty note string means no note, so the note area hides whenever PreviewNoteText is
        // "".
        _hasPreviewNoteHelper = this.WhenAnyValue(x => x.PreviewNoteText)
            .Select(text => text.Length > 0)
            .ToProperty(this, x => x.HasPreviewNote);

        // True only when at least one generated bar is not blocked. Example: 6 generated, 6
        // colliding gives false.
        _canApplyHelper = PreviewChanged
            .Select(_ => _previewBars.Count > _collidingBars.Count)
            .ToProperty(this, x => x.CanApply);

        _patternNameTextHelper = patternChanged
            .Select(p => QuickPatternAvailability.NameOf(_geometry, p))
            .ToProperty(this, x => x.PatternNameText);

        DisplayOptionsChanged = this.WhenAnyValue(x => x.ShowDimensionLines, x => x.ShowBarLabels)
            .Select(_ => Unit.Default);

        // One limits computation per Cover/Diameter change, shared by the bottom, slab-bottom,
        // side and stack maxima.
        var limits = this.WhenAnyValue(x => x.Cover, x => x.Diameter)
            .Select(t => QuickLayout.ComputeBarCountLimits(_geometry, t.Item1, t.Item2));
        // Kept apart from the shared limits because the top row may use its own diameter.
        // SelectedPattern is watched because it decides whether Request.TopDiameter is TopDiameter
        // or Diameter.
        _maxTopBarsHelper = this.WhenAnyValue(x => x.SelectedPattern, x => x.Cover, x => x.Diameter, x => x.TopDiameter)
            .Select(_ => QuickLayout.ComputeBarCountLimits(_geometry, Cover, Request.TopDiameter).TopBars)
            .ToProperty(this, x => x.MaxTopBars);
        _maxBottomBarsHelper = limits.Select(l => l.BottomBars)
            .ToProperty(this, x => x.MaxBottomBars);
        _maxSlabBottomBarsHelper = limits.Select(l => l.SlabBottomBars)
            .ToProperty(this, x => x.MaxSlabBottomBars);
        _maxSideBarsHelper = limits.Select(l => l.SideBars)
            .ToProperty(this, x => x.MaxSideBars);
        _maxStackBarsHelper = limits.Select(l => l.StackBars)
            .ToProperty(this, x => x.MaxStackBars);

        // Hollow-core and custom-outline sections skip clamping. These subscriptions are made
        // before the settings load, so remembered counts above the current maximum are lowered as
        // they arrive.
        if (LaysBarsByCount)
        {
            ClampCountToMax(x => x.TopBars, x => x.MaxTopBars, v => TopBars = v);
            ClampCountToMax(x => x.BottomBars, x => x.MaxBottomBars, v => BottomBars = v);
            ClampCountToMax(x => x.SlabBottomBars, x => x.MaxSlabBottomBars, v => SlabBottomBars = v);
            ClampCountToMax(x => x.SideBars, x => x.MaxSideBars, v => SideBars = v);
            ClampCountToMax(x => x.StackBars, x => x.MaxStackBars, v => StackBars = v);
        }

        this.WhenAnyValue(x => x.Diameter).Subscribe(_ => this.RaisePropertyChanged(nameof(DiameterInputText))).DisposeWith(_subscriptions);

        // While the cover field is the link cover, it follows the diameter
        // through the seat.
        this.WhenAnyValue(x => x.Diameter)
            .Where(_ => CoverIsTheLinks)
            .Subscribe(d => Cover = seat.CoverForDiameter(d))
            .DisposeWith(_subscriptions);

        this.WhenAnyValue(x => x.TopDiameter)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(TopDiameterInputText))).DisposeWith(_subscriptions);

        // Keeps the preview stream connected, so any param/pattern/ReplaceMode
        // change re-runs the generator.
        PreviewChanged.Subscribe(_ => { }).DisposeWith(_subscriptions);

        // The load step picks the full live-pattern preload or only the page's cover and diameter.
        // Every field listed in the trigger below feeds the saved snapshot.
        _subscriptions.Add(ViewSettingsBinder.Bind(
            () => startFromLivePattern
                ? Preloaded(appSettings.QuickPatterns, livePattern?.Request)
                : AtTheCoverAndDiameterOnThePage(appSettings.QuickPatterns, livePattern?.Request),
            s =>
            {
                // Diameter goes first: while the cover is the link cover, the Diameter
                // subscription above already moves Cover, and the Cover line below then sets the
                // same seat value.
                Diameter = s.Diameter;
                // Remembered values without a top diameter carry 0 —
                // fall back to Diameter rather than apply an invalid one.
                TopDiameter = s.TopDiameter > 0 ? s.TopDiameter : s.Diameter;
                // No remembered cover, or a link cover — take the seat's
                // cover for the diameter.
                Cover = s.Cover > 0 && !CoverIsTheLinks ? s.Cover : seat.CoverForDiameter(s.Diameter);
                // The remembered pattern applies only when this section
                // type offers it — otherwise the geometry's default pattern.
                SelectedPattern = IsPatternAvailable(s.SelectedPattern)
                    ? s.SelectedPattern
                    : GetDefaultPattern();
                // Counts are set after Cover, Diameter and the pattern, so any clamp measures them
                // against the maxima for the loaded ones, not the previous ones: the pattern decides
                // whether the top row takes TopDiameter or Diameter.
                TopBars = s.TopBars;
                BottomBars = s.BottomBars;
                SlabBottomBars = s.SlabBottomBars;
                SideBars = s.SideBars;
                TopLayers = s.TopLayers;
                BottomLayers = s.BottomLayers;
                Spacing = s.Spacing;
                StackBars = s.StackBars;
                StackPosition = s.StackPosition;
                ShowDimensionLines = s.ShowDimensionLines;
                ShowBarLabels = s.ShowBarLabels;
                ReplaceMode = s.ReplaceMode;
            },
            () => new QuickPatternSettings
            {
                Cover = Cover, Diameter = Diameter, TopDiameter = TopDiameter, TopBars = TopBars, BottomBars = BottomBars, SlabBottomBars = SlabBottomBars,
                SideBars = SideBars, TopLayers = TopLayers, BottomLayers = BottomLayers, Spacing = Spacing,
                StackBars = StackBars, StackPosition = StackPosition, SelectedPattern = SelectedPattern,
                ShowDimensionLines = ShowDimensionLines, ShowBarLabels = ShowBarLabels,
                ReplaceMode = ReplaceMode,
            },
            appSettings.SetQuickPatterns,
            Observable.Merge(
                this.WhenAnyValue(x => x.SelectedPattern, x => x.Cover, x => x.Diameter, x => x.TopBars, x => x.BottomBars, x => x.SlabBottomBars)
                    .Select(_ => Unit.Default),
                this.WhenAnyValue(x => x.SideBars, x => x.TopLayers, x => x.BottomLayers, x => x.Spacing, x => x.StackBars, x => x.StackPosition)
                    .Select(_ => Unit.Default),
                this.WhenAnyValue(x => x.ShowDimensionLines, x => x.ShowBarLabels, x => x.ReplaceMode, x => x.TopDiameter)
                    .Select(_ => Unit.Default))));
    }

    /// <summary>
    /// Starts the dialog on the layout already on the page: the live
    /// request's pattern, cover and diameter, plus every row the live
    /// pattern shows; rows it doesn't show keep the remembered value.
    /// ReplaceMode starts on: these bars get replaced, not added to.
    /// </summary>
    private QuickPatternSettings Preloaded(QuickPatternSettings remembered, ReinforcementLayoutRequest? live)
        => live is null ? remembered
        : remembered with
        {
            SelectedPattern = live.Pattern,
            Cover = live.Cover,
            Diameter = live.Diameter,
            TopDiameter = ComputeShowTopDiameterRow(live.Pattern) ? live.TopDiameter : remembered.TopDiameter,
            TopBars = ComputeShowTopBarsRow(live.Pattern) ? live.TopBars : remembered.TopBars,
            BottomBars = ComputeShowBottomBarsRow(live.Pattern) ? live.BottomBars : remembered.BottomBars,
            SlabBottomBars = ComputeShowSlabBottomBarsRow(live.Pattern) ? live.SlabBottomBars : remembered.SlabBottomBars,
            SideBars = ComputeShowSideBarsRow(live.Pattern) ? live.SideBars : remembered.SideBars,
            TopLayers = ComputeShowLayersRows(live.Pattern) ? live.TopLayers : remembered.TopLayers,
            BottomLayers = ComputeShowLayersRows(live.Pattern) ? live.BottomLayers : remembered.BottomLayers,
            Spacing = ComputeShowSpacingRow(live.Pattern) ? live.Spacing : remembered.Spacing,
            StackBars = ComputeShowStackRows(live.Pattern) ? live.StackBars : remembered.StackBars,
            StackPosition = ComputeShowStackRows(live.Pattern) ? live.StackPosition : remembered.StackPosition,
            ReplaceMode = true,
        };

    /// <summary>
    /// Opens on the page's cover and diameter (and top diameter where the
    /// pattern shows it) while letting everything else come from the
    /// remembered last-used values.
    /// </summary>
    private QuickPatternSettings AtTheCoverAndDiameterOnThePage(QuickPatternSettings remembered, ReinforcementLayoutRequest? live)
        => live is null ? remembered
        : remembered with { Cover = live.Cover, Diameter = live.Diameter,
            TopDiameter = ComputeShowTopDiameterRow(live.Pattern) ? live.TopDiameter : remembered.TopDiameter };

    /// <summary>
    /// Availability comes from the same per-geometry offers that decide which pattern buttons show.
    /// </summary>
    private bool IsPatternAvailable(string pattern) => _patterns.Offers(pattern);

    /// <summary>
    /// Mirrors a numeric field's own built-in clamp: whenever the count
    /// exceeds its maximum (cover or diameter grew), the count follows
    /// down to the maximum.
    /// </summary>
    private void ClampCountToMax(
        Expression<Func<QuickPatternsDialogViewModel, int>> count,
        Expression<Func<QuickPatternsDialogViewModel, int>> max,
        Action<int> setCount) =>
        this.WhenAnyValue(count, max)
            .Where(t => t.Item1 > t.Item2)
            .Subscribe(t => setCount(t.Item2))
            .DisposeWith(_subscriptions);

    // Geometry flags ---------------------------------------------------------

    private bool LaysOutOnBoundingBox => _geometry.Match(
        _ => true,  //Rectangular — bounding box == the section
        _ => false, //Circular — bounding box is a square around the circle
        _ => false, //T-section — bounding box != section outline
        _ => false, //InvertedT — bounding box != section outline
        _ => true,  //SlabStrip — bounding box is the strip (0,0)..(W,H)
        _ => true,  //I-girder — same 0,0..W,H layout
        _ => false, //HollowCore
        _ => false);//CustomOutline — bounding boxes don't follow the boundary

    /// <summary>
    /// Hollow-core and custom-outline sections are laid by other means than counts, so their counts
    /// are never clamped.
    /// </summary>
    private bool LaysBarsByCount => _geometry.Match(
        _ => true,  //Rectangular
        _ => true,  //Circular
        _ => true,  //T-section
        _ => true,  //InvertedT
        _ => true,  //SlabStrip
        _ => true,  //I-girder
        _ => false, //HollowCore
        _ => false);//CustomOutline

    /// <summary>
    /// Only custom outlines lay bars along the boundary, as the Perimeter spacing row shows.
    /// </summary>
    private bool FollowsTheOutline => _geometry is CustomOutlineGeometryState;

    /// <summary>
    /// Match order is Rectangular, Circular, T-section, InvertedT, SlabStrip, I-girder, HollowCore,
    /// CustomOutline; layers apply to all but Circular, HollowCore and CustomOutline.
    /// </summary>
    private bool HasBarLayers => _geometry.Match(_ => true, _ => false, _ => true, _ => true, _ => true, _ => true, _ => false, _ => false);
    /// <summary>
    /// True only for T-section and InvertedT.
    /// </summary>
    private bool IsFlangedBeam => _geometry.Match(_ => false, _ => false, _ => true, _ => true, _ => false, _ => false, _ => false, _ => false);

    // Per-pattern row visibility computations (used by both
    // ObservableAsProperty helpers + Preloaded) ----

    private bool ComputeShowTopBarsRow(string pattern) => _geometry.Match(
        _ => pattern is "SimpleBeam" or "Perimeter" or "MultiLayer",
        _ => true,   //Circular
        _ => true,   //T-section
        _ => true,   //InvertedT
        _ => pattern is "SimpleBeam" or "Perimeter" or "MultiLayer",
        _ => pattern is "SimpleBeam" or "Perimeter" or "MultiLayer",
        _ => false,  //HollowCore
        _ => false); //CustomOutline

    /// <summary>
    /// True where the generator lays the top row at its own diameter (see
    /// <see cref="ReinforcementLayoutGenerator.LaysTheTopRowAtItsOwnDiameter"/>).
    /// </summary>
    private bool ComputeShowTopDiameterRow(string pattern) =>
        QuickLayout.LaysTheTopRowAtItsOwnDiameter(_geometry, pattern);

    /// <summary>
    /// Ignores the pattern: on flanged beams the slab-bottom row shows for every pattern.
    /// </summary>
    private bool ComputeShowSlabBottomBarsRow(string pattern) =>
        IsFlangedBeam;

    /// <summary>
    /// Side bars between corners exist only for Perimeter on sections whose bounding box is the
    /// section.
    /// </summary>
    private bool ComputeShowSideBarsRow(string pattern) =>
        LaysOutOnBoundingBox && pattern == "Perimeter";

    private bool ComputeShowLayersRows(string pattern) =>
        HasBarLayers && pattern == "MultiLayer";

    /// <summary>
    /// Spacing drives two patterns: SlabStrip on bounding-box sections, and Perimeter along a
    /// custom outline.
    /// </summary>
    private bool ComputeShowSpacingRow(string pattern) =>
        (LaysOutOnBoundingBox && pattern == "SlabStrip") || (FollowsTheOutline && pattern == "Perimeter");

    /// <summary>
    /// Stack count and position always show and hide together.
    /// </summary>
    private bool ComputeShowStackRows(string pattern) =>
        LaysOutOnBoundingBox && pattern == "VerticalStack";

    /// <summary>
    /// Circular sections never show a bottom row, whatever the pattern.
    /// </summary>
    private bool ComputeShowBottomBarsRow(string pattern) => _geometry.Match(
        _ => pattern is "SimpleBeam" or "MultiLayer",
        _ => false,  //Circular (no bottom row at all)
        _ => true,   //T-section
        _ => true,   //InvertedT
        _ => pattern is "SimpleBeam" or "MultiLayer",
        _ => pattern is "SimpleBeam" or "MultiLayer",
        _ => false,  //HollowCore
        _ => false); //CustomOutline

    /// <summary>
    /// The pattern selected when the remembered one isn't offered by this
    /// section type.
    /// </summary>
    public string GetDefaultPattern() => _geometry.Match(
        _ => "4Corner",
        _ => "Perimeter",
        _ => "SimpleBeam",
        _ => "SimpleBeam",
        _ => "4Corner",
        _ => "4Corner",
        _ => "",
        _ => "Perimeter");

    private void GeneratePreview()
    {
        // Generation replaces the list first, so the screening that follows always runs against
        // the bars just generated.
        _previewBars = QuickLayout.Generate(_geometry, Request);
        CheckCollisions();
    }

    /// <summary>Null when the seat offers no link.</summary>
    public double? LinkCover => _seat.Link?.Cover_mm;

    /// <summary>Label for the cover field: the link cover when the seat pins it, else the cover to bars.</summary>
    public string CoverLabel => CoverIsTheLinks ? "Link cover (mm)" : "Cover to bars (mm)";

    /// <summary>
    /// A new request on every read. TopDiameter falls back to Diameter where the pattern has no
    /// top-diameter row, so a hidden top diameter never reaches the generator.
    /// </summary>
    public ReinforcementLayoutRequest Request => new()
    {
        Pattern = SelectedPattern, Cover = Cover, Diameter = Diameter, TopDiameter = ComputeShowTopDiameterRow(SelectedPattern) ? TopDiameter : Diameter,
        TopBars = TopBars,
        BottomBars = BottomBars, SlabBottomBars = SlabBottomBars, SideBars = SideBars, TopLayers = TopLayers,
        BottomLayers = BottomLayers, Spacing = Spacing, StackBars = StackBars, StackPosition = StackPosition,
        Bend = _seat.Bend,
    };

    /// <summary>When true, Cover displays (and is seeded from) the seat's link cover.</summary>
    public bool CoverIsTheLinks => _seat.CoverIsTheLinks;

    /// <summary>
    /// Screens the generated bars through
    /// <see cref="PatternLayoutProjection.Screen"/> against the occupants the
    /// press would keep: every existing bar in AppendMode, only the live
    /// pattern's extras in ReplaceMode (the other live bars are removed by the
    /// commit it previews). The blocked bars and their shared cause, if any,
    /// feed the preview note.
    /// </summary>
    private void CheckCollisions()
    {
        // In ReplaceMode with no live pattern there are no occupants, so nothing can collide.
        // Because ReplaceMode feeds PreviewChanged, toggling it re-screens against the other
        // occupant set.
        var screening = PatternLayoutProjection.Screen(
            _geometry, _previewBars,
            ReinforcementOccupancy.BarDisks(ReplaceMode ? _livePattern?.Extras ?? [] : _existingBars));

        // Blocked bars come from the same screening as the shared cause, so the note's count and
        // its reason always describe one run.
        _collidingBars = screening.Blocked.ToList();
        _collisionSharedCause = screening.SharedCause;
    }

    public void Dispose() => _subscriptions.Dispose();
}

/*
 * Builds the view-model state for two line charts along a beam: sectional shear force and bending
 * moment, with an optional second load-case result overlaid for comparison. The selected and
 * comparison result ids from ResultService are each combined with the model's calculation into a
 * published stream of per-position value tuples. These streams feed the line series, the shaded
 * fill regions and the series names, and they are connected only at the end of the constructor,
 * after every subscriber is attached. A DynamicData pipeline mirrors the model's load-case
 * combinations into bound lists and keeps the selected and comparison ids pointing at existing,
 * distinct entries. Display toggles are merged with comparison mode to decide the visibility of
 * series, labels and fill regions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using BeamEC2.Core.Domain;
using BeamEC2.Model.Service;
using BeamEC2.Utilities;
using BeamEC2.WPF.Helpers;
using BeamEC2.WPF.Services;
using DynamicData;
using DynamicData.Binding;
using LiveChartsCore;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using Serilog;
using System.Windows.Controls;

namespace BeamEC2.WPF.ViewModels.Charts;

/// <summary>
/// All reactive pipelines are wired inside the constructor and are never disposed here, so the
/// instance is live from construction for the rest of its life.
/// </summary>
public class SectionalForcesChartViewModel : ViewModelBase
{
    #region Constants

    /// <summary>
    /// Quiet period before the comparison id is moved off a newly selected primary. If the primary
    /// changes several times within 50 ms, only the last change is acted on.
    /// </summary>
    private static readonly TimeSpan ThrottleDelay = TimeSpan.FromMilliseconds(50);
    
    /// <summary>
    /// Shared onError handler for the subscriptions below. It logs only the exception message, and
    /// because Rx delivers nothing more after OnError, the pipeline that failed stops reacting.
    /// </summary>
    private static readonly Action<Exception> LogError = ex => Log.Error(ex.Message);
    
    private const string PrimaryShearForceColor = "#2196F3"; // Blue 500
    private const string SecondaryShearForceColor = "#FF9800"; // Orange 500
    private const string PrimaryMomentColor = "#F44336"; // Red 500
    private const string SecondaryMomentColor = "#9C27B0"; // Purple 500
    /// <summary>
    /// Opacity passed to the fill regions and also to every line series' SeriesInput.
    /// </summary>
    private const double FillOpacity = 0.15;
    /// <summary>
    /// Z-index given to every shaded fill region. It is lower than the value given to the line
    /// series.
    /// </summary>
    private const int BaseRegionZIndex = 1;
    /// <summary>
    /// Passed to primary and secondary line series alike.
    /// </summary>
    private const int SecondarySeriesZIndex = 10;
    
    #endregion
    
    #region Private Fields
    
    /// <summary>
    /// Assigned by Bind(out ...) when SetupResultCollections builds its pipeline, and updated on
    /// the main thread from then on.
    /// </summary>
    private ReadOnlyObservableCollection<LoadCaseResultViewModel>? _availableResults;
    /// <summary>
    /// Same source as _availableResults, minus the entry whose Id equals
    /// ResultService.SelectedResult.
    /// </summary>
    private ReadOnlyObservableCollection<LoadCaseResultViewModel>? _availableComparisonResults;

    // Series
    [Reactive] public SeriesViewModel SeriesShearForce { get; private set; }
    /// <summary>
    /// Moment line for the primary result. Like the other three line series, it is created once
    /// during construction and is not reassigned afterwards, so bindings to it stay valid.
    /// </summary>
    [Reactive] public SeriesViewModel SeriesMoment { get; private set; }
    /// <summary>
    /// Comparison shear line. It is visible only when ShowShearForceSecondarySeries and comparison
    /// mode are both true.
    /// </summary>
    [Reactive] public SeriesViewModel SeriesSecondaryShearForce { get; private set; }
    /// <summary>
    /// Comparison moment line, with the same visibility rule using ShowMomentSecondarySeries.
    /// </summary>
    [Reactive] public SeriesViewModel SeriesSecondaryMoment { get; private set; }
    
    /// <summary>
    /// Fill-region series for the shear chart. The whole list is replaced, never mutated, whenever
    /// results, mode or fill toggles change, which is why AllShearForceSeries is re-raised by hand
    /// afterwards.
    /// </summary>
    [Reactive] public List<SeriesViewModel> ShearForceDiffRegions { get; private set; } = [];
    /// <summary>
    /// Moment counterpart of ShearForceDiffRegions, rebuilt by the same rules.
    /// </summary>
    [Reactive] public List<SeriesViewModel> MomentDiffRegions { get; private set; } = [];

    /// <summary>
    /// Has effect only in comparison mode. Outside it, the primary shear line and its fill stay
    /// visible whatever this holds.
    /// </summary>
    [Reactive] public bool ShowShearForcePrimarySeries { get; set; } = true;
    /// <summary>
    /// Shows the comparison shear line and its fill, but only while comparison mode is on.
    /// </summary>
    [Reactive] public bool ShowShearForceSecondarySeries { get; set; } = true;
    /// <summary>
    /// Moment counterpart of ShowShearForcePrimarySeries. It is ignored outside comparison mode.
    /// </summary>
    [Reactive] public bool ShowMomentPrimarySeries { get; set; } = true;
    /// <summary>
    /// Moment counterpart of ShowShearForceSecondarySeries. It takes effect only in comparison
    /// mode.
    /// </summary>
    [Reactive] public bool ShowMomentSecondarySeries { get; set; } = true;
    
    /// <summary>
    /// Drives IsLabelVisible on both primary line series, regardless of comparison mode.
    /// </summary>
    [Reactive] public bool ShowPrimaryLabels { get; set; } = true;
    /// <summary>
    /// Comparison labels appear only when this flag and comparison mode are both true. It is off by
    /// default.
    /// </summary>
    [Reactive] public bool ShowComparisonLabels { get; set; } = false;
    
    /// <summary>
    /// Switch for the primary fill regions of both charts.
    /// </summary>
    [Reactive] public bool ShowFill { get; set; } = true;
    /// <summary>
    /// Switch for the comparison fill regions. They also need comparison mode and the matching
    /// ShowXSecondarySeries flag.
    /// </summary>
    [Reactive] public bool ShowSecondaryFill { get; set; } = true;
    
    /// <summary>
    /// Mirrored one-to-one into IsShearForceVisible.
    /// </summary>
    [Reactive] public bool ShowShearForceChart { get; set; } = true;
    /// <summary>
    /// Mirrored one-to-one into IsMomentVisible.
    /// </summary>
    [Reactive] public bool ShowMomentChart { get; set; } = true;
    
    #endregion
    
    #region Public Properties
    
    /// <summary>
    /// The services are public so that WhenAnyValue property paths such as
    /// x.ResultService.SelectedResult, and view bindings, can reach them.
    /// </summary>
    public ModelService ModelService { get; }
    public ResultService ResultService { get; }
    public SettingsService SettingsService { get; }
    public VisualizationService VisualizationService { get; }
    public LoadService LoadService { get; }
    /// <summary>
    /// Supplies CopyChartsCommand.
    /// </summary>
    public ChartsViewModel ChartsViewModel { get; }

    /// <summary>
    /// Every load-case combination of the current beam model, wrapped in a LoadCaseResultViewModel
    /// and kept in step with ModelService.BeamModel.LoadCaseCombinations.
    /// </summary>
    public ReadOnlyObservableCollection<LoadCaseResultViewModel>? AvailableResults => _availableResults;
    /// <summary>
    /// Candidates for the comparison result: every available result except the selected one.
    /// </summary>
    public ReadOnlyObservableCollection<LoadCaseResultViewModel>? AvailableComparisonResults => _availableComparisonResults;
    
    /// <summary>
    /// True when the model has more than one load-case combination; it is computed from the count
    /// of the shared results cache.
    /// </summary>
    [ObservableAsProperty]
    public bool HasMultipleResults { get; }
    
    /// <summary>
    /// Mirror of ShowShearForceChart produced with ToPropertyEx.
    /// </summary>
    [ObservableAsProperty]
    public bool IsShearForceVisible { get; }
    
    /// <summary>
    /// Mirror of ShowMomentChart produced with ToPropertyEx.
    /// </summary>
    [ObservableAsProperty]
    public bool IsMomentVisible { get; }
    
    /// <summary>
    /// True when a result that is currently displayed is reported as redistributed by the
    /// calculation. The exact rule is built in SetupVisibilityControls.
    /// </summary>
    [ObservableAsProperty]
    public bool IsMomentRedistributed { get; }

    /// <summary>
    /// Receives only the two shear line series. Fill regions reach the view through
    /// AllShearForceSeries instead.
    /// </summary>
    public ChartViewModel ShearForceChart { get; }
    /// <summary>
    /// Moment chart. Its y-axis AxisInput gets two more arguments than the shear chart's.
    /// </summary>
    public ChartViewModel MomentChart { get; }
    
    /// <summary>
    /// Series for the shear chart: fill regions first, then the primary and comparison lines. It is
    /// computed on each read and is not a reactive property, so SetupFillRegions raises its change
    /// notification after every rebuild.
    /// </summary>
    public IEnumerable<ISeries> AllShearForceSeries => 
        ShearForceDiffRegions.Concat([SeriesShearForce, SeriesSecondaryShearForce]).Select(vm => vm.Series);

    /// <summary>
    /// Moment counterpart of AllShearForceSeries, raised after MomentDiffRegions is replaced.
    /// </summary>
    public IEnumerable<ISeries> AllMomentSeries => 
        MomentDiffRegions.Concat([SeriesMoment, SeriesSecondaryMoment]).Select(vm => vm.Series);
    
    #endregion
    
    #region Constructor
    
    /// <summary>
    /// Every service argument is optional. The call order below matters: the series must exist
    /// before the charts take them and before SetupVisibilityControls writes their flags, and both
    /// result streams are connected last.
    /// </summary>
    public SectionalForcesChartViewModel(ResultService? resultService = null, ModelService? modelService = null,
        SettingsService? settingsService = null, VisualizationService? visualizationService = null,
        LoadService? loadService = null, ChartsViewModel? chartsViewModel = null) : base("", null)
    {
        // A passed-in instance wins. Otherwise, Splat's current locator supplies the registered
        // service.
        ResultService = resultService ?? Locator.Current.GetService<ResultService>()!;
        ModelService = modelService ?? Locator.Current.GetService<ModelService>()!;
        SettingsService = settingsService ?? Locator.Current.GetService<SettingsService>()!;
        VisualizationService = visualizationService ?? Locator.Current.GetService<VisualizationService>()!;
        LoadService = loadService ?? Locator.Current.GetService<LoadService>()!;
        ChartsViewModel = chartsViewModel ?? Locator.Current.GetService<ChartsViewModel>()!;

        // Builds the result lists and the id-correction pipelines. These depend only on the
        // services, not on the result streams created next.
        SetupResultCollections();
        
        // Shared result stream
        var sectionalResults = CreateResultsObservable(
            this.WhenAnyValue(x => x.ResultService.SelectedResult));
        
        // The comparison stream also takes IsComparisonMode as its enabled flag. Outside
        // comparison mode it emits an empty dictionary, so the comparison series and fills get no
        // points.
        var comparisonResults = CreateResultsObservable(
            this.WhenAnyValue(x => x.ResultService.ComparisonResult),
            this.WhenAnyValue(x => x.ResultService.IsComparisonMode));

        // Series, names and fill pipelines subscribe to the published streams before Connect, so
        // each of them receives the very first emission.
        SetupPrimarySeries(sectionalResults);
        SetupSecondarySeries(comparisonResults);
        // Names depend only on the ids, not on the result streams.
        SetupSeriesNameUpdates();
        // Needs both streams because every chart shows primary and comparison fills side by side.
        SetupFillRegions(sectionalResults, comparisonResults);
        
        // Chart initialization
        ShearForceChart = new ChartViewModel(
            new AxisInput(""),
            new AxisInput("Shear Force [kN]", true),
            SeriesShearForce, SeriesSecondaryShearForce);
        
        // Moment chart built the same way as the shear chart, from the two moment line series.
        MomentChart = new ChartViewModel(
            new AxisInput(""),
            new AxisInput("Moment [kNm]", true, null, true),
            SeriesMoment, SeriesSecondaryMoment);

        // Must come after the series exist, because WhenAnyValue emits the current value on
        // subscription and its handlers immediately write IsVisible and IsLabelVisible on all four
        // series.
        SetupVisibilityControls();

        // Connect observables
        sectionalResults.Connect();
        // Connect starts one shared upstream subscription per stream, which all subscribers share.
        // The returned handle is not stored, so the streams stay connected.
        comparisonResults.Connect();

        // Reuses the copy command of ChartsViewModel instead of creating a separate one.
        CopyChartsCommand = ChartsViewModel.CopyToClipboardCommand;
    }
    
    #endregion
    
    #region Setup Methods
    
    /// <summary>
    /// Mirrors the model's load-case combinations into the two bound lists. It also installs
    /// pipelines that keep ResultService.SelectedResult and ComparisonResult valid, switch
    /// comparison mode off when one or no result remains, and swap the comparison away when it
    /// becomes the primary.
    /// </summary>
    private void SetupResultCollections()
    {
        // Emits the combinations list whenever BeamModel or its LoadCaseCombinations property
        // changes.
        var loadCasesObservable = ModelService.WhenAnyValue(x => x.BeamModel.LoadCaseCombinations);
        
        // Turns each emitted list into cache changes keyed by Id. EditDiff compares against the
        // current cache with default equality, so only differences produce changes. Example: cache
        // {A, B} and new list {B, C} remove A, add C and keep B, updated if it is no longer equal.
        var loadCaseChanges = ObservableChangeSet.Create<ILoadCaseCombination, Guid>(cache =>
            loadCasesObservable.Subscribe(loadCases => 
                cache.EditDiff(loadCases, EqualityComparer<ILoadCaseCombination>.Default)),
            x => x.Id);
        
        // Available results
        var resultsConnection = loadCaseChanges
            .TransformWithInlineUpdate(
                lc => new LoadCaseResultViewModel(lc), 
                (vm, lc) => vm.Source = lc,
                true)
            .AsObservableCache();
        
        // The transformed cache is shared by three consumers. Updated combinations are pushed into
        // the existing view model's Source rather than replacing it. This consumer binds
        // everything to AvailableResults on the main thread, and DisposeMany disposes removed
        // items that implement IDisposable.
        resultsConnection
            .Connect()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _availableResults!)
            .DisposeMany()
            .Subscribe(_ => { }, LogError);

        // AutoRefreshOnObservable re-evaluates the filter for each item when SelectedResult
        // changes. Example: results A, B and C with B selected give A and C; selecting A instead
        // gives B and C.
        resultsConnection
            .Connect()
            .AutoRefreshOnObservable(_ => ResultService.WhenAnyValue(x => x.SelectedResult))
            .Filter(vm => vm.Id != ResultService.SelectedResult)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _availableComparisonResults!)
            .Subscribe(_ => { }, LogError);

        // Computed property for HasMultipleResults
        resultsConnection.Connect()
            .ToCollection()
            .Select(collection => collection.Count > 1)
            .ToPropertyEx(this, x => x.HasMultipleResults);
        
        // Ensure selected result is valid
        this.WhenAnyValue(x => x.AvailableResults)
            .Where(results => results != null)
            .Select(results => results!.ToObservableChangeSet().Select(_ => results))
            .Switch()
            .Do(results =>
            {
                // Runs on every change to AvailableResults. An empty SelectedResult is left alone.
                // A non-empty id that no longer exists falls back to the first result, or to
                // Guid.Empty when the list is empty.
                if (ResultService.SelectedResult != Guid.Empty &&
                    !results!.Any(r => r.Id == ResultService.SelectedResult))
                {
                    var first = results.FirstOrDefault();
                    // Setting this re-triggers the comparison filter, the series names and the
                    // primary result stream through their WhenAnyValue subscriptions.
                    ResultService.SelectedResult = first?.Id ?? Guid.Empty;
                }
            })
            .Subscribe(_ => { }, LogError);

        // Auto-disable comparison when no comparison results available
        this.WhenAnyValue(x => x.AvailableResults)
            .Where(results => results != null)
            .Select(results => results!.ToObservableChangeSet().Select(_ => results))
            .Switch()
            .Where(results => results?.Count <= 1 && ResultService.IsComparisonMode)
            .Do(_ => ResultService.IsComparisonMode = false)
            .Subscribe(_ => { }, LogError);

        // Auto-select first comparison result when switching to comparison mode
        ResultService.WhenAnyValue(x => x.IsComparisonMode)
            .Where(isComparison => isComparison)
            .WithLatestFrom(this.WhenAnyValue(x => x.AvailableComparisonResults))
            .Do(tpl =>
            {
                // Item2 is the latest AvailableComparisonResults. The handler runs each time
                // IsComparisonMode emits true, including its initial value, not continuously while
                // it stays on.
                var availableResults = tpl.Item2;
                // With no candidates nothing is chosen, and the comparison id keeps its old value.
                if (availableResults?.Count > 0)
                {
                    // Keeps a still-valid existing choice. An empty or stale id is replaced by the
                    // first candidate.
                    if (ResultService.ComparisonResult == Guid.Empty ||
                        !availableResults.Any(r => r.Id == ResultService.ComparisonResult))
                    {
                        ResultService.ComparisonResult = availableResults.FirstOrDefault()?.Id ?? Guid.Empty;
                    }
                }
            })
            .Subscribe(_ => { }, LogError);

        // Update comparison result when available comparison results change
        this.WhenAnyValue(x => x.AvailableComparisonResults)
            .Where(comparisonResults => comparisonResults != null)
            .Select(comparisonResults => comparisonResults!.ToObservableChangeSet().Select(_ => comparisonResults))
            .Switch()
            .Where(_ => ResultService.IsComparisonMode)
            .Do(comparisonResults =>
            {
                // Acts only in comparison mode and only on a non-empty id that has left the
                // candidate list. An empty id is filled by the mode-switch pipeline above.
                if (ResultService.ComparisonResult != Guid.Empty &&
                    !comparisonResults!.Any(r => r.Id == ResultService.ComparisonResult))
                {
                    var firstResult = comparisonResults.FirstOrDefault();
                    // Falls back to Guid.Empty if the candidate list has become empty.
                    ResultService.ComparisonResult = firstResult?.Id ?? Guid.Empty;
                }
            })
            .Subscribe(_ => { }, LogError);

        // Move comparison result away if it gets selected as primary result
        this.WhenAnyValue(x => x.ResultService.SelectedResult)
            .Scan((Previous: Guid.Empty, Current: Guid.Empty),
                (acc, current) => (acc.Current, current))
            .Where(_ => ResultService.IsComparisonMode)
            .Where(pair => pair.Current != Guid.Empty && pair.Current == ResultService.ComparisonResult)
            .Throttle(ThrottleDelay)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .WithLatestFrom(this.WhenAnyValue(x => x.AvailableComparisonResults))
            .Do(tpl =>
            {
                // Item1 is the (Previous, Current) pair from Scan. Previous is the primary before
                // the change that made it equal the comparison. Example: primary A and comparison
                // B, then the user selects B: the pair is (A, B), so the comparison becomes A and
                // the two are swapped. The first pair after the seed has Previous Guid.Empty.
                var previousPrimary = tpl.Item1.Item1;
                // Latest bound comparison list, read on the main thread after the 50 ms quiet
                // period.
                var comparisonResults = tpl.Item2;
                // Try to set comparison to previous primary if valid
                if (previousPrimary != Guid.Empty &&
                    comparisonResults.Any(r => r.Id == previousPrimary))
                {
                    // The old primary becomes the comparison, completing the swap.
                    ResultService.ComparisonResult = previousPrimary;
                }
                else
                {
                    // Fall back to first available comparison result
                    var firstResult = comparisonResults.FirstOrDefault();
                    // With no candidate at all, the comparison id stays equal to the primary.
                    if (firstResult != null)
                    {
                        ResultService.ComparisonResult = firstResult.Id;
                    }
                }
            })
            .Subscribe(_ => { }, LogError);
    }

    /// <summary>
    /// Builds the two primary line series from the primary result stream. Each emitted dictionary
    /// becomes a fresh pair of point lists.
    /// </summary>
    private void SetupPrimarySeries(IConnectableObservable<SortedDictionary<XKey, (double X, double Mmax, double Mmin, double Vmax, double Vmin)>> sectionalResults)
    {
        // Points holds Vmax and VisibilityPoints holds Vmin for each position, in the dictionary's
        // sorted key order. The label's unit string is read from settings once, here at
        // construction.
        SeriesShearForce = new SeriesViewModel(
            new SeriesInput("Shear Force", PrimaryShearForceColor, false, true,
                null, FillOpacity, SecondarySeriesZIndex),
            sectionalResults
                .Select(results => (
                    Points: results.Select(kvp => new DataPoint(kvp.Value.X, kvp.Value.Vmax)).ToList() as ICollection<DataPoint>,
                    VisibilityPoints: results.Select(kvp => new DataPoint(kvp.Value.X, kvp.Value.Vmin)).ToList() as ICollection<DataPoint>)),
            new DataPointLabel(SettingsService.ForceUnitString, false));

        // Same mapping using Mmax and Mmin and the moment unit string. The DataPointLabel's second
        // argument is true here and false for shear.
        SeriesMoment = new SeriesViewModel(
            new SeriesInput("Moment", PrimaryMomentColor, false, true,
                null, FillOpacity, SecondarySeriesZIndex),
            sectionalResults
                .Select(results => (
                    Points: results.Select(kvp => new DataPoint(kvp.Value.X, kvp.Value.Mmax)).ToList() as ICollection<DataPoint>,
                    VisibilityPoints: results.Select(kvp => new DataPoint(kvp.Value.X, kvp.Value.Mmin)).ToList() as ICollection<DataPoint>)),
            new DataPointLabel(SettingsService.MomentUnitString, true));

        // Initial state only. SetupVisibilityControls later overwrites these flags from the
        // toggles and comparison mode.
        SeriesShearForce.IsVisible = true;
        SeriesMoment.IsVisible = true;
    }

    /// <summary>
    /// Comparison counterparts fed from the comparison stream. They differ from the primary series
    /// only in colour and in the (4f, 4f, 0f, 0f) tuple passed as the fifth SeriesInput argument.
    /// </summary>
    private void SetupSecondarySeries(IConnectableObservable<SortedDictionary<XKey, (double X, double Mmax, double Mmin, double Vmax, double Vmin)>> comparisonResults)
    {
        SeriesSecondaryShearForce = new SeriesViewModel(
            new SeriesInput("Shear Force", SecondaryShearForceColor, false, true,
                (4f, 4f, 0f, 0f), FillOpacity, SecondarySeriesZIndex),
            comparisonResults
                .Select(results => (
                    Points: results.Select(kvp => new DataPoint(kvp.Value.X, kvp.Value.Vmax)).ToList() as ICollection<DataPoint>,
                    VisibilityPoints: results.Select(kvp => new DataPoint(kvp.Value.X, kvp.Value.Vmin)).ToList() as ICollection<DataPoint>)),
            new DataPointLabel(SettingsService.ForceUnitString, false));

        SeriesSecondaryMoment = new SeriesViewModel(
            new SeriesInput("Moment", SecondaryMomentColor, false, true,
                (4f, 4f, 0f, 0f), FillOpacity, SecondarySeriesZIndex),
            comparisonResults
                .Select(results => (
                    Points: results.Select(kvp => new DataPoint(kvp.Value.X, kvp.Value.Mmax)).ToList() as ICollection<DataPoint>,
                    VisibilityPoints: results.Select(kvp => new DataPoint(kvp.Value.X, kvp.Value.Mmin)).ToList() as ICollection<DataPoint>)),
            new DataPointLabel(SettingsService.MomentUnitString, true));
    }
    
    /// <summary>
    /// Keeps the line series names in step with the selected and comparison ids, writing straight
    /// to the underlying LiveCharts series objects.
    /// </summary>
    private void SetupSeriesNameUpdates()
    {
        // Primary series names
        this.WhenAnyValue(x => x.ResultService.SelectedResult)
            .Select(resultId => ResultService.GetResult(resultId))
            .Do(result =>
            {
                // A null result from GetResult gives the names "Shear Force (Unknown)" and "Moment
                // (Unknown)".
                var resultName = result?.Name ?? "Unknown";
                SeriesShearForce.Series.Name = $"Shear Force ({resultName})";
                SeriesMoment.Series.Name = $"Moment ({resultName})";
            })
            .Subscribe(_ => { }, LogError);

        // Secondary series names
        this.WhenAnyValue(x => x.ResultService.ComparisonResult)
            .Select(resultId => ResultService.GetResult(resultId))
            .Do(result =>
            {
                // Same rule for the comparison series. The names are updated even outside
                // comparison mode.
                var resultName = result?.Name ?? "Unknown";
                SeriesSecondaryShearForce.Series.Name = $"Shear Force ({resultName})";
                SeriesSecondaryMoment.Series.Name = $"Moment ({resultName})";
            })
            .Subscribe(_ => { }, LogError);
    }
    
    /// <summary>
    /// Creates fill-region lists for the four result and quantity pairs. Each chart's primary and
    /// comparison lists are then merged with mode and toggle flags into ShearForceDiffRegions and
    /// MomentDiffRegions.
    /// </summary>
    private void SetupFillRegions(
        IConnectableObservable<SortedDictionary<XKey, (double X, double Mmax, double Mmin, double Vmax, double Vmin)>> sectionalResults,
        IConnectableObservable<SortedDictionary<XKey, (double X, double Mmax, double Mmin, double Vmax, double Vmin)>> comparisonResults)
    {
        // Fill regions - using Vmax for shear force and Mmax for moment
        var primaryShearForceRegions = CreateFillRegions(sectionalResults, d => d.Vmax, PrimaryShearForceColor);
        // The comparison stream emits an empty dictionary outside comparison mode, which yields an
        // empty region list.
        var secondaryShearForceRegions = CreateFillRegions(comparisonResults, d => d.Vmax, SecondaryShearForceColor);
        
        // The Mmax selector is recognised inside CreateFillRegions by its probe value and paired
        // with Mmin.
        var primaryMomentRegions = CreateFillRegions(sectionalResults, d => d.Mmax, PrimaryMomentColor);
        var secondaryMomentRegions = CreateFillRegions(comparisonResults, d => d.Mmax, SecondaryMomentColor);
        
        // Update shear force fill regions when results or globals change
        primaryShearForceRegions
            .CombineLatest(secondaryShearForceRegions,
                this.WhenAnyValue(x => x.ResultService.IsComparisonMode),
                this.WhenAnyValue(x => x.ShowFill),
                this.WhenAnyValue(x => x.ShowSecondaryFill),
                this.WhenAnyValue(x => x.ShowShearForcePrimarySeries),
                this.WhenAnyValue(x => x.ShowShearForceSecondarySeries),
                (primary, secondary, isComparison, showFill, showSecondaryFill, showPrimary, showSecondary) =>
                    (primary, secondary, isComparison, showFill, showSecondaryFill, showPrimary, showSecondary))
            .Subscribe(tuple =>
            {
                // CombineLatest emits only after all seven sources have a value, then again on any
                // change. Each emission builds a new list from the same region objects, so a
                // toggle changes only IsVisible, while new results bring new region objects.
                var allRegions = new List<SeriesViewModel>();
                
                // Add primary regions with visibility based on ShowFill and comparison state
                foreach (var region in tuple.primary)
                {
                    // Mirrors the primary line rule: outside comparison mode only ShowFill counts.
                    // Example: ShowFill true and ShowShearForcePrimarySeries false gives visible
                    // with comparison off and hidden with it on.
                    region.IsVisible = tuple.showFill && (!tuple.isComparison || tuple.showPrimary);
                    allRegions.Add(region);
                }
                
                // Add secondary regions if in comparison mode with visibility based on ShowSecondaryFill
                if (tuple.isComparison)
                {
                    // Outside comparison mode, comparison regions are left out of the list
                    // entirely, not just hidden.
                    foreach (var region in tuple.secondary)
                    {
                        // Needs both the comparison fill switch and the comparison shear line
                        // switch.
                        region.IsVisible = tuple.showSecondaryFill && tuple.showSecondary;
                        allRegions.Add(region);
                    }
                }
                
                // The [Reactive] setter raises the change notification for ShearForceDiffRegions
                // itself.
                ShearForceDiffRegions = allRegions;
                
                // The computed property has no backing notification, so it must be raised after
                // each rebuild or the chart keeps showing the old regions.
                this.RaisePropertyChanged(nameof(AllShearForceSeries));
            });
        
        // Update moment fill regions when results or globals change
        primaryMomentRegions
            .CombineLatest(secondaryMomentRegions,
                this.WhenAnyValue(x => x.ResultService.IsComparisonMode),
                this.WhenAnyValue(x => x.ShowFill),
                this.WhenAnyValue(x => x.ShowSecondaryFill),
                this.WhenAnyValue(x => x.ShowMomentPrimarySeries),
                this.WhenAnyValue(x => x.ShowMomentSecondarySeries),
                (primary, secondary, isComparison, showFill, showSecondaryFill, showPrimary, showSecondary) =>
                    (primary, secondary, isComparison, showFill, showSecondaryFill, showPrimary, showSecondary))
            .Subscribe(tuple =>
            {
                // Moment counterpart of the shear merge above, using the moment line toggles.
                var allRegions = new List<SeriesViewModel>();
                
                // Add primary regions with visibility based on ShowFill and comparison state
                foreach (var region in tuple.primary)
                {
                    // Same primary rule as for shear: ShowFill, plus the moment primary toggle in
                    // comparison mode.
                    region.IsVisible = tuple.showFill && (!tuple.isComparison || tuple.showPrimary);
                    allRegions.Add(region);
                }
                
                // Add secondary regions if in comparison mode with visibility based on ShowSecondaryFill
                if (tuple.isComparison)
                {
                    foreach (var region in tuple.secondary)
                    {
                        // Needs ShowSecondaryFill and ShowMomentSecondarySeries together.
                        region.IsVisible = tuple.showSecondaryFill && tuple.showSecondary;
                        allRegions.Add(region);
                    }
                }
                
                MomentDiffRegions = allRegions;
                
                // Raised by hand, as AllMomentSeries is computed on read.
                this.RaisePropertyChanged(nameof(AllMomentSeries));
            });
    }

    /// <summary>
    /// Derives chart visibility, the redistribution flag, and the visibility of each line series
    /// and its labels from the toggles and comparison mode.
    /// </summary>
    private void SetupVisibilityControls()
    {
        // ToPropertyEx writes through to the ObservableAsProperty-backed IsShearForceVisible.
        this.WhenAnyValue(x => x.ShowShearForceChart)
            .ToPropertyEx(this, x => x.IsShearForceVisible);

        this.WhenAnyValue(x => x.ShowMomentChart)
            .ToPropertyEx(this, x => x.IsMomentVisible);

        // Because && binds tighter than ||, the result is true in two cases. The first: the
        // primary is displayed (always outside comparison mode, otherwise when either primary
        // toggle is on) and is redistributed. The second: in comparison mode with either secondary
        // toggle on, the comparison result is redistributed. Example: comparison on, both primary
        // toggles off, comparison shown and redistributed gives true.
        ModelService.WhenAnyValue(x => x.Calculation)
            .CombineLatest(
                ResultService.WhenAnyValue(x => x.SelectedResult),
                ResultService.WhenAnyValue(x => x.ComparisonResult),
                ResultService.WhenAnyValue(x => x.IsComparisonMode),
                this.WhenAnyValue(x => x.ShowShearForcePrimarySeries, x => x.ShowMomentPrimarySeries,
                    (shearForce, moment) => shearForce || moment),
                this.WhenAnyValue(x => x.ShowShearForceSecondarySeries, x => x.ShowMomentSecondarySeries,
                    (shearForce, moment) => shearForce || moment),
                (calculation, primary, secondary, isComparisonMode, isPrimaryShown, isSecondaryShown) =>
                    (!isComparisonMode || isPrimaryShown) && calculation.BeamCalculation.IsRedistributed(ResultService.GetResult(primary)) ||
                    isComparisonMode && isSecondaryShown && calculation.BeamCalculation.IsRedistributed(ResultService.GetResult(secondary)))
            .ToPropertyEx(this, x => x.IsMomentRedistributed);

        // Series visibility
        this.WhenAnyValue(x => x.ShowShearForcePrimarySeries, x => x.ResultService.IsComparisonMode,
                (show, isComparison) => !isComparison || show)
            .Do(visible => SeriesShearForce.IsVisible = visible)
            .Subscribe(_ => { }, LogError);

        // The moment primary line is visible unless comparison mode is on and its toggle is off,
        // the same rule as for shear above.
        this.WhenAnyValue(x => x.ShowMomentPrimarySeries, x => x.ResultService.IsComparisonMode,
                (show, isComparison) => !isComparison || show)
            .Do(visible => SeriesMoment.IsVisible = visible)
            .Subscribe(_ => { }, LogError);

        // Primary label visibility
        this.WhenAnyValue(x => x.ShowPrimaryLabels)
            .Do(show =>
            {
                // Labels follow ShowPrimaryLabels alone, even while the line itself is hidden.
                SeriesShearForce.IsLabelVisible = show;
                SeriesMoment.IsLabelVisible = show;
            })
            .Subscribe(_ => { }, LogError);

        // Secondary series visibility
        this.WhenAnyValue(x => x.ShowShearForceSecondarySeries, x => x.ResultService.IsComparisonMode,
                (show, isComparison) => show && isComparison)
            .Do(visible => SeriesSecondaryShearForce!.IsVisible = visible)
            .Subscribe(_ => { }, LogError);

        // The comparison moment line needs its toggle and comparison mode; leaving comparison mode
        // always hides it.
        this.WhenAnyValue(x => x.ShowMomentSecondarySeries, x => x.ResultService.IsComparisonMode,
                (show, isComparison) => show && isComparison)
            .Do(visible => SeriesSecondaryMoment!.IsVisible = visible)
            .Subscribe(_ => { }, LogError);

        // Secondary label visibility
        this.WhenAnyValue(x => x.ShowComparisonLabels, x => x.ResultService.IsComparisonMode,
                (show, isComparison) => show && isComparison)
            .Do(visible =>
            {
                // Both comparison series share the single ShowComparisonLabels flag.
                SeriesSecondaryShearForce!.IsLabelVisible = visible;
                SeriesSecondaryMoment!.IsLabelVisible = visible;
            })
            .Subscribe(_ => { }, LogError);
    }
    
    /// <summary>
    /// Returns a published stream, not yet connected, of per-position values for one result id. It
    /// recomputes on every change of the calculation, the id, or the optional enabled flag.
    /// </summary>
    private IConnectableObservable<SortedDictionary<XKey, (double X, double Mmax, double Mmin, double Vmax, double Vmin)>> CreateResultsObservable(
        IObservable<Guid> resultIdObservable, 
        IObservable<bool>? enabledObservable = null)
    {
        // A tuple of calculation result, result id and enabled flag. The single-stream branch
        // fixes the flag at true.
        IObservable<(Model.Model.Results.BeamCalculationResult, Guid, bool)> observable;
    
        // Without an enabled stream, the result is always computed.
        if (enabledObservable == null)
        {
            observable = ModelService.WhenAnyValue(x => x.Calculation)
                .CombineLatest(resultIdObservable, (model, resultId) => (model, resultId, true));
        }
        else
        {
            observable = ModelService.WhenAnyValue(x => x.Calculation)
                .CombineLatest(resultIdObservable, enabledObservable, 
                    (model, resultId, enabled) => (model, resultId, enabled));
        }
    
        return observable
            .Select(tpl =>
            {
                var (model, resultId, enabled) = tpl;
                    
                // When disabled, it yields an empty dictionary, so the downstream series and fills
                // receive an empty set of points.
                if (!enabled)
                    return new SortedDictionary<XKey, (double, double, double, double, double)>();
        
                var loadCase = ResultService.GetResult(resultId);
                // Also empty when the id resolves to no result, or to a combination absent from
                // the calculated beam's list, such as an id left over from an earlier model.
                if (loadCase == null || !model.Beam.LoadCaseCombinations.Contains(loadCase))
                    return new SortedDictionary<XKey, (double, double, double, double, double)>();
        
                // Any exception during lookup, conversion or ToDictionary (for example duplicate
                // keys) yields an empty dictionary. Without this, the exception would end the
                // stream through OnError.
                try
                {
                    // One entry per coordinate in AllCoordinates, ordered by XKey through
                    // SortedDictionary's default comparer. That order sets the left-to-right order
                    // of every series and fill polygon.
                    return new SortedDictionary<XKey, (double, double, double, double, double)>(model.BeamCalculation.ResultCoordinates.AllCoordinates
                        .ToDictionary(xKey => xKey, (xKey) =>
                        {
                            // GetModelResults is called again for each coordinate of the beam.
                            var sectionalResults = model.BeamCalculation
                                .GetModelResults(loadCase)
                                .GetSectionalResult(xKey, loadCase);

                            // X is the position converted to the settings length unit and passed
                            // through MathNet's Precision.Round with 2. The units are read at
                            // computation time; this stream itself does not react to unit changes.
                            return (
                                X: MathNet.Numerics.Precision.Round(xKey.X_Rounded.As(SettingsService.LengthUnit), 2),
                                Mmax: sectionalResults.Mmax.As(SettingsService.MomentUnit),
                                Mmin: sectionalResults.Mmin.As(SettingsService.MomentUnit),
                                Vmax: sectionalResults.Vmax.As(SettingsService.ForceUnit),
                                Vmin: sectionalResults.Vmin.As(SettingsService.ForceUnit));
                        }));
                }
                catch (Exception)
                {
                    return new SortedDictionary<XKey, (double, double, double, double, double)>();
                }
            })
            .Publish();
    }

    /// <summary>
    /// Creates a series of fill region styles for area chart visualization between two boundary lines.
    /// Each fill region consists of two series (upper and lower boundaries) with the area between them filled.
    /// </summary>
    /// <param name="dataObservable">Observable providing sectional results (position → force/moment values).</param>
    /// <param name="valueSelector">Function to select which values to fill between (e.g., moments or shear forces).</param>
    /// <param name="fillColor">Hex color code for the fill region (e.g., "#2196F3").</param>
    /// <param name="isMinSeries">Flag indicating if this series represents minimum values.</param>
    /// <returns>Observable list of ViewModels containing area chart series.</returns>
    private IObservable<List<SeriesViewModel>> CreateFillRegions(
        IConnectableObservable<SortedDictionary<XKey, (double X, double Mmax, double Mmin, double Vmax, double Vmin)>> dataObservable,
        Func<(double X, double Mmax, double Mmin, double Vmax, double Vmin), double> valueSelector,
        string fillColor,
        bool isMinSeries = false)
    {
        // AsObservable hides the connectable interface, so this subscription shares the published
        // upstream and never connects it. Each emitted dictionary becomes a new list of
        // fill-region view models.
        return dataObservable.AsObservable()
            .Select(data =>
            {
                var regions = new List<SeriesViewModel>();
                // An empty input (disabled, unknown id or failed computation) yields no regions.
                if (data.Count == 0) return regions;
                
                // Calculate max and min value selectors
                Func<(double X, double Mmax, double Mmin, double Vmax, double Vmin), double> maxValueSelector, minValueSelector;
                
                // With isMinSeries, the given selector serves as both bounds, so IsEnvelopeData
                // always finds them equal and returns false.
                if (isMinSeries)
                {
                    maxValueSelector = valueSelector;
                    minValueSelector = valueSelector;
                }
                else
                {
                    // Determine how to separate positive and negative parts
                    var sampleTuple = (X: 0.0, Mmax: 1.0, Mmin: -1.0, Vmax: 2.0, Vmin: -2.0); // Sample to test valueSelector function
                    // Every field of the probe tuple has a distinct value, so the selector's
                    // output shows which field it reads: d => d.Mmax returns 1.0 and d => d.Vmax
                    // returns 2.0.
                    var sampleValue = valueSelector(sampleTuple);
                    
                    // A probe result of 1.0 selects the moment pair. Any other result, such as 2.0
                    // for Vmax, selects the shear pair.
                    if (Math.Abs(sampleValue - 1.0) < 1e-9) // valueSelector selects Mmax
                    {
                        maxValueSelector = (y) => y.Mmax;
                        minValueSelector = (at) => at.Mmin;
                    }
                    else // valueSelector selects Vmax
                    {
                        maxValueSelector = (ec) => ec.Vmax;
                        minValueSelector = (ex) => ex.Vmin;
                    }
                }
                
                // Check if this is envelope data, i.e. max values differ from min values
                var isEnvelopeData = IsEnvelopeData(data, maxValueSelector, minValueSelector);

                // Create fill regions depending on whether we have envelope data
                if (isEnvelopeData && !isMinSeries)
                {
                    // ENVELOPE MODE: Create single fill region between max and min values
                    
                    // Create points for fill: from Max values to Min values (closed region)
                    var fillPoints = new List<DataPoint>();
                    
                    // Add forward path (positive values)
                    foreach (var kvp in data)
                    {
                        // Envelope polygon: forward along the max curve in ascending X, then back
                        // along the min curve. Example: X 0, 1, 2 with max 5, 8, 3 and min -1, -2,
                        // 0 gives (0,5), (1,8), (2,3), (2,0), (1,-2), (0,-1).
                        var positiveValue = maxValueSelector(kvp.Value);
                        fillPoints.Add(new DataPoint(kvp.Value.X, positiveValue));
                    }
                    
                    // Add reverse path (negative values)
                    foreach (var kvp in data.Reverse())
                    {
                        // Enumerable.Reverse over the sorted dictionary walks from the largest key
                        // to the smallest, closing the polygon back at the first position.
                        var negativeValue = minValueSelector(kvp.Value);
                        fillPoints.Add(new DataPoint(kvp.Value.X, negativeValue));
                    }
                    
                    // The third SeriesInput argument is true for fills and false for line series.
                    // Observable.Return fixes the points, so each new data set creates new region
                    // view models rather than updating this one.
                    var fillSeriesViewModel = new SeriesViewModel(
                        new SeriesInput("", fillColor, true, true, 
                            null, FillOpacity, BaseRegionZIndex),
                        Observable.Return(fillPoints as ICollection<DataPoint>));
                    
                    // No line stroke for fill region
                    fillSeriesViewModel.Series.IsHoverable = false;
                    // Fill series are not hoverable and return null tooltip labels, so only the
                    // line series respond to the pointer.
                    fillSeriesViewModel.Series.XToolTipLabelFormatter = _ => null!;
                    fillSeriesViewModel.Series.YToolTipLabelFormatter = _ => null!;
                    // No outline is drawn, so only the translucent fill shows.
                    fillSeriesViewModel.Series.Stroke = null;
                    
                    regions.Add(fillSeriesViewModel);
                }
                else if (!isEnvelopeData)
                {
                    // SINGLE MODE: Create area chart fill region
                    var fillPoints = data.Values
                        .Select(v => (X: v.X, Value: valueSelector(v)))
                        .ToList();
                    
                    // Needs at least two positions; a single position gives no region. Example:
                    // values 4 and -2 at X 0 and 3 give (0,4), (3,-2), (3,0), (0,0).
                    if (fillPoints.Count >= 2)
                    {
                        // Create a closed region between the line and X-axis
                        // Add points forward, then backward to X=0
                        var fillSeriesPoints = new List<DataPoint>();
                        
                        // Forward path (actual data)
                        foreach (var point in fillPoints)
                            fillSeriesPoints.Add(new DataPoint(point.X, point.Value));
                        
                        // Return path along X-axis (value = 0)
                        for (int i = fillPoints.Count - 1; i >= 0; i--)
                            fillSeriesPoints.Add(new DataPoint(fillPoints[i].X, 0));

                        // Built with the same fill-only settings as the envelope region above.
                        var fillSeriesViewModel = new SeriesViewModel(
                            new SeriesInput("", fillColor, true, true, 
                                null, FillOpacity, BaseRegionZIndex),
                            Observable.Return(fillSeriesPoints as ICollection<DataPoint>));
                        
                        // No line stroke for fill region
                        fillSeriesViewModel.Series.IsHoverable = false;
                        fillSeriesViewModel.Series.XToolTipLabelFormatter = _ => null!;
                        fillSeriesViewModel.Series.YToolTipLabelFormatter = _ => null!;
                        fillSeriesViewModel.Series.Stroke = null;
                        
                        regions.Add(fillSeriesViewModel);
                    }
                }
                
                return regions;
            });
    }
    
    /// <summary>
    /// Variant with explicit max and min selectors. It builds the same envelope polygon when any
    /// position's bounds differ; otherwise it builds one area between the zero line and the
    /// larger-magnitude bound.
    /// </summary>
    private IObservable<List<SeriesViewModel>> CreateEnvelopeFillRegions(
        IConnectableObservable<SortedDictionary<XKey, (double X, double Mmax, double Mmin, double Vmax, double Vmin)>> dataObservable,
        Func<(double X, double Mmax, double Mmin, double Vmax, double Vmin), double> maxValueSelector,
        Func<(double X, double Mmax, double Mmin, double Vmax, double Vmin), double> minValueSelector,
        string fillColor)
    {
        // Create fill regions from envelope data using max values for top region and min values for bottom region
        return dataObservable.AsObservable()
            .Select(data =>
            {
                var regions = new List<SeriesViewModel>();
                
                // An empty input yields no regions, as in CreateFillRegions.
                if (data.Count == 0) return regions;
                
                // Check if this is actually envelope data (Max != Min for some points)
                var isEnvelopeData = IsEnvelopeData(data, maxValueSelector, minValueSelector);
                
                // Decided once for the whole data set, not per position.
                if (isEnvelopeData)
                {
                    // Create fill region for envelope using forward/backward line tracing approach
                    // Forward path: Max values from start to end
                    // Backward path: Min values from end back to start
                    var maxMinFillPoints = new List<DataPoint>();
                    
                    // Add forward path (Max values)
                    foreach (var kvp in data)
                    {
                        // Forward edge of the polygon, in ascending key order.
                        var maxValue = maxValueSelector(kvp.Value);
                        maxMinFillPoints.Add(new DataPoint(kvp.Value.X, maxValue));
                    }
                    
                    // Add backward path (Min values) - reverse order
                    foreach (var kvp in data.Reverse())
                    {
                        // Return edge of the polygon, from the last key back to the first.
                        var minValue = minValueSelector(kvp.Value);
                        maxMinFillPoints.Add(new DataPoint(kvp.Value.X, minValue));
                    }
                    
                    var fillSeriesViewModel = new SeriesViewModel(
                        new SeriesInput("", fillColor, true, true, 
                            null, FillOpacity, BaseRegionZIndex),
                        Observable.Return(maxMinFillPoints as ICollection<DataPoint>));
                    
                    // No line stroke for fill region
                    fillSeriesViewModel.Series.IsHoverable = false;
                    fillSeriesViewModel.Series.XToolTipLabelFormatter = _ => null!;
                    fillSeriesViewModel.Series.YToolTipLabelFormatter = _ => null!;
                    fillSeriesViewModel.Series.Stroke = null;
                    
                    regions.Add(fillSeriesViewModel);
                }
                else
                {
                    // For non-envelope data, create simple area chart fill regions between selected values and X-axis
                    var fillPoints = new List<DataPoint>();
                    foreach (var kvp in data)
                    {
                        var maxValue = maxValueSelector(kvp.Value);
                        var minValue = minValueSelector(kvp.Value);
                    
                        // Use value with max absolute magnitude to handle both positive and negative values
                        var valueWithMaxMagnitude = Math.Abs(maxValue) > Math.Abs(minValue) ? maxValue : minValue;
                    
                        // On a tie in magnitude, minValue is taken. Example: max 3 and min -5 give
                        // -5. In this branch the bounds already agree within 1e-9, so either
                        // choice plots the same curve.
                        fillPoints.Add(new DataPoint(kvp.Value.X, valueWithMaxMagnitude));
                    }
                    
                    // Needs two or more positions to enclose an area against the zero line.
                    if (fillPoints.Count >= 2)
                    {
                        // Create a closed region between the line and X-axis
                        // Add points forward, then backward to X=0
                        var fillSeriesPoints = new List<DataPoint>();
                        
                        // Forward path (data values)
                        fillSeriesPoints.AddRange(fillPoints);
                        
                        // Return path along X-axis (value = 0)
                        for (int i = fillPoints.Count - 1; i >= 0; i--)
                            fillSeriesPoints.Add(new DataPoint(fillPoints[i].X, 0));
                    
                        // Fill-only series with no stroke, no hover and null tooltip labels, the
                        // same as the envelope branch.
                        var fillSeriesViewModel = new SeriesViewModel(
                            new SeriesInput("", fillColor, true, true, 
                                null, FillOpacity, BaseRegionZIndex),
                            Observable.Return(fillSeriesPoints as ICollection<DataPoint>));
                    
                        // No line stroke for fill region
                        fillSeriesViewModel.Series.IsHoverable = false;
                        fillSeriesViewModel.Series.XToolTipLabelFormatter = _ => null!;
                        fillSeriesViewModel.Series.YToolTipLabelFormatter = _ => null!;
                        fillSeriesViewModel.Series.Stroke = null;
                    
                        regions.Add(fillSeriesViewModel);
                    }
                }
                
                return regions;
            });
    }
    
    /// <summary>
    /// Determines if the data contains envelope information (Max != Min for at least some points).
    /// Used to decide whether to create envelope fill regions or simple region fill regions.
    /// </summary>
    /// <param name="data">Sectional results dictionary mapping positions to force/moment values.</param>
    /// <param name="maxValueSelector">Function to extract maximum value for envelope check.</param>
    /// <param name="minValueSelector">Function to extract minimum value for envelope check.</param>
    /// <returns>True if any data point has differing max and min values, false if all points have identical max/min.</returns>
    private static bool IsEnvelopeData(
        SortedDictionary<XKey, (double X, double Mmax, double Mmin, double Vmax, double Vmin)> data,
        Func<(double X, double Mmax, double Mmin, double Vmax, double Vmin), double> maxValueSelector,
        Func<(double X, double Mmax, double Mmin, double Vmax, double Vmin), double> minValueSelector)
    {
        // Null or empty data counts as non-envelope.
        if (data == null || data.Count == 0)
            return false;
        
        // Check if this is envelope data by comparing Max and Min values
        foreach (var kvp in data)
        {
            var maxValue = maxValueSelector(kvp.Value);
            var minValue = minValueSelector(kvp.Value);
            
            // Absolute tolerance in the converted units. For example, max 2.0 and min 2.0000000001
            // differ by 1e-10 and count as equal.
            if (Math.Abs(maxValue - minValue) > 1e-9)
            {
                // Stops at the first position whose bounds differ.
                return true; // Found envelope data
            }
        }
        
        return false; // No envelope data
    }
    
    #endregion

    #region Public Properties

    /// <summary>
    /// Assigned in the constructor from ChartsViewModel.CopyToClipboardCommand and takes a
    /// UserControl as its parameter.
    /// </summary>
    public ReactiveCommand<UserControl, Unit> CopyChartsCommand { get; set; }
    
    #endregion
}

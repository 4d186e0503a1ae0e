/*
 * Turns the deflection service's results into three charts of curvature, rotation and deflection
 * along the beam, plus an error message, and wraps load case combinations for display. The chart
 * view model combines each result stream with the model's design sections, so a series is rebuilt
 * when either the sections or the results change. It plots only sections the results hold, at
 * their position in the user's length unit. Curvature series pick one edge's value per section
 * from the moments, while rotation and deflection series each get two lists per result. The second
 * class mirrors a combination's name into its own Name, resubscribes when its source is replaced,
 * and compares by the Id taken at construction.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using BeamEC2.Core.Domain;
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Model.Calculators.SLS;
using BeamEC2.Model.CodeCheck;
using BeamEC2.Model.Service;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using BeamEC2.WPF.Helpers;
using MathNet.Numerics;
using MaterialDesignThemes.Wpf;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace BeamEC2.WPF.ViewModels.Charts;

public class DeflectionChartViewModel : ViewModelBase
{
    public ModelService ModelService { get; }

    public SettingsService SettingsService { get; }

    /// <summary>
    /// Each read resolves the service from the Splat locator again, so the constructor reads it
    /// once into a local and uses that for every subscription.
    /// </summary>
    public BeamEC2.Model.Service.DeflectionService DeflectionService => Locator.Current.GetService<BeamEC2.Model.Service.DeflectionService>();

    readonly string _name;

    /// <summary>
    /// Services left null are resolved from the Splat locator; DeflectionService always is.
    /// </summary>
    public DeflectionChartViewModel(ModelService? modelService = null, SettingsService? settingsService = null)
    {
        // All three charts start visible.
        IsCurvatureVisible = true;
        IsRotationVisible = true;
        IsDeflectionVisible = true;

        ModelService = modelService ?? Locator.Current.GetService<ModelService>()!;
        SettingsService = settingsService ?? Locator.Current.GetService<SettingsService>()!;
        var deflectionService = DeflectionService;

        // Replay(1).RefCount() shares one subscription to DesignSections among all series and
        // hands the latest sections to each series that subscribes later, so no series waits for
        // the next change.
        var designSections = this.WhenAnyValue(x => x.ModelService.DesignSections).LogDebug("Refreshing Deflection Charts.").Replay(1).RefCount();
        var deflections = deflectionService.DeflectionsObservable;

        // The x value of a section is its rounded position converted to the length unit in the
        // settings. The same section therefore gets the same x in every series.
        double X(ConcreteDesignSection ds) => Precision.Round(ds.XKey.X_Rounded.As(SettingsService.LengthUnit), 2);

        // A point at each design section the results hold: the maxima, then after a break the
        // minima, of the combinations checked for deflection.
        SeriesViewModel Envelope<T>(SeriesInput input, IObservable<IDictionary<XKey, (T, T)>> results, Func<T, double> value, string unit) => new(
            input,
            designSections.CombineLatest(results, (sections, r) =>
            {
                // Sections without a result are dropped first, since indexing r with their key
                // would throw. The filtered list is built once, so both lists cover the same
                // sections in the same order.
                var held = sections.Where(ds => r.ContainsKey(ds.XKey)).ToList();
                return ((ICollection<DataPoint>)held.Select(ds => new DataPoint(X(ds), value(r[ds.XKey].Item1))).ToList(),
                        (ICollection<DataPoint>)held.Select(ds => new DataPoint(X(ds), value(r[ds.XKey].Item2))).ToList());
            }),
            unit);

        // The curvature that was integrated, in 1/km: the edge in tension under the dominant
        // moment, the upper edge's negated, or the larger of the two where no moment acts, as
        // DeflectionCalculator picks it.
        SeriesViewModel Curvature(SeriesInput input, IObservable<DeflectionData> data, Func<SLS_CrossSectionCalculation, double> curvature, DataPointLabel? label = null) => new(
            input,
            designSections.CombineLatest(data, (sections, d) => (ICollection<DataPoint>)sections
                .Where(ds => d.DeflectionResults.ContainsKey(ds.XKey))
                .Select(ds =>
                {
                    // CalcUpperEdge and CalcLowerEdge are indexed with every key that
                    // DeflectionResults holds, so each of them must hold all those keys too.
                    var (r, upper, lower) = (d.DeflectionResults[ds.XKey], curvature(d.CalcUpperEdge[ds.XKey].SLSCalculations), curvature(d.CalcLowerEdge[ds.XKey].SLSCalculations));
                    // Example: M_max 50 kNm and M_min −20 kNm gives 50 > 20, so the lower edge is
                    // used. M_max 10 and M_min −30 gives −upper. Both near zero gives
                    // Math.Max(upper, lower). The factor 1000 then turns 0.0025 into 2.5.
                    var k = r.M_max.KilonewtonMeters.AlmostEqual(0) && r.M_min.KilonewtonMeters.AlmostEqual(0) ? Math.Max(upper, lower)
                        : r.M_max > -r.M_min ? lower : -upper;
                    return new DataPoint(X(ds), 1000 * k);
                })
                .ToList()),
            label);

        // The excluding, including and uncracked results keep one colour each (red, blue, green)
        // across all three charts. Only the total curvature series carry the "1/km" label. Their
        // load and shrinkage parts draw from the same result without it.
        SeriesCurvatureExcludingTensedConcrete = Curvature(new("Curvature excl. Tensed Concrete", "#F44336", false, true), deflections.Select(d => d.rotExcl), s => s.Curvature_exclTensedConc, "1/km");
        SeriesCurvatureExcludingTensedConcrete_Load = Curvature(new("Curvature excl. Tensed Concrete: Load", "#F44336", false, false, (7f, 3f, 7f, 3f)), deflections.Select(d => d.rotExcl), s => s.Curvature_exclTensedConc_load);
        SeriesCurvatureExcludingTensedConcrete_Shrinkage = Curvature(new("Curvature excl. Tensed Concrete: Shrinkage", "#F44336", false, false, (7f, 3f, 1f, 3f)), deflections.Select(d => d.rotExcl), s => s.Curvature_exclTensedConc_shrinkage);
        SeriesCurvatureIncludingTensedConcrete = Curvature(new("Curvature incl. Tensed Concrete", "#2196F3", false, true), deflections.Select(d => d.rotIncl), s => s.Curvature_inclTensedConc, "1/km");
        SeriesCurvatureIncludingTensedConcrete_Load = Curvature(new("Curvature incl. Tensed Concrete: Load", "#2196F3", false, false, (7f, 3f, 7f, 3f)), deflections.Select(d => d.rotIncl), s => s.Curvature_inclTensedConc_load);
        SeriesCurvatureIncludingTensedConcrete_Shrinkage = Curvature(new("Curvature incl. Tensed Concrete: Shrinkage", "#2196F3", false, false, (7f, 3f, 1f, 3f)), deflections.Select(d => d.rotIncl), s => s.Curvature_inclTensedConc_shrinkage);
        // The uncracked curve has no separate total, so it adds the load and shrinkage curvatures
        // of the uncracked state.
        SeriesCurvatureUncracked = Curvature(new("Curvature Uncracked", "#006400", false, true, (7f, 3f, 1f, 3f)), deflections.Select(d => d.rotUncracked), s => s.Curvature_load_I + s.Curvature_shrinkage_I, "1/km");

        // WhenAnyValue emits the service's current rotation and again whenever that property
        // changes. Each value is shown in milliradians.
        SeriesRotationExcludingTensedConcrete = Envelope(new("Rotation excl. Tensed Concrete", "#F44336", false, true), deflectionService.WhenAnyValue(x => x.RotationExclTensionStiffening), a => a.Milliradians, "mrad");
        SeriesRotationIncludingTensedConcrete = Envelope(new("Rotation incl. Tensed Concrete", "#2196F3", false, true), deflectionService.WhenAnyValue(x => x.RotationInclTensionStiffening), a => a.Milliradians, "mrad");
        SeriesRotationUncracked = Envelope(new("Rotation Uncracked", "#006400", false, true, (7f, 3f, 1f, 3f)), deflectionService.WhenAnyValue(x => x.RotationUncracked), a => a.Milliradians, "mrad");

        SeriesDeflectionExcludingTensedConcrete = Envelope(new("Deflection excl. Tensed Concrete", "#F44336", false, true), deflectionService.WhenAnyValue(x => x.DeflectionExclTensionStiffening), l => l.Millimeters, "mm");
        SeriesDeflectionIncludingTensedConcrete = Envelope(new("Deflection incl. Tensed Concrete", "#2196F3", false, true), deflectionService.WhenAnyValue(x => x.DeflectionInclTensionStiffening), l => l.Millimeters, "mm");
        SeriesDeflectionUncracked = Envelope(new("Deflection Uncracked", "#006400", false, true, (7f, 3f, 1f, 3f)), deflectionService.WhenAnyValue(x => x.DeflectionUncracked), l => l.Millimeters, "mm");

        // Sagging curvature and deflection are positive and drawn below the axis, as the moment
        // chart draws sagging moments.
        CurvatureChart = new ChartViewModel(new AxisInput(""), new AxisInput("Curvature [1/km]", true, null, true),
            SeriesCurvatureExcludingTensedConcrete, SeriesCurvatureExcludingTensedConcrete_Load, SeriesCurvatureExcludingTensedConcrete_Shrinkage,
            SeriesCurvatureIncludingTensedConcrete, SeriesCurvatureIncludingTensedConcrete_Load, SeriesCurvatureIncludingTensedConcrete_Shrinkage,
            SeriesCurvatureUncracked);
        // The rotation axis gets only a title, without the further arguments that the curvature
        // and deflection axes pass.
        RotationChart = new ChartViewModel(new AxisInput(""), new AxisInput("Rotation [mrad]"),
            SeriesRotationExcludingTensedConcrete, SeriesRotationIncludingTensedConcrete, SeriesRotationUncracked);
        // After the charts, the error message takes the first non-null failure reason in the order
        // including, excluding, then uncracked, and becomes empty when none failed.
        DeflectionChart = new ChartViewModel(new AxisInput(""), new AxisInput("Deflection [mm]", true, null, true),
            SeriesDeflectionExcludingTensedConcrete, SeriesDeflectionIncludingTensedConcrete, SeriesDeflectionUncracked);

        // A failed calculation leaves its results empty and says why.
        deflections
            .Select(d => d.rotIncl.FailureReason ?? d.rotExcl.FailureReason ?? d.rotUncracked.FailureReason ?? "")
            .ToPropertyEx(this, x => x.ErrorMessage);
    }

    public SeriesViewModel SeriesCurvatureExcludingTensedConcrete { get; }
    public SeriesViewModel SeriesCurvatureIncludingTensedConcrete { get; }
    public SeriesViewModel SeriesCurvatureIncludingTensedConcrete_Load { get; }
    public SeriesViewModel SeriesCurvatureIncludingTensedConcrete_Shrinkage { get; }
    public SeriesViewModel SeriesCurvatureExcludingTensedConcrete_Load { get; }
    public SeriesViewModel SeriesCurvatureExcludingTensedConcrete_Shrinkage { get; }

    public SeriesViewModel SeriesCurvatureUncracked { get; }

    public ChartViewModel CurvatureChart { get; }

    public SeriesViewModel SeriesRotationExcludingTensedConcrete { get; }
    public SeriesViewModel SeriesRotationIncludingTensedConcrete { get; }
    public SeriesViewModel SeriesRotationUncracked { get; }
    public ChartViewModel RotationChart { get; }

    public SeriesViewModel SeriesDeflectionExcludingTensedConcrete { get; }
    public SeriesViewModel SeriesDeflectionIncludingTensedConcrete { get; }
    public SeriesViewModel SeriesDeflectionUncracked { get; }
    public ChartViewModel DeflectionChart { get; }

    /// <summary>
    /// Filled only by the ToPropertyEx subscription set up in the constructor.
    /// </summary>
    [ObservableAsProperty] public string? ErrorMessage { get; }

    [Reactive] public ILoadCaseCombination? SelectedCrackedDeflectionLoad { get; set; }

    [Reactive] public bool IsCurvatureVisible { get; set; }
    [Reactive] public bool IsRotationVisible { get; set; }
    [Reactive] public bool IsDeflectionVisible { get; set; }
    public LiveChartsCore.SkiaSharpView.DrawMarginFrame Frame { get; set; }
}

/// <summary>
/// Display wrapper for a load case combination whose Name follows the current source's name.
/// </summary>
public class LoadCaseResultViewModel : ReactiveUI.ReactiveObject, IDisposable
{
    private ILoadCaseCombination _source;
    private IDisposable _nameSubscription;
    readonly string _defaultName;

    public LoadCaseResultViewModel(ILoadCaseCombination source)
    {
        // Id comes from the first source and stays the same when Source is later replaced.
        Id = source.Id;
        UpdateSource(source);
    }

    public ILoadCaseCombination Source
    {
        get { return _source; }

        set
        {
            UpdateSource(value);
        }
    }

    [ObservableAsProperty]
    public string? Name { get; }

    public Guid Id { get; }

    private void UpdateSource(ILoadCaseCombination source)
    {
        _source = source;

        // The old subscription is disposed first, so name changes on a replaced source no longer
        // write to Name.
        _nameSubscription?.Dispose();
        // Name takes the new source's name at once and then follows its changes.
        _nameSubscription = source
            .WhenAnyValue(x => x.Name)
            .StartWith(source.Name)
            .ToPropertyEx(this, x => x.Name);
    }

    public void Dispose()
    {
        // Ends the name subscription. After this, Name keeps its last value.
        _nameSubscription?.Dispose();
    }

    public override bool Equals(object? obj)
    {
        // Equality rests on Id alone, so two wrappers with the same Id are equal even if they hold
        // different sources.
        return obj is LoadCaseResultViewModel vm && Id == vm.Id; 
    }

    public override int GetHashCode()
    {
        // Hashes the same Id that Equals compares, so equal wrappers always hash alike in sets and
        // dictionaries.
        return Id.GetHashCode();
    }
}

using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using BeamEC2.Core.Domain;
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
    /// Resolved from the Splat locator on every read and not cached.
    /// </summary>
    public BeamEC2.Model.Service.DeflectionService DeflectionService => Locator.Current.GetService<BeamEC2.Model.Service.DeflectionService>();

    readonly string _name;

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

    [ObservableAsProperty] public string? ErrorMessage { get; }

    /// <summary>
    /// Null means no combination is selected.
    /// </summary>
    [Reactive] public ILoadCaseCombination? SelectedCrackedDeflectionLoad { get; set; }

    [Reactive] public bool IsCurvatureVisible { get; set; }
    [Reactive] public bool IsRotationVisible { get; set; }
    [Reactive] public bool IsDeflectionVisible { get; set; }
    public LiveChartsCore.SkiaSharpView.DrawMarginFrame Frame { get; set; }
}

/// <summary>
/// Wraps one load combination for a list and mirrors its Name; dispose it to stop following the
/// source.
/// </summary>
public class LoadCaseResultViewModel : ReactiveUI.ReactiveObject, IDisposable
{
    private ILoadCaseCombination _source;
    private IDisposable _nameSubscription;
    readonly string _defaultName;

    public LoadCaseResultViewModel(ILoadCaseCombination source)
    {
        // Id is taken once from the first source and never updated, even if a later Source has a
        // different Id.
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

        // Drop the subscription to the previous source before binding to the new one, or the old
        // source would keep writing Name.
        _nameSubscription?.Dispose();
        _nameSubscription = source
            .WhenAnyValue(x => x.Name)
            .StartWith(source.Name)
            .ToPropertyEx(this, x => x.Name);
    }

    public void Dispose()
    {
        _nameSubscription?.Dispose();
    }

    public override bool Equals(object? obj)
    {
        // Equality and hashing go by Id only, so a view model keeps its identity in a list when
        // Source is swapped for another combination with the same Id.
        return obj is LoadCaseResultViewModel vm && Id == vm.Id; 
    }

    public override int GetHashCode()
    {
        return Id.GetHashCode();
    }
}

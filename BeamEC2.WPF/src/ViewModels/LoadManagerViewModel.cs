/*
 * Builds the view model behind the loads editor. It mirrors the beam model's spans and its
 * non-self-weight load cases as properties, and turns each of the four load kinds in the model
 * into a sorted, bound collection of per-load view models. Each collection is kept current by
 * diffing the model's loads against a cache keyed by load Id, so existing row view models are
 * updated in place when the model changes. Four add commands create a load of one kind in the
 * first user load case, and a remove command deletes a load. Every change goes through
 * LoadService.RefreshLoadCase, never directly into the collections.
 */
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.LoadCombination;
using BeamEC2.Core.Domain.Loads;
using BeamEC2.Model.Service;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using BeamEC2.WPF.ViewModels.Loads;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;
using Splat;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;

namespace BeamEC2.WPF.ViewModels;

public class LoadManagerViewModel : ViewModelBase
{
    /// <summary>
    /// Source of BeamModel; every pipeline below re-reads it whenever BeamModel is replaced.
    /// </summary>
    private readonly ModelService _modelService;
    private readonly SpanService _spanService;
    private readonly LoadCaseManagerViewModel _loadCaseManagerViewModel;

    /// <summary>
    /// Filled by Bind in the constructor and exposed read-only to the UI; they are only ever
    /// changed by their pipelines.
    /// </summary>
    private readonly ReadOnlyObservableCollection<PointLoadViewModel> _pointLoads;
    private readonly ReadOnlyObservableCollection<PointMomentViewModel> _pointMoments;
    private readonly ReadOnlyObservableCollection<UniformLoadViewModel> _uniformLoads;
    private readonly ReadOnlyObservableCollection<TrapezoidalLoadViewModel> _trapezoidalLoads;

    public LoadManagerViewModel(ModelService modelService = null, LoadService loadService = null, SpanService spanService = null, LoadCaseManagerViewModel loadCaseManagerViewModel = null)
        : base("Loads")
    {
        // Each null argument falls back to the Splat locator, so the view model can be built with
        // no arguments or with injected services.
        _modelService = modelService ?? Splat.Locator.Current.GetService<ModelService>();
        LoadService = loadService ?? Splat.Locator.Current.GetService<LoadService>();
        _spanService = spanService ?? Splat.Locator.Current.GetService<SpanService>();
        _loadCaseManagerViewModel = loadCaseManagerViewModel ?? Splat.Locator.Current.GetService<LoadCaseManagerViewModel>();

        // Delivered on the main thread because Spans is bound by the UI.
        _modelService.WhenAnyValue(x => x.BeamModel.Spans)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToPropertyEx(this, x => x.Spans);

        // On every BeamModel change, each point load is paired with the load case that holds it;
        // First throws if no case contains the load. EditDiff uses tuple equality, so a pair whose
        // load or case changed counts as an update, a new Id as an add, and a vanished Id as a
        // remove.
        ObservableChangeSet.Create<(PointLoad load, LoadCase loadCase), Guid>(cache =>
                _modelService.WhenAnyValue(x => x.BeamModel)
                    .Select(x => x.PointLoads
                                        .Select(load => (load, loadCase: x.LoadCases.First(lc => lc.PointLoads.Contains(load)))))
                    .Subscribe(x => cache.EditDiff(x, EqualityComparer<(PointLoad load, LoadCase loadCase)>.Default)),
                x => x.load.Id)
            .TransformWithInlineUpdate(x => new PointLoadViewModel(x.load, x.loadCase, LoadService, _spanService),
                 (vm, x) =>
                 {
                     // The existing row view model is kept and given the new load record and
                     // owning case instead of being recreated.
                     vm.PointLoad = x.load;
                     vm.RefreshLoadCase(x.loadCase);
                 })
            .SortBy(x => x.PointLoad.Created)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _pointLoads)
            .DisposeMany()
            .Subscribe(_ => { }, ex => Log.Error(ex.Message));

        // Same pipeline as for point loads, applied to point moments.
        ObservableChangeSet.Create<(PointMoment load, LoadCase loadCase), Guid>(cache =>
                _modelService.WhenAnyValue(x => x.BeamModel)
                    .Select(x => x.PointMoments
                                        .Select(load => (load, loadCase: x.LoadCases.First(lc => lc.PointMoments.Contains(load)))))
                    .Subscribe(x => cache.EditDiff(x, EqualityComparer<(PointMoment load, LoadCase loadCase)>.Default)),
                x => x.load.Id)
            .TransformWithInlineUpdate(x => new PointMomentViewModel(x.load, x.loadCase, LoadService, _spanService),
                                (vm, x) =>
                                {
                                    vm.PointMoment = x.load;
                                    vm.RefreshLoadCase(x.loadCase);
                                })
            .SortBy(x => x.PointMoment.Created)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _pointMoments)
            .DisposeMany()
            .Subscribe(_ => { }, ex => Log.Error(ex.Message));

        // Loads held by the self-weight case are filtered out before pairing, so they never appear
        // as editable rows here.
        ObservableChangeSet.Create<(UniformLoad load, LoadCase loadCase), Guid>(cache =>
                _modelService.WhenAnyValue(x => x.BeamModel)
                    .Select(x => x.UniformLoads
                                  .Where(ul => !LoadService.SelfWeightLoadCase.UniformLoads.Contains(ul))
                                        .Select(load => (load, loadCase: x.LoadCases.First(lc => lc.UniformLoads.Contains(load)))))
                    .Subscribe(x => cache.EditDiff(x, EqualityComparer<(UniformLoad load, LoadCase loadCase)>.Default)),
                x => x.load.Id)
            .TransformWithInlineUpdate(x => new UniformLoadViewModel(x.load, x.loadCase, LoadService, _spanService),
                                (vm, x) =>
                                {
                                    vm.UniformLoad = x.load;
                                    vm.RefreshLoadCase(x.loadCase);
                                })
            .SortBy(x => x.UniformLoad.Created)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _uniformLoads)
            .DisposeMany()
            .Subscribe(_ => { }, ex => Log.Error(ex.Message));

        // Same pipeline again for trapezoidal loads; rows are ordered by Created, and DisposeMany
        // disposes a row when its load leaves the model.
        ObservableChangeSet.Create<(TrapezoidalLoad load, LoadCase loadCase), Guid>(cache =>
                _modelService.WhenAnyValue(x => x.BeamModel)
                    .Select(x => x.TrapezoidalLoads
                                        .Select(load => (load, loadCase: x.LoadCases.First(lc => lc.TrapezoidalLoads.Contains(load)))))
                    .Subscribe(x => cache.EditDiff(x, EqualityComparer<(TrapezoidalLoad load, LoadCase loadCase)>.Default)),
                x => x.load.Id)
            .TransformWithInlineUpdate(x => new TrapezoidalLoadViewModel(x.load, x.loadCase, LoadService, _spanService),
                          (vm, x) =>
                          {
                              vm.TrapezoidalLoad = x.load;
                              vm.RefreshLoadCase(x.loadCase);
                          })
            .SortBy(x => x.TrapezoidalLoad.Created)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Bind(out _trapezoidalLoads)
            .DisposeMany()
            .Subscribe(_ => { }, ex => Log.Error(ex.Message));

        // Compares by reference with the self-weight case, so only user load cases are listed;
        // RemoveLoadCommand searches this list.
        _modelService.WhenAnyValue(x => x.BeamModel.LoadCases)
            .Select(loadCases => loadCases.Where(lc => !ReferenceEquals(lc, LoadService.SelfWeightLoadCase)).ToList())
            .ToPropertyEx(this, x => x.LoadCases);

        // Each command's can-execute state follows the latest IsExecuting signal from any add
        // command, inverted. Publish shares one subscription to this merged stream among all five
        // commands.
        var isExecutingObservable = new[]{
            this.WhenAnyObservable(x => x.AddPointLoadCommand.IsExecuting),
             this.WhenAnyObservable(x => x.AddPointMomentCommand.IsExecuting),
             this.WhenAnyObservable(x => x.AddUniformLoadCommand.IsExecuting),
             this.WhenAnyObservable(x => x.AddTrapezoidalLoadCommand.IsExecuting) }
            .Merge()
            .Select(x => !x)
            .Publish();

        // Single throws if the load is in none or in more than one listed case, which includes
        // self-weight loads since that case is excluded from LoadCases.
        RemoveLoadCommand = CreateObservableCommand<LoadBase>(load =>
        {
            var loadCase = LoadCases.Single(lc => lc.Loads.Contains(load));
            LoadService.RefreshLoadCase(loadCase.RemoveLoad(load));
        }, nameof(RemoveLoadCommand), canExecute: isExecutingObservable);

        // Places a new point load in the first user load case, creating a span and a load case
        // first when the model has none.
        AddPointLoadCommand = CreateObservableCommand(() =>
        {
            try
            {
                var currentSpan = FirstSpan();
                var loadCase = FirstLoadCase();

                var ampl = 50.Kilonewtons();
                // When the case already has a point load on a span, the new one goes on the span
                // GetNextSpanOrFirst returns for it and copies the last load's amplitude;
                // otherwise it uses the first span and 50 kN.
                if (_spanService.GetSpan(loadCase.PointLoads.LastOrDefault()) is { } span)
                {
                    var load = loadCase.PointLoads.Last();
                    currentSpan = _spanService.GetNextSpanOrFirst(span);
                    ampl = load.Amplitude;
                }

                // Midpoint of the chosen span: for a span from 5000 mm with length 4000 mm, x =
                // 5000 + 4000 / 2 = 7000 mm, in global absolute coordinates.
                var pointLoad = new PointLoad(ampl, currentSpan.X0 + currentSpan.Length / 2, LoadCoordinates.GlobalAbsolute);
                LoadService.RefreshLoadCase(loadCase.AddLoad(pointLoad));
            }
            catch (Exception ex)
            {
                // The error dialog task is not awaited; the message is also logged, and the
                // command itself completes normally.
                _ = CommonInteractions.HandleErrorAsync(ex);
                Log.Error(ex.Message);
            }
        }, nameof(AddPointLoadCommand), canExecute: isExecutingObservable);

        AddPointMomentCommand = CreateObservableCommand(() =>
        {
            try
            {
                var currentSpan = FirstSpan();
                var loadCase = FirstLoadCase();

                var ampl = 50.KilonewtonMeters();
                if (_spanService.GetSpan(loadCase.PointMoments.LastOrDefault()) is { } lastSpan)
                {
                    var load = loadCase.PointMoments.Last();
                    // The span is looked up again from the moment's global x against the Spans
                    // property, trying XKey.Right first and XKey.Left only if that yields null.
                    var span = SpanService.GetSpan(XKey.Right(load.X_Global), Spans) ??
                          SpanService.GetSpan(XKey.Left(load.X_Global), Spans);

                    currentSpan = _spanService.GetNextSpanOrFirst(span);
                    ampl = load.Amplitude;
                }

                // Default is 50 kNm at the midpoint of the chosen span, as for point loads.
                var pointMoment = new PointMoment(ampl, currentSpan.X0 + currentSpan.Length / 2, LoadCoordinates.GlobalAbsolute);
                LoadService.RefreshLoadCase(loadCase.AddLoad(pointMoment));
            }
            catch (Exception ex)
            {
                _ = CommonInteractions.HandleErrorAsync(ex);
                Log.Error(ex.Message);
            }

        }, nameof(AddPointMomentCommand), canExecute: isExecutingObservable);

        AddUniformLoadCommand = CreateObservableCommand(() =>
        {
            try
            {
                var currentSpan = FirstSpan();
                var loadCase = FirstLoadCase();

                // Default of 30 kN/m, replaced by the amplitude of the case's last uniform load
                // when that load lies on a span.
                var ampl = 30.KilonewtonsPerMeter();
                if (_spanService.GetSpan(loadCase.UniformLoads.LastOrDefault()) is { } lastSpan)
                {
                    var load = loadCase.UniformLoads.Last();
                    currentSpan = _spanService.GetNextSpanOrFirst(lastSpan);
                    ampl = load.Amplitude;
                }

                // Covers the whole span from X0 to X1 in local absolute coordinates, unlike point
                // loads and moments, which use global coordinates.
                var uniformLoad = new UniformLoad(ampl, currentSpan.X0, currentSpan.X1, LoadCoordinates.LocalAbsolute);
                LoadService.RefreshLoadCase(loadCase.AddLoad(uniformLoad));
            }
            catch (Exception ex)
            {
                _ = CommonInteractions.HandleErrorAsync(ex);
                Log.Error(ex.Message);
            }

        }, nameof(AddUniformLoadCommand), canExecute: isExecutingObservable);

        AddTrapezoidalLoadCommand = CreateObservableCommand(() =>
        {
            try
            {
                var currentSpan = FirstSpan();
                var loadCase = FirstLoadCase();

                // Defaults are 50 kN/m at the start and 20 kN/m at the end; both are copied from
                // the last trapezoidal load when one exists on a span.
                var qup = 50.KilonewtonsPerMeter();
                var qdn = 20.KilonewtonsPerMeter();
                if (_spanService.GetSpan(loadCase.TrapezoidalLoads.LastOrDefault()) is { } lastSpan)
                {
                    var load = loadCase.TrapezoidalLoads.Last();
                    currentSpan = _spanService.GetNextSpanOrFirst(lastSpan);
                    qup = load.AmplitudeQ0;
                    qdn = load.AmplitudeQ1;
                }

                var trapezoidalLoad = new TrapezoidalLoad(qup, qdn, currentSpan.X0, currentSpan.X1, LoadCoordinates.LocalAbsolute);
                LoadService.RefreshLoadCase(loadCase.AddLoad(trapezoidalLoad));
            }
            catch (Exception ex)
            {
                _ = CommonInteractions.HandleErrorAsync(ex);
                Log.Error(ex.Message);
            }

        }, nameof(AddTrapezoidalLoadCommand), canExecute: isExecutingObservable);

        // Connected only after all command properties are assigned and subscribed, so none of them
        // misses values from the shared stream.
        isExecutingObservable.Connect();

        // Guarantees a span exists by adding a 5000 mm span to an empty beam, so the add commands
        // always have a position to use.
        Span FirstSpan()
        {
            if (!_modelService.BeamModel.Spans.Any())
            {
                _spanService.AddSpan(5000.Millimeters());
            }
            return _modelService.BeamModel.Spans.First();
        }

        LoadCase FirstLoadCase()
        {
            if (!_modelService.BeamModel.LoadCases.Except([LoadService.SelfWeightLoadCase]).Any())
            {
                // Runs the load case manager's add command and blocks until its first result, so
                // the new case is in the model before the next line reads it.
                _loadCaseManagerViewModel.AddLoadCaseCommand.Execute().FirstAsync().Wait();
            }
            // Uses Except with the self-weight case, so the self-weight case is never chosen as
            // the target for new loads.
            return _modelService.BeamModel.LoadCases.Except([LoadService.SelfWeightLoadCase]).First();
        }
    }

    /// <summary>
    /// Set only by the ToPropertyEx pipeline on BeamModel.Spans.
    /// </summary>
    [ObservableAsProperty]
    public IReadOnlyCollection<Span> Spans { get; }

    /// <summary>
    /// User load cases only; the self-weight case is filtered out by reference.
    /// </summary>
    [ObservableAsProperty]
    public IReadOnlyCollection<LoadCase> LoadCases { get; }

    public ReadOnlyObservableCollection<PointLoadViewModel> PointLoads => _pointLoads;

    public ReadOnlyObservableCollection<PointMomentViewModel> PointMoments => _pointMoments;

    public ReadOnlyObservableCollection<UniformLoadViewModel> UniformLoads => _uniformLoads;

    public ReadOnlyObservableCollection<TrapezoidalLoadViewModel> TrapezoidalLoads => _trapezoidalLoads;


    /// <summary>
    /// Takes the load to remove as its parameter.
    /// </summary>
    public ReactiveCommand<LoadBase, Unit> RemoveLoadCommand { get; }

    public ReactiveCommand<Unit, Unit> AddPointLoadCommand { get; }

    public ReactiveCommand<Unit, Unit> AddPointMomentCommand { get; }

    public ReactiveCommand<Unit, Unit> AddUniformLoadCommand { get; }

    public ReactiveCommand<Unit, Unit> AddTrapezoidalLoadCommand { get; }

    /// <summary>
    /// Assigned first in the constructor because the load pipelines and commands all read it.
    /// </summary>
    public LoadService LoadService { get; }
}

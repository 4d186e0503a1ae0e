/*
 * Presents one load case of the beam model for editing: it mirrors the case's combination factors,
 * duration, type and stroke colour, and turns each of its four load lists into a bound collection
 * of child view models. Edits never change the held LoadCase in place; each setter or command
 * builds a new case with UpdateWith, AddLoad, RemoveLoad or ChangeType and passes it to the load
 * service's RefreshLoadCase. Whenever the LoadCase property is assigned, the reactive pipelines
 * built in the constructor re-read the case. They also diff each load list by Id, so existing
 * child view models are kept and updated instead of rebuilt. The services come from the
 * constructor or from Splat's locator, and Dispose tears down the pipelines held in the shared
 * disposable.
 */
using BeamEC2.Core.Domain;
using BeamEC2.Core.Domain.Enums;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.Loads;
using BeamEC2.Core.Domain.LoadCombination;
using BeamEC2.Model.Service;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using BeamEC2.WPF.ViewModels.Loads;
using DynamicData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;
using Splat;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Media;

namespace BeamEC2.WPF.ViewModels
{
    public class LoadCaseViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Collects the subscriptions and property helpers that must end when this view model is
        /// disposed.
        /// </summary>
        private readonly CompositeDisposable _disposables = new();

        /// <summary>
        /// Local copies of the case's factors, duration and type, so getters answer at once and
        /// setters can store the new value before the refreshed case arrives; they are re-read
        /// whenever LoadCase changes.
        /// </summary>
        private double _psi0;
        private double _psi1;
        private double _psi2;

        private readonly LoadService _loadService;
        private readonly SpanService _spanService;
        private readonly ModelService _modelService;

        /// <summary>
        /// Filled by the DynamicData Bind calls in the constructor and exposed read-only to the
        /// view.
        /// </summary>
        private readonly ReadOnlyObservableCollection<PointLoadViewModel> _pointLoads;
        private readonly ReadOnlyObservableCollection<PointMomentViewModel> _pointMoments;
        private readonly ReadOnlyObservableCollection<UniformLoadViewModel> _uniformLoads;
        private readonly ReadOnlyObservableCollection<TrapezoidalLoadViewModel> _trapezoidalLoads;

        private LoadCaseDuration _duration;
        private LoadCaseType _type;

        /// <summary>
        /// Holds the parsed and frozen brush built from the case's stroke colour string.
        /// </summary>
        private readonly ObservableAsPropertyHelper<Brush> _strokeBrush;

        public LoadCaseViewModel(
            LoadCase loadCase,
            LoadService? loadService = null,
            SettingsService? settingsService = null,
            SpanService? spanService = null,
            ModelService? modelService = null)
            : base("")
        {
            // Defaults for a newly shown case: visible, expanded and with the inactivation column
            // shown.
            IsVisible = true;
            IsExpanderExpanded = true;
            ShowIsInactivatedColumn = true;

            LoadCase = loadCase;
            // An injected service wins; otherwise the locator is asked, and the null-forgiving
            // operator assumes the service is registered.
            _loadService = loadService ?? Locator.Current.GetService<LoadService>()!;
            _spanService = spanService ?? Locator.Current.GetService<SpanService>()!;
            _modelService = modelService ?? Locator.Current.GetService<ModelService>()!;
            SettingsService = settingsService ?? Locator.Current.GetService<SettingsService>()!;

            // SortIndex via derived property
            this.WhenAnyValue(x => x.LoadCase)
                .Select(loadCase => _modelService.WhenAnyValue(x => x.BeamModel)
                    .Select(model => model.LoadCases.IndexOf(loadCase)))
                .Switch()
                .ToPropertyEx(this, x => x.SortIndex)
                .DisposeWith(_disposables);

            // Re-publishes the model's span list on the UI thread whenever the model or its span
            // list is replaced.
            this.WhenAnyValue(x => x._modelService.BeamModel.Spans)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .ToPropertyEx(this, x => x.Spans)
                .DisposeWith(_disposables);

            // Copies the new case's values into the backing fields and raises change notices by
            // hand, because the properties' setters would instead push a new case to the load
            // service.
            this.WhenAnyValue(x => x.LoadCase)
                .Where(lc => lc != null)
                .Do(lc =>
                {
                    _psi0 = lc.Psi0;
                    _psi1 = lc.Psi1;
                    _psi2 = lc.Psi2;
                    _duration = lc.Duration;
                    _type = lc.Type;
                    this.RaisePropertyChanged(nameof(Psi0));
                    this.RaisePropertyChanged(nameof(Psi1));
                    this.RaisePropertyChanged(nameof(Psi2));
                    this.RaisePropertyChanged(nameof(Duration));
                    this.RaisePropertyChanged(nameof(Type));
                })
                .Subscribe(lc => { }, ex => Log.Error(ex.Message));

            // Parse brush
            var brushConverter = new BrushConverter();
            // The stroke colour is kept as a string; a string BrushConverter cannot parse falls
            // back to black rather than breaking the binding.
            _strokeBrush = this.WhenAnyValue(x => x.LoadCase.StrokeBrush)
                .Select(brush =>
                {
                    // ConvertFromString throws for an unrecognised colour text, which the catch
                    // turns into the black fallback.
                    try
                    {
                        return (Brush)brushConverter.ConvertFromString(brush)!;
                    }
                    catch (Exception)
                    {
                        return Brushes.Black;
                    }
                })
                .Do(brush1 => brush1.Freeze())
                .ToProperty(this, x => x.StrokeBrush, initialValue: Brushes.Black);

            // Point loads
            ObservableChangeSet.Create<(PointLoad PointLoad, LoadCase LoadCase), Guid>(
                    cache => this.WhenAnyValue(x => x.LoadCase)
                        .Select(lc => lc.PointLoads.Select(x => (PointLoad: x, LoadCase: lc)))
                        .Subscribe(x => cache.EditDiff(x, EqualityComparer<(PointLoad PointLoad, LoadCase LoadCase)>.Default)),
                    x => x.PointLoad.Id)
                .TransformWithInlineUpdate(
                    x => new PointLoadViewModel(x.PointLoad, x.LoadCase, _loadService, _spanService),
                    (vm, x) =>
                    {
                        // Runs when a load with the same Id is still present in the new case: the
                        // existing child view model is kept and given the newer load object and
                        // case instead of being replaced.
                        vm.PointLoad = x.PointLoad;
                        vm.RefreshLoadCase(x.LoadCase);
                    })
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Bind(out _pointLoads)
                .DisposeMany()
                .Subscribe(_ => { }, ex => Log.Error(ex.Message))
                .DisposeWith(_disposables);

            // Point moments
            ObservableChangeSet.Create<(PointMoment PointMoment, LoadCase LoadCase), Guid>(
                    cache => this.WhenAnyValue(x => x.LoadCase)
                        .Select(lc => lc.PointMoments.Select(x => (PointMoment: x, LoadCase: lc)))
                        .Subscribe(x => cache.EditDiff(x, EqualityComparer<(PointMoment PointMoment, LoadCase LoadCase)>.Default)),
                    x => x.PointMoment.Id)
                .TransformWithInlineUpdate(
                    x => new PointMomentViewModel(x.PointMoment, x.LoadCase, _loadService, _spanService),
                    (vm, x) =>
                    {
                        // Same inline update as for point loads: a moment whose Id survives the
                        // change keeps its view model.
                        vm.PointMoment = x.PointMoment;
                        vm.RefreshLoadCase(x.LoadCase);
                    })
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Bind(out _pointMoments)
                .DisposeMany()
                .Subscribe(_ => { }, ex => Log.Error(ex.Message))
                .DisposeWith(_disposables);

            // Uniform loads
            ObservableChangeSet.Create<(UniformLoad UniformLoad, LoadCase LoadCase), Guid>(
                    cache => this.WhenAnyValue(x => x.LoadCase)
                        .Select(lc => lc.UniformLoads.Select(x => (UniformLoad: x, LoadCase: lc)))
                        .Subscribe(x => cache.EditDiff(x, EqualityComparer<(UniformLoad UniformLoad, LoadCase LoadCase)>.Default)),
                    x => x.UniformLoad.Id)
                .TransformWithInlineUpdate(
                    x => new UniformLoadViewModel(x.UniformLoad, x.LoadCase, _loadService, _spanService),
                    (vm, x) =>
                    {
                        // A uniform load whose Id survives keeps its view model and receives the
                        // new load and case.
                        vm.UniformLoad = x.UniformLoad;
                        vm.RefreshLoadCase(x.LoadCase);
                    })
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Bind(out _uniformLoads)
                .DisposeMany()
                .Subscribe(_ => { }, ex => Log.Error(ex.Message))
                .DisposeWith(_disposables);

            // Trapezoidal loads
            ObservableChangeSet.Create<(TrapezoidalLoad TrapezoidalLoad, LoadCase LoadCase), Guid>(
                    cache => this.WhenAnyValue(x => x.LoadCase)
                        .Select(lc => lc.TrapezoidalLoads.Select(x => (TrapezoidalLoad: x, LoadCase: lc)))
                        .Subscribe(x => cache.EditDiff(x, EqualityComparer<(TrapezoidalLoad TrapezoidalLoad, LoadCase LoadCase)>.Default)),
                    x => x.TrapezoidalLoad.Id)
                .TransformWithInlineUpdate(
                    x => new TrapezoidalLoadViewModel(x.TrapezoidalLoad, x.LoadCase, _loadService, _spanService),
                    (vm, x) =>
                    {
                        // A trapezoidal load whose Id survives keeps its view model and receives
                        // the new load and case.
                        vm.TrapezoidalLoad = x.TrapezoidalLoad;
                        vm.RefreshLoadCase(x.LoadCase);
                    })
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Bind(out _trapezoidalLoads)
                .DisposeMany()
                .Subscribe(_ => { }, ex => Log.Error(ex.Message))
                .DisposeWith(_disposables);

            // Removes the given load from the case and hands the resulting case to the load
            // service.
            RemoveLoadCommand = this.CreateObservableCommand<LoadBase>(load =>
                _loadService.RefreshLoadCase(LoadCase.RemoveLoad(load)), "RemoveLoadCommand");

            // Adds a point load at midspan: the first span at 50 kN, or, when the case's last
            // point load lies on a span, the span after it with the same amplitude. A span from
            // 5000 to 10000 mm gives a position of 5000 + 5000 / 2 = 7500 mm.
            AddPointLoadCommand = CreateObservableCommand(() =>
            {
                try
                {
                    // Guarantees at least one span, so First on the span list cannot fail on an
                    // empty model.
                    AddSpanIfNone();
                    var span = _modelService.BeamModel.Spans.First();
                    var amplitude = 50.Kilonewtons();
                    var se = LoadCase.PointLoads.LastOrDefault();
                    // Finds the span holding the most recently added point load, if any, so
                    // repeated clicks step along the beam.
                    var span2 = _spanService.GetSpan(se);
                    if (span2 is not null)
                    {
                        span = _spanService.GetNextSpanOrFirst(span2);
                        amplitude = se.Amplitude;
                    }
                    var retval = new PointLoad(
                        amplitude,
                        span.X0 + span.Length / 2,
                        LoadCoordinates.GlobalAbsolute);
                    _loadService.RefreshLoadCase(LoadCase.AddLoad(retval));
                }
                catch (Exception ex)
                {
                    // Any failure in building or adding the load is shown to the user and logged,
                    // not thrown out of the command.
                    CommonInteractions.HandleErrorAsync(ex);
                    Log.Error(ex.Message);
                }
            }, "AddPointLoadCommand");

            // Adds a point moment by the same rule as point loads: midspan of the first span at 50
            // kNm, or of the next span after the last moment, reusing its amplitude.
            AddPointMomentCommand = CreateObservableCommand(() =>
            {
                try
                {
                    AddSpanIfNone();
                    var span = _modelService.BeamModel.Spans.First();
                    var amplitude = 50.KilonewtonMeters();
                    var se = LoadCase.PointMoments.LastOrDefault();
                    var span2 = _spanService.GetSpan(se);
                    if (span2 is not null)
                    {
                        span = _spanService.GetNextSpanOrFirst(span2);
                        amplitude = se.Amplitude;
                    }
                    var retval = new PointMoment(
                        amplitude,
                        span.X0 + span.Length / 2,
                        LoadCoordinates.GlobalAbsolute);
                    _loadService.RefreshLoadCase(LoadCase.AddLoad(retval));
                }
                catch (Exception ex)
                {
                    CommonInteractions.HandleErrorAsync(ex);
                    Log.Error(ex.Message);
                }
            }, "AddPointMomentCommand");

            // Adds a uniform load over a whole span in local coordinates: 30 kN/m on the first
            // span, or the last uniform load's amplitude on the span after it.
            AddUniformLoadCommand = CreateObservableCommand(() =>
            {
                try
                {
                    AddSpanIfNone();
                    var amplitude = 30.KilonewtonsPerMeter();
                    var span = _modelService.BeamModel.Spans.First();
                    var se = LoadCase.UniformLoads.LastOrDefault();
                    var span2 = _spanService.GetSpan(se);
                    if (span2 is not null)
                    {
                        span = _spanService.GetNextSpanOrFirst(span2);
                        amplitude = se.Amplitude;
                    }
                    // The load runs from the span's start X0 to its end X1, so it covers the full
                    // span length.
                    var retval = new UniformLoad(
                        amplitude,
                        span.X0,
                        span.X1,
                        LoadCoordinates.LocalAbsolute);
                    _loadService.RefreshLoadCase(LoadCase.AddLoad(retval));
                }
                catch (Exception ex)
                {
                    CommonInteractions.HandleErrorAsync(ex);
                    Log.Error(ex.Message);
                }
            }, "AddUniformLoadCommand");

            // Adds a trapezoidal load over a whole span: 50 kN/m at the start and 20 kN/m at the
            // end on the first span, or both end values of the last trapezoidal load on the span
            // after it.
            AddTrapezoidalLoadCommand = CreateObservableCommand(() =>
            {
                try
                {
                    AddSpanIfNone();
                    var span = _modelService.BeamModel.Spans.First();
                    var q0 = 50.KilonewtonsPerMeter();
                    var q1 = 20.KilonewtonsPerMeter();
                    var se = LoadCase.TrapezoidalLoads.LastOrDefault();
                    var span2 = _spanService.GetSpan(se);
                    if (span2 is not null)
                    {
                        span = _spanService.GetNextSpanOrFirst(span2);
                        // Both end amplitudes are copied, so the new load keeps the previous
                        // load's slope.
                        q0 = se.AmplitudeQ0;
                        q1 = se.AmplitudeQ1;
                    }
                    var retval = new TrapezoidalLoad(
                        q0,
                        q1,
                        span.X0,
                        span.X1,
                        LoadCoordinates.LocalAbsolute);
                    _loadService.RefreshLoadCase(LoadCase.AddLoad(retval));
                }
                catch (Exception ex)
                {
                    CommonInteractions.HandleErrorAsync(ex);
                    Log.Error(ex.Message);
                }
            }, "AddTrapezoidalLoadCommand");

            // Moves this case one place earlier by swapping it with its predecessor in a copy of
            // the model's list, then refreshing the model with the new order.
            MoveUpLoadCaseCommand = CreateObservableCommand(() =>
            {
                var loadCases = _modelService.BeamModel.LoadCases.ToList();
                var currentIndex = loadCases.IndexOf(LoadCase);
                // The hidden self-weight case keeps first place; any other case may move above its
                // predecessor.
                if (currentIndex > 0 && loadCases[currentIndex - 1].Id != LoadService.SelfWeightLoadCase.Id)
                {
                    // With the list [self-weight, A, B], moving up B at index 2 gives
                    // [self-weight, B, A]; A at index 1 cannot move, since its predecessor is the
                    // self-weight case.
                    loadCases[currentIndex] = loadCases[currentIndex - 1];
                    loadCases[currentIndex - 1] = LoadCase;
                    _modelService.RefreshModel(loadCases: loadCases);
                }
            }, "MoveUpLoadCaseCommand");

            // Moves this case one place later by swapping it with its successor; the last case
            // stays where it is.
            MoveDownLoadCaseCommand = CreateObservableCommand(() =>
            {
                var loadCases = _modelService.BeamModel.LoadCases.ToList();
                var currentIndex = loadCases.IndexOf(LoadCase);
                if (currentIndex < loadCases.Count - 1)
                {
                    loadCases[currentIndex] = loadCases[currentIndex + 1];
                    loadCases[currentIndex + 1] = LoadCase;
                    _modelService.RefreshModel(loadCases: loadCases);
                }
            }, "MoveDownLoadCaseCommand");

            // Shows the move-up button under the same rule the command checks, re-evaluated when
            // the model's list or this case changes.
            this.WhenAnyValue(
                    x => x._modelService.BeamModel.LoadCases,
                    x => x.LoadCase,
                    (loadCases, loadCase) => loadCases.IndexOf(loadCase) is var index && index > 0
                        && loadCases.ElementAt(index - 1).Id != LoadService.SelfWeightLoadCase.Id)
                .ToPropertyEx(this, x => x.IsMoveUpCommandVisible)
                .DisposeWith(_disposables);

            // Shows the move-down button unless this case is the last in the model's list.
            this.WhenAnyValue(
                    x => x._modelService.BeamModel.LoadCases,
                    x => x.LoadCase,
                    (loadCases, loadCase) => loadCases.IndexOf(loadCase) < loadCases.Count - 1)
                .ToPropertyEx(this, x => x.IsMoveDownCommandVisible)
                .DisposeWith(_disposables);

            // True when at least one load in the case is not inactivated; a case with no loads
            // gives false.
            this.WhenAnyValue(x => x.LoadCase.Loads)
                .Select(x => x.Any(load => !load.IsInactivated))
                .ToPropertyEx(this, x => x.ContainsActiveLoads);
        }

        /// <summary>
        /// Index of this case in the model's load case list; IndexOf yields -1 when the case is not
        /// in the list.
        /// </summary>
        [ObservableAsProperty] public IReadOnlyCollection<Span> Spans { get; }
        [ObservableAsProperty] public int SortIndex { get; }
        [ObservableAsProperty] public bool IsMoveUpCommandVisible { get; }
        [ObservableAsProperty] public bool IsMoveDownCommandVisible { get; }
        [ObservableAsProperty] public bool ContainsActiveLoads { get; }

        public ReadOnlyObservableCollection<PointLoadViewModel> PointLoads => _pointLoads;
        public ReadOnlyObservableCollection<PointMomentViewModel> PointMoments => _pointMoments;
        public ReadOnlyObservableCollection<UniformLoadViewModel> UniformLoads => _uniformLoads;
        public ReadOnlyObservableCollection<TrapezoidalLoadViewModel> TrapezoidalLoads => _trapezoidalLoads;
        /// <summary>
        /// The null check covers reads made before the brush helper is assigned in the constructor.
        /// </summary>
        public Brush StrokeBrush => _strokeBrush?.Value ?? Brushes.Black;
        public string Name => LoadCase.Name;

        public SettingsService SettingsService { get; }

        [Reactive]
        public LoadCase LoadCase { get; set; }

        [Reactive]
        public bool IsVisible { get; set; }

        [Reactive]
        public bool IsExpanderExpanded { get; set; }

        [Reactive]
        public bool IsSettingsVisible { get; set; }

        [Reactive]
        public bool ShowIsInactivatedColumn { get; set; }

        /// <summary>
        /// Setting a factor stores it locally, then pushes a copy of the case with only that factor
        /// changed to the load service.
        /// </summary>
        public double Psi0
        {
            get => _psi0;
            set
            {
                _psi0 = value;
                _loadService.RefreshLoadCase(LoadCase.UpdateWith(psi0: value));
            }
        }

        public double Psi1
        {
            get => _psi1;
            set
            {
                _psi1 = value;
                _loadService.RefreshLoadCase(LoadCase.UpdateWith(psi1: value));
            }
        }

        public double Psi2
        {
            get => _psi2;
            set
            {
                _psi2 = value;
                _loadService.RefreshLoadCase(LoadCase.UpdateWith(psi2: value));
            }
        }

        /// <summary>
        /// Setting the duration also sets the case's instant flag, which is true only for a
        /// permanent duration.
        /// </summary>
        public LoadCaseDuration Duration
        {
            get => _duration;
            set
            {
                _duration = value;
                _loadService.RefreshLoadCase(LoadCase.UpdateWith(
                    duration: value,
                    isInstant: value == LoadCaseDuration.Permanent));
            }
        }

        /// <summary>
        /// The new case comes from the combination service's ChangeType rather than UpdateWith, so
        /// the type change goes through that service.
        /// </summary>
        public LoadCaseType Type
        {
            get => _type;
            set
            {
                _type = value;
                _loadService.RefreshLoadCase(
                    AutoLoadCombineService.ChangeType(LoadCase, value));
            }
        }

        public ReactiveCommand<LoadBase, System.Reactive.Unit> RemoveLoadCommand { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> AddPointLoadCommand { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> AddPointMomentCommand { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> AddUniformLoadCommand { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> AddTrapezoidalLoadCommand { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> MoveUpLoadCaseCommand { get; }
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> MoveDownLoadCaseCommand { get; }

        /// <summary>
        /// Ends the pipelines collected in the disposable; DisposeMany in those pipelines also
        /// disposes the child load view models they created.
        /// </summary>
        public void Dispose()
        {
            _disposables.Dispose();
        }

        /// <summary>
        /// Adds a default 5000 mm span when the model has none, so the add-load commands always
        /// have a span to place a load on.
        /// </summary>
        private void AddSpanIfNone()
        {
            if (_modelService.BeamModel.Spans.Any())
                return;
            _spanService.AddSpan(5000.Millimeters());
        }
    }
}

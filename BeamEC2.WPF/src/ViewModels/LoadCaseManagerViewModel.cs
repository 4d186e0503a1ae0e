/*
 * Manages the load cases of the current beam model in the UI: it builds one view model per load
 * case, keeps a sorted bound list, and adds, removes and duplicates cases through the load
 * service. Data flows from the model's LoadCases into a keyed cache that other view models also
 * read. Commands change the model through the service, and the cache refreshes from the model.
 * Stroke colours come from a small shared pool of four brushes. The pool is rebuilt on each
 * project load and refilled on removal, and random colours are used once it is empty.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using BeamEC2.Core.Domain.Enums;
using BeamEC2.Core.Domain.LoadCombination;
using DynamicData;
using MicroMvvm;
using ReactiveUI;
using Serilog;
using Splat;
using System.Reactive.Linq;
using ZalroNo.Desktop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Converters;
using System.Windows;
using BeamEC2.Model.Serialization;
using BeamEC2.Model.Service;
using System.Collections.Generic;

namespace BeamEC2.WPF.ViewModels;

public class LoadCaseManagerViewModel
    : ViewModelBase
{
    private static readonly Random _rnd = new();
    /// <summary>
    /// Fixed palette, stored as brush strings so they can be compared with a load case's
    /// StrokeBrush.
    /// </summary>
    private static readonly string[] _brushes = [Brushes.Orange.ToString(), Brushes.Purple.ToString(), Brushes.Green.ToString(), Brushes.Blue.ToString()];

    private readonly ReadOnlyObservableCollection<LoadCaseViewModel> _loadCaseViewModels;

    private readonly ProjectManager _projectManager;

    /// <summary>
    /// A Stack built from an array pushes in array order, so Blue is popped first and Orange last.
    /// </summary>
    private readonly Stack<string> _availableBrushes = new (_brushes);

    /// <summary>
    /// Presets for the first added load cases. Live Load is popped first, then Snow Load, then Wind
    /// Load.
    /// </summary>
    private readonly Stack<(LoadCaseType Type, string Name)> _loadCaseTypes = new([(LoadCaseType.Windload, "Wind Load"), (LoadCaseType.Snowload_under2, "Snow Load"), (LoadCaseType.Liveload_A, "Live Load")]);
    private readonly SettingsService _settingsService;
    private readonly SpanService _spanService;
    private readonly ModelService _modelService;

    public LoadCaseManagerViewModel(
        LoadService loadService,
        ProjectLoadedBus projectManager,
        SettingsService settingsService,
        SpanService spanService,
        ModelService modelService)
        : base("Load Cases")
    {
        LoadService = loadService ?? throw new ArgumentNullException(nameof(loadService));
        _settingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
        _spanService = spanService ?? throw new ArgumentNullException(nameof(spanService));
        _modelService = modelService ?? throw new ArgumentNullException(nameof(modelService));

        // After a project loads, the pool holds only the palette colours that no loaded case uses.
        // For example, if Blue is in use, Green is handed out next.
        projectManager.ProjectLoaded
            .Do(proj =>
            {
                _availableBrushes.Clear();

                foreach (var brush in _brushes)
                {
                    if (proj.LoadCases.All(lc => lc.StrokeBrush != brush))
                        _availableBrushes.Push(brush);
                }
            })
            .Subscribe(_ => {}, ex => Log.Error(ex.Message));

        // The cache diffs the model's LoadCases by Id using default equality. An updated case
        // keeps its view model and only swaps LoadCase, and removed view models are disposed.
        this.LoadCaseViewModelsCache = ObservableChangeSet.Create<LoadCase, Guid>(
                cache => _modelService.WhenAnyValue(x => x.BeamModel.LoadCases)
                    .Subscribe(x => cache.EditDiff(x, EqualityComparer<LoadCase>.Default)),
                x => x.Id)
            .TransformWithInlineUpdate(
                x => new LoadCaseViewModel(x, LoadService, _settingsService, _spanService, _modelService),
                (vm, x) => vm.LoadCase = x)
            .DisposeMany()
            .AsObservableCache();

        // The self-weight case is matched by reference and kept out of the editable list.
        this.LoadCaseViewModelsCache.Connect()
            .Filter(x => !ReferenceEquals(x.LoadCase, Model.Service.LoadService.SelfWeightLoadCase))
            .AutoRefresh(x => x.SortIndex)
            .SortBy(x => x.SortIndex)
            .TreatMovesAsRemoveAdd()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Bind(out _loadCaseViewModels, 25)
            .Subscribe(
                _ => { },
                ex => Log.Error(ex.Message));

        AddLoadCaseCommand = CreateObservableCommand(
            () =>
            {
                // Picks the lowest unused number. With "LoadCase 1" and "LoadCase 2" present, the
                // loop yields "LoadCase 3".
                string name;
                var number = 1;
                do
                {
                    name = $"LoadCase {number++}";
                } while (LoadCaseViewModels.Any(lcVM => lcVM.Name == name));

                // The first three adds use the preset type and preset name. After that, each add
                // is Liveload_A with the generated name.
                var (type, lcName) = _loadCaseTypes.Any() ?
                    _loadCaseTypes.Pop() :
                    (LoadCaseType.Liveload_A, name);
                var (g, y0, z) = AutoLoadCombineService.GetPsiFactors(type);
                var lc = new LoadCase(lcName, LoadCaseDuration.VariableFree, type, GetNextBrush(), null, null, true, false, true, g, y0, z);
                LoadService.AddLoadCase(lc);
            },
            nameof(AddLoadCaseCommand));

        RemoveLoadCaseCommand = this.CreateObservableCommand<LoadCaseViewModel>(
            lcVM =>
            {
                // The brush goes back to the pool only if it is one of the palette colours and not
                // already there, so random colours are dropped.
                LoadService.RemoveLoadCase(lcVM.LoadCase);
                var brush = lcVM.LoadCase.StrokeBrush;

                if (_brushes.Contains(brush) && !_availableBrushes.Contains(brush))
                {
                    _availableBrushes.Push(brush);
                }
            },
            nameof(RemoveLoadCaseCommand));

        DuplicateLoadCaseCommand = this.CreateObservableCommand<LoadCaseViewModel>(
            lcVM =>
            {
                // The copy is named from the visible count. With three listed cases it becomes
                // "LoadCase 4", and it gets the next brush like a new case.
                var lc = lcVM.LoadCase.Duplicate($"LoadCase {LoadCaseViewModels.Count + 1}", GetNextBrush());
                LoadService.AddLoadCase(lc);
            },
            nameof(DuplicateLoadCaseCommand));
    }

    public LoadService LoadService { get; }

    public ReactiveCommand<Unit, Unit> AddLoadCaseCommand { get; }

    public ReactiveCommand<LoadCaseViewModel, Unit> RemoveLoadCaseCommand { get; }

    public ReactiveCommand<LoadCaseViewModel, Unit> DuplicateLoadCaseCommand { get; }

    public ReadOnlyObservableCollection<LoadCaseViewModel> LoadCaseViewModels => _loadCaseViewModels;

    public IObservableCache<LoadCaseViewModel, Guid> LoadCaseViewModelsCache { get; }

    /// <summary>
    /// Once the palette is used up, it returns a random 24-bit colour as "#RRGGBB". Next(0x1000000)
    /// gives 0 to 16777215, and X6 pads the value to six hex digits.
    /// </summary>
    private string GetNextBrush()
    {
        if (!_availableBrushes.Any())
        {
            return $"#{_rnd.Next(0x1000000):X6}";
        }
        else
        {
            return _availableBrushes.Pop();
        }
    }
}

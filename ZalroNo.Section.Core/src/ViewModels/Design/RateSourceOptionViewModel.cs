using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.Design;

/// <summary>One choice of a material's rate source — one radio. A <c>Published</c> option ties the
/// material's rate to a table row's figure, so <see cref="Figure"/> shows that published number
/// beside the label. An <c>Own</c> option instead carries its own figure, which the user types
/// into this radio: <see cref="OwnFigure"/> reads and writes it.
/// </summary>
public sealed partial class RateSourceOptionViewModel : ReactiveObject, IDisposable
{
    /// <summary>Commits this option as the material's selection.</summary>
    private readonly Action _pick;

    /// <summary>Reads / writes the own option's own figure. Both <see langword="null"/> for a
    /// published option.</summary>
    private readonly Func<double?>? _readOwn;
    /// <summary>
    /// IsOwn tests this field alone, so every own option must be given a writer.
    /// </summary>
    private readonly Action<double?>? _writeOwn;

    /// <summary>
    /// Kept here rather than read through _readOwn each time, so the box holds whatever was last
    /// shown or typed.
    /// </summary>
    private double? _ownFigure;

    private readonly CompositeDisposable _subscriptions = new();

    [ObservableAsProperty]
    private bool _isChecked;

    [ObservableAsProperty]
    private string? _figure;

    private readonly ObservableAsPropertyHelper<bool> _isCheckedHelper;

    private readonly ObservableAsPropertyHelper<string?> _figureHelper;

    /// <param name="label">The option's own text — its source's provenance.</param>
    /// <param name="isChecked">True while this option is the selection. It drives the radio and its
    /// field's editability.</param>
    /// <param name="figure">The number the label names beside itself — the published row's figure, or
    /// blank when there is none.</param>
    /// <param name="pick">Selects this option — the view calls it when its radio is checked.</param>
    private RateSourceOptionViewModel(
        string label,
        IObservable<bool> isChecked,
        IObservable<string?> figure,
        Action pick,
        IObservable<Unit>? ownChanged,
        Func<double?>? readOwn,
        Action<double?>? writeOwn,
        string? fieldLabel)
    {
        Label = label;
        FieldLabel = fieldLabel;
        _pick = pick;
        _readOwn = readOwn;
        _writeOwn = writeOwn;

        // DistinctUntilChanged keeps a repeated value from raising another property-change
        // notification.
        _isCheckedHelper = isChecked.DistinctUntilChanged().ToProperty(this, x => x.IsChecked);
        _ = _isCheckedHelper.DisposeWith(_subscriptions);

        _figureHelper = figure.DistinctUntilChanged().ToProperty(this, x => x.Figure);
        _ = _figureHelper.DisposeWith(_subscriptions);

        // An own radio follows the area's own figure: the area keeps the committed figure even
        // while published rows hold the selection, so the radio never loses it.
        if (ownChanged is not null && readOwn is not null)
        {
            // Seeded before subscribing, so the box shows the current figure even if ownChanged
            // never emits.
            _ownFigure = readOwn();
            // ShowOwn is used rather than the setter, so a replayed figure is not written back to
            // the area.
            _ = ownChanged.Subscribe(_ => ShowOwn(readOwn())).DisposeWith(_subscriptions);
        }
    }

    /// <summary>A published option — its label and figure both come from a table row.</summary>
    public static RateSourceOptionViewModel Published(
        string label,
        IObservable<bool> isChecked,
        IObservable<string?> figure,
        Action pick) =>
        new(label, isChecked, figure, pick, null, null, null, null);

    /// <summary>An own option — picking it selects it like any radio, and its own figure is typed
    /// into the radio rather than shown beside the label: <see cref="OwnFigure"/> reads and writes
    /// it.</summary>
    public static RateSourceOptionViewModel Own(
        string label,
        string fieldLabel,
        IObservable<bool> isChecked,
        Action pick,
        IObservable<Unit> ownChanged,
        Func<double?> readOwn,
        Action<double?> writeOwn) =>
        new(label, isChecked, Observable.Return<string?>(null), pick, ownChanged, readOwn, writeOwn, fieldLabel);

    public string Label { get; }

    /// <summary>The caption of this option's own figure box. <see langword="null"/> when this option
    /// has no own figure.</summary>
    public string? FieldLabel { get; }

    /// <summary>True when this option carries the material's own figure.</summary>
    public bool IsOwn => _writeOwn is not null;

    /// <summary>This option's own figure, committed live as the user types. A no-op for a
    /// published option.</summary>
    public double? OwnFigure
    {
        get => _ownFigure;
        set
        {
            // Only an equal value on a checked radio is dropped. An unchecked radio still writes,
            // equal or not.
            if (_ownFigure == value && IsChecked)
            {
                return; // an unchecked radio may hold the figure the area is replaying to it
            }

            _ = this.RaiseAndSetIfChanged(ref _ownFigure, value);
            // This is null for a published option, so only an own option ever reaches the area.
            _writeOwn?.Invoke(value);
        }
    }

    /// <summary>Selects this option — checking its radio runs this one time. Unchecking another
    /// option in the same group is the framework's mutual exclusion, not this command.</summary>
    [ReactiveCommand]
    private void Pick() => _pick();

    /// <summary>Shows the area's own figure without replaying it to the area.</summary>
    private void ShowOwn(double? figure)
    {
        if (_ownFigure == figure)
        {
            return;
        }

        // The name is passed explicitly. Otherwise the caller-member default would raise ShowOwn
        // instead of OwnFigure.
        _ = this.RaiseAndSetIfChanged(ref _ownFigure, figure, nameof(OwnFigure));
    }

    /// <summary>
    /// Ends the two property helpers and the ownChanged subscription. The observables passed in are
    /// not disposed here.
    /// </summary>
    public void Dispose() => _subscriptions.Dispose();
}

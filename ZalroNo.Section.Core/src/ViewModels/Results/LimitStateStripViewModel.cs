using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using ZalroNo.Section.DesignCodes.Checks;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.Results;

/// <summary>
/// The limit-state strip's owner (App_Result: the verdict enters "by one route only:
/// the strip's verdict word"). <see cref="Strip"/> follows the strips the host
/// supplies; invoking <see cref="ShowCommand"/> calls whichever action the host gave
/// it for the cell.
/// </summary>
public sealed partial class LimitStateStripViewModel : ReactiveObject, IDisposable
{
    /// <summary>The tab behind a cell whose reading belongs to one check.</summary>
    private readonly Action<DesignCheckRowViewModel> _open;

    /// <summary>
    /// Where an unmeasured state's reason is: the state's own tab. The owning
    /// results view decides what it opens for the category.
    /// </summary>
    private readonly Action<DesignCheckCategory> _show;

    /// <summary>
    /// True while a run is in flight. Distinct from "Nothing has been checked"
    /// (<see cref="LimitStateStrip.Empty"/>), the cold-start state.
    /// </summary>
    [ObservableAsProperty]
    private bool _isInFlight;

    private readonly ObservableAsPropertyHelper<LimitStateStrip> _stripHelper;
    private readonly ObservableAsPropertyHelper<bool> _isInFlightHelper;

    [ObservableAsProperty]
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "ReactiveUI source generator requires underscore prefix for ObservableAsProperty.")]
    private LimitStateStrip _strip = LimitStateStrip.Empty;

    public LimitStateStripViewModel(
        IObservable<LimitStateStrip> strips,
        IObservable<bool> inFlight,
        Action<DesignCheckRowViewModel> open,
        Action<DesignCheckCategory> show)
    {
        _open = open;
        _show = show;
        // With an initial value of Empty, Strip is never null, even before the host emits
        // anything.
        _stripHelper = strips.ToProperty(this, x => x.Strip, initialValue: LimitStateStrip.Empty);
        _isInFlightHelper = inFlight.ToProperty(this, x => x.IsInFlight, initialValue: false);
    }

    [ReactiveCommand]
    private void Show(LimitStateCell cell)
    {
        // A cell backed by one check opens that check. Unmeasured cells have no Governing and fall
        // through to their category.
        if (cell.Governing is { } governing)
        {
            _open(governing);
            return;
        }

        // A limit state's reason is about that state; the reasons are the state's own,
        // never a breadcrumb home.
        _show(cell.Category);
    }

    public void Dispose()
    {
        // Disposing the helpers ends the subscriptions to the host's strip and in-flight streams.
        _stripHelper.Dispose();
        _isInFlightHelper.Dispose();
    }
}

/*
 * Holds the coordinate currently being inspected as a reactive property, optionally clearing it on
 * the main thread after a delay.
 */
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using BeamEC2.Utilities;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace BeamEC2.WPF.Services;

public class DesignCheckInspectionService : ReactiveObject
{
    [Reactive]
    public XKey? InspectedCoordinate { get; set ; }

    private IDisposable? _autoHideTimer;

    public void SetInspectedCoordinate(XKey? coordinate, TimeSpan? autoHideDuration = null)
    {
        // Cancels any earlier timer so it cannot clear this newer coordinate; a null coordinate or
        // no duration leaves no timer running.
        _autoHideTimer?.Dispose();
        _autoHideTimer = null;

        InspectedCoordinate = coordinate;

        if (coordinate is { } && autoHideDuration is { })
        {
            _autoHideTimer = Observable.Timer(autoHideDuration.Value)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    ClearInspection();
                    _autoHideTimer = null;
                });
        }
    }

    public void ClearInspection()
    {
        _autoHideTimer?.Dispose();
        _autoHideTimer = null;

        InspectedCoordinate = null;
    }
}

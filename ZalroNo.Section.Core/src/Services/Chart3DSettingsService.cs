/*
 * Holds the warning and failure utilization thresholds, clamping them at construction and on every
 * set. Changed emits only when the clamped pair differs from the stored one.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Reactive chart3d thresholds. Defaults are 0.85 / 1.0; the warning threshold is clamped
/// to [0, 2] and the failure threshold to [0, 3].
/// </summary>
public sealed class Chart3DSettingsService : IChart3DSettingsService
{
    private readonly Subject<Unit> _changed = new();

    private double _warning;
    private double _failure;

    /// <summary>
    /// Construction clamps its arguments but never emits, because nothing can have subscribed yet.
    /// </summary>
    public Chart3DSettingsService(double initialWarning = UtilizationBands.DefaultWarning, double initialFailure = UtilizationBands.DefaultFailure)
    {
        _warning = Clamp(initialWarning, 0.0, 2.0);
        _failure = Clamp(initialFailure, 0.0, 3.0);
    }

    public double WarningThreshold => _warning;
    public double FailureThreshold => _failure;

    public IObservable<Unit> Changed => _changed.AsObservable();

    public void SetThresholds(double warning, double failure)
    {
        var w = Clamp(warning, 0.0, 2.0);
        var f = Clamp(failure, 0.0, 3.0);
        // The comparison runs on clamped values. If warning is already 2.0, setting it to 5.0
        // clamps back to 2.0 and emits nothing.
        if (_warning == w && _failure == f) return;
        _warning = w;
        _failure = f;
        _changed.OnNext(Unit.Default);
    }

    /// <summary>
    /// NaN fails both comparisons, so it passes through unclamped.
    /// </summary>
    private static double Clamp(double value, double min, double max) =>
        value < min ? min : (value > max ? max : value);
}

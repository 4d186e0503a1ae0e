using System;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Engineer-set utilisation thresholds for the 2D/3D charts, shared across every open chart and
/// kept per machine rather than in project state. A value below the warning threshold reads
/// green, between warning and failure reads amber, at or above failure reads red.
/// </summary>
public interface IChart3DSettingsService {
    /// <summary>
    /// For example, with warning 0.9 and failure 1.0, 0.85 reads green, 0.95 amber and 1.0 red.
    /// </summary>
    double WarningThreshold { get; }
    double FailureThreshold { get; }

    /// <summary>Fires once per applied save after the file was written.</summary>
    IObservable<System.Reactive.Unit> Changed { get; }

    /// <summary>
    /// Both thresholds change in one call, so a single save covers the pair.
    /// </summary>
    void SetThresholds(double warning, double failure);
}

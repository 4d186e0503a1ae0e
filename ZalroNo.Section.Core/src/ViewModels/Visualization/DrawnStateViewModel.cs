using System;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ReactiveUI;

namespace ZalroNo.Section.Core.ViewModels.Visualization;

/// <summary>
/// ViewModel that owns the overlay fields rendered on top of the canvas
/// (captions, axis symbols, capacity labels).
/// </summary>
public sealed class DrawnStateViewModel : ReactiveObject
{
    /// <summary>
    /// Stage starts null and never returns to null once set, because ApplyDrawnState takes a
    /// non-nullable stage and nothing else assigns it.
    /// </summary>
    private AnalysisStage? _stage;
    private Interaction3DPoint? _capacity;

    /// <summary>
    /// Currently resolved analysis stage. <c>null</c> means "no snapped point yet".
    /// </summary>
    public AnalysisStage? Stage => _stage;

    /// <summary>
    /// Cached (N, Mx, My) tuple captured at the same commit moment as <see cref="Stage"/>.
    /// </summary>
    public Interaction3DPoint? Capacity => _capacity;

    /// <summary>
    /// Subscripted label for the neutral-axis symbol. Empty string when
    /// <see cref="Stage"/> is null.
    /// </summary>
    public string NeutralAxisSymbolSubscript
    {
        get
        {
            if (_stage is { } s)
                return CompressionZoneCopy.Subscript(s);
            return string.Empty;
        }
    }

    /// <summary>
    /// Caption line for failure-state snaps. Empty string when the stage is
    /// unresolved or not a failure state.
    /// </summary>
    public string StrainForceUltimateCaption
    {
        get
        {
            if (_stage is not { } s || !CompressionZoneCopy.IsFailureState(s))
                return string.Empty;
            return "Strains and forces shown at ultimate capacity.";
        }
    }

    /// <summary>True when there is a cached capacity tuple to format.</summary>
    public bool ShowCapacityForces => _capacity is not null;

    /// <summary>Formatted N value (e.g. "847.2") for the capacity caption.</summary>
    public string CapacityNRdFormatted => _capacity is not null
        ? $"{Denormalize(_capacity.N_kN):F1}"
        : string.Empty;

    /// <summary>Formatted Mx value (e.g. "142.5") for the capacity caption.</summary>
    public string CapacityMRdxFormatted => _capacity is not null
        ? $"{Denormalize(_capacity.Mx_kNm):F1}"
        : string.Empty;

    /// <summary>Formatted My value (e.g. "63.1") for the capacity caption.</summary>
    public string CapacityMRdyFormatted => _capacity is not null
        ? $"{Denormalize(_capacity.My_kNm):F1}"
        : string.Empty;

    /// <summary>
    /// Pushes a fresh (stage, capacity) tuple. Notifications are raised only for
    /// values that changed.
    /// </summary>
    public void ApplyDrawnState(AnalysisStage stage, Interaction3DPoint capacity)
    {
        if (_stage != stage)
        {
            // The neutral-axis subscript and failure caption are computed from _stage, so they are
            // notified together with Stage. A new stage-derived property needs its own raise here.
            _stage = stage;
            this.RaisePropertyChanged(nameof(Stage));
            this.RaisePropertyChanged(nameof(NeutralAxisSymbolSubscript));
            this.RaisePropertyChanged(nameof(StrainForceUltimateCaption));
        }

        // This runs even when the stage is unchanged, so a new capacity at the same stage still
        // updates the labels. Stage notifications always fire before capacity ones.
        ApplyCapacityForces(capacity);
    }

    /// <summary>
    /// Updates only the capacity tuple. No-op when <paramref name="capacity"/>
    /// matches the cached value.
    /// </summary>
    public void ApplyCapacityForces(Interaction3DPoint capacity)
    {
        if (_capacity == capacity)
            return;

        _capacity = capacity;
        // Every capacity-derived property is raised here. The formatted values are computed on
        // read, so a missing raise would leave a stale label.
        this.RaisePropertyChanged(nameof(Capacity));
        this.RaisePropertyChanged(nameof(ShowCapacityForces));
        // Formatted values pass through Denormalize and use the current culture, so -0.03 shows as
        // "0.0" rather than "-0.0".
        this.RaisePropertyChanged(nameof(CapacityNRdFormatted));
        this.RaisePropertyChanged(nameof(CapacityMRdxFormatted));
        this.RaisePropertyChanged(nameof(CapacityMRdyFormatted));
    }

    // Magnitudes below 0.05 are shown as zero.
    private static double Denormalize(double value) =>
        Math.Abs(value) < 0.05 ? 0 : value;
}

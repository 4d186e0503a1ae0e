/*
 * Edits one point load inside a load case and keeps four views of its position in step: absolute
 * and relative, each measured globally along the beam or locally within a span. Whenever PointLoad
 * is replaced, the reactive pipeline copies its values into the backing fields and raises change
 * notifications for each bound property. Setters recompute the dependent positions, run validation
 * and, if valid, pass the load case returned by ReplaceLoad (holding the load from UpdateWith) to
 * LoadService.RefreshLoadCase. The containing load case itself changes only through the
 * constructor or RefreshLoadCase.
 */
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.LoadCombination;
using BeamEC2.Core.Domain.Loads;
using BeamEC2.Model.Service;
using BeamEC2.Utilities;
using FluentValidation;
using MathNet.Numerics;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;
using System;
using System.Linq;
using System.Reactive.Linq;
using UnitsNet;

namespace BeamEC2.WPF.ViewModels.Loads;

public class PointLoadViewModel : ValidatableViewModelBase, ILoadViewModel
{
    private readonly LoadService _loadService;
    private readonly SpanService _spanService;
    /// <summary>
    /// Written only by the constructor and RefreshLoadCase, so the LoadCase setter below never
    /// changes it directly.
    /// </summary>
    private LoadCase _loadCase;
    private Force _amplitude;
    /// <summary>
    /// Null when no span is found; local positions then use a zero origin.
    /// </summary>
    private Span? _span;
    private Length _xLocal;
    private Length _xGlobal;
    private double _xLocalRelative;
    private double _xGlobalRelative;
    private LoadCoordinates _loadCoordinates;
    private bool _isInactivated;

    [Reactive]
    public PointLoad PointLoad { get; set; }

    public PointLoadViewModel(PointLoad pointLoad, LoadCase loadCase, LoadService loadService, SpanService spanService) : base(new PointLoadValidator(), "")
    {
        PointLoad = pointLoad;
        _loadCase = loadCase;
        _loadService = loadService;
        _spanService = spanService;

        // Fields are assigned directly rather than through the setters, so loading a new PointLoad
        // does not push edits back to LoadService.
        this.WhenAnyValue(x => x.PointLoad)
            .Where(load => load != null)
            .Do(load => {
                _amplitude = load.Amplitude;
                _span = _spanService.GetSpan(load);
                _xGlobal = load.X_Global;
                // Rounded to four decimals, e.g. 3 m on a 7 m beam gives 0.4286.
                _xGlobalRelative = Math.Round(_xGlobal / _spanService.BeamLength, 4);
                _xLocal = _xGlobal - (_span?.X0 ?? Length.Zero);
                // Without a span this path gives 0, while the position setters fall back to 0.5.
                _xLocalRelative = _span is not null ? Math.Round(_xLocal / _span.Length, 4) : 0;
                _loadCoordinates = load.LoadCoordinates;
                _isInactivated = load.IsInactivated;

                this.RaisePropertyChanged(nameof(Amplitude));
                this.RaisePropertyChanged(nameof(Span));
                this.RaisePropertyChanged(nameof(X_Local));
                this.RaisePropertyChanged(nameof(X_Global));
                this.RaisePropertyChanged(nameof(X_LocalRelative));
                this.RaisePropertyChanged(nameof(X_GlobalRelative));
                this.RaisePropertyChanged(nameof(LoadCoordinates));
                this.RaisePropertyChanged(nameof(IsInactivated));
            })
            .Subscribe(_ => { }, ex => Log.Error(ex.Message));
    }

    public LoadCase LoadCase
    {
        get => _loadCase;
        set
        {
            if (value is not null)
            {
                // Moves the load between cases only if the current case holds it (compared with
                // ==); both resulting cases are refreshed together.
                LoadCase old = LoadCase, new_ = value;
                if (LoadCase.PointLoads.Any(pl => pl == PointLoad))
                {
                    LoadCase lc1 = old.RemoveLoad(PointLoad);
                    LoadCase lc2 = new_.AddLoad(PointLoad);
                    _loadService.RefreshLoadCases([lc1, lc2]);
                }
            }
        }
    }

    public Force Amplitude
    {
        get => _amplitude;
        set {
            _amplitude = value;
            // Amplitude is sent without running validation.
            _loadService.RefreshLoadCase(LoadCase.ReplaceLoad(
                PointLoad.UpdateWith(amplitude: value)));
        }
    }

    public Length X_Local
    {
        get => _xLocal;
        set
        {
            _xLocal = value;
            // Example: span X0 = 2 m, length 4 m, beam 10 m, X_Local = 1 m gives relative 0.25,
            // global 3 m and global relative 0.3.
            _xLocalRelative = Span is not null ? Precision.Round(_xLocal / Span.Length, 4) : 0.5;
            _xGlobal = _xLocal + (Span?.X0 ?? Length.Zero);
            _xGlobalRelative = Precision.Round(_xGlobal / _spanService.BeamLength, 4);

            // Backing fields keep the new values even when validation fails; only the push to
            // LoadService is skipped.
            if (RaiseValidation(nameof(X_Local)).IsValid) {
                _loadService.RefreshLoadCase(LoadCase.ReplaceLoad(
                    PointLoad.UpdateWith(xGlobal: _xGlobal)));
            }
        }
    }

    public double X_LocalRelative
    {
        get => _xLocalRelative;
        set
        {
            _xLocalRelative = value;
            // With no span the length is zero, so any relative value maps to a local position of 0
            // m.
            _xLocal = (Span?.Length ?? Length.Zero) * _xLocalRelative;
            _xGlobal = _xLocal + (Span?.X0 ?? Length.Zero);
            _xGlobalRelative = Precision.Round(_xGlobal / _spanService.BeamLength, 4);

            if (RaiseValidation(nameof(X_LocalRelative)).IsValid) {
                _loadService.RefreshLoadCase(LoadCase.ReplaceLoad(
                    PointLoad.UpdateWith(xGlobal: _xGlobal)));
            }
        }
    }

    public Length X_Global
    {
        get => _xGlobal;
        set
        {
            _xGlobal = value;
            // Moving globally can cross into another span, so the span is looked up again from the
            // new position before local values are derived.
            _span = SpanService.GetSpan(XKey.Center(_xGlobal), _spanService.Spans);
            _xLocal = _xGlobal - (Span?.X0 ?? Length.Zero);
            _xLocalRelative = Span is not null ? Precision.Round(_xLocal / Span.Length, 4) : 0.5;
            _xGlobalRelative = Precision.Round(_xGlobal / _spanService.BeamLength, 4);

            if (RaiseValidation(nameof(X_Global)).IsValid) {
                _loadService.RefreshLoadCase(LoadCase.ReplaceLoad(
                    PointLoad.UpdateWith(xGlobal: _xGlobal)));
            }
        }
    }

    public double X_GlobalRelative
    {
        get => _xGlobalRelative;
        set
        {
            _xGlobalRelative = value;
            // Example: 0.5 on a 10 m beam gives 5 m, whose span then sets the local values.
            _xGlobal = _xGlobalRelative * _spanService.BeamLength;
            _span = SpanService.GetSpan(XKey.Center(_xGlobal), _spanService.Spans);
            _xLocal = _xGlobal - (Span?.X0 ?? Length.Zero);
            _xLocalRelative = Span is not null ? Precision.Round(_xLocal / Span.Length, 4) : 0.5;

            if (RaiseValidation(nameof(X_GlobalRelative)).IsValid) {
                _loadService.RefreshLoadCase(LoadCase.ReplaceLoad(
                    PointLoad.UpdateWith(xGlobal: _xGlobal)));
            }
        }
    }

    public Span? Span
    {
        get => _span;
        set
        {
            // A null assignment is ignored, so clearing the span from the UI keeps the previous
            // one.
            if (value is null) return;
            _span = value;
            if (RaiseValidation(nameof(LoadCoordinates)).IsValid)
            {
                // The stored position follows the active coordinate mode: global modes keep the
                // beam position, local modes keep the offset within the new span. Example:
                // LocalRelative 0.25 with a new span at X0 = 6 m, length 4 m gives 7 m.
                Length xGlobal = LoadCoordinates switch
                {
                    LoadCoordinates.GlobalAbsolute => X_Global,
                    LoadCoordinates.GlobalRelative => X_GlobalRelative * _spanService.BeamLength,
                    LoadCoordinates.LocalRelative => _span is null ? X_Local : _span.X0 + X_LocalRelative * _span.Length,
                    LoadCoordinates.LocalAbsolute => (_span?.X0 ?? Length.Zero) + X_Local,
                    _ => throw new NotImplementedException()
                };
                _xGlobal = xGlobal;
                _loadService.RefreshLoadCase(LoadCase.ReplaceLoad(
                    PointLoad.UpdateWith(xGlobal: _xGlobal)));
            }
        }
    }

    public LoadCoordinates LoadCoordinates
    {
        get => _loadCoordinates;
        set
        {
            _loadCoordinates = value;
            // Raised before validation so bindings see the new mode even if the load is not
            // updated.
            this.RaisePropertyChanged();
            if (RaiseValidation(nameof(LoadCoordinates)).IsValid)
                _loadService.RefreshLoadCase(LoadCase.ReplaceLoad(
                    PointLoad.UpdateWith(loadCoordinates: value)));
        }
    }

    public bool IsInactivated
    {
        get => _isInactivated;
        set {
            _isInactivated = value;
            // Like Amplitude, applied without validation.
            _loadService.RefreshLoadCase(LoadCase.ReplaceLoad(
                PointLoad.UpdateWith(isInactivated: value)
            ));
        }
    }

    /// <summary>
    /// Receives the updated load case from outside and notifies bindings of the LoadCase property.
    /// </summary>
    internal void RefreshLoadCase(LoadCase lc)
    {
        _loadCase = lc;
        this.RaisePropertyChanged(nameof(LoadCase));
    }
}

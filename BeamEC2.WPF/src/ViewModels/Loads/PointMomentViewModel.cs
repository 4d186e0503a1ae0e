/*
 * Edits one point moment of a beam load case and keeps its four position forms in step: local or
 * global, each as an absolute length or as a fraction of the span or beam length. The constructor
 * watches PointMoment and, each time it becomes non-null, reloads every cached field from it and
 * raises change notifications. Each setter recomputes the other forms, validates, and if valid
 * hands LoadService a load case in which the moment is replaced by an updated copy.
 * RefreshLoadCase stores the load case pushed back from outside, so later replacements start from
 * it.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using BeamEC2.Core.Domain.Loads;
using BeamEC2.Core.Domain.LoadCombination;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Model.Service;
using UnitsNet;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using MathNet.Numerics;
using BeamEC2.Utilities;

namespace BeamEC2.WPF.ViewModels.Loads;

public class PointMomentViewModel : ValidatableViewModelBase, ILoadViewModel
{
    private readonly LoadService _loadService;
    private readonly SpanService _spanService;
    private LoadCase _loadCase;
    /// <summary>
    /// Cached copies of the moment's values. Setters change these first, and the subscription
    /// overwrites them whenever PointMoment is reassigned.
    /// </summary>
    private Torque _amplitude;
    private Span? _span;
    private Length _xLocal;
    private Length _xGlobal;
    private double _xLocalRelative;
    private double _xGlobalRelative;
    private LoadCoordinates _loadCoordinates;
    private bool _isInactivated;

    public PointMomentViewModel(PointMoment pointMoment, LoadCase loadCase, LoadService loadService, SpanService spanService)
    : base(new PointMomentValidator(), "")
    {
        PointMoment = pointMoment;
        _loadCase = loadCase;
        _loadService = loadService;
        _spanService = spanService;

        // The reload writes backing fields directly rather than going through the setters, so
        // reloading does not send another refresh to LoadService.
        this.WhenAnyValue(x => x.PointMoment)
            .Where(load => load != null)
            .Do(load =>
            {
                _amplitude = load.Amplitude;
                _span = _spanService.GetSpan(load);
                _xGlobal = load.X_Global;
                // For example, X_Global 3 m on a 10 m beam gives 0.3. Rounding to four decimals
                // matches the setters.
                _xGlobalRelative = Math.Round(_xGlobal / _spanService.BeamLength, 4);
                // With no span, X0 counts as zero, so the local position equals the global one and
                // the local relative value becomes 0.
                _xLocal = _xGlobal - (_span?.X0 ?? Length.Zero);
                _xLocalRelative = _span != null ? Math.Round(_xLocal / _span.Length, 4) : 0;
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
            .Subscribe(_ => { }, ex => Serilog.Log.Error(ex.Message));
    }

    [Reactive]
    public PointMoment PointMoment { get; set; }

    public LoadCase LoadCase
    {
        get => _loadCase;
        // A null value is ignored, and _loadCase is not assigned here; the new case arrives later
        // through RefreshLoadCase. The moment is moved only if the old case holds it, compared
        // with ==, and both updated cases go to the service in one call.
        set
        {
            if (value != null)
            {
                var newLoadCase = value;
                var oldLoadCase = LoadCase;
                if (oldLoadCase.PointMoments.Any(load => load == PointMoment))
                {
                    var updatedOldLoadCase = oldLoadCase.RemoveLoad(PointMoment);
                    var updatedNewLoadCase = newLoadCase.AddLoad(PointMoment);
                    _loadService.RefreshLoadCases(updatedOldLoadCase, updatedNewLoadCase);
                }
            }
        }
    }

    public Torque Amplitude
    {
        get => _amplitude;
        set
        {
            _amplitude = value;
            // No validation runs for the amplitude; every value is passed on.
            _loadService.RefreshLoadCase(LoadCase.ReplaceLoad(PointMoment.UpdateWith(amplitude: value)));
        }
    }

    public Length X_Local
    {
        get => _xLocal;
        set
        {
            _xLocal = value;
            // With no span, the relative local value falls back to 0.5.
            _xLocalRelative = Span != null ? (_xLocal / Span.Length).Round(4) : 0.5;
            // This is a lifted addition: a null Span makes X0 null, the sum null, and the global
            // position zero. For example, span X0 4 m plus local 1.5 m gives 5.5 m.
            _xGlobal = (_xLocal + Span?.X0) ?? Length.Zero;
            _xGlobalRelative = (_xGlobal / _spanService.BeamLength).Round(4);
            // The fields above are already changed when validation fails. Only the refresh is
            // skipped, so the shown values can differ from the stored moment.
            if (RaiseValidation(nameof(X_Local)).IsValid)
                _loadService.RefreshLoadCase(LoadCase.ReplaceLoad(PointMoment.UpdateWith(xGlobal: _xGlobal)));
        }
    }

    public double X_LocalRelative
    {
        get => _xLocalRelative;
        set
        {
            _xLocalRelative = value;
            // For example, a 6 m span at 0.25 gives a local position of 1.5 m. With no span the
            // result is zero.
            _xLocal = (Span?.Length ?? Length.Zero) * _xLocalRelative;
            _xGlobal = (_xLocal + Span?.X0) ?? Length.Zero;
            _xGlobalRelative = (_xGlobal / _spanService.BeamLength).Round(4);
            if (RaiseValidation(nameof(X_LocalRelative)).IsValid)
                _loadService.RefreshLoadCase(LoadCase.ReplaceLoad(PointMoment.UpdateWith(xGlobal: _xGlobal)));
        }
    }

    public Length X_Global
    {
        get => _xGlobal;
        set
        {
            _xGlobal = value;
            // The span is looked up again from the new global position, so a moved load can land
            // in a different span.
            _span = SpanService.GetSpan(XKey.Center(_xGlobal), _spanService.Spans);
            _xLocal = (_xGlobal - Span?.X0) ?? Length.Zero;
            _xLocalRelative = Span != null ? (_xLocal / Span.Length).Round(4) : 0.5;
            _xGlobalRelative = (_xGlobal / _spanService.BeamLength).Round(4);
            if (RaiseValidation(nameof(X_Global)).IsValid)
                _loadService.RefreshLoadCase(LoadCase.ReplaceLoad(PointMoment.UpdateWith(xGlobal: _xGlobal)));
        }
    }

    public double X_GlobalRelative
    {
        get => _xGlobalRelative;
        set
        {
            _xGlobalRelative = value;
            // For example, 0.3 on a 10 m beam gives 3 m, and the span is then found from that
            // position.
            _xGlobal = _xGlobalRelative * _spanService.BeamLength;
            _span = SpanService.GetSpan(XKey.Center(_xGlobal), _spanService.Spans);
            _xLocal = (_xGlobal - Span?.X0) ?? Length.Zero;
            _xLocalRelative = Span != null ? (_xLocal / Span.Length).Round(4) : 0.5;
            if (RaiseValidation(nameof(X_GlobalRelative)).IsValid)
                _loadService.RefreshLoadCase(LoadCase.ReplaceLoad(PointMoment.UpdateWith(xGlobal: _xGlobal)));
        }
    }

    public Span? Span
    {
        get => _span;
        set
        {
            // A null span is ignored and leaves the current span unchanged.
            if (value == null)
                return;

            _span = value;
            if (RaiseValidation(nameof(LoadCoordinates)).IsValid)
            {
                // The coordinate mode decides which stored position stays fixed. Local modes keep
                // the offset within the span and move the moment with the new span; global modes
                // keep the beam position. For example, LocalRelative 0.5 in a span at X0 10 m with
                // length 4 m gives 12 m.
                _xGlobal = LoadCoordinates switch
                {
                    Core.Domain.Loads.LoadCoordinates.LocalRelative => (Span is null) ? X_Local : Span.X0 + X_LocalRelative * Span.Length,
                    Core.Domain.Loads.LoadCoordinates.LocalAbsolute => (Span?.X0 ?? Length.Zero) + X_Local,
                    Core.Domain.Loads.LoadCoordinates.GlobalAbsolute => X_Global,
                    Core.Domain.Loads.LoadCoordinates.GlobalRelative => X_GlobalRelative * _spanService.BeamLength,
                    _ => throw new NotImplementedException()
                };
                _loadService.RefreshLoadCase(LoadCase.ReplaceLoad(PointMoment.UpdateWith(xGlobal: _xGlobal)));
            }
        }
    }

    public LoadCoordinates LoadCoordinates
    {
        get => _loadCoordinates;
        set
        {
            _loadCoordinates = value;
            this.RaisePropertyChanged(nameof(LoadCoordinates));
            if (RaiseValidation(nameof(LoadCoordinates)).IsValid)
                _loadService.RefreshLoadCase(LoadCase.ReplaceLoad(PointMoment.UpdateWith(loadCoordinates: value)));
        }
    }

    public bool IsInactivated
    {
        get => _isInactivated;
        set
        {
            _isInactivated = value;
            _loadService.RefreshLoadCase(LoadCase.ReplaceLoad(PointMoment.UpdateWith(isInactivated: value)));
        }
    }

    /// <summary>
    /// This only stores the case and notifies the view; PointMoment and the cached fields are not
    /// reloaded.
    /// </summary>
    internal void RefreshLoadCase(LoadCase lc)
    {
        _loadCase = lc;
        this.RaisePropertyChanged(nameof(LoadCase));
    }
}

/*
 * Keeps a trapezoidal load's two amplitudes, its start and end positions, its coordinate mode and
 * its inactive flag in step with the load and its load case. The positions are held in four linked
 * forms: local (measured from the start of the span) and global (measured along the beam), each as
 * a length and as a fraction. Whenever TrapezoidalLoad changes, every field is refilled from it. A
 * coordinate setter works the other way: it recomputes the other forms, then, if validation
 * passes, sends an updated load to LoadService through LoadCase.ReplaceLoad. Outside updates to
 * the case come back in through RefreshLoadCase.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using BeamEC2.Core.Domain;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.LoadCombination;
using BeamEC2.Core.Domain.Loads;
using BeamEC2.Model.Service;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Helpers;
using MathNet.Numerics;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using UnitsNet;

namespace BeamEC2.WPF.ViewModels.Loads;

public class TrapezoidalLoadViewModel : ValidatableViewModelBase, ILoadViewModel
{
    private readonly LoadService _loadService;
    private readonly SpanService _spanService;

    /// <summary>
    /// Only RefreshLoadCase writes this field; the LoadCase setter hands its changes to the service
    /// instead of storing them.
    /// </summary>
    private LoadCase _loadCase;

    private ForcePerLength _amplitudeQ0;

    private ForcePerLength _amplitudeQ1;

    /// <summary>
    /// Null when SpanService finds no span for the load, and then the local fields fall back to
    /// defaults.
    /// </summary>
    private Span? _span;

    private Length _x0Local;

    private Length _x1Local;

    private Length _x0Global;

    private Length _x1Global;

    /// <summary>
    /// Relative positions are fractions of the span or beam length, rounded to four decimals.
    /// </summary>
    private double _x0LocalRelative;

    private double _x1LocalRelative;
    private double _x0GlobalRelative;
    private double _x1GlobalRelative;

    private LoadCoordinates _loadCoordinates;

    private bool _isInactivated;

    public TrapezoidalLoadViewModel(
        TrapezoidalLoad trapezoidalLoad,
        LoadCase loadCase,
        LoadService loadService,
        SpanService spanService)
        : base(new TrapezoidalLoadValidator(), "")
    {
        TrapezoidalLoad = trapezoidalLoad;

        _loadCase = loadCase;
        _loadService = loadService;
        _spanService = spanService;

        // Skips null loads, then refills every backing field from the new load and raises a change
        // for each property, so bound views see the full state at once.
        this
            .WhenAnyValue(x => x.TrapezoidalLoad)
            .Where(load => load != null)
            .Do(load =>
            {
                _amplitudeQ0 = load.AmplitudeQ0;
                _amplitudeQ1 = load.AmplitudeQ1;
                _span = _spanService.GetSpan(load);
                _x0Global = load.X0_Global;
                _x1Global = load.X1_Global;

                // Global relative
                _x0GlobalRelative = Math.Round(_x0Global / _spanService.BeamLength, 4);
                _x1GlobalRelative = Math.Round(_x1Global / _spanService.BeamLength, 4);

                // Local
                _x0Local = _x0Global - (_span?.X0 ?? Length.Zero);
                _x1Local = _x1Global - (_span?.X0 ?? Length.Zero);

                if (_span != null)
                {
                    // Local relative
                    _x0LocalRelative = Math.Round(_x0Local / _span.Length, 4);
                    _x1LocalRelative = Math.Round(_x1Local / _span.Length, 4);
                }
                else
                {
                    // Without a span the relative fractions fall back to 0 and 1. Because the
                    // offset used above is zero, the local lengths equal the global ones.
                    _x0LocalRelative = 0;
                    _x1LocalRelative = 1;
                }

                _loadCoordinates = load.LoadCoordinates;
                _isInactivated = load.IsInactivated;

                // Changes are raised only after every field has been refilled, so a handler never
                // reads a half-updated mix of old and new values.
                this.RaisePropertyChanged(nameof(AmplitudeQ0));
                this.RaisePropertyChanged(nameof(AmplitudeQ1));
                this.RaisePropertyChanged(nameof(Span));
                this.RaisePropertyChanged(nameof(X0_Local));
                this.RaisePropertyChanged(nameof(X1_Local));
                this.RaisePropertyChanged(nameof(X0_Global));
                this.RaisePropertyChanged(nameof(X1_Global));
                this.RaisePropertyChanged(nameof(X0_LocalRelative));
                this.RaisePropertyChanged(nameof(X1_LocalRelative));
                this.RaisePropertyChanged(nameof(X0_GlobalRelative));
                this.RaisePropertyChanged(nameof(X1_GlobalRelative));
                this.RaisePropertyChanged(nameof(LoadCoordinates));
                this.RaisePropertyChanged(nameof(IsInactivated));
            })
            .Subscribe(
                _ => { },
                ex => Serilog.Log.Error(ex.Message));
    }

    [Reactive] public TrapezoidalLoad TrapezoidalLoad { get; set; }

    public LoadCase LoadCase
    {
        get => _loadCase;
        set
        {
            // A null case is ignored. The load moves only when the current case holds a load equal
            // to this one.
            if (value != null)
            {
                var oldLc = LoadCase;
                if (oldLc.TrapezoidalLoads.Any(load => load == TrapezoidalLoad))
                {
                    var newLc0 = oldLc.RemoveLoad(TrapezoidalLoad);
                    var newLc1 = value.AddLoad(TrapezoidalLoad);

                    // Both changed cases go to the service together, one without the load and one
                    // with it. The stored case changes later, through RefreshLoadCase.
                    _loadService.RefreshLoadCases(newLc0, newLc1);
                }
            }
        }
    }

    public ForcePerLength AmplitudeQ0
    {
        get => _amplitudeQ0;
        set
        {
            // Amplitudes skip validation and reach the service on every set.
            _amplitudeQ0 = value;
            _loadService.RefreshLoadCase(
                LoadCase.ReplaceLoad(
                    TrapezoidalLoad.UpdateWith(
                        q0: value)));
    }
    }

    public ForcePerLength AmplitudeQ1
    {
        get => _amplitudeQ1;
        set
        {
            _amplitudeQ1 = value;
            _loadService.RefreshLoadCase(
                LoadCase.ReplaceLoad(
                    TrapezoidalLoad.UpdateWith(
                        q1: value)));
    }
    }

    public Length X0_Local
    {
        get => _x0Local;
        set
        {
            _x0Local = value;
            // The backing fields are written directly rather than through the other setters, so
            // one edit sends one refresh instead of a chain of them.
            _x0LocalRelative = Span != null ? (_x0Local / Span.Length).Round(4) : 0;
            // With no span, the lifted addition yields null and the global start becomes zero, not
            // the local value.
            _x0Global = (_x0Local + Span?.X0) ?? Length.Zero;
            _x0GlobalRelative = (_x0Global / _spanService.BeamLength).Round(4);

            // The recomputed fields stay in place even when validation fails; only the service
            // refresh is held back.
            if (RaiseValidation(nameof(X0_Local)).IsValid)
            {
                _loadService.RefreshLoadCase(
                    LoadCase.ReplaceLoad(
                        TrapezoidalLoad.UpdateWith(
                            x0Global: _x0Global)));
}
        }
    }

    public Length X1_Local
    {
        get => _x1Local;
        set
        {
            _x1Local = value;
            // With no span the end fraction defaults to 1, matching the constructor.
            _x1LocalRelative = Span != null ? (_x1Local / Span.Length).Round(4) : 1;
            _x1Global = (_x1Local + Span?.X0) ?? Length.Zero;
            _x1GlobalRelative = (_x1Global / _spanService.BeamLength).Round(4);

            if (RaiseValidation(nameof(X1_Local)).IsValid)
            {
                _loadService.RefreshLoadCase(
                    LoadCase.ReplaceLoad(
                        TrapezoidalLoad.UpdateWith(
                            x1Global: _x1Global)));
}
        }
    }

    public double X0_LocalRelative
    {
        get => _x0LocalRelative;
        set
        {
            _x0LocalRelative = value;
            // With no span the length is zero times the fraction, so both the local and the global
            // start become zero.
            _x0Local = (Span?.Length ?? Length.Zero) * _x0LocalRelative;
            _x0Global = (_x0Local + Span?.X0) ?? Length.Zero;
            _x0GlobalRelative = (_x0Global / _spanService.BeamLength).Round(4);

            if (RaiseValidation(nameof(X0_LocalRelative)).IsValid)
            {
                _loadService.RefreshLoadCase(
                    LoadCase.ReplaceLoad(
                        TrapezoidalLoad.UpdateWith(
                            x0Global: _x0Global)));
}
        }
    }

    public double X1_LocalRelative
    {
        get => _x1LocalRelative;
        set
        {
            _x1LocalRelative = value;
            _x1Local = (Span?.Length ?? Length.Zero) * _x1LocalRelative;
            _x1Global = (_x1Local + Span?.X0) ?? Length.Zero;
            _x1GlobalRelative = (_x1Global / _spanService.BeamLength).Round(4);

            if (RaiseValidation(nameof(X1_LocalRelative)).IsValid)
            {
                _loadService.RefreshLoadCase(
                    LoadCase.ReplaceLoad(
                        TrapezoidalLoad.UpdateWith(
                            x1Global: _x1Global)));
}
        }
    }

    public Length X0_Global
    {
        get => _x0Global;
        set
        {
            _x0Global = value;
            // Moving the start can move the load into another span, so the span is looked up again
            // from the new start before the local values are derived.
            _span = SpanService.GetSpan(XKey.Center(_x0Global), _spanService.Spans);
            _x0Local = (_x0Global - Span?.X0) ?? Length.Zero;
            _x0LocalRelative = Span != null ? (_x0Local / Span.Length).Round(4) : 0;
            _x0GlobalRelative = (_x0Global / _spanService.BeamLength).Round(4);

            if (RaiseValidation(nameof(X0_Global)).IsValid)
            {
                _loadService.RefreshLoadCase(
                    LoadCase.ReplaceLoad(
                        TrapezoidalLoad.UpdateWith(
                            x0Global: _x0Global)));
}
        }
    }

    public Length X1_Global
    {
        get => _x1Global;
        set
        {
            _x1Global = value;
            // The end keeps the span found for the start; it is not looked up again here.
            _x1Local = (_x1Global - Span?.X0) ?? Length.Zero;
            _x1LocalRelative = Span != null ? (_x1Local / Span.Length).Round(4) : 1;
            _x1GlobalRelative = (_x1Global / _spanService.BeamLength).Round(4);

            if (RaiseValidation(nameof(X1_Global)).IsValid)
            {
                _loadService.RefreshLoadCase(
                    LoadCase.ReplaceLoad(
                        TrapezoidalLoad.UpdateWith(
                            x1Global: _x1Global)));
}
        }
    }

    public double X0_GlobalRelative
    {
        get => _x0GlobalRelative;
        set
        {
            _x0GlobalRelative = value;
            // Example: 0.3 on a 10 m beam gives a 3 m global start, after which the span and local
            // values are derived as in X0_Global.
            _x0Global = _x0GlobalRelative * _spanService.BeamLength;
            _span = SpanService.GetSpan(XKey.Center(_x0Global), _spanService.Spans);
            _x0Local = (_x0Global - Span?.X0) ?? Length.Zero;
            _x0LocalRelative = Span != null ? (_x0Local / Span.Length).Round(4) : 0;

            if (RaiseValidation(nameof(X0_GlobalRelative)).IsValid)
            {
                _loadService.RefreshLoadCase(
                    LoadCase.ReplaceLoad(
                        TrapezoidalLoad.UpdateWith(
                            x0Global: _x0Global)));
}
        }
    }

    public double X1_GlobalRelative
    {
        get => _x1GlobalRelative;
        set
        {
            _x1GlobalRelative = value;
            // The end is scaled from the beam length, and its local values use the current span.
            _x1Global = _x1GlobalRelative * _spanService.BeamLength;
            _x1Local = (_x1Global - Span?.X0) ?? Length.Zero;
            _x1LocalRelative = Span != null ? (_x1Local / Span.Length).Round(4) : 1;

            if (RaiseValidation(nameof(X1_GlobalRelative)).IsValid)
            {
                _loadService.RefreshLoadCase(
                    LoadCase.ReplaceLoad(
                        TrapezoidalLoad.UpdateWith(
                            x1Global: _x1Global)));
}
        }
    }

    public Span? Span
    {
        get => _span;
        set
        {
            // Null is ignored, so the span cannot be cleared here.
            if (value != null)
            {
                // Set the new span as the current reference
                _span = value;

                // Refresh the loads according to the newly set span
                if (RaiseValidation(nameof(LoadCoordinates)).IsValid)
                {
                    // The global ends are rebuilt from whichever form the coordinate mode names,
                    // so the load follows the new span. Example: in LocalRelative mode, a span at
                    // 2 m of length 4 m with fraction 0.25 gives 2 + 0.25 × 4 = 3 m. The global
                    // modes keep their positions. Only the global fields change here; the local
                    // ones are refilled once the updated load comes back.
                    _x0Global = LoadCoordinates switch
                    {
                        LoadCoordinates.LocalRelative => _span != null ? _span.X0 + X0_LocalRelative * _span.Length : X0_Local,
                        LoadCoordinates.LocalAbsolute => (_span?.X0 ?? Length.Zero) + X0_Local,
                        LoadCoordinates.GlobalAbsolute => X0_Global,
                        LoadCoordinates.GlobalRelative => X0_GlobalRelative * _spanService.BeamLength,
                        _ => throw new ArgumentOutOfRangeException(nameof(LoadCoordinates))
                    };

                    _x1Global = LoadCoordinates switch
                    {
                        LoadCoordinates.LocalRelative => _span != null ? _span.X0 + X1_LocalRelative * _span.Length : X1_Local,
                        LoadCoordinates.LocalAbsolute => (_span?.X0 ?? Length.Zero) + X1_Local,
                        LoadCoordinates.GlobalAbsolute => X1_Global,
                        LoadCoordinates.GlobalRelative => X1_GlobalRelative * _spanService.BeamLength,
                        _ => throw new ArgumentOutOfRangeException(nameof(LoadCoordinates))
                    };

                    // Both ends go out in one update, so the service never sees one end moved and
                    // the other not.
                    _loadService.RefreshLoadCase(
                        LoadCase.ReplaceLoad(
                            TrapezoidalLoad.UpdateWith(
                                x0Global: _x0Global,
                                x1Global: _x1Global)));
}
            }
        }
    }

    public LoadCoordinates LoadCoordinates
    {
        get => _loadCoordinates;
        set
        {
            _loadCoordinates = value;
            // The new mode is announced before validation, so the view shows it even when the
            // update is held back.
            this.RaisePropertyChanged(nameof(LoadCoordinates));

            if (RaiseValidation(nameof(LoadCoordinates)).IsValid)
            {
                _loadService.RefreshLoadCase(
                    LoadCase.ReplaceLoad(
                        TrapezoidalLoad.UpdateWith(
                            loadCoordinates: value)));
            }
        }
    }

    public bool IsInactivated
    {
        get => _isInactivated;
        set
        {
            // The flag skips validation and reaches the service on every set.
            _isInactivated = value;
            _loadService.RefreshLoadCase(
                LoadCase.ReplaceLoad(
                    TrapezoidalLoad.UpdateWith(
                        isInactivated: value)));
        }
    }

    /// <summary>
    /// Stores a case pushed in from outside and announces it. It bypasses the LoadCase setter,
    /// which would try to move the load between cases.
    /// </summary>
    internal void RefreshLoadCase(LoadCase lc)
    {
        _loadCase = lc;
        this.RaisePropertyChanged(nameof(LoadCase));
    }
}

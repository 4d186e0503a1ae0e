/*
 * Edits one uniform line load on a beam through linked coordinate views: absolute and relative
 * positions, measured either within the load's span or along the whole beam. The constructor
 * watches UniformLoad and copies its values into backing fields, deriving every other coordinate
 * form from them. Each coordinate setter stores its value, recomputes the sibling forms and runs
 * validation. If the value is valid, the setter builds an updated load, swaps it into the load
 * case and hands that case to the load service. The Amplitude and IsInactivated setters skip
 * validation, and the held load case is replaced from outside through RefreshLoadCase.
 */
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.Loads;
using BeamEC2.Core.Domain.LoadCombination;
using BeamEC2.Model.Service;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Helpers;
using FluentValidation.Results;
using MathNet.Numerics;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;
using System.Reactive.Linq;
using UnitsNet;

namespace BeamEC2.WPF.ViewModels.Loads;

public class UniformLoadViewModel : ValidatableViewModelBase, IDistributedLoadViewModel
{
    /// <summary>
    /// The load service receives every edited load case; the span service supplies the beam length,
    /// the span list and the span a load lies in.
    /// </summary>
    private readonly LoadService _loadService;
    private readonly SpanService _spanService;

    public UniformLoadViewModel(UniformLoad uniformLoad, LoadCase loadCase, LoadService loadService, SpanService spanService) : base(new UniformLoadValidator(), "")
    {
        UniformLoad = uniformLoad;
        _loadCase = loadCase;
        _loadService = loadService;
        _spanService = spanService;

        // Runs for each non-null UniformLoad value, including the one assigned just above. Writing
        // backing fields instead of properties keeps this step from validating or pushing the load
        // back to the service, so the change notifications are raised by hand at the end.
        this.WhenAnyValue(x => x.UniformLoad)
            .Where(load => load is not null)
            .Do(load =>
            {
                _amplitude = load.Amplitude;
                _span = _spanService.GetSpan(load);
                _x0Global = load.X0_Global;
                _x1Global = load.X1_Global;
                // Relative values are rounded to four decimals: with a 10 m beam and a start at
                // 2.5 m the result is 0.25.
                _x0GlobalRelative = Math.Round(_x0Global / _spanService.BeamLength, 4);
                _x1GlobalRelative = Math.Round(_x1Global / _spanService.BeamLength, 4);
                // Local positions are measured from the span start; with no span they equal the
                // global ones.
                _x0Local = _x0Global - (_span?.X0 ?? Length.Zero);
                _x1Local = _x1Global - (_span?.X0 ?? Length.Zero);
                if (_span is not null)
                {
                    _x0LocalRelative = Math.Round(_x0Local / _span.Length, 4);
                    _x1LocalRelative = Math.Round(_x1Local / _span.Length, 4);
                }
                else
                {
                    // Without a span, the relative range falls back to the full 0 to 1.
                    _x0LocalRelative = 0d;
                    _x1LocalRelative = 1d;
                }
                _loadCoordinates = load.LoadCoordinates;
                _isInactivated = load.IsInactivated;

                this.RaisePropertyChanged(nameof(Amplitude));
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
            .Subscribe(_ => { }, ex => Log.Error(ex.Message));
    }

    [Reactive] public UniformLoad UniformLoad { get; set; }
    /// <summary>
    /// Setting a non-null case moves the load only when the current case holds it, compared with
    /// ==. The load is removed from the old case and added to the new one, and both returned cases
    /// go to the service. The stored field itself is changed only by RefreshLoadCase.
    /// </summary>
    public LoadCase LoadCase
    {
        get => _loadCase;
        set
        {
            var lc = value;
            if (lc is not null)
            {
                var lc_old = LoadCase;
                if (lc_old.UniformLoads.Any(load => load == UniformLoad)) 
                {
                    var replaced = lc_old.RemoveLoad(UniformLoad);
                    var new_lc = lc.AddLoad(UniformLoad);
                    _loadService.RefreshLoadCases(replaced, new_lc);
                }
            }
        }
    }

    private LoadCase _loadCase;

    private ForcePerLength _amplitude;
    public ForcePerLength Amplitude
    {
        get => _amplitude;
        set 
        { 
            // Amplitude is not validated; every set produces an updated load and refreshes the
            // case.
            _amplitude = value;

            _loadService.RefreshLoadCase(
                LoadCase.ReplaceLoad(
                    UniformLoad.UpdateWith(amplitude: (Optional<ForcePerLength>)value)));
        }
    }

    private Span? _span;

    private Length _x0Local;
    public Length X0_Local
    {
        get => _x0Local;
        set 
        { 
            _x0Local = value;
            // From the local start, relative = local / span length and global = span start +
            // local. Example: a span starting at 4 m and 6 m long, with local 3 m, gives 0.5 and 7
            // m.
            _x0LocalRelative = Span is not null ? (_x0Local / Span.Length).Round(4) : 0d;
            _x0Global = _x0Local + (Span?.X0 ?? Length.Zero);
            _x0GlobalRelative = (_x0Global / _spanService.BeamLength).Round(4);

            // Invalid input stays in the fields for display and validation, but it is not sent to
            // the load service.
            if (RaiseValidation(nameof(X0_Local)).IsValid)
            {
                _loadService.RefreshLoadCase(
                    LoadCase.ReplaceLoad(
                        UniformLoad.UpdateWith(x0Global: (Optional<Length>)_x0Global)));
            }
        }
    }
    private Length _x1Local;
    public Length X1_Local
    {
        get => _x1Local;
        set 
        { 
            _x1Local = value;
            // The end defaults to relative 1 when there is no span, matching the constructor.
            _x1LocalRelative = Span is not null ? (_x1Local / Span.Length).Round(4) : 1d;
            _x1Global = _x1Local + (Span?.X0 ?? Length.Zero);
            _x1GlobalRelative = (_x1Global / _spanService.BeamLength).Round(4);

            if (RaiseValidation(nameof(X1_Local)).IsValid)
            {
                _loadService.RefreshLoadCase(
                    LoadCase.ReplaceLoad(
                        UniformLoad.UpdateWith(x1Global: (Optional<Length>)_x1Global)));
            }
        }
    }

    private double _x0LocalRelative;
    public double X0_LocalRelative
    {
        get => _x0LocalRelative;
        set 
        { 
            _x0LocalRelative = value;
            // The local position is span length times the fraction; with no span it becomes zero.
            _x0Local = (Span?.Length ?? Length.Zero) * _x0LocalRelative;
            _x0Global = _x0Local + Span?.X0 ?? Length.Zero;
            _x0GlobalRelative = (_x0Global / _spanService.BeamLength).Round(4);

            if (RaiseValidation(nameof(X0_LocalRelative)).IsValid)
            {
                _loadService.RefreshLoadCase(
                    LoadCase.ReplaceLoad(
                        UniformLoad.UpdateWith(x0Global: (Optional<Length>)_x0Global)));
            }
        }
    }
    private double _x1LocalRelative;
    public double X1_LocalRelative
    {
        get => _x1LocalRelative;
        set 
        { 
            _x1LocalRelative = value;
            // Mirrors the start setter above, for the end point.
            _x1Local = (Span?.Length ?? Length.Zero) * _x1LocalRelative;
            _x1Global = _x1Local + Span?.X0 ?? Length.Zero;
            _x1GlobalRelative = (_x1Global / _spanService.BeamLength).Round(4);

            if (RaiseValidation(nameof(X1_LocalRelative)).IsValid)
            {
                _loadService.RefreshLoadCase(
                    LoadCase.ReplaceLoad(
                        UniformLoad.UpdateWith(x1Global: (Optional<Length>)_x1Global)));
            }
        }
    }


    private Length _x0Global;
    public Length X0_Global
    {
        get => _x0Global;
        set 
        { 
            _x0Global = value;
            // A new start point may fall in a different span, so the span is looked up again at
            // XKey.Center of that point, and the local values are taken against it.
            _span = SpanService.GetSpan(XKey.Center(_x0Global), _spanService.Spans);
            _x0Local = _x0Global - (Span?.X0 ?? Length.Zero);
            _x0LocalRelative = Span is not null ? (_x0Local / Span.Length).Round(4) : 0d;
            _x0GlobalRelative = (_x0Global / _spanService.BeamLength).Round(4);

            if (RaiseValidation(nameof(X0_Global)).IsValid)
            {
                _loadService.RefreshLoadCase(
                    LoadCase.ReplaceLoad(
                        UniformLoad.UpdateWith(x0Global: (Optional<Length>)_x0Global)));
            }
        }
    }

    private Length _x1Global;
    public Length X1_Global
    {
        get => _x1Global;
        set 
        { 
            _x1Global = value;
            // The end point keeps the span currently held, so its local value can exceed that
            // span's length and give a relative value above 1.
            _x1Local = _x1Global - (Span?.X0 ?? Length.Zero);
            _x1LocalRelative = Span is not null ? (_x1Local / Span.Length).Round(4) : 1d;
            _x1GlobalRelative = (_x1Global / _spanService.BeamLength).Round(4);

            if (RaiseValidation(nameof(X1_Global)).IsValid)
            {
                _loadService.RefreshLoadCase(
                    LoadCase.ReplaceLoad(
                        UniformLoad.UpdateWith(x1Global: (Optional<Length>)_x1Global)));
            }
        }
    }

    private double _x0GlobalRelative;
    public double X0_GlobalRelative
    {
        get => _x0GlobalRelative;
        set 
        { 
            _x0GlobalRelative = value;
            // Global position = fraction × beam length, so 0.3 of a 10 m beam gives 3 m. The span
            // is then found again, as in X0_Global.
            _x0Global = _x0GlobalRelative * _spanService.BeamLength;
            _span = SpanService.GetSpan(XKey.Center(_x0Global), _spanService.Spans);
            _x0Local = _x0Global - (Span?.X0 ?? Length.Zero);
            _x0LocalRelative = Span is not null ? (_x0Local / Span.Length).Round(4) : 0d;

            if (RaiseValidation(nameof(X0_GlobalRelative)).IsValid)
            {
                _loadService.RefreshLoadCase(
                    LoadCase.ReplaceLoad(
                        UniformLoad.UpdateWith(x0Global: (Optional<Length>)_x0Global)));
            }
        }
    }

    private double _x1GlobalRelative;
    public double X1_GlobalRelative
    {
        get => _x1GlobalRelative;
        set 
        { 
            _x1GlobalRelative = value;
            // As in X1_Global, the span is not looked up again for the end point.
            _x1Global = _x1GlobalRelative * _spanService.BeamLength;
            _x1Local = _x1Global - (Span?.X0 ?? Length.Zero);
            _x1LocalRelative = Span is not null ? (_x1Local / Span.Length).Round(4) : 1d;

            if (RaiseValidation(nameof(X1_GlobalRelative)).IsValid)
            {
                _loadService.RefreshLoadCase(
                    LoadCase.ReplaceLoad(
                        UniformLoad.UpdateWith(x1Global: (Optional<Length>)_x1Global)));
            }
        }
    }

    /// <summary>
    /// A null span is ignored. Otherwise the load keeps the position entered in the active
    /// coordinate mode, and its global ends are recomputed against the new span. Example: in
    /// LocalRelative mode, a start of 0.5 on a span from 4 m of length 6 m gives 7 m. An unknown
    /// mode throws NotImplementedException.
    /// </summary>
    public Span? Span
    {
        get => _span;
        set
        {
            if (value is null)
                return;

            _span = value;

            // Validation is checked under the LoadCoordinates name, so a failing mode blocks the
            // whole recalculation.
            if (RaiseValidation(nameof(LoadCoordinates)).IsValid)
            {
                var x0 = LoadCoordinates switch
                {
                    LoadCoordinates.LocalRelative =>
                        _span is null ? X0_Local : _span.X0 + X0_LocalRelative * _span.Length,
                    LoadCoordinates.LocalAbsolute => (Span?.X0 ?? Length.Zero) + X0_Local,
                    LoadCoordinates.GlobalAbsolute => X0_Global,
                    LoadCoordinates.GlobalRelative => X0_GlobalRelative * _spanService.BeamLength,
                    _ => throw new NotImplementedException()
                };
                _x0Global = x0;

                var x1 = LoadCoordinates switch
                {
                    LoadCoordinates.LocalRelative =>
                        _span is null ? X1_Local : _span.X0 + X1_LocalRelative * _span.Length,
                    LoadCoordinates.LocalAbsolute => (Span?.X0 ?? Length.Zero) + X1_Local,
                    LoadCoordinates.GlobalAbsolute => X1_Global,
                    LoadCoordinates.GlobalRelative => X1_GlobalRelative * _spanService.BeamLength,
                    _ => throw new NotImplementedException()
                };
                _x1Global = x1;

                // The mode and both ends are written in a single update, so the load case receives
                // them together.
                _loadService.RefreshLoadCase(
                    LoadCase.ReplaceLoad(
                        UniformLoad.UpdateWith(loadCoordinates: (Optional<LoadCoordinates>)LoadCoordinates,
                                               x0Global: (Optional<Length>)_x0Global,
                                               x1Global: (Optional<Length>)_x1Global)));
            }
        }
    }

    private LoadCoordinates _loadCoordinates;
    public LoadCoordinates LoadCoordinates
    {
        get => _loadCoordinates;
        set
        {
            _loadCoordinates = value;

            // Unlike the other setters, this one raises its own change notification before
            // validation.
            this.RaisePropertyChanged(nameof(LoadCoordinates));

            // Only the mode is sent; the stored global ends are left unchanged.
            if (RaiseValidation(nameof(LoadCoordinates)).IsValid)
            {
                _loadService.RefreshLoadCase(
                    LoadCase.ReplaceLoad(
                        UniformLoad.UpdateWith(loadCoordinates: (Optional<LoadCoordinates>)value)));
            }
        }
    }

    private bool _isInactivated;
    public bool IsInactivated
    {
        get => _isInactivated;
        set
        {
            // Not validated; the flag goes straight into an updated load.
            _isInactivated = value;

            _loadService.RefreshLoadCase(
                LoadCase.ReplaceLoad(
                    UniformLoad.UpdateWith(isInactivated: (Optional<bool>)value)));
        }
    }

    /// <summary>
    /// Replaces the held case without going through the LoadCase setter, so no load is moved
    /// between cases. Only a change notification is raised, and the load and coordinates are left
    /// as they are.
    /// </summary>
    internal void RefreshLoadCase(LoadCase lc)
    {
        _loadCase = lc;
        this.RaisePropertyChanged(nameof(LoadCase));
    }
}

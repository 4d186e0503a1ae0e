/*
 * Wraps one material output value for binding, with its notation, description, unit, enabled state
 * and optional LaTeX equations. Each displayed property is fed by an observable through
 * ObservableAsPropertyHelper, so it shows the latest value that observable emitted. Edits go the
 * other way, through a caller-supplied action, which may be gated by validation first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using FluentValidation;
using ReactiveUI;

namespace BeamEC2.WPF.ViewModels.Material;

public class OutputVariable : ValidatableViewModelBase
{
    /// <summary>
    /// Receives edits to Value; the wrapper stores nothing itself, so the shown value changes only
    /// when latestValue emits again.
    /// </summary>
    private readonly Action<double> _setValueAction;
    private readonly ObservableAsPropertyHelper<double> _value;
    private readonly ObservableAsPropertyHelper<string> _unit;
    private readonly ObservableAsPropertyHelper<bool> _isEnabled;
    private readonly ObservableAsPropertyHelper<List<string>> _latexEquations;
    private readonly ObservableAsPropertyHelper<bool> _hasLatexEquations;

    public OutputVariable(
        string notation,
        string description,
        IObservable<double> latestValue,
        Action<double> setValueAction,
        IObservable<string> latestUnit,
        IObservable<bool> isEnabled,
        IValidator validator = null)
        : base(validator)
    {
        Notation = notation;
        Description = description;
        _setValueAction = setValueAction;
        _unit = latestUnit.ToProperty(this, nameof(Unit));
        _value = latestValue.ToProperty(this, nameof(Value));
        _isEnabled = isEnabled.ToProperty(this, nameof(IsEnabled));
        // With no equation stream, the list stays empty and HasLatexEquations stays false.
        _latexEquations = Observable.Return(new List<string>()).ToProperty(this, nameof(LatexEquations));
        _hasLatexEquations = Observable.Return(false).ToProperty(this, nameof(HasLatexEquations));
    }

    public OutputVariable(
        string notation,
        string description,
        IObservable<double> latestValue,
        IObservable<List<string>> latestLatexEquations,
        Action<double> setValueAction,
        IObservable<string> latestUnit,
        IObservable<bool> isEnabled,
        IValidator validator = null)
        : base(validator)
    {
        Notation = notation;
        Description = description;
        _setValueAction = setValueAction;
        _unit = latestUnit.ToProperty(this, nameof(Unit));
        _value = latestValue.ToProperty(this, nameof(Value));
        _isEnabled = isEnabled.ToProperty(this, nameof(IsEnabled));
        _latexEquations = latestLatexEquations.ToProperty(this, nameof(LatexEquations));
        // A null or empty list counts as having no equations, so the view can hide the equation
        // area in both cases.
        _hasLatexEquations = latestLatexEquations.Select(eqs => eqs != null && eqs.Count > 0).ToProperty(this, nameof(HasLatexEquations));
    }

    public string                 Notation    { get; }
    public string                 Description { get; }
    public double                 Value
    {
        get => _value.Value;
        set
        {
            // Without a validator every edit is passed on; with one, an edit reaches the action
            // only when RaiseValidation for Value reports valid, and otherwise it is dropped.
            if (_validator == null || RaiseValidation(nameof(Value)).IsValid)
                _setValueAction(value);
        }
    }
    public string                 Unit        => _unit.Value;
    public bool                   IsEnabled   => _isEnabled.Value;
    public List<string>           LatexEquations   => _latexEquations.Value;
    public bool                   HasLatexEquations => _hasLatexEquations.Value;
}

using System;
using System.Reactive.Linq;

using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DomainObjects.Materials;

using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.Materials;

/// <summary>
/// A material property row as a <see cref="ReactiveObject"/> ViewModel. It holds the
/// user's <see cref="Stated"/> value, which is nullable. Without a stated value, the
/// value comes from the code through the projection's <see cref="CodeDerivation"/>.
/// The shown value, formula, clause and <see cref="IsStated"/> follow from the stated
/// value and the projection. Construct it with the resulting
/// <see cref="CodeDerivation"/>.
/// </summary>
public sealed partial class GradePropertyRow : ReactiveObject
{
    /// <summary>The amount a typed entry must differ from the code's value by to be read as a different number.</summary>
    private const double SameNumber = 1e-06;

    /// <summary>The user's stated value; null ⇒ the value derives from the code.</summary>
    [Reactive]
    private double? _stated;

    /// <summary>The projection's resulting derivation for this property.</summary>
    [Reactive]
    private CodeDerivation _fromTheCode;

    /// <summary>The shown value: the stated value, else the code's value.</summary>
    [ObservableAsProperty]
    private double _value;

    /// <summary>There is a stated value.</summary>
    [ObservableAsProperty]
    private bool _isStated;

    /// <summary>The projection's formula when no value is stated, else null.</summary>
    [ObservableAsProperty]
    private string? _formula;

    /// <summary>The projection's clause when no value is stated, else null.</summary>
    [ObservableAsProperty]
    private string? _clause;

    public GradePropertyRow(CodeDerivation fromTheCode)
    {
        // Set through the field so the row starts with the given derivation before the derived
        // helpers below are wired up.
        _fromTheCode = fromTheCode;
        // WhenAnyValue emits the current pair at once, so Value, IsStated, Formula and Clause hold
        // real values from construction on. A later change to either input refreshes all four.
        IObservable<(double? Stated, CodeDerivation FromTheCode)> codeDerived =
            this.WhenAnyValue(x => x.Stated, x => x.FromTheCode);
        _valueHelper = codeDerived.Select(ShownValue).ToProperty(this, x => x.Value);
        _isStatedHelper = codeDerived.Select(IsStatedFrom).ToProperty(this, x => x.IsStated);
        _formulaHelper = codeDerived.Select(ShownFormula).ToProperty(this, x => x.Formula);
        _clauseHelper = codeDerived.Select(ShownClause).ToProperty(this, x => x.Clause);
    }

    /// <summary>
    /// The value to store for this property: a user-supplied value while one is stated,
    /// else the code-derived marker.
    /// </summary>
    public MaterialOverride<double> Override =>
        Stated is { } value
            ? new MaterialOverride<double>.UserSupplied(value)
            : MaterialOverride<double>.CodeDerived.Instance;

    /// <summary>
    /// Takes a typed entry: a number different from the code's value becomes the stated
    /// value, a bare restatement of the code's value leaves the row untouched while no
    /// value is stated.
    /// Caution: once a value is stated, any entry replaces it, even the code's own number.
    /// </summary>
    public void Edit(double value)
    {
        // Value equals the code's value only while nothing is stated. An entry within SameNumber
        // of it counts as a restatement and is ignored: against a code value of 30, 30.0000004 is
        // ignored while 30.01 becomes stated.
        if (Stated is null && Math.Abs(value - Value) < SameNumber)
            return;
        Stated = value;
    }

    /// <summary>
    /// Claims the value: when none is stated yet, the current shown value becomes the
    /// stated value; a stated value stays as it is.
    /// </summary>
    public void Claim() => Stated ??= Value;

    /// <summary>True while the value is the user's own.</summary>
    private IObservable<bool> WhenIsStated => this.WhenAnyValue(x => x.IsStated);

    /// <summary>
    /// Goes back to the code's value by clearing the stated value. Offered only while a
    /// value is stated.
    /// </summary>
    [ReactiveCommand(CanExecute = nameof(WhenIsStated))]
    private void UseCodeValue() => Stated = null;

    /// <summary>
    /// Reads a stored value back: a user-supplied value becomes the stated value, anything
    /// else leaves none stated.
    /// </summary>
    public void Load(MaterialOverride<double> stored)
    {
        // Replaces any current statement. Loading the code-derived marker clears a stated value,
        // which brings back formula and clause and disables UseCodeValue.
        Stated = stored.IsUserSupplied ? stored.Stated?.Value : null;
    }

    /// <summary>
    /// A stated value wins over the code's, so stated 25 with a code value of 30 shows 25.
    /// </summary>
    private double ShownValue((double? Stated, CodeDerivation FromTheCode) change) =>
        Stated ?? FromTheCode.Value;

    private bool IsStatedFrom((double? Stated, CodeDerivation FromTheCode) change) =>
        Stated.HasValue;

    /// <summary>
    /// Hidden whenever a value is stated, even one equal to the code's value.
    /// </summary>
    private string? ShownFormula((double? Stated, CodeDerivation FromTheCode) change) =>
        Stated.HasValue ? null : FromTheCode.Formula;

    private string? ShownClause((double? Stated, CodeDerivation FromTheCode) change) =>
        Stated.HasValue ? null : FromTheCode.Clause;
}

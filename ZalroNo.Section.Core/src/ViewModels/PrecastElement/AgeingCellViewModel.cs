/*
 * Each cell shows one creep or shrinkage number for one stage and passes the designer's edits on
 * to the grid. The grid calls Show with the member, the latest reading and any refused run. In one
 * pass Show picks the number, the reason text, the flags, the placeholder and the increment: a
 * typed entry first, otherwise the worked or held value. Typing into Value or running Reset goes
 * out through Edit to the grid. Subclasses only say which field of an entry, reading or refusal
 * they read and write, and the topping cells also change where the source and the entry come from.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Member;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// One cell of the ageing constants: what the cell is, where its number comes from, and what the
/// designer is later told about it.
/// </summary>
public abstract partial class AgeingCellViewModel : StageGridCellViewModel
{
    /// <summary>
    /// Backing field for Value; Show writes it directly so that a refreshed number does not pass
    /// through the setter and go back to the grid as an edit.
    /// </summary>
    private double? _value;
    /// <summary>
    /// Whether the designer stated this number, on this member and at this stage.
    /// </summary>
    [Reactive]
    private bool _isTyped;
    /// <summary>
    /// Whether the number is to be typed but has not been.
    /// </summary>
    [Reactive]
    private bool _isMissing;
    /// <summary>
    /// Whether the number in this cell is the worked value rather than one the designer typed.
    /// </summary>
    [Reactive]
    private bool _isComputed;
    [Reactive]
    private bool _canReset;
    /// <summary>
    /// Set by Show when LockedBecause gives a reason; the base class never gives one, and the
    /// topping cells give one whenever their number is worked.
    /// </summary>
    [Reactive]
    private bool _isLocked;
    /// <summary>
    /// Text shown with the cell, chosen by Show; it is null when there is no refusal, no
    /// calibration, no missing entry and no lock reason.
    /// </summary>
    [Reactive]
    private string _reason;
    /// <summary>
    /// Raised by Show when a worked number the designer did not type changes after creep was typed
    /// at another stage, so a view can react to each such change.
    /// </summary>
    [Reactive]
    private int _changeStamp;

    /// <summary>
    /// Last non-null number Show displayed, kept to compare with the next one; a blank result
    /// leaves it as it was.
    /// </summary>
    private double? _settled;

    /// <summary>
    /// The AutomationName of the cell's number box.
    /// </summary>
    public abstract string AutomationName { get; }

    public string ResetName => "Back to EC2's value";

    public double? Value
    {
        get => _value;
        set
        {
            // Skips equal assignments so that a view writing the same number back does not send a
            // fresh edit to the grid.
            if (value == _value) return;
            this.RaiseAndSetIfChanged(ref _value, value);
            // Passes the new number, or null when the box is cleared, to the grid; the flags are
            // only changed by Show.
            Edit(value);
        }
    }

    [ReactiveCommand]
    private void Reset() => Edit(null);

    [Reactive]
    private string _increment = "";
    [Reactive]
    private string _placeholder = "";

    public abstract int Decimals { get; }
    internal abstract string Quantity { get; }
    internal abstract AgeingQuantity Kind { get; }
    /// <summary>
    /// Each subclass maps these to its own quantity: HeldOf and EntryOf read the number, With
    /// writes it into an entry, ValueOf picks the worked value and IncrementOf formats the step.
    /// </summary>
    internal abstract double HeldOf(ShownAgeing shown);
    internal abstract double? EntryOf(StageAgeingEntry entry);
    internal abstract StageAgeingEntry With(StageAgeingEntry entry, double? value);
    internal abstract AgeingValue ValueOf(StageAgeing ageing);
    internal abstract string IncrementOf(double increment);

    private protected AgeingCellViewModel(Stage stage, StageGridViewModel grid)
        : base(stage, grid)
    {
    }

    private protected virtual void Edit(double? value) => Grid.EditAgeing(this, value);

    private protected virtual AgeingSource SourceOf(PrecastMember member) =>
        member.CreepShrinkage.Source;

    /// <summary>
    /// Reads this stage's entry from the entry list that belongs to the given source.
    /// </summary>
    private protected virtual double? EnteredIn(PrecastMember member, AgeingSource source) =>
        EntryOf(member.CreepShrinkage.EntriesOf(source).At(Stage));

    private protected virtual AgeingValue? ShownIn(StageGridReading reading) =>
        ValueOf(reading.Ageing[Stage]);

    private protected virtual double? HeldIn(RefusedAgeing refused) =>
        HeldOf(refused.Shown[Stage]);

    private protected virtual string? LockedBecause(PrecastMember member) => null;

    /// <summary>
    /// Only the slab's creep cell supplies a calibration; the base class gives none.
    /// </summary>
    internal virtual PhiCalibration? CalibrationOf(StageGridReading? reading, RefusedAgeing? refused) => null;

    internal void Show(PrecastMember member, StageGridReading? reading, RefusedAgeing? refused)
    {
        double? shown;

        var source = SourceOf(member);
        var entered = EnteredIn(member, source);
        var value = reading is null ? null : ShownIn(reading);
        var held = refused is null ? null : HeldIn(refused);
        var locked = LockedBecause(member);
        // A typed entry always wins. Otherwise a worked cell shows the reading's total, or the
        // refused run's held number when there is no reading, and a cell that is to be typed shows
        // nothing.
        shown = entered ?? source switch
        {
            AgeingSource.FromInputs => value?.Total.Value ?? held,
            AgeingSource.Typed => null,
            _ => throw new ArgumentOutOfRangeException(nameof(source))
        };
        // Keeps only the refusals for this cell's quantity at this stage; with no refused run the
        // list is empty.
        var refusals = refused is null
            ? []
            : refused.Refusals.Where(refusal => refusal.Concerns(Kind, Stage)).ToArray().ToImmutableArray();
        // A calibration note applies only to a worked number the designer has not typed over.
        var calibrated = source == AgeingSource.FromInputs && entered is null ? CalibrationOf(reading, refused) : null;
        // With creep at 2 decimals, a seen value of 1.234 and a new one of 1.236 round to 1.23 and
        // 1.24, so the stamp rises; 1.231 against 1.234 both give 1.23, so it does not. Nothing
        // happens if this cell has an entry, if CreepTypedIn is null or is this stage, or if
        // either number is missing.
        if (entered is null && Grid.CreepTypedIn is { } typed && typed != Stage
            && _settled is { } seen && shown is { } stale
            && Math.Round(seen, Decimals) != Math.Round(stale, Decimals))
        {
            ChangeStamp++;
        }
        if (shown is { } number) _settled = number;
        // While the grid holds a refused edit for this cell, the designer's number and the refused
        // flag are left as they are, so a refresh does not overwrite what was refused.
        if (!Grid.HoldsRefusedEdit(this))
        {
            this.RaiseAndSetIfChanged(ref _value, shown, nameof(Value));
            IsRefused = !refusals.IsEmpty;
        }
        // Refusals come first, joined one per line. Then comes calibration. A typed cell with no
        // entry gets the missing note ahead of any lock reason.
        Reason = refusals.IsEmpty
            ? calibrated is null
                ? source == AgeingSource.Typed && entered is null
                    ? StageGridCopy.TypedCellMissing(Kind)
                    : locked
                : StageGridCopy.Calibrated(calibrated)
            : string.Join(Environment.NewLine, refusals.Select(refusal => StageGridCopy.AgeingRefusalAt(refusal, Stage)));
        IsLocked = locked is not null;
        IsTyped = entered is not null;
        IsComputed = source == AgeingSource.FromInputs && entered is null;
        // A number typed over a worked one can be taken back.
        CanReset = source == AgeingSource.FromInputs && entered is not null && locked is null;
        IsMissing = source == AgeingSource.Typed && entered is null;
        // A typed entry clears the hint. A worked cell with no number yet reads "not run", and an
        // empty typed cell reads "Not stated".
        Placeholder = entered is not null ? ""
            : source switch
            {
                AgeingSource.FromInputs => shown is null ? "not run" : "",
                AgeingSource.Typed => "Not stated",
                _ => throw new ArgumentOutOfRangeException(nameof(source))
            };
        // The step is hidden when there is no reading, when a typed entry differs from the worked
        // total, or when the step equals the total. A total of 1.80 with a step of 0.40 shows the
        // step; a total of 0.40 with a step of 0.40 does not.
        Increment = value is null || (entered is { } chosen && value.Total.Value != chosen)
                    || value.Increment.Value == value.Total.Value
            ? ""
            : IncrementOf(value.Increment.Value);
    }
}

/// <summary>
/// The creep coefficient at a stage: <c>φ(t,t₀)</c>.
/// </summary>
public sealed class CreepCellViewModel : AgeingCellViewModel
{
    internal CreepCellViewModel(Stage stage, StageGridViewModel grid)
        : base(stage, grid)
    {
        AutomationName = StageGridCopy.PhiAt(stage);
    }

    public override string AutomationName { get; }
    public override int Decimals => 2;
    internal override string Quantity => "the creep coefficient";
    internal override double? EntryOf(StageAgeingEntry entry) => entry.Phi;
    internal override StageAgeingEntry With(StageAgeingEntry entry, double? value) => entry.WithPhi(value);
    internal override AgeingValue ValueOf(StageAgeing ageing) => ageing.Phi;
    internal override AgeingQuantity Kind => AgeingQuantity.Phi;
    internal override double HeldOf(ShownAgeing shown) => shown.Phi;

    /// <summary>
    /// Prefers the calibration in the current reading and falls back to the one held with the
    /// refused run.
    /// </summary>
    internal override PhiCalibration? CalibrationOf(StageGridReading? reading, RefusedAgeing? refused) =>
        reading?.Ageing[Stage].Calibration ?? refused?.Shown[Stage].Calibration;

    internal override string IncrementOf(double increment) => StageGridCopy.PhiIncrement(increment);
}

/// <summary>
/// The shrinkage strain at a stage: <c>εcs(t,t₀)·10³</c>.
/// </summary>
public sealed class ShrinkageCellViewModel : AgeingCellViewModel
{
    internal ShrinkageCellViewModel(Stage stage, StageGridViewModel grid)
        : base(stage, grid)
    {
        AutomationName = StageGridCopy.EpsCsAt(stage);
    }

    public override string AutomationName { get; }
    /// <summary>
    /// Three decimals, so Show's change check compares shrinkage to 0.001 per mille.
    /// </summary>
    public override int Decimals => 3;
    internal override string Quantity => "the shrinkage strain";
    internal override double? EntryOf(StageAgeingEntry entry) => entry.EpsCs_permille;
    internal override StageAgeingEntry With(StageAgeingEntry entry, double? value) => entry.WithEpsCs(value);
    internal override AgeingValue ValueOf(StageAgeing ageing) => ageing.EpsCs_permille;
    internal override AgeingQuantity Kind => AgeingQuantity.EpsCs;
    internal override double HeldOf(ShownAgeing shown) => shown.EpsCs_permille;

    internal override string IncrementOf(double increment) => StageGridCopy.EpsCsIncrement(increment);
}

/// <summary>
/// The same two cells read against the topping rather than the slab.
/// </summary>
public abstract class ToppingAgeingCellViewModel : AgeingCellViewModel
{
    /// <summary>
    /// Reads the topping's number from a reading; these cells replace ShownIn, so the base ValueOf
    /// does not feed what they show.
    /// </summary>
    internal abstract AgeingValue? ToppingValueOf(ToppingStageAgeing topping);

    private protected ToppingAgeingCellViewModel(Stage stage, StageGridViewModel grid)
        : base(stage, grid)
    {
    }

    private protected override void Edit(double? value) => Grid.EditToppingAgeing(this, value);

    /// <summary>
    /// The topping is typed only when the slab's creep and shrinkage are typed and the member does
    /// not use humidity for ageing; in every other case it is worked, and LockedBecause then locks
    /// it.
    /// </summary>
    private protected override AgeingSource SourceOf(PrecastMember member) =>
        member.CreepShrinkage.Source is AgeingSource.Typed && !member.UsesHumidityForAgeing()
            ? AgeingSource.Typed
            : AgeingSource.FromInputs;

    /// <summary>
    /// A worked topping cell never has an entry, so CanReset always stays false for it.
    /// </summary>
    private protected override double? EnteredIn(PrecastMember member, AgeingSource source) =>
        source switch
        {
            AgeingSource.FromInputs => null,
            AgeingSource.Typed => EntryOf(member.CreepShrinkage.ToppingTyped.At(Stage)),
            _ => throw new ArgumentOutOfRangeException(nameof(source))
        };

    /// <summary>
    /// Empty when the reading has no topping part for this stage.
    /// </summary>
    private protected override AgeingValue? ShownIn(StageGridReading reading) =>
        reading.Ageing[Stage].Topping is { } topping ? ToppingValueOf(topping) : null;

    /// <summary>
    /// No held value: a worked topping cell with no reading shows nothing and reads "not run".
    /// </summary>
    private protected override double? HeldIn(RefusedAgeing refused) => null;

    private protected override string? LockedBecause(PrecastMember member) =>
        SourceOf(member) == AgeingSource.FromInputs
            ? "Worked out from the topping's concrete, the humidity and its age since casting. To type it, type the slab's creep and shrinkage too."
            : null;
}

/// <summary>
/// The topping's creep.
/// </summary>
public sealed class ToppingCreepCellViewModel : ToppingAgeingCellViewModel
{
    internal ToppingCreepCellViewModel(Stage stage, StageGridViewModel grid)
        : base(stage, grid)
    {
        AutomationName = StageGridCopy.ToppingPhiAt(stage);
    }

    public override string AutomationName { get; }
    public override int Decimals => 2;
    internal override string Quantity => "the topping's creep coefficient";
    internal override double? EntryOf(StageAgeingEntry entry) => entry.Phi;
    internal override StageAgeingEntry With(StageAgeingEntry entry, double? value) => entry.WithPhi(value);
    internal override AgeingValue ValueOf(StageAgeing ageing) => ageing.Phi;
    /// <summary>
    /// The total and the step are the same number, so Show never displays a step for topping creep.
    /// </summary>
    internal override AgeingValue? ToppingValueOf(ToppingStageAgeing topping) =>
            new AgeingValue(topping.PhiSinceComposite, topping.PhiSinceComposite, topping.Origin);
    internal override AgeingQuantity Kind => AgeingQuantity.Phi;
    internal override double HeldOf(ShownAgeing shown) => shown.Phi;

    internal override string IncrementOf(double increment) => StageGridCopy.PhiIncrement(increment);
}

/// <summary>
/// The topping's shrinkage strain.
/// </summary>
public sealed class ToppingShrinkageCellViewModel : ToppingAgeingCellViewModel
{
    internal ToppingShrinkageCellViewModel(Stage stage, StageGridViewModel grid)
        : base(stage, grid)
    {
        AutomationName = StageGridCopy.ToppingEpsCsAt(stage);
    }

    public override string AutomationName { get; }
    public override int Decimals => 3;
    internal override string Quantity => "the topping's shrinkage strain";
    internal override double? EntryOf(StageAgeingEntry entry) => entry.EpsCs_permille;
    internal override StageAgeingEntry With(StageAgeingEntry entry, double? value) => entry.WithEpsCs(value);
    internal override AgeingValue ValueOf(StageAgeing ageing) => ageing.EpsCs_permille;
    /// <summary>
    /// Unlike topping creep, the step here comes from its own field and can be shown.
    /// </summary>
    internal override AgeingValue? ToppingValueOf(ToppingStageAgeing topping) =>
            new AgeingValue(topping.EpsCsSinceComposite_permille, topping.ShrinkageIncrement_permille,
                topping.Origin);
    internal override AgeingQuantity Kind => AgeingQuantity.EpsCs;
    internal override double HeldOf(ShownAgeing shown) => shown.EpsCs_permille;
    internal override string IncrementOf(double increment) => StageGridCopy.EpsCsIncrement(increment);
}

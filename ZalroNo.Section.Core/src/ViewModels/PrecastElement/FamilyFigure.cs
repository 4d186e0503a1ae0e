using System.Collections.Immutable;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>A family's cell reduced to what is drawn there: the figure, how full to draw it, and what is said alongside it.</summary>
/// <param name="Text">What the cell says.</param>
/// <param name="Fails">True when a member of just this family fails: the whole family then fails.</param>
/// <param name="Fraction">Share of the bar that is filled for this one family. Zero when there is no bar.</param>
/// <param name="Band">How that bar is coloured. <see cref="UtilizationBand.Neutral"/> for a word cell, and it has no bar.</param>
/// <param name="Note">What the cell cannot say for itself; empty when it needs no saying.</param>
/// <param name="IsWord">True when <paramref name="Text"/> is a word rather than ≤100%. There is no utilisation to show, so there is no bar.</param>
/// <param name="Marker">A short tag beside the cell, such as <c>by test</c> or the governing check's name; null when there is none.</param>
public sealed record FamilyFigure(string Text, bool Fails, double Fraction, UtilizationBand Band, string? Note, bool IsWord, string? Marker)
{
    /// <summary>The cell of a member that stops at an upstream check, so this family's word has not been printed.</summary>
    private static FamilyFigure NotYet { get; } = new("-", Fails: false, Fraction: 0, UtilizationBand.Neutral, null, IsWord: false, Marker: null) { IsNotYet = true };
    /// <summary>
    /// This is a shared cell that fails without a bar, because IsWord and a zero fraction keep
    /// HasBar false despite the Fail band.
    /// </summary>
    private static FamilyFigure CouldNotBeChecked { get; } = new("fails", Fails: true, Fraction: 0, UtilizationBand.Fail, "A check in this family could not be checked, so the family fails. The note under the member says why.", IsWord: true, Marker: null);
    /// <summary>True when the cell draws a bar. A word cell, such as <c>&lt;= 100%</c> or <c>by test</c>, draws none.</summary>
    public bool HasBar => !IsWord && Band != UtilizationBand.Neutral && Fraction > 0;
    /// <summary>The value this cell waits for. Null when it is settled.</summary>
    public AwaitedInput? Awaits { get; init; }
    /// <summary>The foot to read for this cell's <see cref="Awaits"/>; null when it is settled.</summary>
    public string? Link => Awaits is null ? null : PrecastElementCopy.NeedsInput(Awaits);
    /// <summary>What the <see cref="Link"/> is after the asterisk; null when this cell is settled.</summary>
    public string? Need => Awaits is null ? null : PrecastElementCopy.AwaitedShort(Awaits);
    /// <summary>True when the settled word of <see cref="Text"/> is the whole of what is said, for example <c>not stated</c>.</summary>
    public bool IsLink { get; init; }
    /// <summary>What is said where two readings of the same member could be mistaken for one: the whole-member reading held aside from the per-family word. Null when it adds nothing.</summary>
    public string? Aside { get; init; }
    /// <summary>Marks the cell as waiting for the given input; a blank or <c>Not stated</c> word then becomes a link. Unchanged when there is no input.</summary>
    public FamilyFigure Awaiting(AwaitedInput? input) => input is null ? this : this with { Awaits = input, IsLink = IsLink || Text.Length == 0 || Text == "Not stated" };

    /// <summary>Adds the reasons why checks in this family did not run to the note, and says beside the cell how many did not run. Unchanged when there is no reason.</summary>
    public FamilyFigure NotRunHere(int checks, ImmutableArray<string> why) => why.IsEmpty ? this : this with
    {
        Aside = checks > 0 && Text != "not run" ? PrecastElementCopy.FamilyNotRun(checks) : Aside,
        Note = string.Join(Environment.NewLine, new[] { Note }.Concat(why).OfType<string>()),
    };

    /// <summary>A cell where the member stops at an upstream check, so that this family's word has not been printed.</summary>
    public bool IsNotYet { get; init; }

    /// <summary>The cell for a member in this family: its figure when it has a reading, a word when it has none, and a dash while its checks are still running.</summary>
    public static FamilyFigure Of(FamilyReading? reading, bool hasGap, Absence absence, bool measured, bool running, bool waiting = false)
    {
        // An unmeasured member shows a dash while its checks run. When it is waiting, it shows an
        // empty word, which Awaiting turns into a link. Otherwise it shows not run.
        if (!measured) { if (running) { return NotYet; } if (waiting) { return Word("", null); } return Word("not run", null); }
        // A known failure is placed ahead of the gap test so that it keeps its own figure and
        // governing check instead of the generic fails word.
        if (reading is not null && reading.Fails) { return Figure(reading, null); }
        // Unusable data on this member's carrier card.
        if (hasGap) { return CouldNotBeChecked; }
        if (reading is null) { return Absent(absence); }
        // A pass that rests on test evidence shows a word, not a utilisation.
        if (reading is not null && !reading.Fails && reading.PassesOnTestEvidence) { var passed = reading; return Word("by test", PrecastElementCopy.OnTestResults(passed.Governing)); }
        return Figure(reading, null);
    }

    /// <summary>Like <see cref="Of"/> but for the Detailing report: a passing cell reads <c>passes</c> with its worst ratio in the note, and a failing cell names its governing check.</summary>
    /// <param name="strandsAsPlaced">True when the strand layout was taken as placed, so concrete cover and strand spacing are not checked in this file.</param>
    public static FamilyFigure OfDetailing(FamilyReading? reading, bool hasGap, Absence absence, bool measured, bool running, bool strandsAsPlaced, bool waiting = false)
    {
        // The accepted-as-placed wording is added only to measured cells. A dash or not run keeps
        // its own meaning.
        var cell = DetailingOf(reading, hasGap, absence, measured, running, waiting);
        // Accepted as placed: the word stands for an inspection that was never run.
        return measured && strandsAsPlaced ? cell with { Marker = cell.Marker ?? "accepted as placed", Note = string.Join(Environment.NewLine, new[] { cell.Note, "Accepted as placed: concrete cover and strand spacing are not checked in this file. Overview, Project, Concrete cover and strand spacing." }.OfType<string>()) } : cell;
    }

    /// <summary>The cell before the accepted-as-placed words above are added.</summary>
    private static FamilyFigure DetailingOf(FamilyReading? reading, bool hasGap, Absence absence, bool measured, bool running, bool waiting)
    {
        // Reusing Of keeps the order of the running, waiting, failing, gap and absence branches
        // the same in both reports.
        var cell = Of(reading, hasGap, absence, measured, running, waiting);
        // An unmeasured member or one with no reading keeps its dash or word unchanged.
        if (!measured || reading is null) { return cell; }
        // A failing cell names its governing check.
        if (reading.Fails) { return cell with { Marker = reading.Governing.DisplayName }; } if (hasGap) { return cell; }
        // The passing reading edited to the Detailing convention.
        var byTest = reading.PassesOnTestEvidence || reading.ByTest != null;
        // A pass on test evidence gets no worst-ratio note. Otherwise the ratio comes before any
        // existing note, and nulls are dropped.
        var notes = new[] { reading.PassesOnTestEvidence ? null : PrecastElementCopy.WorstDetailingRatio(reading.Governing.DisplayName, ResultText.EtaFigure(reading.Worst)), cell.Note };
        // A passing Detailing cell becomes a word with no bar: Neutral and a zero fraction make
        // HasBar false.
        return cell with { Text = "passes", IsWord = true, Band = UtilizationBand.Neutral, Fraction = 0, Note = string.Join(Environment.NewLine, notes.OfType<string>()), Marker = byTest ? "by test" : null };
    }

    /// <summary>The word cell for a member that has no reading in this family.</summary>
    private static FamilyFigure Absent(Absence absence) => absence switch
    {
        Absence.NotRun => Word("not run", "No check in this family ran. The note under the member says why."),
        Absence.NotComputed => Word("not computed", "Every check in this family that applies to this member is one this preview does not compute. The note under the member names them."),
        Absence.NotStated s => Word("Not stated", PrecastElementCopy.NotStatedFamilyNote(s.Input)) with { Awaits = s.Input, IsLink = true },
        Absence.DoesNotApply or null => Word("n/a", "No check in this family gave a utilisation for this member: none applies to it."),
        _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(absence),
    };
    /// <summary>
    /// A word cell never fails and never draws a bar.
    /// </summary>
    private static FamilyFigure Word(string word, string? note) => new(word, Fails: false, Fraction: 0, UtilizationBand.Neutral, note, IsWord: true, Marker: null);

    /// <summary>Builds the figure for a member that has this family's reading.</summary>
    /// <param name="reading">The member's governing check in the family.</param>
    /// <param name="note">Text added to the cell's note; null when there is none.</param>
    private static FamilyFigure Figure(FamilyReading? reading, string? note)
    {
        // A failing reading is coloured Fail. A reading whose worst utilisation reaches 0.85 is
        // coloured Warning, and anything lower is Ok. For example, 0.60 gives Ok.
        var band = reading?.Fails == true ? UtilizationBand.Fail : reading?.Worst.Reaches(UtilizationBands.DefaultWarning) == true ? UtilizationBand.Warning : UtilizationBand.Safe;
        // The by-test marker and note are shown only when the reading does not fail.
        var byTest = reading is { Fails: false } ? reading.ByTest : null;
        // An unbounded utilisation with a stated cause has no bar: the cell says fails and its sentence goes in the note.
        var stated = reading?.Worst is RowUtilization.Unbounded { Cause: UnboundedCause.Stated s } ? s.Sentence : null;
        // The notes are ordered as stated cause, caller's note, then the by-test sentence. The
        // note is null when all three are absent.
        var notes = new[] { stated, note, byTest is null ? null : PrecastElementCopy.OnTestResults(byTest) }.OfType<string>().ToList();
        // Only Of calls this, and Of returns earlier when there is no reading, so the
        // null-forgiving reads hold. The cell is a word only when a stated cause replaces the
        // figure.
        return new(stated is null ? ResultText.EtaFigure(reading!.Worst) : "fails", reading!.Fails, reading.Worst.BarFill, band, notes.Count == 0 ? null : string.Join(Environment.NewLine, notes), stated is not null, byTest is null ? null : "by test");
    }
}

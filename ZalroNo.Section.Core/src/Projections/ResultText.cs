using System;
using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.ViewModels;
using ZalroNo.Section.Core.ViewModels.PrecastElement;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Combinations;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The engine-side vocabulary a results page states a result as: the cause a check did not run
/// for, the stage and stage set and combination and clause it naming, the check's percentage, and
/// the note a running law leaves on a row.
/// </summary>
/// <remarks>
/// <para>
/// It is what keeps a page from saying something the engine cannot: a resistance the engine never
/// gave is not a 0.0%, the combination a stage runs under is named once rather than reconstructed
/// at each placement, and a note is the finding itself. Each piece is one a domain object already
/// has a name for, so the run's sentences, the page's captions, and the stage grid's markers agree
/// without a second rendering of any of them.
/// </para>
/// </remarks>
public static class ResultText
{
    /// <summary>What a value reads as where the check does not apply.</summary>
    public const string NotApplicable = "n/a";

    /// <summary>What a check that has not run is called where no reason for it is printed.</summary>
    public const string NotRun = "not run";

    /// <summary>What a value is called where no producer has stated it.</summary>
    public const string NotComputed = "not computed";

    /// <summary>What a value reads as where no one has stated it.</summary>
    public const string NotStated = "Not stated";

    /// <summary>What a staged bar with no stated value reads as in a reading where the rule left no η.</summary>
    public const string NotYet = "-";

    /// <summary>What a design meets by a detailing test rather than by an analysis combination.</summary>
    public const string ByTest = "by test";

    /// <summary>
    /// The reason a <see cref="GapCause.NoneGiven"/> gap prints where no clause was named.
    /// </summary>
    public const string NoResultGiven = "the check gave no result there";

    /// <summary>What a bar's disclosed run is called where the analysis stopped on an error.</summary>
    public const string StepFaulted = "the analysis stopped on an error there";

    /// <summary>
    /// The normative document the reinforcement and stress examples bind.
    /// </summary>
    public const string Eurocode2 = "EN 1992-1-1";

    /// <summary>
    /// The normative standard the hollow-core planks bind.
    /// </summary>
    public const string HollowCore = "EN 1168";

    /// <summary>
    /// What an unbounded η reads as on a row where the ratio marks the row and its sentences are
    /// composed beside it, rather than a detail inside one sentence as it is in a ledger line.
    /// </summary>
    public const string Unbounded = "∞";

    /// <summary>
    /// The labels a results note leads its sentence with, one per
    /// <see cref="RowNoteSeverity"/>.
    /// </summary>
    public const string Note = "NOTE";

    /// <summary>See <see cref="Note"/>.</summary>
    public const string Warn = "WARN";

    /// <summary>See <see cref="Note"/>.</summary>
    public const string Fails = "FAILS";

    /// <summary>What a warning note reads as beside the value it flags.</summary>
    public const string WarnGlyph = "▵";

    /// <summary>What separates two marks set beside one value.</summary>
    public const string MarkSeparator = ",";

    /// <summary>
    /// Reads a percentage a result stated from the clause, set beside the check's answer where
    /// <paramref name="evidence"/> shows the run's own finding replaced it.
    /// </summary>
    /// <remarks>
    /// A bare percentage under a test-based answer reads as the answer's own number, which it is
    /// not. Owned here, beside the <see cref="ByTest"/> gap, so the readings that print it compose
    /// one reading rather than two.
    /// </remarks>
    public static string PassesOnTestEvidence(string percent, ProducersEvidence evidence)
        => percent + " by the clause; passes " + DetailingCopy.ByTestLabel(evidence) + ".";

    /// <summary>
    /// Composes what did not run with the cause, set where the reading prints the reason where the
    /// check did not complete:
    /// <c>"Shear and torsion did not run at EL1 Section 1: the section has no bending
    /// resistance in the fire case"</c>.
    /// </summary>
    public static string DidNotRun(string checks, string at, string inStages, string cause)
        => DidNotRun(DidNotRun(checks, at, inStages), cause);

    /// <summary>
    /// Joins a <see cref="DidNotRun(string, string, string)"/> reading and its cause
    /// (<c>"…: the reason"</c>), the one step that composes a could-not-be-checked
    /// sentence from its two halves.
    /// </summary>
    public static string DidNotRun(string whereItDidNotRun, string cause)
        => whereItDidNotRun + ": " + cause;

    /// <summary>
    /// The form of <see cref="DidNotRun(string,string,string,string)"/> without a cause, placed at
    /// the section and in the stages where given.
    /// </summary>
    public static string DidNotRun(string checks, string at, string inStages)
        => Placed(checks + " did not run", at, inStages);

    /// <summary>
    /// Names what a check could not be checked for, placed at the section and in the stages where
    /// given.
    /// </summary>
    public static string CouldNotBeChecked(string checks, string at, string inStages)
        => Placed(checks + " could not be checked", at, inStages);

    /// <summary>
    /// Only null drops a part; an empty string still prints its " at " or " in ". For example,
    /// ("Shear did not run", "EL1", null) gives "Shear did not run at EL1".
    /// </summary>
    private static string Placed(string what, string at, string inStages) => (at, inStages) switch
    {
        ({ } i, { } s) => $"{what} at {i} in {s}",
        ({ } i, null) => what + " at " + i,
        (null, { } s) => what + " in " + s,
        _ => what
    };

    /// <summary>
    /// The reason an engine check did not run, printed where the reading names the cause.
    /// </summary>
    public static string NotRunCause(GapCause cause) => cause switch
    {
        GapCause.Stated s => AsClause(s.Caveat),
        GapCause.NoFireBendingResistance => "the section has no bending resistance in the fire case",
        GapCause.NoneGiven => NoResultGiven
    };

    /// <summary>
    /// The reason a bar lands in where its equilibrium has no solution at the load, worded for one
    /// section or several.
    /// </summary>
    public static string NoEquilibrium(int sections) => sections == 1
        ? "the section's equilibrium has no solution at this load"
        : "the sections' equilibrium has no solution at this load";

    /// <summary>
    /// Removes the sentence's own "Not verified:" or "Not evaluated:" lead where it has one, so a
    /// ledger that prefixes its own verdict word does not read "Not verified: Not verified: …".
    /// </summary>
    /// <remarks>
    /// Where a lead is removed, a lowercase ASCII letter opening the remainder is raised to a
    /// capital; any other opening character passes through unchanged. A sentence without such a
    /// lead, or one that is nothing but the lead, is returned trimmed.
    /// </remarks>
    public static string WithoutUnverifiedLead(string sentence)
    {
        // The match is ordinal and case-sensitive against the trimmed sentence, so "not verified:
        // " is not a lead.
        var stripped = UnverifiedLeads.FirstOrDefault(
            lead => sentence.Trim().StartsWith(lead, StringComparison.Ordinal));
        // The slice starts after the lead's trailing space. If no lead matched, tail is null.
        var tail = stripped?.Pipe(lead => sentence.Trim()[lead.Length..]);
        // A sentence that is only the lead never matches, because trimming removes the space the
        // lead ends with. It lands here with the no-lead case.
        if (tail is not { Length: > 0 })
        {
            return sentence.Trim();
        }

        // Only an ASCII lowercase letter is raised, so "Not verified: not run" gives "Not run". A
        // Greek η or a digit passes through unchanged.
        return !char.IsAsciiLetterLower(tail[0])
            ? tail
            : $"{char.ToUpperInvariant(tail[0])}{tail[1..]}";
    }

    /// <summary>
    /// States a caveat in the cause position of a "Could not be checked:" sentence, dropping the
    /// caveat's own leads and closing stop and lowering its opening capital where the second
    /// character is lowercase (an opening run of capitals belongs to an acronym).
    /// </summary>
    public static string CouldNotBeCheckedBecause(string caveat)
        => "Could not be checked: " + AsClause(caveat) + ".";

    /// <summary>
    /// The order matters. The unverified lead comes off first, so the verb lead beneath it is the
    /// one WithoutOwnLead sees. For example, "Not verified: Shear not checked: Web too thin."
    /// becomes "Shear not checked: Web too thin.", then "Web too thin.", then "Web too thin", and
    /// finally "web too thin".
    /// </summary>
    private static string AsClause(string sentence)
    {
        // TrimEnd removes every trailing stop, not just one, so a closing "..." goes too.
        var stripped = WithoutOwnLead(WithoutUnverifiedLead(sentence)).TrimEnd('.');
        // Lowering happens only for a capital followed by a lowercase letter. "EN 1168 …" and "FE
        // model …" keep their opening capitals as acronyms. A one-character text is left as it is.
        if (stripped.Length <= 1 || !(char.IsUpper(stripped[0]) && char.IsLower(stripped[1])))
        {
            return stripped;
        }

        // The invariant culture keeps the lowering independent of the user's locale.
        return $"{char.ToLowerInvariant(stripped[0])}{stripped[1..]}";
    }

    /// <summary>
    /// Drops the verb lead a gap prefixed its reason with, so the clause stands without repeating
    /// the sentence's own lead on a caller that splices the lead it wants
    /// ("Could not be checked: ") in front.
    /// </summary>
    /// <remarks>
    /// Recognised by the first colon followed by a space, only when the text before it carries no
    /// stop, semicolon or opening parenthesis and ends in one of the <see cref="OwnLeadEnds"/>, and
    /// only when text follows; otherwise the sentence passes through unchanged.
    /// </remarks>
    static string WithoutOwnLead(string sentence)
    {
        // Only the first ": " is considered. A later colon in the text is never treated as a lead.
        var separator = sentence.IndexOf(": ", StringComparison.Ordinal);
        // -1 means there is no colon. 0 means the text opens with ": " and has no lead to drop.
        if (separator <= 0)
        {
            return sentence;
        }

        var lead = sentence[..separator];
        // A stop, semicolon or parenthesis before the colon means the colon ends a longer sentence
        // rather than a short verb lead. The ending is matched ignoring case, so "Shear Not
        // Checked" counts.
        if (lead.IndexOfAny(['.', ';', '(']) >= 0
            || !OwnLeadEnds.Any(end => lead.EndsWith(end, StringComparison.OrdinalIgnoreCase)))
        {
            return sentence;
        }

        // If nothing follows the ": ", the whole sentence is kept, so the clause is never emptied.
        return sentence[(separator + 2)..].Pipe(s => s.Length > 0 ? s : sentence);
    }

    /// <summary>
    /// The unverified leads the ledger's verdict word would otherwise double.
    /// </summary>
    private static readonly string[] UnverifiedLeads = ["Not verified: ", "Not evaluated: "];

    /// <summary>
    /// The endings a lead must have before its ": " for <see cref="WithoutOwnLead"/> to drop it.
    /// </summary>
    private static readonly string[] OwnLeadEnds = ["not checked", "not verified", "not evaluated"];

    /// <summary>
    /// The quasi-permanent combination's name, named once for every surface that prints it.
    /// </summary>
    public static string QuasiPermanent { get; } = Combination(CombinationEquationKey.Sls616);

    /// <summary>A stage's name, where the reading prints the stage a deformation was read where.</summary>
    public static string Stage(Stage stage) => Stages.Name(stage);

    /// <summary>
    /// The ages a stage runs against, as the stage grid prints them.
    /// </summary>
    public static string Ages(PrecastStageChain stages, Stage stage)
        => StageGridCopy.Ages(stages, stage);

    /// <summary>
    /// The combination a stage runs under, named where the cause names both the stage and the
    /// combination a deformation was solved under on a page that prints the set once.
    /// </summary>
    public static string Combination(CombinationEquationKey equation)
        => MemberCombinationNames.Of(equation);

    /// <summary>
    /// The combination a stage's system ran under, or empty where the stage did not run and so
    /// ran under none.
    /// </summary>
    public static string Combination(CombinationEquationKey? equation)
        => equation is { } run ? Combination(run) : "";

    /// <summary>The clause a result that carries it was checked by, its paragraph beside the verdict and η.</summary>
    public static string Clause(string clause) => ClauseCitation.Document(clause);

    /// <summary>
    /// The paragraph a result is checked by under a named clause set.
    /// </summary>
    public static string Clause(string document, string clause) => document + " §" + clause;

    /// <summary>
    /// A table of a clause set, where a reading names the table the clause points to rather than
    /// the paragraph.
    /// </summary>
    public static string Table(string document, string table) => document + " Table " + table;

    /// <summary>
    /// An annex of a clause set, where a reading names the annex the clause points to rather than
    /// the paragraph.
    /// </summary>
    public static string Annex(string document, string annex) => document + " Annex " + annex;

    /// <summary>
    /// The percentage a check ran as, the same wording the panel's verification sentences print.
    /// </summary>
    public static string Eta(RowUtilization utilization) => DesignCheckNarrativeProjection.PercentText(utilization);

    /// <summary>
    /// The bare percentage a row is flagged with, where the flag rules and the sentences that
    /// explain them are composed beside the value rather than read through it, such as "87.3"
    /// and "∞".
    /// </summary>
    public static string EtaFigure(RowUtilization utilization) => utilization switch
    {
        RowUtilization.Measured measured => Expr.FormatPercentFigure(measured.Ratio),
        RowUtilization.Unbounded => "∞"
    };

    /// <summary>Where the neutral axis lies: its depth below the top of the section, or the whole section in one state.</summary>
    public static string NeutralAxisDepth(NeutralAxisPlace place) => place switch
    {
        NeutralAxisPlace.Inside inside => "zero stress " + inside.BelowTop_mm.ToString("F1") + " mm below top",
        NeutralAxisPlace.WhollyCompressed => "whole section in compression",
        NeutralAxisPlace.WhollyInTension => "whole section in tension"
    };

    /// <summary>
    /// The notes a run's results note, most serious first, so a reading leads with a ledger
    /// failure before a warning.
    /// </summary>
    public static ImmutableArray<RowNote> Notes(DesignCheckResult check) =>
        DesignCheckRowNotes.Of(check, false)
            .Where(note => note.OnRow)
            .OrderBy(note => note.Severity switch
            {
                RowNoteSeverity.Fails => 0,
                RowNoteSeverity.Warning => 1,
                RowNoteSeverity.Info => 2
            })
            .ToArray()
            .ToImmutableArray();

    /// <summary>
    /// A note's text as a plain reading, its inline maths flattened to plain text.
    /// </summary>
    public static string NoteText(RowNote note)
    {
        // A null note is rejected here rather than passed on to Flatten.
        ArgumentNullException.ThrowIfNull(note);
        return InlineMathPlainText.Flatten(note.Text);
    }

    /// <summary>The label a note's severity prints under.</summary>
    public static string NoteWord(RowNoteSeverity severity) => severity switch
    {
        RowNoteSeverity.Info => Note,
        RowNoteSeverity.Warning => Warn,
        RowNoteSeverity.Fails => Fails
    };

    /// <summary>
    /// The numbered mark a note's value wears immediately after its number: the warning triangle
    /// where the note is a warning, followed by the note's number in superscript digits
    /// ("<c>+63%▵⁶³</c>"), and the superscript number alone for any other note
    /// ("<c>+68%⁴¹</c>").
    /// </summary>
    /// <remarks>
    /// One composition, so a surface can never number the two differently.
    /// </remarks>
    public static string NoteMark(int number, RowNoteSeverity severity) =>
        (severity switch
        {
            RowNoteSeverity.Info or RowNoteSeverity.Fails => "",
            RowNoteSeverity.Warning => WarnGlyph
        })
        + string.Concat(number.ToString(System.Globalization.CultureInfo.InvariantCulture)
            .Select(digit => "⁰¹²³⁴⁵⁶⁷⁸⁹"[digit - '0']));

    /// <summary>
    /// The check-level percentage a row is flagged with: empty where the check withholds its
    /// figure, the stated percentage where the check flagged a stage
    /// (<see cref="DesignCheckResult.FlaggedUtilization"/>) or stored a reading, and the absence's
    /// wording where what the check stored is not a reading at all
    /// (<see cref="PrecastElement.Absence.Of"/>).
    /// </summary>
    public static string Eta(DesignCheckResult check)
    {
        // A withheld figure wins over everything and prints empty. A flagged stage then forces the
        // percentage even where an absence exists. Only an unflagged check with an absence prints
        // the absence's wording.
        ArgumentNullException.ThrowIfNull(check);
        return check.Standing.WithholdsFigure
            ? ""
            : check.FlaggedUtilization || Absence.Of(check) is not { } absence
                ? Eta(check.Utilization)
                : Absent(absence);
    }

    /// <summary>
    /// What a check that carries no percentage prints in the bar's value column.
    /// </summary>
    public static string Absent(Absence absence) => absence switch
    {
        Absence.DoesNotApply => NotApplicable,
        Absence.NotStated => NotStated,
        Absence.NotComputed => NotComputed,
        Absence.NotRun => NotRun
    };
}

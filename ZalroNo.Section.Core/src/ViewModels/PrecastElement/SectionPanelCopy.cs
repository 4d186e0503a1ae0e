using System.Collections.Immutable;
using System.Globalization;
using System.Runtime.InteropServices;
using ZalroNo.Section.Core;
using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.StageSteps;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.Member;
using static ZalroNo.Section.Core.ViewModels.PrecastElement.PrecastElementCopy;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// Every word shown on the section screen: the panel, the picker, the stress
/// plane and the camber. One place, so the wording is reviewed as a whole
/// rather than scattered through three view models.
public static class SectionPanelCopy
{
    /// Both panels close from the same X, so the word is shared too.
    public const string Close = "Close the section";

    public const string StageLabel = "Stage";
    public const string NextStage = "Draw the next stage";

    /// The stage picker's "At" heading and its age-indexed choice, holding
    /// the section still while the age moves.
    public const string AtHeading = "At";
    public const string EveryStage = "Every stage";

    /// State words, lower-case mid-sentence and capitalised at a start.
    public const string Uncracked = "uncracked";
    public const string Cracked = "cracked";
    public const string NotSolved = "not solved";
    public const string NoCheckHere = "no check here";

    /// What a drag along the deck does outside the two picker gates.
    public const string PickHint = "Drag along the slab, or pick a check above.";

    /// The stress-plane window's wording.
    public const string StressPlane = "Strain and stress";
    public const string ZeroStressLine = "σ = 0";
    public const string TotalStrain = "total ε";
    public const string ElasticStrain = "elastic ε";

    /// What second instant an age-indexed line comes from, under the figure.
    public const string StepReference = "Age-adjusted effective modulus, one step per stage";

    /// The stage did not solve, so there is nothing to place a line from.
    public const string StressPlaneNotSolved =
        "This stage did not solve, so there is no strain and stress to draw.";

    /// The camber figures' columns, rows and units.
    public const string CamberSection = "x, m";
    public const string CamberLength = "Δx, m";
    public const string CamberUnitMoment = "m̄, m";

    /// The neutral axis depth, measured from the compressed fibre.
    public static string SectionAxisDepth(double fromCompressedFibre_mm, bool compressedFibreIsSoffit) =>
        $"neutral axis, {fromCompressedFibre_mm.ToString("F1", CultureInfo.CurrentCulture)} mm from the "
        + (compressedFibreIsSoffit ? "soffit" : "top face");

    /// A strain line's label with where its neutral axis sits.
    public static string WholeSection(string strain, NeutralAxisPlace place) =>
        $"{strain}: {ResultText.NeutralAxisDepth(place)}";

    /// Where a reading's figure stands, in the wording the member panel gives
    /// the same knowledge. A face number would be another vocabulary.
    public static string At(double x_m) => Position(x_m);

    /// The heading over the checks listed at the section.
    public const string ChecksHere = "Checks at this section";

    public const string CompressionDirection = "compression";

    /// A reading's line and its η lead the caption in black; the quieter facts
    /// follow as values.
    public const string EtaHere = "η ";

    /// Names the section outright, the way η does the comparison, rather than
    /// leaving the read re-described as the picker's reasoning.
    public const string SectionFact = "Section";
    public const string CrackingFact = "Cracking";

    /// How the reads are ordered, for a hover that has to name its company.
    public const string ChecksOrder = "failing first, then by η";

    /// The separator the ledger's "why", the note and the callout share, so the
    /// whole read translates by editing one entry.
    public const string Separator = ", ";

    /// The figure's own commands.
    public const string FitFigure = "Fit the figure";
    public const string CopyFigure = "Copy the figure";
    public const string OpenFigure = "Open the figure in its own window";

    /// The labels of the section facts listed beside a figure.
    public const string ProfileLabel = "Profile";
    public const string StrandsLabel = "Strands";
    public const string BarsLabel = "Bars";
    public const string StateBasisLabel = "Basis";
    public const string CrackingLabel = "State";

    /// One row of the quieter facts and what the section's three figures say.
    public const string NeutralAxisLabel = "Neutral axis";
    public const string StrainBasisLabel = "Strain";
    public const string SignConventionLabel = "Sign";
    public const string TensionPositiveLabel = "Tension positive";
    public const string TotalStrainBasis = "Total (creep and shrinkage)";
    public const string ElasticStrainBasis = "Elastic";
    /// <summary>
    /// WithoutSign strips exactly this text with an ordinal match. A heading that should lose its
    /// sign must end with ", tension +" character for character, as the three headings below do.
    /// </summary>
    public const string TensionPositive = ", tension +";
    public const string ElasticStrainHeading = "Elastic ε, ‰, tension +";
    public const string StrainHeading = "Total ε, ‰, tension +";
    public const string StressHeading = "σ, MPa, tension +";
    public const string NotApplicable = "Not applicable";

    public const string StageCalculation = "Stage calculation";

    /// The camber card's statement, the parts of its total, and the three
    /// Δx-long columns the pictures share.
    public const string CamberCurvature = "κ, 1/km";
    public const string CamberPrestress = "Prestress";
    public const string CamberSelfWeight = "Self-weight";
    public const string CamberTopping = "Topping";
    public const string CamberCard = "Camber";
    public const string CamberCardUnits = "midspan, up +, mm";
    public const string CamberOverTime = "Over time";
    public const string CamberRestsOn = "What it rests on";
    public const string CamberRangeTitle = "Range of the final camber";
    public const string CamberStrengthAtTransfer = "Strength at transfer";
    public const string CamberCreepCountedFrom = "Creep counted from";
    public const string CamberToppingActs = "Topping acts with the slab";
    public const string CamberTotalRow = "Camber";
    public const string CamberFinalParts = "Parts of the final camber";
    public const string CamberAddedLoads = "Added loads";
    public const string CamberCreep = "Creep";
    public const string CamberShrinkage = "Shrinkage";
    public const string CamberDifferentialShrinkage = "Differential shrinkage between topping and slab";
    public const string CamberContribution = "−κ·m̄·Δx, mm";
    public const string CamberSum = "Σ";

    /// What the camber and the range say about themselves, under the card.
    public static string CamberReference { get; } =
        ResultText.Clause("7.4.3(7)") + ", unit load at midspan";
    /// <summary>
    /// Get-only properties with initialisers are evaluated once, when the type is first used.
    /// Whatever ResultText returns at that moment is kept for the life of the process.
    /// </summary>
    public static string NotCheckedLine { get; } =
        $"{ResultText.Stage(Stage.FinalShort)} is not checked for this member.";
    public static string CamberRangeCaption { get; } =
        $"Creep and shrinkage scatter alone, 8 in 10 cases ({ResultText.Clause("fib MC2010", "5.1.9.4")})."
        + $" Not a tolerance: strand force, concrete stiffness and storage add their own.";
    public static string CamberRangeReference { get; } =
        ResultText.Clause("fib MC2010", "5.1.9.4") + ", coefficients of variation 25 % and 35 %";

    /// Why there is no figure, worded to start a sentence.
    public static string NoFigure(Absence absence) => Capitalize(ResultText.Absent(absence));

    /// What a check read's moment is read at, headed by "Mx" or "My" and a
    /// figure caption carrying its own; absent when the two notes below both
    /// read the same to the hundredth of a day.
    /// The first part is the figure's own unit: the caption carries the age.
    public static (string Unit, string Basis, string? ReadsAt) FigureMomentParts(PrecastStageChain stages, CheckedInstant figure, CheckedInstant read, Stage drawn)
    {
        var age = AgeAt(stages, drawn, figure);
        var readAge = AgeAt(stages, drawn, read);
        // The two ages are compared as formatted strings, not as instants. Two instants that print
        // the same age give one part with no ReadsAt note.
        return age == readAge
            ? (ResultText.Stage(drawn), age, null)
            : ($"{ResultText.Stage(drawn)} {Instant(figure)}", age,
               $"Checks read at {Instant(read)} ({readAge})");
    }

    /// The section's identity, three ways so the same words do not run
    /// together.
    public static ImmutableArray<SectionFact> IdentityFacts(
        TextPart profile, ImmutableArray<TextPart> strands, ReinforcementState reinforcement)
    {
        var facts = ImmutableArray.CreateBuilder<SectionFact>();
        if (!string.IsNullOrWhiteSpace(profile.Text))
        {
            facts.Add(new SectionFact(ProfileLabel, profile.Text, profile.IsCode));
        }

        // The strand parts are concatenated first and then re-split. Pieces that arrive empty or
        // padded collapse, so "7Ø12.5, , 2Ø9.3 " reads "7Ø12.5, 2Ø9.3". A whitespace-only result
        // adds no Strands row.
        var tendons = CleanDotSeparators(string.Concat(strands.Select(part => part.Text)));
        if (!string.IsNullOrWhiteSpace(tendons))
        {
            facts.Add(new SectionFact(StrandsLabel, tendons, false));
        }

        if (reinforcement.Bars.Count > 0)
        {
            facts.Add(new SectionFact(BarsLabel, CleanDotSeparators(BarsChip(reinforcement)), false));
        }

        return facts.ToImmutable();
    }

    /// The whole-section claims a strain and stress read commits to,
    /// where each was stated once before and drifts when each screen owns its
    /// own copy.
    public static ImmutableArray<SectionFact> StageStateFacts(string crackingState, NeutralAxisPlace? neutralAxis)
    {
        var facts = ImmutableArray.CreateBuilder<SectionFact>();
        // The stage state is always quasi-permanent at mean prestress. Only ReadStateFacts varies
        // the prestress case.
        facts.Add(new SectionFact(StateBasisLabel, $"{ResultText.QuasiPermanent}, mean prestress", false));
        facts.Add(new SectionFact(CrackingLabel, Capitalize(crackingState), false));
        if (neutralAxis != null)
        {
            facts.Add(new SectionFact(NeutralAxisLabel, Capitalize(ResultText.NeutralAxisDepth(neutralAxis)), false));
        }
        // Stage-state figures show total strain, matching FigureCaption's "strain includes creep
        // and shrinkage". ReadStateFacts shows elastic strain instead.
        facts.Add(new SectionFact(StrainBasisLabel, TotalStrainBasis, false));
        facts.Add(new SectionFact(SignConventionLabel, TensionPositiveLabel, false));
        return facts.ToImmutable();
    }

    /// A check read's section facts, where only the prestress case changes: a
    /// mean state says "prestress" one way and a lower characteristic state
    /// another, and the rest of the read is the same read either way.
    public static ImmutableArray<SectionFact> ReadStateFacts(
        string checkName, CharacteristicPrestressReading? prestress, NeutralAxisPlace? neutralAxis, bool cracked)
    {
        // A null reading matches the negated pattern and reads as mean prestress. Only a non-null
        // reading binds Lower, which picks lower or upper characteristic. ReadFigureCaption uses
        // the same wording, so change both together.
        var state = prestress is not { Lower: var lower }
            ? "mean prestress"
            : lower ? "lower characteristic prestress" : "upper characteristic prestress";
        var facts = ImmutableArray.CreateBuilder<SectionFact>();
        facts.Add(new SectionFact(StateBasisLabel, checkName + Separator + state, false));
        facts.Add(new SectionFact(CrackingLabel, Capitalize(cracked ? Cracked : Uncracked), false));
        if (neutralAxis != null)
        {
            facts.Add(new SectionFact(NeutralAxisLabel, Capitalize(ResultText.NeutralAxisDepth(neutralAxis)), false));
        }
        // Check reads show elastic strain, matching ReadFigureCaption's "elastic strain". The
        // stage state's basis is total strain.
        facts.Add(new SectionFact(StrainBasisLabel, ElasticStrainBasis, false));
        facts.Add(new SectionFact(SignConventionLabel, TensionPositiveLabel, false));
        return facts.ToImmutable();
    }

    /// A figure's details note: which check's ticks and moment are drawn, and
    /// the strand ceiling a held figure flags.
    public static string? FigureDetailsNote(
        CheckedStressMarks? marks, string? checkName, Stage drawn, CheckedInstant instant,
        CharacteristicPrestressReading? prestress, bool readIsDrawn, double? strandExceeded_MPa)
    {
        var notes = new List<string>();
        // Ticks are described only when the figure is not the read itself and both the marks and
        // the check name are present.
        if (!readIsDrawn && marks != null && checkName != null)
        {
            // Both ticks, so a forced ladder's position is not asserted as
            // though the demand could not sit below the limit.
            var readState = instant is CheckedInstant.StageEnd && prestress is null
                ? ", read in this state"
                : ", read at the " + Instant(instant) + " of " + ResultText.Stage(drawn)
                    + (prestress is not null ? $" at {(prestress.Lower ? "lower" : "upper")} characteristic prestress" : "");
            notes.Add($"Ticks: {marks.Demand.Symbol}{marks.Demand.Index} and {marks.Limit.Symbol}{marks.Limit.Index} of {checkName}{readState}");
        }
        if (strandExceeded_MPa is { } strandStress)
        {
            // InvariantCulture with "0" prints whole megapascals, so 1860.4 reads "1860".
            // StrandAboveItsStrength uses the same wording; change both together.
            notes.Add("Strand stress above f_pk = " + strandStress.ToString("0", CultureInfo.InvariantCulture)
                                                   + " MPa: this state holds the strand elastic");
        }
        // With no notes the result is null, not an empty string, so the caller can drop the note.
        // Two notes read "A. B.".
        return notes.Count == 0 ? null : string.Join(". ", notes) + ".";
    }

    /// Rejoins separator-joined items, dropping empty pieces and stray spaces.
    private static string CleanDotSeparators(string text) =>
        string.Join(Separator,
            text.Split(Separator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));

    /// <summary>
    /// Only the first character changes, and ToUpperInvariant keeps the current culture from
    /// altering it. Null or empty text comes back unchanged, so an empty state gives an empty
    /// value, not an exception.
    /// </summary>
    private static string Capitalize(string text) =>
        !string.IsNullOrEmpty(text) ? char.ToUpperInvariant(text[0]) + text[1..] : text;

    public static string FigureMoment(
        PrecastStageChain stages, CheckedInstant figure, CheckedInstant read, Stage drawn)
    {
        var age = AgeAt(stages, drawn, figure);
        var readAge = AgeAt(stages, drawn, read);
        // This uses the same string comparison as FigureMomentParts. Instants that format alike
        // drop the "checks read at" clause.
        return age == readAge
            ? $"{ResultText.Stage(drawn)} ({age})"
            : $"{ResultText.Stage(drawn)} {Instant(figure)} ({age}); checks read at its {Instant(read)} ({readAge})";
    }

    /// Built inside the clock's culture, so it cannot name an age the timeline
    /// resolves differently.
    private static string AgeAt(PrecastStageChain stages, Stage drawn, CheckedInstant instant) =>
        StageGridCopy.AgeAt(stages, drawn, instant is CheckedInstant.StageEnd);

    /// The state's figure. The saved image reads out of context, so its first
    /// line says which state the pictures show.
    public static string FigureCaption(string state, NeutralAxisPlace? neutralAxis) =>
        $"{ResultText.QuasiPermanent}, mean prestress; {state}{StressZero(neutralAxis)}; strain includes creep and shrinkage";

    /// The note that the read's strand ceiling is above the figure's, for a
    /// figure held to one state.
    public static string StrandAboveItsStrength(double fpk_MPa) =>
        "; strand stress above f_pk = " + fpk_MPa.ToString("0", CultureInfo.InvariantCulture)
        + " MPa: this state holds the strand elastic";

    // A physical cracked state has no neutral axis: it names none in wording.
    private static string StressZero(NeutralAxisPlace? neutralAxis) =>
        neutralAxis != null ? Separator + ResultText.NeutralAxisDepth(neutralAxis) : "";

    /// The state's figure with its strain and the demand ticked from a check's
    /// witness, so the saved image carries the same reading as the row that
    /// drew it. Both ticks, which brackets a forced ladder's position. The
    /// notice already says what the figure runs on, so the ticked caption does
    /// not restate the sign convention's second half.
    public static string MarkedFigureCaption(
        string figure, CheckedStressMarks marks, string checkName, Stage drawn,
        CheckedInstant instant, CharacteristicPrestressReading? prestress)
    {
        // This builds the same read-state wording as FigureDetailsNote. An end-of-stage read at
        // mean prestress says only "read in this state", and any other read names its instant,
        // stage and prestress bound. Keep the two in step.
        var readState = instant is CheckedInstant.StageEnd && prestress is null
            ? ", read in this state"
            : ", read at the " + Instant(instant) + " of " + ResultText.Stage(drawn)
                + (prestress is not null ? $" at {(prestress.Lower ? "lower" : "upper")} characteristic prestress" : "");
        return $"{figure}. Ticks: {marks.Demand.Symbol}{marks.Demand.Index} and {marks.Limit.Symbol}{marks.Limit.Index} of {checkName}{readState}";
    }

    /// The figure behind a read, headed with the check it came from and how it
    /// was taken. Prestress is the one reason a check has more than one figure,
    /// so the state carries its bound: "lower" or "upper" characteristic.
    public static string ReadFigureCaption(
        string checkName, CharacteristicPrestressReading? prestress, NeutralAxisPlace? neutralAxis, ReadCrack crack)
    {
        var state = prestress is not { Lower: var lower }
            ? "mean prestress"
            : lower ? "lower characteristic prestress" : "upper characteristic prestress";
        string how = crack switch
        {
            ReadCrack.Uncracked => Uncracked, ReadCrack.Cracked => Cracked,
            ReadCrack.CrackedUnder cracks => "cracked under " + cracks.Case,
        };
        return $"{checkName} as checked, {state}; {how}{StressZero(neutralAxis)}; elastic strain";
    }

    /// A face's state, named the way the prose it lands in would name it:
    /// "uncracked" lower-case, a cracked face in words.
    public static string FigureState(CrackedFace? face, Stage firstIn) =>
        face is { } cracked ? Face(cracked).ToLowerInvariant() + " face cracked in " + ResultText.Stage(firstIn) : Uncracked;

    /// The heading without the tension sign, so a coordinate column can stand
    /// under stresses and strains of its own.
    public static string WithoutSign(string heading) =>
        heading.EndsWith(TensionPositive, StringComparison.Ordinal)
            ? heading[..^TensionPositive.Length]
            : heading;

    /// A resultant's torsion cross-term on one stress read's numeral line.
    /// Two parts: the symbol inside literal prose, and a symbol-free numeral
    /// part a computed resultant carries.
    public static ImmutableArray<TextPart> IncludesTorsion(Expr torque) => ImmutableArray.Create(
        new TextPart("includes torsion, $" + torque.ToSymbol() + "$ "),
        new TextPart(torque.ResultPlainText, true));

    /// The check condition's basis after the state picker: where the stress plane was drawn.
    public static string? CheckBasis(Stage drawn, CheckedInstant instant,
        CharacteristicPrestressReading? prestress)
    {
        var state = "Read at the " + Instant(instant) + " of " + ResultText.Stage(drawn);
        // An end-of-stage read at mean prestress is the default basis, so it gets no line. A
        // characteristic prestress adds a second line after a newline.
        return instant is CheckedInstant.StageEnd && prestress is null
            ? null
            : prestress is null ? state : state + ".\n" + PrestressBondCopy.DrawnAt(prestress);
    }

    /// <summary>
    /// This switch has no default arm. A CheckedInstant other than start or end throws
    /// SwitchExpressionException rather than printing a word.
    /// </summary>
    private static string Instant(CheckedInstant instant) => instant switch
    {
        CheckedInstant.StageStart => "start",
        CheckedInstant.StageEnd => "end",
    };

    /// A listed check's group, written once here rather than at every panel.
    public static string? Group(string name, int count) => count != 0 ? $"{name} ({count})" : null;
    /// <summary>
    /// A zero count gives null, as Group does, so the caller can leave the entry out instead of
    /// showing "0 failing".
    /// </summary>
    public static string? Failing(int count) => count != 0 ? $"{count} failing" : null;

    /// The counts after the section's failing count, in the order that reads
    /// as "what does not apply, what passes".
    public static string? CountsAfterFailing(Absence? noFigure, int notRun, int passing) =>
        string.Join(Separator, new[]
            {
                noFigure != null && notRun != 0 ? $"{notRun} {ResultText.Absent(noFigure)}" : null,
                passing != 0 ? $"{passing} passing" : null,
            }.OfType<string>())
        is { Length: > 0 } counts ? counts : null;

    public static string NoChecks(Stage stage) =>
        "No check at " + ResultText.Stage(stage) + " reaches this section.";

    public static string CrackedLine(CrackedFace face, Stage firstIn) =>
        Face(face) + " face cracked in " + ResultText.Stage(firstIn) + ".";

    public static string UncrackedLine(Stage drawn) =>
        "Uncracked through " + ResultText.Stage(drawn) + ".";

    public static string SkippedLine(Stage failedIn) =>
        "Not solved from " + ResultText.Stage(failedIn) + " on: the section did not solve there.";

    /// <summary>
    /// "cracks" means the face opens at this point, and "cracked" means it was already open.
    /// </summary>
    public static string Cracks(CrackedFace face, bool opensHere) => opensHere
        ? "cracks, " + Face(face).ToLowerInvariant()
        : "cracked, " + Face(face).ToLowerInvariant();

    public static ImmutableArray<TextPart> Caption(TextPart profile, ImmutableArray<TextPart> strands, ReinforcementState reinforcement)
    {
        // The profile and its separator always lead. Bars bring their own leading separator from
        // BarsIn, so they add nothing when there are no bars.
        var parts = new List<TextPart> { profile, new TextPart(Separator) };
        parts.AddRange(strands.Select(part => part with { Text = KeptWhole(part.Text) }));
        parts.AddRange(BarsIn(reinforcement));
        // The list is wrapped without a copy, so it must not be written after this line. A fresh
        // array from ToArray keeps that true.
        return ImmutableCollectionsMarshal.AsImmutableArray(parts.ToArray());
    }

    /// <summary>
    /// The separator goes inside KeptWhole on purpose. KeptWhole splits on it, so the leading ", "
    /// becomes an empty first piece that is joined back unchanged. Only the spaces inside the bar
    /// names become non-breaking, so a wrap can still fall after the comma.
    /// </summary>
    private static ImmutableArray<TextPart> BarsIn(ReinforcementState reinforcement) =>
        reinforcement.Bars.Count == 0
            ? ImmutableArray<TextPart>.Empty
            : ImmutableArray.Create(new TextPart(KeptWhole(Separator + BarsChip(reinforcement))));

    /// Non-breaking spaces inside strand and bar names, so a wrap always falls
    /// between objects and never inside one.
    private static string KeptWhole(string text) =>
        string.Join(Separator, text.Split(Separator).Select(piece => piece.Replace(' ', '\u00A0')));

    /// The stress plane, where the section's reading stays on one line: the
    /// station's caption beside what the plane holds. The section is bolder
    /// than the reading is.
    public static string StressPlaneWindow(string section, string heading) => section + Separator + heading;

    /// The stress plane's title at the end of a stage.
    public static string StressPlaneAt(Stage stage) => "Strain and stress at the end of " + ResultText.Stage(stage);

    /// The steps are the same object as the stress plane's rows, so their
    /// wording is the stress plane's, and a translation touches one word
    /// rather than parallel copies.
    public static string StepName(Stage stage) => "How " + ResultText.Stage(stage) + "'s strain and stress are worked out";
    public static string StepLink(Stage stage) => "Show how " + ResultText.Stage(stage) + "'s strain and stress are worked out";
    /// <summary>
    /// InvariantCulture keeps the point as the decimal mark, so x = 7.5 reads "x = 7.50 m" in any
    /// culture.
    /// </summary>
    public static string StepTitle(double x_m, Stage stage) =>
        string.Create(CultureInfo.InvariantCulture, $"Strain and stress, {ResultText.Stage(stage)} at x = {x_m:0.00} m");
    /// <summary>
    /// The default stage gives an empty description, not a sentence naming it.
    /// </summary>
    public static string StepDescription(Stage stage) =>
        stage == default ? "" :
            "Only " + ResultText.Stage(stage) + "'s own steps are worked here; the stages before it enter as their values.";
    public static string CamberTitle(NamedAge age) => "Camber at " + NamedAges.Name(age);

    /// The restraint the figures integrated over.
    public static string CamberSupports(Stage stage, double left_m, double right_m, int sections) =>
        string.Create(CultureInfo.InvariantCulture,
            $"Integrated over {sections} sections on the {ResultText.Stage(stage)} supports at x {left_m:0.00} m and {right_m:0.00} m.");
    /// <summary>
    /// Here "0.#" drops a trailing zero, so 1 reads "1 years" and 1.25 reads "1.3 years".
    /// </summary>
    public static string CamberFinalAt(double years) =>
        string.Create(CultureInfo.InvariantCulture, $"final, at {years:0.#} years");

    /// A range's two ends. Millimetres: what a span is set to, and what it
    /// is checked against afterwards.
    public static string CamberRange(double low_mm, double high_mm)
    {
        // A narrow range keeps one decimal so its two ends stay apart.
        var digits = high_mm - low_mm >= 2.0 ? "0" : "0.0";
        // Both ends share one format. For example, 3.4 to 7.6 reads "Could be 3 to 8 mm", while
        // 11.6 to 12.4 keeps a decimal and reads "11.6 to 12.4" instead of "12 to 12".
        return $"Could be {low_mm.ToString(digits, CultureInfo.InvariantCulture)} to {high_mm.ToString(digits, CultureInfo.InvariantCulture)} mm";
    }
    /// The parts table's title, which names the age the camber was counted
    /// from, and what that age is called.
    public static string CamberPartsAt(string name, string moment) => "Parts at " + name.ToLowerInvariant() + Separator + moment;

    /// A camber's age. Culture-invariant, so it cannot disagree with the
    /// timeline's grid.
    public static string CamberDays(double age_days) =>
        age_days.ToString("0.##", CultureInfo.InvariantCulture) + " d";

    /// The concrete strength the camber uses, and where it comes from: stated,
    /// taken from the grade, or the age at which the grade reaches it.
    public static string CamberStatedStrength(double strength_MPa, double age_days) =>
        string.Create(CultureInfo.InvariantCulture, $"{strength_MPa:0.#} MPa at {CamberDays(age_days)}, stated");
    public static string CamberGradeStrength(double strength_MPa, double age_days) =>
        string.Create(CultureInfo.InvariantCulture, $"{strength_MPa:0.#} MPa at {CamberDays(age_days)}, from the grade");
    public static string CamberMaturedAge(double age_days, string grade, double strength_MPa) =>
        string.Create(CultureInfo.InvariantCulture, $"{CamberDays(age_days)}, the age {grade} reaches {strength_MPa:0.#} MPa");

    public static string CamberAtRelease(double age_days) =>
        $"{CamberDays(age_days)}, at release";
    public static string CamberToppingFrom(double from_days, double afterErection_days) =>
        "from " + CamberDays(from_days) + Separator + CamberDays(afterErection_days) + " after erection";

    /// Curvature per kilometre and lengths in millimetres, signed.
    public static string PerKilometre(double perMetre) =>
        (perMetre * 1000.0).ToString("+0.000;-0.000;0.000", CultureInfo.InvariantCulture);
    /// <summary>
    /// The three format sections sign a value explicitly, and zero prints unsigned. For example,
    /// 0.0123 m reads "+12.30" and -0.0045 m reads "-4.50". PerKilometre follows the same pattern
    /// with three decimals: 0.00012 per metre reads "+0.120".
    /// </summary>
    public static string Millimetres(double metres) =>
        (metres * 1000.0).ToString("+0.00;-0.00;0.00", CultureInfo.InvariantCulture);

    private static string Face(CrackedFace face) => face switch
    {
        CrackedFace.Top => "Top",
        CrackedFace.Bottom => "Bottom",
    };
}

/*
 * Turns the precast element model into the English text the window shows: verdicts, run cards,
 * missing and awaited inputs, chips for bars and strands, prestress and transfer settings,
 * humidity, fire, profile refusals and the plan page's cut-block wording. PlanCopy serves the plan
 * page, PrecastElementCopy serves everything else, and OwnStrandSizeOption builds its option
 * labels from the strand catalog through PrecastElementCopy.OwnStrandSizeOption. Every member is a
 * static function of its arguments, so the same input gives the same text and no call order
 * matters. Numbers go through the invariant culture, so a point is the decimal sign in any locale.
 * The static properties are computed once, when their type first initialises.
 */
using System.Collections.Immutable;
using System.Globalization;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.Services.Import;
using ZalroNo.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// One prestress size, for the choice of the size of a strand the file does
/// not define: the diameter, and its label.
public sealed record OwnStrandSizeOption(double Diameter_mm, string Label)
{
    /// <summary>
    /// This is built once, in catalog order: Item1 is the diameter and Item2 goes to the label.
    /// </summary>
    public static ImmutableArray<OwnStrandSizeOption> All { get; } = StrandSizeCatalog.Strands
        .Select(strand => new OwnStrandSizeOption(
            strand.Item1, PrecastElementCopy.OwnStrandSizeOption(strand.Item1, strand.Item2)))
        .ToImmutableArray();

    /// <summary>
    /// Diameters within 0.05 mm count as equal. With no match the result is null, and if two
    /// catalog sizes fall within 0.05 the first one wins.
    /// </summary>
    public static OwnStrandSizeOption Of(double diameter_mm) =>
        All.FirstOrDefault(option => Math.Abs(option.Diameter_mm - diameter_mm) < StrandSizeCatalog.EquallyNear_mm);
}

/// The words the plan page speaks.
public static class PlanCopy
{
    /// <summary>
    /// Fixed captions with no placeholders, used as they stand. View names the choice; Elevation
    /// and Plan are the words offered under it.
    /// </summary>
    public const string View = "View";
    public const string Elevation = "Elevation";
    public const string Plan = "Plan";
    public const string CutBlockTool = "Cut block";
    /// <summary>
    /// Repeats CutBlockTool's text as its own literal, so changing one caption leaves the other as
    /// it was.
    /// </summary>
    public const string CutBlockToolTip = "Cut block: drag a rectangle in plan";
    public const string Heading = "Plan, seen from above";
    public const string LeftEdge = "left edge";
    public const string RightEdge = "right edge";
    /// <summary>
    /// AxisKey and Along both hold "x" but are separate constants, so the key and the block field
    /// can be reworded apart.
    /// </summary>
    public const string AxisKey = "x";
    public const string Centre = "centre";
    public const string CoreKey = "core";
    public const string DebondedStrandKey = "debonded strand";
    public const string BarKey = "bar";
    /// <summary>
    /// Goes with RemovedKey and the other keys as legend entries for what the plan draws.
    /// </summary>
    public const string StrandKey = "strand, broken where a block cuts it";
    public const string RemovedKey = "cut block, removed";
    public const string PointLoadKey = "point load";
    public const string LoadStripKey = "load strip";
    public const string SlabInPlan = "Slab in plan, with its cut blocks";
    public const string Remove = "Remove";
    /// <summary>
    /// Remove and Close are the two actions offered on a picked cut block.
    /// </summary>
    public const string Close = "Close the cut block";

    // The block's fields, and the dragged rectangle's Note's.
    public const string Along = "x";
    /// <summary>
    /// Across pairs with Along as the two plan directions a block's extent is read in.
    /// </summary>
    public const string Across = "y";
    /// <summary>
    /// A non-ASCII arrow that sits between the from and to figures of a range.
    /// </summary>
    public const string To = "→";
    /// <summary>
    /// Metres goes with the along-length figures, while FromTheLeftEdge carries millimetres for the
    /// across figures.
    /// </summary>
    public const string Metres = "m";
    public const string FromTheLeftEdge = "mm from the left edge";
    /// <summary>
    /// FromX to ToY label the block's four edit fields: two along the length, two across from the
    /// left edge.
    /// </summary>
    public const string FromX = "Cut block, x from";
    public const string ToX = "Cut block, x to";
    public const string FromY = "Cut block, y from";
    public const string ToY = "Cut block, y to";
    /// <summary>
    /// The prompt shown while the Cut block tool is active, naming Esc as the way out.
    /// </summary>
    public const string Cutting = "Drag a rectangle over the slab to cut a block; Esc stops";

    /// Joins one caption to the text already spoken.
    public static string Joined(string caption) => ". " + caption;

    /// "left edge", with its free edge named too.
    public static string Edge(string edge, bool free) => free ? edge + ", free" : edge;

    /// <summary>
    /// Any case without top, including neither, reads "bottom".
    /// </summary>
    public static string BarLayers(bool top, bool bottom) =>
        top && bottom ? "top and bottom" : top ? "top" : "bottom";

    /// <summary>
    /// 0 and 1 have their own wording. Any other count takes the plural arm, so 3 reads "3 cut
    /// blocks, pick one to edit it".
    /// </summary>
    public static string Caption(int blocks) => blocks switch
    {
        0 => "No cut block, the Cut block tool drags one",
        1 => "1 cut block, pick it to edit it",
        _ => $"{blocks} cut blocks, pick one to edit it",
    };

    /// What the tree names a block.
    public static string Name(int index) => $"Cut block {index + 1}";

    /// <summary>
    /// The invariant culture keeps a point as the decimal sign, and "0.###" shows up to three
    /// decimals, so 2.5 gives "2.5" and 2.12345 gives "2.123".
    /// </summary>
    public static string EndsBeforeItStarts(double fromX_m) =>
        $"The block must end past x = {fromX_m.ToString("0.###", CultureInfo.InvariantCulture)} "
        + "m, where it starts.";

    /// <summary>
    /// index is zero-based, so 0 reads "cut block 1".
    /// </summary>
    public static string Labelled(int index, PrecastCutBlock block) =>
        $"cut block {index + 1}, {AcrossOf(block)}";

    /// <summary>
    /// Both ends are rounded to whole millimetres, so 1234.6 gives "1235".
    /// </summary>
    public static string AcrossOf(PrecastCutBlock block) =>
        $"y {block.FromLeftEdge_mm.ToString("0", CultureInfo.InvariantCulture)}-"
        + block.ToLeftEdge_mm.ToString("0", CultureInfo.InvariantCulture) + " mm";

    /// <summary>
    /// Builds up to three clauses joined by "; ": what happened to the strands, then the bars if
    /// any were cut, then what kind of block it is.
    /// </summary>
    public static string Note(int strandsCut, int barsCut, bool reachesAnEdge, bool runsTheLength)
    {
        // Zero and one get their own wording. More reads, for 4, "4 strands cut; each re-anchors
        // from the block's face".
        string strands = strandsCut switch
        {
            0 => "No strand cut",
            1 => "1 strand cut; it re-anchors from the block's face",
            _ => $"{strandsCut} strands cut; each re-anchors from the block's face",
        };
        // runsTheLength only counts when the block reaches an edge. An inner block reads the same
        // at any length.
        string across = reachesAnEdge
            ? runsTheLength ? "the full length: a slab cut to width" : "an edge block"
            : "an inner block: the sides beside it act together";
        // Null for zero marks the bar clause as absent, not empty, so no stray "; ;" appears in
        // the joined note.
        string bars = barsCut switch
        {
            0 => null,
            1 => "1 bar cut and dropped",
            _ => $"{barsCut} bars cut and dropped",
        };
        // bars is null when no bar is cut, so that clause is dropped. For example, Note(2, 1,
        // true, false) gives "2 strands cut; each re-anchors from the block's face; 1 bar cut and
        // dropped; an edge block".
        return bars is null ? strands + "; " + across : $"{strands}; {bars}; {across}";
    }

}

/// The words the precast element window speaks: the member tab, its card and its chips, the
/// overview and the project's title. One place, so the wording is reviewed as a whole.
public static class PrecastElementCopy
{
    /// <summary>
    /// Formats with a .NET custom numeric format in the invariant culture. "0.00" turns 1.5 into
    /// "1.50", and "0.#" turns 12.0 into "12".
    /// </summary>
    private static string Figure(double value, string format) => value.ToString(format, CultureInfo.InvariantCulture);

    /// <summary>
    /// Only exactly 1 takes the singular: Count(1, "member", "members") gives "1 member", and 0
    /// gives "0 members".
    /// </summary>
    private static string Count(int count, string one, string many) => count == 1 ? $"1 {one}" : $"{count} {many}";

    /// <summary>
    /// Joins as an English list with "and" before the last item and no comma ahead of it. Zero
    /// items give "", one item gives itself, and ["a", "b", "c"] gives "a, b and c".
    /// </summary>
    private static string Joined(IEnumerable<string> items)
    {
        // Materialises the sequence once so it can be counted and indexed from the end with
        // list[^1].
        var list = items.ToList();
        // For one or no items string.Concat returns the item or an empty string, which avoids
        // Take(-1) and list[^1] on an empty list.
        return list.Count <= 1 ? string.Concat(list) : string.Join(", ", list.Take(list.Count - 1)) + " and " + list[^1];
    }

    // Window and project.

    public static string ProjectName(string? path) =>
        string.IsNullOrEmpty(path) ? "Untitled" : Path.GetFileNameWithoutExtension(path);

    /// <summary>
    /// The trailing " *" marks unsaved work. WindowTitle builds on this, so both show the same
    /// mark.
    /// </summary>
    public static string ProjectTitle(string name, bool unsaved) => unsaved ? name + " *" : name;

    /// <summary>
    /// For example, ("Untitled", true) gives "Untitled * - Precast elements".
    /// </summary>
    public static string WindowTitle(string name, bool unsaved) => ProjectTitle(name, unsaved) + " - Precast elements";

    /// <summary>
    /// Prefixes the header as it stands, so copying a copy reads "Copy of Copy of ...".
    /// </summary>
    public static string CopyOf(string header) => $"Copy of {header}";

    /// <summary>
    /// Members(3) gives "3 members", and 1 gives "1 member".
    /// </summary>
    public static string Members(int count) => Count(count, "member", "members");

    /// <summary>
    /// The count comes first through Members, followed by the design code's safety class code as
    /// stored.
    /// </summary>
    public static string ProjectSummary(int members, PrecastBasis basis) =>
        $"{Members(members)}, safety class {basis.DesignCode.SafetyClassCode}";

    /// <summary>
    /// The national annex code is upper-cased in the invariant culture, so it prints in capitals
    /// however it was stored.
    /// </summary>
    public static string DesignBasis(DesignCodeState code) =>
        $"{ResultText.Eurocode2}:{code.EurocodeVersionCode}, national annex {code.NationalAnnexCode.ToUpperInvariant()}";

    /// <summary>
    /// All four counts are printed as given. Members and sections are counted apart, so one member
    /// can have many sections in progress.
    /// </summary>
    public static string RunProgress(int membersDone, int membersQueued, int sectionsDone, int sectionsTotal) =>
        $"{membersDone} of {membersQueued} members, {sectionsDone} of {sectionsTotal} sections";

    /// <summary>
    /// From one minute up it shows truncated whole minutes plus the seconds component: 125.7 s
    /// gives "2 min 5 s". Under a minute it shows whole seconds truncated, so 59.9 s gives "59 s".
    /// Hours are not split out, so 75 minutes reads "75 min 0 s".
    /// </summary>
    public static string Elapsed(TimeSpan elapsed) => elapsed.TotalMinutes >= 1
        ? $"{(int)elapsed.TotalMinutes} min {elapsed.Seconds} s"
        : $"{(int)elapsed.TotalSeconds} s";

    /// <summary>
    /// The safety class choices, in this order, built once.
    /// </summary>
    public static ImmutableArray<string> SafetyClassCodes { get; } = ["SK1", "SK2", "SK3"];

    /// <summary>
    /// The safety class factor to two decimals, so 1.0 shows as "1.00".
    /// </summary>
    public static string GammaD(PrecastBasis basis) => Figure(basis.DesignCode.SafetyClassFactor, "0.00");

    /// <summary>
    /// Maps the two ways permanent loads are factored to their choice text. PermanentBasis
    /// lower-cases the same words for use inside a sentence.
    /// </summary>
    public static string PermanentFactorsChoice(PermanentFactors factors) => factors switch
    {
        PermanentFactors.AsOneSource => "As one source",
        PermanentFactors.PerLoad => "Per load",
    };

    /// <summary>
    /// For example, AsOneSource gives "permanent loads factored as one source".
    /// </summary>
    public static string PermanentBasis(PermanentFactors factors) =>
        "permanent loads factored " + PermanentFactorsChoice(factors).ToLowerInvariant();

    /// <summary>
    /// Null means the project names no value, and that case is shown as "(not stated)".
    /// </summary>
    public static string ProjectChoice(string? project) => project is null ? "Project (not stated)" : $"Project ({project})";

    /// <summary>
    /// Null for an empty list lets the caller drop the note. One name takes "states", and several
    /// take "state" after Joined, as in "A and B state their own".
    /// </summary>
    public static string? StatingTheirOwn(List<string> names) => names.Count switch
    {
        0 => null,
        1 => $"{names[0]} states its own",
        _ => $"{Joined(names)} state their own",
    };

    // Verdicts.

    public static string StatusOf(MemberVerdict verdict) => verdict switch
    {
        MemberVerdict.Running => "Running",
        MemberVerdict.Cancelled => "Cancelled",
        MemberVerdict.NotRun => "Not run",
        MemberVerdict.Waiting => "Waiting for input",
        MemberVerdict.Fails => "Fails",
        MemberVerdict.Passes => "Passes",
        MemberVerdict.Refused => "Refused",
        MemberVerdict.Stopped => "Stopped",
        _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(verdict),
    };

    /// <summary>
    /// The short verdict. A Fails whose reason matches one of the four arms gets that reason after
    /// "Fails: ". Every other verdict, including a Fails with another reason, falls back to
    /// StatusOf.
    /// </summary>
    public static string Verdict(MemberVerdict verdict) => verdict switch
    {
        MemberVerdict.Fails { Why: FailsOn.OverLimit over } => $"Fails: {over.Governing.DisplayName}",
        MemberVerdict.Fails { Why: FailsOn.NoEquilibrium } => "Fails: no equilibrium",
        MemberVerdict.Fails { Why: FailsOn.NoBendingResistance } => "Fails: no bending resistance",
        MemberVerdict.Fails { Why: FailsOn.NotChecked } => "Fails: could not be checked",
        _ => StatusOf(verdict),
    };

    /// <summary>
    /// The full sentence for a verdict. OverLimit names the governing check and its η through
    /// ResultText.Eta, and Waiting lists the awaited inputs through WaitsFor.
    /// </summary>
    public static string VerdictLine(MemberVerdict verdict) => verdict switch
    {
        MemberVerdict.Fails { Why: FailsOn.OverLimit over } =>
            $"{over.Governing.DisplayName} is over its limit, {ResultText.Eta(over.Governing)}",
        MemberVerdict.Fails { Why: FailsOn.NoEquilibrium none } =>
            $"{none.Sections} of {none.OfSections} sections have no equilibrium at the load",
        MemberVerdict.Fails { Why: FailsOn.NoBendingResistance none } =>
            $"{Joined(none.Checks)}: no bending resistance",
        MemberVerdict.Fails { Why: FailsOn.NotChecked } => "A check the member rests on could not be checked",
        MemberVerdict.Passes => "Every check passes",
        MemberVerdict.Waiting waiting => "Waiting for the " + WaitsFor(waiting.Inputs),
        MemberVerdict.NotRun => "The member did not run",
        MemberVerdict.Refused => "The profile is refused",
        MemberVerdict.Stopped => "The run stopped",
        MemberVerdict.Running => "The checks are running",
        MemberVerdict.Cancelled => "The run was cancelled",
        _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(verdict),
    };

    /// <summary>
    /// Joins the reasons behind a verdict with single spaces. Repeated no-equilibrium reasons are
    /// removed with Distinct, and verdicts with no detail give "" rather than null.
    /// </summary>
    public static string VerdictDetail(MemberVerdict verdict) => verdict switch
    {
        MemberVerdict.Fails { Why: FailsOn.NoEquilibrium none } => string.Join(" ", none.Reasons.Distinct()),
        MemberVerdict.Fails { Why: FailsOn.NotChecked notChecked } => string.Join(" ", notChecked.Gaps.Select(Gap)),
        MemberVerdict.NotRun notRun => string.Join(" ", notRun.Reasons),
        MemberVerdict.Refused refused => string.Join(" ", refused.Refusals.Select(RefusalReason)),
        MemberVerdict.Stopped stopped => stopped.Message,
        _ => "",
    };

    /// <summary>
    /// Picks only the first reason. A NotRun with a default or empty reason array gives null, and
    /// so does a Refused with no refusals, because the list pattern needs at least one element.
    /// </summary>
    public static string? VerdictReason(MemberVerdict verdict) => verdict switch
    {
        MemberVerdict.NotRun notRun when !notRun.Reasons.IsDefaultOrEmpty => notRun.Reasons[0],
        MemberVerdict.Stopped stopped => stopped.Message,
        MemberVerdict.Refused { Refusals: [var first, ..] } => RefusalReason(first),
        _ => null,
    };

    /// <summary>
    /// Pairs with VerdictReason: a null or empty reason gives "Not run.", and otherwise the reason
    /// follows a colon.
    /// </summary>
    public static string NotRunLine(string? reason) => string.IsNullOrEmpty(reason) ? "Not run." : "Not run: " + reason;

    /// <summary>
    /// Only a passing member with a governing force result gets a note. Everything else gives null,
    /// so the overview can leave the line out.
    /// </summary>
    public static string? OverviewNote(MemberStanding standing) =>
        standing.Verdict is MemberVerdict.Passes && standing.Families.GoverningForce is { } governing
            ? $"Governed by {governing.Governing.DisplayName}"
            : null;

    /// <summary>
    /// A cause and lead text for the two failures where the member cannot carry the load at all.
    /// Any other verdict gives null.
    /// </summary>
    public static CauseLead? CannotCarry(MemberStanding standing) => standing.Verdict switch
    {
        MemberVerdict.Fails { Why: FailsOn.NoEquilibrium none } =>
            new CauseLead("No equilibrium", $"{none.Sections} of {none.OfSections} sections"),
        MemberVerdict.Fails { Why: FailsOn.NoBendingResistance none } =>
            new CauseLead(Joined(none.Checks), "no bending resistance"),
        _ => null,
    };

    /// <summary>
    /// Checks in a fixed order: no members, then any failure, where Refused counts as failing, then
    /// all passing, then a partial pass. With four verdicts, three Passes and one Waiting give "3
    /// of 4 members pass", and if one were Refused the result would be "1 of 4 members fail".
    /// </summary>
    public static string ProjectStanding(IEnumerable<MemberVerdict> verdicts)
    {
        // Materialised because the verdicts are read three times.
        var all = verdicts.ToList();
        var fails = all.Count(verdict => verdict is MemberVerdict.Fails or MemberVerdict.Refused);
        var passes = all.Count(verdict => verdict is MemberVerdict.Passes);
        return all.Count == 0 ? "No members"
            : fails > 0 ? $"{fails} of {all.Count} members fail"
            : passes == all.Count ? (all.Count == 1 ? "The member passes" : $"All {all.Count} members pass")
            : $"{passes} of {all.Count} members pass";
    }

    /// <summary>
    /// Uses the same failing rule as ProjectStanding, Fails or Refused, and gives null when nothing
    /// fails, so the caller can omit the part.
    /// </summary>
    public static string? OverviewSummaryFails(IEnumerable<MemberVerdict> verdicts)
    {
        var fails = verdicts.Count(verdict => verdict is MemberVerdict.Fails or MemberVerdict.Refused);
        return fails == 0 ? null : $"{fails} failing";
    }

    /// <summary>
    /// Lists a count for each group in a fixed order, leaving out groups with zero members, then
    /// the worst η if one is given. Failing members are not counted here; OverviewSummaryFails
    /// carries them. With no verdicts and no worst, the result is "".
    /// </summary>
    public static string OverviewSummary(IEnumerable<MemberVerdict> verdicts, (RowUtilization Worst, string Member)? worst)
    {
        var all = verdicts.ToList();
        var parts = new List<string>();
        // Adds a part only for a positive count, so "0 running" never appears.
        void add(int count, string words)
        {
            if (count > 0) parts.Add($"{count} {words}");
        }
        add(all.Count(verdict => verdict is MemberVerdict.Passes), "passing");
        add(all.Count(verdict => verdict is MemberVerdict.Waiting), "waiting for input");
        // NotRun, Stopped and Cancelled all count toward the same "not run" figure.
        add(all.Count(verdict => verdict is MemberVerdict.NotRun or MemberVerdict.Stopped or MemberVerdict.Cancelled), "not run");
        add(all.Count(verdict => verdict is MemberVerdict.Running), "running");
        // The worst utilisation is optional and always comes last. For example, it reads "worst η
        // ... in B1" after the counts.
        if (worst is { } highest)
        {
            parts.Add($"worst η {ResultText.Eta(highest.Worst)} in {highest.Member}");
        }

        return string.Join(", ", parts);
    }

    // The run card.

    public static string CardTitle(MemberRunState run) => run switch
    {
        MemberRunState.Running => "Running",
        MemberRunState.Cancelled => "Cancelled",
        MemberRunState.NotRun => "Not run",
        MemberRunState.Ran => "Ran",
        MemberRunState.Faulted => "The run stopped on an error",
        _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(run),
    };

    /// <summary>
    /// A default reason array is turned into an empty one, since enumerating a default
    /// ImmutableArray throws. A run with 40 sections and 2 failures reads "40 sections checked; 2
    /// did not solve.", and states without lines give an empty array.
    /// </summary>
    public static ImmutableArray<string> CardLines(MemberRunState run) => run switch
    {
        MemberRunState.NotRun notRun => notRun.Reasons.IsDefault ? [] : notRun.Reasons,
        MemberRunState.Ran ran => ran.FailedStationCount == 0
            ? [$"{ran.StationCount} sections checked."]
            : [$"{ran.StationCount} sections checked; {ran.FailedStationCount} did not solve."],
        MemberRunState.Faulted faulted => [faulted.Message],
        _ => [],
    };

    /// <summary>
    /// Gives one remedy per missing input, evaluated lazily. A strand pattern asks to pick a
    /// pattern only when the section's kind takes one, and otherwise asks to place the strands.
    /// Inputs without their own arm read "State the" plus NeedNoun, such as "State the relative
    /// humidity."
    /// </summary>
    public static IEnumerable<string> NotRunRemedy(MemberVerdict verdict, PrecastSection section) =>
        MissingInput.Of(verdict).Select(missing => missing switch
        {
            MissingInput.StrandPattern => section.Kind.TakesStrandPattern ? "Pick a strand pattern." : "Place the strands.",
            MissingInput.StrandLayers => "Add the strand layers.",
            _ => $"State the {NeedNoun(missing)}.",
        });

    // What a member waits for, or needs before it runs.

    public static string AwaitedNoun(AwaitedInput input) => input switch
    {
        AwaitedInput.ReleaseTensileStrength => "tensile strength at release",
        AwaitedInput.FinalBearings => "final bearings",
        AwaitedInput.SlabSpan => "slab span",
        AwaitedInput.BeamEndBars { Left: true } => "bars at the left end",
        AwaitedInput.BeamEndBars => "bars at the right end",
        AwaitedInput.FireExposure => "fire exposure",
        AwaitedInput.StrengthAtTransfer => "strength at transfer",
        _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(input),
    };

    /// <summary>
    /// A compact label for each awaited input, in the same arms as AwaitedNoun. Beam end bars with
    /// Left set read "left end bars", and all other beam end bars read "right end bars".
    /// </summary>
    public static string AwaitedShort(AwaitedInput input) => input switch
    {
        AwaitedInput.ReleaseTensileStrength => "fct at release",
        AwaitedInput.FinalBearings => "bearings",
        AwaitedInput.SlabSpan => "slab span",
        AwaitedInput.BeamEndBars { Left: true } => "left end bars",
        AwaitedInput.BeamEndBars => "right end bars",
        AwaitedInput.FireExposure => "fire exposure",
        AwaitedInput.StrengthAtTransfer => "fc at transfer",
        _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(input),
    };

    /// <summary>
    /// For example, FinalBearings gives "needs the final bearings".
    /// </summary>
    public static string NeedsInput(AwaitedInput input) => "needs the " + AwaitedNoun(input);

    /// <summary>
    /// Joins the nouns as an English list, so two inputs read "final bearings and slab span".
    /// </summary>
    public static string WaitsFor(ImmutableArray<AwaitedInput> inputs) => Joined(inputs.Select(AwaitedNoun));

    /// <summary>
    /// WaitingNeedLead, NotRunNeedLead and NeedTail build a need list one item at a time. Index 0
    /// takes the full lead, later items take "the ", and the tail after each item is chosen by its
    /// position.
    /// </summary>
    public static string WaitingNeedLead(int index) => index == 0 ? "Waiting for the " : "the ";

    /// <summary>
    /// Matches WaitingNeedLead, but the first item opens with "Not run: needs the ".
    /// </summary>
    public static string NotRunNeedLead(int index) => index == 0 ? "Not run: needs the " : "the ";

    /// <summary>
    /// For three items the tails are ", ", then " and ", then ".", giving "Waiting for the A, the B
    /// and the C." A single item gets "." at once.
    /// </summary>
    public static string NeedTail(int index, int count) =>
        index == count - 1 ? "." : index == count - 2 ? " and " : ", ";

    /// <summary>
    /// The awaited input's noun goes inside a sentence shown on a family whose checks cannot start
    /// yet.
    /// </summary>
    public static string NotStatedFamilyNote(AwaitedInput input) =>
        $"The checks in this family wait for the {AwaitedNoun(input)}, which is not stated.";

    /// The input a family waits for before the member has run: the inputs of a waiting member
    /// that the family's checks read.
    public static AwaitedInput? AwaitedBefore(MemberVerdict verdict, CheckFamily family) =>
        verdict is MemberVerdict.Waiting waiting
            ? waiting.Inputs.FirstOrDefault(input => input switch
            {
                AwaitedInput.StrengthAtTransfer => family is CheckFamily.Stresses or CheckFamily.EndZone,
                AwaitedInput.ReleaseTensileStrength => family == CheckFamily.Of(DesignCheckType.HollowCoreSpallingAtRelease),
                AwaitedInput.FinalBearings => family == CheckFamily.Of(DesignCheckType.MemberBearingLength),
                AwaitedInput.SlabSpan => family == CheckFamily.Of(DesignCheckType.MemberSag),
                AwaitedInput.BeamEndBars => family is CheckFamily.EndZone,
                AwaitedInput.FireExposure => family is CheckFamily.Fire,
                _ => false,
            })
            : null;

    /// <summary>
    /// Gives null instead of an empty array, so a caller can test for any missing input with a null
    /// check.
    /// </summary>
    public static ImmutableArray<MissingInput>? NotRunNeeds(MemberVerdict.NotRun notRun) =>
        MissingInput.Of(notRun) is { IsEmpty: false } missing ? missing : null;

    /// <summary>
    /// For example, concrete grade and cement class give "Needs the concrete grade and cement
    /// class".
    /// </summary>
    public static string Needs(ImmutableArray<MissingInput> missing) => "Needs the " + Joined(missing.Select(NeedNoun));

    /// <summary>
    /// The noun for each missing input. NotRunRemedy, Needs and NotRunNeeds build their text from
    /// these words.
    /// </summary>
    public static string NeedNoun(MissingInput input) => input switch
    {
        MissingInput.Humidity => "relative humidity",
        MissingInput.CementClass => "cement class",
        MissingInput.FreeEdges => "free edges",
        MissingInput.InitialStress => "initial stress",
        MissingInput.StrengthAtTransfer => "strength at transfer",
        MissingInput.ConcreteGrade => "concrete grade",
        MissingInput.StrandPattern => "strand pattern",
        MissingInput.StrandLayers => "strand layers",
        _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(input),
    };

    /// <summary>
    /// Why each missing input blocks the run. StrandPattern and StrandLayers share one reason,
    /// since either way the prestress is lacking.
    /// </summary>
    public static string InputReason(MissingInput input) => input switch
    {
        MissingInput.Humidity => "creep and shrinkage depend on the relative humidity",
        MissingInput.CementClass => "the strength development, creep and shrinkage depend on the cement class",
        MissingInput.FreeEdges => "the notional size depends on the edges exposed to drying",
        MissingInput.InitialStress => "the prestress starts from the initial stress",
        MissingInput.StrengthAtTransfer => "the stress limits and the transmission length at transfer need the strength at transfer",
        MissingInput.ConcreteGrade => "every check reads the concrete grade",
        MissingInput.StrandPattern or MissingInput.StrandLayers => "the prestress comes from the strands",
        _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(input),
    };

    /// <summary>
    /// The clause reference for each missing input, prefixed with ResultText.Eurocode2. Humidity
    /// and FreeEdges share one clause, and so do the two strand inputs.
    /// </summary>
    public static string InputClause(MissingInput input) => input switch
    {
        MissingInput.Humidity or MissingInput.FreeEdges => ResultText.Eurocode2 + " 3.1.4",
        MissingInput.CementClass => ResultText.Eurocode2 + " 3.1.2",
        MissingInput.InitialStress => ResultText.Eurocode2 + " 5.10.3",
        MissingInput.StrengthAtTransfer => ResultText.Eurocode2 + " 5.10.2.2",
        MissingInput.ConcreteGrade => ResultText.Eurocode2 + " 3.1",
        MissingInput.StrandPattern or MissingInput.StrandLayers => ResultText.Eurocode2 + " 5.10",
        _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(input),
    };

    // What a report line says an input was assumed as. The value follows the lead, so the lead
    // alone is the start of every line of its input.

    public static string AssumedLine(AwaitedInput input, string value) => $"Assumed {AwaitedNoun(input)}: {value}";

    /// <summary>
    /// The link text that invites the user to replace an assumed value with a stated one.
    /// </summary>
    public static string AssumedLink(AwaitedInput input) => $"State the {AwaitedNoun(input)}";

    /// <summary>
    /// Up to two decimals with trailing zeros dropped, so 7.2 gives "7.2 m" and 7.25 gives "7.25
    /// m".
    /// </summary>
    public static string AssumedSlabSpan(double span_m) => Figure(span_m, "0.##") + " m";

    /// <summary>
    /// The figure is followed by the basis it was assumed on, so the reader sees where it came
    /// from.
    /// </summary>
    public static string AssumedReleaseTensileStrength(double strength_MPa) =>
        Figure(strength_MPa, "0.##") + " MPa, 0.7 times the mean at release";

    // Families and gaps.

    public static string FamilyNotRun(int checks) => Count(checks, "check did not run", "checks did not run");

    /// <summary>
    /// Names the check as passing on test results rather than by calculation.
    /// </summary>
    public static string OnTestResults(DesignCheckResult check) => $"{check.DisplayName} passes on the producer's test results.";

    /// <summary>
    /// The η text is expected already formatted, and a percent sign is added after it.
    /// </summary>
    public static string WorstDetailingRatio(string check, string eta) => $"Worst: {check}, {eta}%";

    /// <summary>
    /// A CheckDidNotRun gap wraps a "could not be checked" or "did not run" clause, with place and
    /// stages, inside ResultText.DidNotRun together with its cause. A SectionsDidNotSolve gap names
    /// the stage it failed from and where, then the kind of failure. An At or In result of null
    /// interpolates as nothing.
    /// </summary>
    public static string Gap(MemberGap gap) => gap switch
    {
        MemberGap.CheckDidNotRun didNotRun => ResultText.DidNotRun(
            didNotRun.CouldNotBeChecked
                ? ResultText.CouldNotBeChecked(Joined(didNotRun.Checks), At(didNotRun.Where), In(didNotRun.Where))
                : ResultText.DidNotRun(Joined(didNotRun.Checks), At(didNotRun.Where), In(didNotRun.Where)),
            ResultText.NotRunCause(didNotRun.Cause)),
        MemberGap.SectionsDidNotSolve notSolved =>
            $"Not solved from {ResultText.Stage(notSolved.From)} at {At(notSolved.Where)}: " + notSolved.Failure switch
            {
                SolveFailure.NoEquilibrium => ResultText.NoEquilibrium(notSolved.Where.Count),
                SolveFailure.Fault => ResultText.StepFaulted,
                _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(notSolved.Failure),
            },
        _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(gap),
    };

    /// <summary>
    /// Where a gap lies. Null gives null. When every section is affected the text is "every
    /// section", tested first so that 1 of 1 reads that way too. One section gives its position,
    /// and otherwise the count and range read like "3 of 20 sections, x 1.20 to 2.40 m".
    /// </summary>
    private static string? At(GapSections? where) => where switch
    {
        // Checked first because the later arms read the object's properties.
        null => null,
        { Count: var count, OfSections: var of } when count == of => "every section",
        { Count: 1 } => Position(where.From_m),
        _ => $"{where.Count} of {where.OfSections} sections, {Position(where.From_m, where.To_m)}",
    };

    /// <summary>
    /// Null when there are no stages, so callers can omit the stage part. Otherwise the stage names
    /// are joined as an English list.
    /// </summary>
    private static string? In(GapSections? where) =>
        where is null || where.InStages.IsDefaultOrEmpty ? null : Joined(where.InStages.Select(ResultText.Stage));

    /// <summary>
    /// Only the cause is given, for use where the stage and check are already on screen.
    /// </summary>
    public static string CouldNotBeCheckedInTheStage(MemberGap.CheckDidNotRun gap) =>
        "could not be checked: " + ResultText.NotRunCause(gap.Cause);

    /// <summary>
    /// One line per gap, joined with the platform's newline. Place and stages are passed as null
    /// because the stage context is already shown.
    /// </summary>
    public static string WhyItCouldNotBeCheckedInTheStage(ImmutableArray<MemberGap.CheckDidNotRun> gaps) =>
        string.Join(Environment.NewLine, gaps.Select(gap => ResultText.DidNotRun(
            ResultText.CouldNotBeChecked(Joined(gap.Checks), null, null), ResultText.NotRunCause(gap.Cause))));

    // Places and figures along the member.

    public static string Position(double x_m) => $"x {Figure(x_m, "0.00")} m";

    /// <summary>
    /// Both ends are printed to two decimals, so 0.5 to 3 reads "x 0.50 to 3.00 m".
    /// </summary>
    public static string Position(double from_m, double to_m) => $"x {Figure(from_m, "0.00")} to {Figure(to_m, "0.00")} m";

    /// <summary>
    /// One decimal, so 12 gives "12.0 mm".
    /// </summary>
    public static string Camber(double up_mm) => Figure(up_mm, "0.0") + " mm";

    /// <summary>
    /// The stage name comes from ResultText.Stage, as in all the strip texts below.
    /// </summary>
    public static string SupportsAndLoadsIn(Stage stage) => "Supports and loads in " + ResultText.Stage(stage);

    /// <summary>
    /// Used for a strip section that did not solve, naming the stage the failure started from.
    /// </summary>
    public static string StripNotSolved(double x_m, Stage from) => $"{Position(x_m)}: not solved from {ResultText.Stage(from)}";

    /// <summary>
    /// Used for a section that has no check result at all.
    /// </summary>
    public static string StripUnmeasured(double x_m) => $"{Position(x_m)}: no check reaches this section";

    /// <summary>
    /// The η comes in already formatted, and the check name is given as text.
    /// </summary>
    public static string StripReading(double x_m, Stage stage, string check, string eta) =>
        $"{Position(x_m)}, {ResultText.Stage(stage)}: {check}, η {eta}";

    /// <summary>
    /// Drops the parts' emphasis flags, joins their text, and turns non-breaking spaces into
    /// ordinary ones, giving plain text for copying or reading aloud.
    /// </summary>
    public static string Plain(ImmutableArray<TextPart> parts) =>
        string.Concat(parts.Select(part => part.Text)).Replace('\u00A0', ' ');

    // The member tab: its header, its chips and its inputs.

    public static string MoveMemberUp(string member) => $"Move {member} up";

    /// <summary>
    /// Uses the member's name as given, like MoveMemberUp and RemoveListedMember.
    /// </summary>
    public static string MoveMemberDown(string member) => $"Move {member} down";

    /// <summary>
    /// Labels the remove action for a listed member by its name.
    /// </summary>
    public static string RemoveListedMember(string member) => $"Remove {member}";

    /// <summary>
    /// A blank name asks for one. A taken name is quoted as it is held by the other member.
    /// </summary>
    public static string NameRefused(MemberNameRefusal refusal) => refusal switch
    {
        MemberNameRefusal.Blank => "Enter a name.",
        MemberNameRefusal.Taken taken => $"{taken.HeldAs} already names another member.",
        _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(refusal),
    };

    /// <summary>
    /// Up to three decimals, so 6.0 gives "6 m" and 6.125 gives "6.125 m".
    /// </summary>
    public static string LengthValue(double length_m) => Figure(length_m, "0.###") + " m";

    /// <summary>
    /// Quotes the text exactly as typed, so the user sees what was not read as a number.
    /// </summary>
    public static string LengthNotANumber(string typed) => $"\"{typed}\" is not a length in metres.";

    /// <summary>
    /// The message reads the right support's x as the one left off the member, with all figures to
    /// up to three decimals.
    /// </summary>
    public static string LengthLeavesASupport(double length_m, double was_m, Stage stage, PrecastSupports supports) =>
        $"A length of {Figure(length_m, "0.###")} m, down from {Figure(was_m, "0.###")} m, leaves the {ResultText.Stage(stage)} "
        + $"support at x {Figure(supports.Right.X_m, "0.###")} m off the member.";

    /// <summary>
    /// A catalog profile shows its id and its source. A traced outline shows the section type and
    /// the drawing's file name, with its folder dropped by Path.GetFileName. Any other geometry
    /// shows the type with width × height rounded to whole millimetres and no source.
    /// </summary>
    public static (string Profile, string? Source) ProfileOf(GeometryState geometry) => geometry switch
    {
        VoidedOutlineGeometryState { Origin: GeometryOrigin.CatalogProfile picked } => (picked.ProfileId, picked.Source),
        VoidedOutlineGeometryState { Origin: GeometryOrigin.TracedDrawing traced } =>
            (geometry.SectionType, "traced from " + Path.GetFileName(traced.File)),
        _ => ($"{geometry.SectionType} {Figure(geometry.OverallWidth, "0")} × {Figure(geometry.OverallHeight, "0")} mm", null),
    };

    /// <summary>
    /// True only for a catalog profile, the same case that ProfileOf shows by its id.
    /// </summary>
    public static bool IsDesignation(GeometryState geometry) =>
        geometry is VoidedOutlineGeometryState { Origin: GeometryOrigin.CatalogProfile };

    /// <summary>
    /// Gives "" for no source, so the caller can append the result unconditionally.
    /// </summary>
    public static string AfterProfile(string? source) => source is null ? "" : ", " + source;

    /// <summary>
    /// Groups bars by diameter in order of first appearance. Bars of 12, 12 and 16 give "2 Ø12, 1
    /// Ø16".
    /// </summary>
    public static string BarsChip(ReinforcementState reinforcement) => reinforcement.Bars.Count == 0
        ? "none"
        : string.Join(", ", reinforcement.Bars
            .GroupBy(bar => bar.Diameter)
            .Select(same => $"{same.Count()} Ø{Figure(same.Key, "0.#")}"));

    /// <summary>
    /// A null reinforcement state and one with no layers both read "none". Each layer shows its
    /// diameter and its spacing in whole millimetres.
    /// </summary>
    public static string BarLayersChip(SlabReinforcementState? layers) => layers is not { Layers.Count: > 0 }
        ? "none"
        : string.Join(", ", layers.Layers.Select(layer => $"Ø{Figure(layer.Diameter_mm, "0.#")} c/c {Figure(layer.Spacing_mm, "0")}"));

    /// <summary>
    /// Disabled links read "none", whatever diameter and spacing are stored.
    /// </summary>
    public static string LinksChip(StirrupState links) => links.IsEnabled
        ? $"Ø{Figure(links.Diameter, "0.#")} c/c {Figure(links.Spacing, "0")}"
        : "none";

    /// <summary>
    /// Builds the strands chip as parts. A published pattern shows its rung and symbol, then the
    /// count. A saved pattern shows its name, then the count. Otherwise the count comes first, then
    /// the strand grade. The parts given true are the pattern's name or grade.
    /// </summary>
    public static ImmutableArray<TextPart> StrandsParts(PrecastSection section)
    {
        var prestressing = section.Prestressing;
        if (prestressing.Layout.IsEmpty)
        {
            // An empty layout gives "none" before the pattern is looked at, so a stored pattern
            // with no strands still reads "none".
            return [new TextPart("none")];
        }

        // Built once and placed first or last depending on the pattern arm.
        var count = new TextPart(Count(prestressing.StrandCount, "strand", "strands"));
        return prestressing.StrandPattern switch
        {
            StrandPatternOrigin.Published published =>
                [new TextPart($"{published.Rung} {published.AlternativeSymbol}", true), new TextPart(", "), count],
            StrandPatternOrigin.Saved saved => [new TextPart(saved.Name, true), new TextPart(", "), count],
            _ => [count, new TextPart(", "), new TextPart(prestressing.StrandGrade, true)],
        };
    }

    /// <summary>
    /// The short chip: the strand count as invariant-culture digits, followed by " strands".
    /// </summary>
    public static ImmutableArray<TextPart> StrandsChipParts(PrecastSection section) =>
        section.Prestressing.Layout.IsEmpty
            ? [new TextPart("none")]
            : [new TextPart(section.Prestressing.StrandCount.ToString(CultureInfo.InvariantCulture), true), new TextPart(" strands")];

    /// <summary>
    /// drawn is the number of strands counted at this section, shown against the total, with the
    /// rest described as debonded there.
    /// </summary>
    public static ImmutableArray<TextPart> StrandsAtSectionParts(PrestressingState prestressing, int drawn) =>
        [new TextPart($"{drawn} of {prestressing.StrandCount}", true), new TextPart(" strands act at this section; the others are debonded here")];

    /// <summary>
    /// Labels a catalog strand size for OwnStrandSizeOption.All. A diameter of 10 and an area of 60
    /// give "Ø10 mm, 60 mm²".
    /// </summary>
    public static string OwnStrandSizeOption(double diameter_mm, double area_mm2) =>
        $"Ø{Figure(diameter_mm, "0.#")} mm, {Figure(area_mm2, "0.#")} mm²";

    /// <summary>
    /// The reason is appended after a colon as given.
    /// </summary>
    public static string OwnStrandNotMoved(string why) => "The strand was not moved: " + why;

    /// <summary>
    /// Same form as OwnStrandNotMoved, for a set of strands.
    /// </summary>
    public static string OwnStrandsNotApplied(string why) => "The strands were not applied: " + why;

    /// <summary>
    /// Up to two decimals, so 1395 gives "1395 MPa".
    /// </summary>
    public static string InitialStressInMpa(double stress_MPa) => Figure(stress_MPa, "0.##") + " MPa";

    /// <summary>
    /// A stated stress text in the premises wins. Failing that, "Typed" is shown only when the kind
    /// takes the producer's own pattern and the stress was typed, as a whole or per strand.
    /// Otherwise the result is "".
    /// </summary>
    public static string InitialStressSource(PrestressPremises premises, PrecastKind kind) =>
        premises.InitialStress ?? (kind.TakesProducersOwnPattern && premises.InitialStressOrigin is InitialStressOrigin.Typed or InitialStressOrigin.TypedPerStrand
            ? "Typed"
            : "");

    /// <summary>
    /// Evaluates the offered stress and rounds it to whole MPa, and gives the force per strand to
    /// one decimal.
    /// </summary>
    public static string InitialStressOffer(OtherDrawingPrestress offer) =>
        $"{offer.Producer}'s other drawings state {Figure(offer.Stress.Evaluate(), "0")} MPa, {Figure(offer.Force_kN, "0.#")} kN per strand";

    /// <summary>
    /// A per-strand entry shows its force, and a missing stress asks to be stated. Other origins
    /// give null.
    /// </summary>
    public static string? InitialStressNote(PrestressingState prestressing) => prestressing.InitialStressOrigin switch
    {
        InitialStressOrigin.TypedPerStrand perStrand => $"{Figure(perStrand.Force_kN, "0.##")} kN per strand",
        InitialStressOrigin.NotStated => "Not stated: state it to run the member.",
        _ => null,
    };

    /// <summary>
    /// The heat-curing temperature rise to one decimal, in kelvin.
    /// </summary>
    public static string HeatCuringInKelvin(double rise_K) => Figure(rise_K, "0.#") + " K";

    /// <summary>
    /// Like InitialStressInMpa, up to two decimals.
    /// </summary>
    public static string ReleaseTensileStrengthInMpa(double strength_MPa) => Figure(strength_MPa, "0.##") + " MPa";

    /// <summary>
    /// Up to two decimals, so 0.2 gives "0.2 mm".
    /// </summary>
    public static string CrackWidthInMm(double width_mm) => Figure(width_mm, "0.##") + " mm";

    /// <summary>
    /// An unlisted value falls back to its enum name rather than throwing.
    /// </summary>
    public static string ReleaseSegment(StrandRelease release) => release switch
    {
        StrandRelease.NotStated => "Not stated",
        StrandRelease.Gradual => "Gradual",
        StrandRelease.Sudden => "Sudden",
        _ => release.ToString(),
    };

    /// <summary>
    /// Lower-cases the segment for the chip, so Gradual reads "release gradual".
    /// </summary>
    public static ImmutableArray<TextPart> ReleaseChipParts(StrandRelease release) =>
        [new TextPart("release "), new TextPart(ReleaseSegment(release).ToLowerInvariant(), true)];

    /// <summary>
    /// Like ReleaseSegment, an unlisted value shows its enum name.
    /// </summary>
    public static string CreepCountedFromSegment(CreepFromTransferAge from) => from switch
    {
        CreepFromTransferAge.ClockAge => "Clock age",
        CreepFromTransferAge.MaturedAge => "Matured age",
        _ => from.ToString(),
    };

    /// <summary>
    /// The age is given to one decimal, so 2.75 reads "2.8 days".
    /// </summary>
    public static string CreepCountedFromMatured(double age_days) =>
        $"Creep is counted from the matured age, {Figure(age_days, "0.#")} days.";

    /// <summary>
    /// Same form as CreepCountedFromMatured, but counted from release.
    /// </summary>
    public static string CreepCountedFromRelease(double age_days) =>
        $"Creep is counted from release, at {Figure(age_days, "0.#")} days.";

    /// <summary>
    /// A stated strength wins even if the origin is NotStated. Otherwise NotStated gives "Not
    /// stated", and any other case reads the strength from the grade at the basis's age.
    /// </summary>
    public static string TransferStrengthLine(TransferBasis basis, StrengthAtTransferOrigin? origin) => basis switch
    {
        TransferBasis.ByStrength stated =>
            $"{Figure(stated.CharacteristicStrength_MPa, "0.#")} MPa at {Figure(stated.AgeAtTransfer_days, "0.#")} days",
        _ when origin is StrengthAtTransferOrigin.NotStated => "Not stated",
        _ => $"From the grade at {Figure(basis.AgeAtTransfer_days, "0.#")} days",
    };

    /// <summary>
    /// NotStated takes precedence over allowsIncrease. When neither applies the note is "", not
    /// null.
    /// </summary>
    public static string TransferNote(TransferBasis basis, StrengthAtTransferOrigin? origin, bool allowsIncrease) =>
        origin is StrengthAtTransferOrigin.NotStated
            ? "State the strength at transfer to run the member."
            : allowsIncrease
                ? "The compressive stress limit at transfer is raised for a pretensioned member."
                : "";

    /// <summary>
    /// Used when the chosen age alone yields no strength at transfer.
    /// </summary>
    public static string TransferAgeGivesNoStrength(double age_days) =>
        $"At {Figure(age_days, "0.#")} days the age alone gives no strength at transfer: state the strength.";

    /// <summary>
    /// The age is given to one decimal, as in the other transfer texts.
    /// </summary>
    public static string TransferFromAgeChosen(double age_days) =>
        $"From the grade at the chosen age of {Figure(age_days, "0.#")} days.";

    /// <summary>
    /// Letter first, then the word. An unlisted class shows its enum name.
    /// </summary>
    public static string CementClassLabel(CementClass cement) => cement switch
    {
        CementClass.Slow => "S, slow",
        CementClass.Normal => "N, normal",
        CementClass.Rapid => "R, rapid",
        _ => cement.ToString(),
    };

    /// <summary>
    /// A null class shows ResultText.NotStated.
    /// </summary>
    public static string CementValue(CementClass? cement) => cement is { } known ? CementClassLabel(known) : ResultText.NotStated;

    /// <summary>
    /// The member's own class wins over the project's. With neither, null lets the caller leave the
    /// note out.
    /// </summary>
    public static string? CementClassNote(CementClass? own, CementClass? project) =>
        own is not null ? "Stated for this member" : project is not null ? "From the project" : null;

    /// <summary>
    /// NotStated shares ResultText.NotStated with the other unstated inputs.
    /// </summary>
    public static string FreeEdgesLabel(PrecastFreeEdges edges) => edges switch
    {
        PrecastFreeEdges.NotStated => ResultText.NotStated,
        PrecastFreeEdges.None => "None",
        PrecastFreeEdges.Left => "Left",
        PrecastFreeEdges.Right => "Right",
        PrecastFreeEdges.Both => "Both",
        _ => edges.ToString(),
    };

    /// <summary>
    /// Same precedence as CementClassNote, with NotStated playing the part of null.
    /// </summary>
    public static string? FreeEdgesNote(PrecastFreeEdges own, PrecastFreeEdges project) =>
        own != PrecastFreeEdges.NotStated ? "Stated for this member"
        : project != PrecastFreeEdges.NotStated ? "From the project"
        : null;

    /// <summary>
    /// The fraction is scaled to a whole percent, so 0.65 gives "65%".
    /// </summary>
    public static string HumidityPercent(double fraction) => Figure(fraction * 100, "0") + "%";

    /// <summary>
    /// Labels the humidity input for a single stage.
    /// </summary>
    public static string HumidityAt(Stage stage) => "Relative humidity in " + ResultText.Stage(stage);

    /// <summary>
    /// Reads the stages in order and skips the unstated ones. None stated gives null, one value
    /// gives a single percent, and 0.6 with 0.8 gives "60-80%", with the sign only after the upper
    /// figure.
    /// </summary>
    public static string? HumidityRange(PerStage<double?> humidity)
    {
        // OfType<double> drops the stages whose humidity is null.
        var stated = Stages.InOrder.Select(stage => humidity[stage]).OfType<double>().ToList();
        // Min and Max are safe here because the empty case has already returned null.
        return stated.Count == 0 ? null
            : stated.Min() == stated.Max() ? HumidityPercent(stated[0])
            : $"{Figure(stated.Min() * 100, "0")}-{HumidityPercent(stated.Max())}";
    }

    /// <summary>
    /// Distinct includes null, so one stated stage beside an unstated one also counts as varying.
    /// stages is used only in the wording.
    /// </summary>
    public static string? HumidityTag(PerStage<double?> humidity, int stages) =>
        Stages.InOrder.Select(stage => humidity[stage]).Distinct().Count() > 1 ? $"varies over {stages} stages" : null;

    /// <summary>
    /// Lists every stage in order. An unstated one shows ResultText.NotStated in lower case.
    /// </summary>
    public static string HumidityByStage(PerStage<double?> humidity) =>
        string.Join(", ", Stages.InOrder.Select(stage =>
            $"{ResultText.Stage(stage)} {(humidity[stage] is { } fraction ? HumidityPercent(fraction) : ResultText.NotStated.ToLowerInvariant())}"));

    // Fire.

    public static string FireLabel(PrecastFire fire) => fire switch
    {
        PrecastFire.NotRequired => "Not required",
        PrecastFire.Classed { Exposure: null } classed => classed.Class.ToString(),
        PrecastFire.Classed classed => $"{classed.Class}, {FireExposureLabel(classed.Exposure.Value)}",
        _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(fire),
    };

    /// <summary>
    /// Only two exposures have wording. Any other shows its enum name.
    /// </summary>
    private static string FireExposureLabel(BeamFireExposure exposure) => exposure switch
    {
        BeamFireExposure.ThreeSides => "three sides",
        BeamFireExposure.AllSides => "all sides",
        _ => exposure.ToString(),
    };

    /// <summary>
    /// The fire design clause per member kind. Every kind other than hollow-core and slab strip is
    /// given the beam clause.
    /// </summary>
    public static string FireClauseFor(PrecastKind kind) => kind switch
    {
        PrecastKind.HollowCore => ResultText.HollowCore + " Annex G",
        PrecastKind.SlabStrip => "EN 1992-1-2 5.7",
        _ => "EN 1992-1-2 5.6",
    };

    /// <summary>
    /// Pairs with FireClauseFor, with the same three arms.
    /// </summary>
    public static string FireExplainedFor(PrecastKind kind) => kind switch
    {
        PrecastKind.HollowCore => "The fire class sets the axis distance of the strands and the slab's thickness.",
        PrecastKind.SlabStrip => "The fire class sets the slab's thickness and the axis distance of its steel.",
        _ => "The fire class sets the beam's width and the axis distance of its steel.",
    };

    /// <summary>
    /// FireClause and FireExplained are fixed to the hollow-core kind and computed once.
    /// </summary>
    public static string FireClause { get; } = FireClauseFor(new PrecastKind.HollowCore());

    /// <summary>
    /// Computed once, like FireClause, from the hollow-core wording.
    /// </summary>
    public static string FireExplained { get; } = FireExplainedFor(new PrecastKind.HollowCore());

    // Profile refusals.

    public static string RefusalReason(MemberProfileRefusal refusal) => refusal switch
    {
        MemberProfileRefusal.NotAHollowCoreSlab { IsHollowCoreGeometry: true } =>
            "The section is a hollow-core profile, but the member is not designed as a hollow-core slab.",
        MemberProfileRefusal.NotAHollowCoreSlab =>
            "The section is not one this member can be designed as.",
        MemberProfileRefusal.TooDeep deep =>
            $"The section is {Figure(deep.Height_mm, "0")} mm deep, more than the {Figure(deep.Limit_mm, "0")} mm this member takes.",
        MemberProfileRefusal.TooWide wide =>
            $"The section is {Figure(wide.Width_mm, "0")} mm wide, more than the {Figure(wide.Limit_mm, "0")} mm this member takes.",
        _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(refusal),
    };

    /// <summary>
    /// Only the first refusal is named. RefusalLabels gives all of them.
    /// </summary>
    public static string Refused(ImmutableArray<MemberProfileRefusal> refusals) =>
        "Refused: " + RefusalReason(refusals[0]);

    /// <summary>
    /// Joins every refusal reason with single spaces, in the order given.
    /// </summary>
    public static string RefusalLabels(ImmutableArray<MemberProfileRefusal> refusals) =>
        string.Join(" ", refusals.Select(RefusalReason));
}

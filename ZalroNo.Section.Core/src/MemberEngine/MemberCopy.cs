using System.Collections.Immutable;
using System.Globalization;

namespace ZalroNo.Section.Core.MemberEngine;

/// <summary>
/// The words the member checks show and keep. One sentence, one place: the strings that
/// several classes share are named here, so a fix made once reaches every screen and every
/// saved file.
/// </summary>
internal static class MemberCopy
{
    // The member run's reasons for holding back.
    public const string NotHollowCore =
        "The member runs a hollow core slab only. Set the member type to hollow core slab and draw the plank.";

    public const string NotPretensioned =
        "The member runs pretensioned strands only. Set the tendon system to pretensioned.";

    public const string NoStrands =
        "The member has no strands. Add them under Strands to run it.";

    public const string TendonStressAfterRelease =
        "Tendon stress immediately after transfer: the member's release, bed relaxation "
        + "deducted, on the transformed section";

    // The reasons for holding back.
    public const string InitialStressNotStated =
        "The jacking stress and the prestress losses need the initial prestress.";

    public const string ConcreteGradeNotStated =
        "The section's strength and stiffness need the concrete grade.";

    public const string StrengthAtTransferNotStated =
        "The stress limits and the transmission length at transfer need the strength at transfer.";

    public const string UnbondedTopping =
        "A structural topping needs bonded pretensioned strands. Set the tendon "
        + "system to pretensioned, or remove the structural topping.";

    // The strength check's words.
    public const string CompositeMomentResistance =
        "Moment resistance is calculated on the composite section.";

    public const string ToppingTopFace = "top face of the topping";

    public const string ToppingFaceRead =
        "The stress and strength shown are for the top face of the topping.";

    public const string SlabTopFaceRead =
        "The stress and strength shown are for the top face of the precast slab.";

    public const string SlabFaceRead =
        "The stress and strength shown are for the precast slab.";

    public const string ToppingCreepInStageState =
        "Topping creep and shrinkage are carried by the member stage state.";

    // The creep reasons for holding back.
    public const string Sealed =
        "The member has no drying perimeter, so shrinkage and creep have no notional size. "
        + "Expose a face to the air.";

    public const string ProfileDoesNotBuild =
        "The member's section does not build. Fix the section under Profile first.";

    // The words the creep panel shows for the figure its synthesis rests on. Like the
    // words above, one sentence, one place, so the screen and the criterion's note cannot
    // drift apart.
    public const string CreepReferenceModulus = "Reference modulus of the creep solve";

    // The check that runs a hollow core slab's 'cut blocks': the words the saved record and
    // the screen share.
    public const string CutBlocksOnABeam =
        "A beam takes no cut blocks: only a hollow core slab is sawn along its length. "
        + "Remove the cut blocks to run it.";

    public const string ToppingOnASlabStrip =
        "A slab strip takes no cast topping yet. Remove the topping to run it.";

    public const string CutBlocksOnASlabStrip =
        "A slab strip takes no cut blocks: only a hollow core slab is sawn along its length. "
        + "Remove the cut blocks to run it.";

    public const string CutBlocksNeedPlacedStrands =
        "A member with cut blocks needs its strands placed one by one, so that each block "
        + "knows the strands it cuts. Place the strands to run it.";

    public const string TensileStrengthAtTheStage =
        "Concrete tensile strength at the start of the stage";

    public const string AreaOfThePieces = "Concrete area of the pieces beside the cut block";

    /// <summary>The copy for a slab reaction that has no ledge to rest on.</summary>
    public static string ReactionOnAMissingLedge(
        string side, string otherSide, bool outlineHasALedge)
    {
        // With no ledge at all, moving the reaction to the other side cannot help, so the advice
        // turns to a line load on the beam instead.
        if (!outlineHasALedge)
        {
            return $"A slab reaction acts on the {side} ledge, and the outline has no ledge. "
                + $"Give the outline a {side} ledge, or enter the load as a line load on the beam.";
        }

        return $"A slab reaction acts on the {side} ledge, and the outline has no {side} ledge. "
            + $"Give the outline a {side} ledge, or move the reaction to the {otherSide} ledge.";
    }

    // Named in one place so the warning and the stage copy cannot reach different numbers.
    public static string ToppingHasNoTimeToHarden(double day)
        => $"The topping is cast on day {day:g} and final short starts the same day, "
         + "so the topping has had no time to harden. Start final short at least one day after erection.";

    /// <summary>
    /// Must stay above NotCoveredOnABeam. Static initializers run in textual order, and the beam
    /// list is built from this one, so swapping them would build it from an uninitialised array
    /// when the type first loads.
    /// </summary>
    public static ImmutableArray<string> NotCoveredOnASlab { get; } =
        [
            "Supports are assumed rigid.",
            "Handling is not checked.",
            PartialDepthRecesses,
            "Storage bearers are assumed aligned.",
            HeatCuringNotModelled,
            LoadIntroductionOnASlab,
            "The frequent deflection is shown, not judged against a limit.",
            FullScaleShearTest,
        ];

    /// <summary>
    /// What the model leaves out of a beam's run: the slab's list without the lines on cut
    /// block recesses and the full-scale shear test, and with load introduction that names
    /// concentrated loads alone.
    /// </summary>
    public static ImmutableArray<string> NotCoveredOnABeam { get; } =
        [
            .. NotCoveredOnASlab
                .Where(line => line != PartialDepthRecesses && line != FullScaleShearTest)
                .Select(line => line == LoadIntroductionOnASlab ? LoadIntroductionOnABeam : line),
        ];

    // Kept side by side so the two lines cannot drift: the shortened line is a beam's own
    // modelling limit, not EN 1168's punching clause.
    private const string PartialDepthRecesses =
        "Partial-depth recesses are not modelled: a cut block runs the full depth.";

    public const string HeatCuringNotModelled = "Heat curing is not modelled.";

    private const string LoadIntroductionOnASlab =
        "Load introduction (punching, concentrated loads) is not checked.";

    /// <summary>
    /// Takes the slab line's place in the beam list, so both lists keep the same order.
    /// </summary>
    private const string LoadIntroductionOnABeam = "Load introduction (concentrated loads) is not checked.";

    private const string FullScaleShearTest =
        "Shear resistance is calculated, to be confirmed by the manufacturer's full-scale test (EN 1168 §4.3.3.3, Annex J).";

    /// <summary>
    /// The copy for the structural topping's two model assumptions, which differ only in
    /// what the member is called.
    /// </summary>
    private static ImmutableArray<string> ToppingAssumptions(string member) =>
        [
            "The " + member + " is assumed unpropped while the topping is cast.",
            "The topping is assumed to have constant thickness along the " + member + ".",
        ];

    /// <summary>
    /// Built once when the type loads, so both lists differ only in the member's name.
    /// </summary>
    public static ImmutableArray<string> ToppingAssumptionsOnASlab { get; } = ToppingAssumptions("slab");

    public static ImmutableArray<string> ToppingAssumptionsOnABeam { get; } = ToppingAssumptions("beam");

    /// <summary>The copy for a beam held while the slabs of one ledge are placed.</summary>
    public static string HeldWhileTheSlabsArePlaced(IEnumerable<string> stages) =>
        "The beam is taken as held against rotation while the slabs are placed in "
        + string.Join(" and ", stages)
        + ": the slabs on one ledge alone and the restraint that holds the beam are not checked.";

    /// <summary>The copy for a plank deeper than EN 1168 covers.</summary>
    public static string TooDeep(double height_mm, double limit_mm) =>
        $"The plank is {Mm(height_mm)} mm deep. EN 1168 covers planks up to {Mm(limit_mm)} mm deep.";

    /// <summary>The copy for a plank wider than EN 1168 covers.</summary>
    public static string TooWide(double width_mm, double limit_mm) =>
        $"The plank is {Mm(width_mm)} mm wide. EN 1168 covers planks up to {Mm(limit_mm)} mm wide.";

    /// <summary>The copy for a strand grade the oracle has no strength for.</summary>
    public static string StrandGradeNotKnown(string grade) =>
        $"Strand grade \"{grade}\" is not known, so the member is not checked. "
        + "Pick the strand pattern again in Pick a profile to take the catalog's grade.";

    /// <summary>The copy for a profile the member could not build.</summary>
    public static string ProfileFailed(string reason) =>
        "The member's section does not build: " + reason;

    /// <summary>
    /// The copy for a section the CSS oracle could not solve: the section, the stage run, and
    /// the oracle's own words, which already say why its analysis was singular or void.
    /// </summary>
    public static string SectionFailed(double x_m, string stage, string reason) =>
        $"The section at x = {x_m.ToString("0.00", CultureInfo.InvariantCulture)} m did not solve "
        + $"in {stage}: {reason}";

    // A section whose arithmetic threw where the others answered.
    public static string SectionSolveFaulted(double x_m, string stage) =>
        $"The section at x = {x_m.ToString("0.00", CultureInfo.InvariantCulture)} m cannot be solved "
        + $"in {stage}. Send the project file to support@vendor.example.";

    // A check that faulted outright is stopped at the section and the stage it was doing, so
    // the member run's stop can say where it stopped.
    public static string CheckFaulted(string check, double x_m, string stage) =>
        StoppedOnAnError($"The {check} check", x_m, stage);

    public static string UnnamedCheckFaulted(double x_m, string stage) =>
        StoppedOnAnError("A check", x_m, stage);

    /// <summary>
    /// The invariant culture keeps the decimal point a dot on every machine, so 3.4 prints as
    /// "3.40" whatever the user's locale.
    /// </summary>
    private static string StoppedOnAnError(string which, double x_m, string stage) =>
        $"{which} stopped on an error at x = {x_m.ToString("0.00", CultureInfo.InvariantCulture)} m in {stage}, "
        + $"so that section has no results from {stage} on. "
        + "Send the project file to support@vendor.example.";

    // The deflection breakdown reads one stage by its words: the copy the run wrote for that
    // stage's own state, so the breakdown and the section rows cannot disagree, and a stage
    // renamed in one place renames it in both.
    public static string SustainedActions(string stage) => $"Sustained actions in {stage}";

    /// <summary>
    /// The copy for cut blocks the slab's section did not cut: what it sits beside and
    /// cuts nothing, what ends on plank and what leaves none, or what cuts none of the
    /// plank, in that order of precedence.
    /// </summary>
    public static string CutBlockBesideTheSlab(int number, double width_mm) =>
        $"{Capitalised(Named([number]))} lies beside the {Mm(width_mm)} mm wide plank "
        + "and cuts nothing. Move it onto the plank.";

    /// <summary>
    /// Both positions are in metres with two decimals, so a block ending just past the slab shows
    /// the gap.
    /// </summary>
    public static string CutBlockPastTheSlabEnd(int number, double toX_m, double length_m) =>
        $"{Capitalised(Named([number]))} runs to x = {M(toX_m)} m, past the end of the {M(length_m)} m slab. "
        + "Move it onto the slab or lengthen the slab.";

    public static string CutBlockSplitsTheSlab(int number) =>
        $"{Capitalised(Named([number]))} runs the slab's whole length inside its width "
        + "and leaves two slabs. Run each slab as its own member.";

    public static string CutBlocksTakeTheWholeWidth(ImmutableArray<int> numbers)
    {
        // Verb agreement follows the count: one block "takes", several "take".
        var verb = numbers.Length == 1 ? "takes" : "take";
        return $"{Capitalised(Named(numbers))} {verb} the slab's whole width, "
            + "so nothing carries the member there.";
    }

    // The transmission length opens at the block's face, so a bar cut short of the block is not
    // anchored there.
    public static string CutBlockCutsABar(ImmutableArray<int> numbers)
    {
        // Same agreement rule as above: one block "cuts", several "cut".
        var verb = numbers.Length == 1 ? "cuts" : "cut";
        return $"{Capitalised(Named(numbers))} {verb} a bar along part of the slab, and a bar cut short is not anchored "
            + "from the block's face. Move the bar clear of the block, or run the block the slab's full length.";
    }

    /// <summary>
    /// Named is left lower case here because it follows "Beside" mid-sentence.
    /// </summary>
    public static string CutBlockLeaves(ImmutableArray<int> numbers, string reason) =>
        $"Beside {Named(numbers)}: {reason}";

    /// <summary>
    /// Needs at least one number: an empty array would index past its end. [4] reads "cut block 4",
    /// [2, 5] reads "cut blocks 2 and 5", and [2, 5, 7] reads "cut blocks 2, 5 and 7".
    /// </summary>
    private static string Named(ImmutableArray<int> numbers) => numbers.Length switch
    {
        1 => $"cut block {numbers[0]}",
        _ => $"cut blocks {string.Join(", ", numbers[..^1])} and {numbers[^1]}",
    };

    /// <summary>
    /// Fails on empty text. Named never returns empty, so the cut block copy is always safe to pass
    /// in.
    /// </summary>
    private static string Capitalised(string text) => char.ToUpperInvariant(text[0]) + text[1..];

    /// <summary>
    /// Rounds to whole millimetres, e.g. 1199.6 prints as "1200".
    /// </summary>
    private static string Mm(double value_mm) =>
        value_mm.ToString("0", CultureInfo.InvariantCulture);

    /// <summary>
    /// Always two decimals, e.g. 7.2 prints as "7.20".
    /// </summary>
    private static string M(double value_m) =>
        value_m.ToString("0.00", CultureInfo.InvariantCulture);
}

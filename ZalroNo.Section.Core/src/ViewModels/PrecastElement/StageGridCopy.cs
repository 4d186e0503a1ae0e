using System;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// The words the stage grid prints: the prose, the window title, and the tooltips. One place, so a reworded sentence is
/// changed once and the card, the grid row, and the title agree. Every sentence that names a stage names it <i>as the
/// grid draws it</i>, through <see cref="ResultText.Stage"/>, so "Erection" has one spelling.
/// </summary>
public static class StageGridCopy
{
    /// <summary>
    /// ComputedHeading is ComputedTitle and ComputedCaption joined by a space. Reword all three
    /// together so the one-line and two-line forms read the same.
    /// </summary>
    public const string ComputedHeading = "Computed from the inputs, read only";
    public const string ComputedTitle = "Computed";
    public const string ComputedCaption = "from the inputs, read only";
    public const string NoFireBendingResistance = "no bending resistance in the fire case";
    public const string NoSolution = "no solution at this load";
    public const string StageNotRun = "Not run";
    public const string StageWaiting = "Waiting";
    public const string StageHeading = "Stage";
    public const string Starts = "Starts";
    public const string StartsUnit = "age, d";
    public const string Supports = "Supports";
    public const string SupportsUnit = "left / right, m";
    public const string Bearing = "Bearing";
    public const string BearingUnit = "length, mm";
    public const string BearingOn = "Bearing on";
    public const string BearingOnUnit = "support, bedding";
    public const string NoBearings = "Not stated ›";
    public const string HeldAgainstRotation = "Held";
    public const string HeldAgainstRotationUnit = "against rotation";
    public const string TransportChecked = "Check the member in transport";
    public const string DynamicFactorName = "Dynamic factor in transport";
    public const string CheckInTransport = "Check in transport";
    public const string DynamicFactor = "Dynamic factor";
    public const string TransportChipNone = "none";
    public const string Concrete = "Concrete";
    public const string ConcreteUnit = "(t), MPa";
    public const string Humidity = "Humidity";
    public const string HumidityUnit = "RH, %";
    public const string Creep = "Creep";
    public const string CreepUnit = " total, +stage";
    public const string Shrinkage = "Shrinkage";
    public const string ShrinkageUnit = " total, +stage, ‰";
    public const string Camber = "Camber";
    public const string CamberUnit = "midspan, up +, mm";
    public const string Shortening = "Shortening";
    public const string ShorteningUnit = "axial, mm";
    public const string Reactions = "Reactions";
    public const string ReactionsUnit = "characteristic, kN";
    public const string NoCharacteristicReaction = "This stage has no characteristic combination.";
    public const string Frequent = "Deflection";
    public const string FrequentUnit = "frequent, midspan, up +, mm";
    public const string Results = "Results";
    public const string ResultsUnit = "worst, %";
    public const string AgeingHeading = "φ, ε";
    public const string FromInputs = "From inputs";
    public const string Typed = "Typed";
    public const string SourceHeading = "Creep and shrinkage";
    public const string ProjectHumidity = "project";
    public const string CarriedHumidity = "carried";
    public const string EditedHumidity = "edited";
    public const string StatedStrength = "stated";
    public const string BackToProject = "Back to the project's value";
    public const string BackToEc2 = "Back to EC2's value";
    public const string Reset = "↺";
    public const string Dispatch = "end";
    public const string CamberTransfer = "Transfer";
    public const string CamberStorage = "Storage";
    public const string CamberErection = "Erection";
    public const string CamberTopped = "Topped";
    public const string CamberFinal = "Final";
    public const string CamberRelease = "release";
    public const string CamberDelivery = "delivery";
    public const string CamberBeforeTopping = "before topping";
    public const string CamberBeforeNewLoads = "before new loads";
    public const string CamberWithTopping = "with topping";
    public const string CamberWithNewLoads = "with new loads";
    public const string Topping = "new loads";
    public const string Millimetre = "mm";
    public const string Sustained = "sustained";
    public const string Final = "final";
    public const string NoVerdict = "no verdict";
    public const string Stale = "running";
    public const string Left = "Left";
    public const string Right = "Right";
    public const string SupportHeading = "Support";
    public const string BeddingHeading = "Bedding";
    public const string GradeHeading = "Grade";
    public const string ReinforcementHeading = "Reinforcement";
    public const string CastingHeading = "Casting";
    public const string BrickworkStrength = "Design strength, MPa";
    public const string BeddingStrength = "Bedding strength, MPa";
    public const string FilledCoresHeading = "Filled cores";
    public const string FilledCores = "Number of cores filled";
    public const string FillLength = "Fill length from the slab end, mm";
    public const string FillGradeHeading = "Fill concrete";
    public const string NoFill = "none";
    public const string NotStated = "Not stated";
    public const string Steel = "Steel";
    public const string ConcreteSupport = "Concrete";
    public const string Brickwork = "Brickwork";
    public const string Dry = "Dry";
    public const string Bedded = "Bedded";
    public const string Reinforced = "Reinforced";
    public const string Plain = "Plain";
    public const string Precast = "Precast";
    public const string CastInSitu = "Cast in situ";
    public const string StrengthNeedsCementClass = "The strength at each stage needs the cement class.";
    public const string NoFrequentCombination = "No load has a frequent value.";
    public const string NoDeflectionLimit = "The frequent deflection has no limit; the sag and the movement after the finishes are checked in Final long.";
    public const string TransferAgeAboveZero = "Transfer needs an age above 0 d.";
    public const string EndDays = "d";
    public const string ToppingCreep = "Topping creep";
    public const string ToppingShrinkage = "Topping shrinkage";
    public const string ToppingAgeingFromInputs = "Worked out from the topping's concrete, the humidity and its age since casting. To type it, type the slab's creep and shrinkage too.";
    public const string TypedNeedsHumidity = "Enter relative humidity to calculate creep from loads and changes in support after Transfer.";

    public static string HeldAgainstRotationIn(Stage stage) =>
        "Held against rotation in " + ResultText.Stage(stage);

    public static string HeldAgainstRotationHover(Stage stage) =>
        "On: the beam is held against rotation while the slabs are placed in " + ResultText.Stage(stage) + ", " +
        "so the slabs are not checked on one ledge alone. Off: the slabs on each ledge are also checked alone.";

    public static string NoSlabsOnBothLedges(Stage stage) =>
        "No permanent load on both ledges starts in " + ResultText.Stage(stage) + ".";

    /// <summary>
    /// Prints the factor after a multiplication sign, so 1.3 gives "× 1.3".
    /// </summary>
    public static string TransportChip(double factor) => "× " + DynamicFactorFigure(factor);

    /// <summary>
    /// The "0.0#" format keeps at least one decimal and at most two: 1 gives "1.0", 1.3 gives "1.3"
    /// and 1.25 gives "1.25". The chip uses this format too, so the chip and the field print the
    /// factor alike.
    /// </summary>
    public static string DynamicFactorFigure(double factor) => factor.ToString("0.0#", CultureInfo.InvariantCulture);

    /// <summary>
    /// Up to one decimal, so 50 gives "50 years" and 2.5 gives "2.5 years". The age ranges use the
    /// short "y" from Years instead.
    /// </summary>
    public static string CamberYears(double years) => string.Create(CultureInfo.InvariantCulture, $"{years:0.#} years");

    public static string EndHeading(BearingEnd end) => EndLabel(end) + " end";

    public static string FillChip(PrecastCoreFill left, PrecastCoreFill right)
    {
        // A fill of None counts as zero cores.
        var l = Count(left);
        var r = Count(right);
        // When no core is filled at either end, the chip prints "none" rather than "0 each end".
        if (l == 0 && r == 0)
            return NoFill;
        // Equal counts collapse into one figure, so 3 and 3 give "3 each end". Unequal counts name
        // both ends even when one is zero, so 0 and 2 give "0 left, 2 right".
        return l == r ? $"{l} each end" : $"{l} left, {r} right";
    }

    private static int Count(PrecastCoreFill fill) => fill is PrecastCoreFill.Filled f ? f.Cores : 0;

    public static string Window(string memberName) => "Stage grid - " + memberName;

    /// <summary>
    /// Converts metres to whole millimetres, so 0.1234 gives "123 mm".
    /// </summary>
    public static string NotionalSize(double notionalSize_m) =>
        (notionalSize_m * 1000.0).ToString("0", CultureInfo.InvariantCulture) + " mm";

    /// <summary>
    /// One row's ages, as a range to the next row's start, or to the design working life after the last row. One age
    /// is itself; when both ends are a day or more, the unit is printed once, at the end.
    /// </summary>
    public static string Ages(PrecastStageChain stages, Stage stage)
    {
        var from = stages.StartAge_days(stage);
        // The last stage has no next row, so its range runs to the design working life, printed in
        // years, for example "28 d to 50 y".
        if (Stages.Next(stage) is not { } next)
            return Range(Age(from), Years(ZalroNo.Section.DesignCodes.Eurocode2.CreepShrinkage.DesignWorkingLife.Years(stages.DesignWorkingLife)));
        var to = stages.StartAge_days(next);
        // The test is exact equality. A row whose next row starts at the same age has no duration,
        // so it prints one age instead of "3 d to 3 d".
        if (to == from)
            return Age(from);
        // When both ends are a day or more, the unit is printed once: 3 and 28 give "3 to 28 d".
        // When the start is under a day, each end keeps its own unit: 0.75 and 3 give "18 h to 3
        // d".
        return from >= 1.0 && to >= 1.0
            ? Range(Days(from), Age(to))
            : Range(Age(from), Age(to));
    }

    /// <summary>A row's age at its start, or at its end: the next row's start, or the design working life after the last row.</summary>
    public static string AgeAt(PrecastStageChain stages, Stage stage, bool atEnd)
    {
        if (!atEnd)
            return Age(stages.StartAge_days(stage));
        // The last stage's end is the design working life in years, the same end that Ages prints.
        return Stages.Next(stage) is { } next
            ? Age(stages.StartAge_days(next))
            : Years(ZalroNo.Section.DesignCodes.Eurocode2.CreepShrinkage.DesignWorkingLife.Years(stages.DesignWorkingLife));
    }

    public static string Range(string from, string to) => from + " to " + to;

    /// <summary>
    /// One row's start age, as the start of a range whose end is printed at the next row. Days go without their unit,
    /// which the end carries; hours keep theirs.
    /// </summary>
    public static string AgesFrom(PrecastStageChain stages, Stage stage)
    {
        var from = stages.StartAge_days(stage);
        // This uses the same one-day threshold as Ages, so a range split across two rows reads as
        // one range. A start of 3 gives "3 to" and 0.5 gives "12 h to".
        return (from >= 1.0 ? Days(from) : Age(from)) + " to";
    }

    public static string Age(double age_days)
    {
        // Below one day, zero included, the age is printed in hours with at most one decimal: 0
        // gives "0 h", 0.5 gives "12 h" and 0.99 gives "23.8 h". From one day on it is printed in
        // days: 1.5 gives "1.5 d".
        return age_days < 1.0
            ? (age_days * 24.0).ToString("0.#", CultureInfo.InvariantCulture) + " h"
            : Days(age_days) + " d";
    }

    /// <summary>
    /// At most two decimals, with trailing zeros dropped, so 28 gives "28" and 2.5 gives "2.5".
    /// There is no unit, so each caller adds "d" where the sentence needs it.
    /// </summary>
    private static string Days(double age_days) => age_days.ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>
    /// The short "y" suits the narrow age cells; CamberYears spells out "years".
    /// </summary>
    private static string Years(double years) => string.Create(CultureInfo.InvariantCulture, $"{years:0.#} y");

    /// <summary>
    /// Always two decimals, so 2 gives "2.00" and the φ column lines up.
    /// </summary>
    public static string Phi(double phi) => phi.ToString("0.00", CultureInfo.InvariantCulture);

    /// <summary>One stage's value minus the previous stage's, signed ("+0.35", "-0.12").</summary>
    public static string PhiIncrement(double increment) => increment.ToString("+0.00;-0.00;+0.00", CultureInfo.InvariantCulture);

    /// <summary>
    /// The strain is already in ‰ and always gets three decimals, so 0.35 gives "0.350".
    /// </summary>
    public static string EpsCs(double epsCs_permille) => epsCs_permille.ToString("0.000", CultureInfo.InvariantCulture);

    /// <summary>
    /// This and PhiIncrement use a third format section for zero, so no change prints "+0.000"
    /// rather than "0.000". A negative value that rounds to zero also takes the third section, so
    /// -0.0001 prints "+0.000", not "-0.000".
    /// </summary>
    public static string EpsCsIncrement(double increment_permille) =>
        increment_permille.ToString("+0.000;-0.000;+0.000", CultureInfo.InvariantCulture);

    public static string Strength(double strength_MPa) => strength_MPa.ToString("0.0", CultureInfo.InvariantCulture);

    public static string Megapascals(double strength_MPa) => string.Create(CultureInfo.InvariantCulture, $"{strength_MPa:0.##} MPa");

    /// <summary>
    /// One resistance layer's reason for declining: the sections it was asked of. One section is named, several are
    /// counted with their range.
    /// </summary>
    public static string CannotCarryAt(ImmutableArray<double> sections_m) =>
        sections_m.Length == 1
            ? string.Create(CultureInfo.InvariantCulture, $"section at x {sections_m[0]:0.00} m")
            : string.Create(CultureInfo.InvariantCulture,
                $"{sections_m.Length} sections, x {sections_m.Min():0.00} to {sections_m.Max():0.00} m");

    /// <summary>
    /// The sentence when no section solved: one section is named, several are counted.
    /// </summary>
    public static string NotSolved(ImmutableArray<double> sections_m) =>
        sections_m.Length == 1
            ? string.Create(CultureInfo.InvariantCulture, $"The section at {sections_m[0]:0.##} m did not solve.")
            : $"{sections_m.Length} sections did not solve.";

    /// <summary>
    /// The switch expressions in this class have no discard arm. A value or subtype not listed
    /// throws SwitchExpressionException at run time, so each new case must be added to every switch
    /// here.
    /// </summary>
    public static string Material(PrecastSupportMaterial material) => material switch
    {
        PrecastSupportMaterial.NotStated => "not stated",
        PrecastSupportMaterial.Steel => "steel",
        PrecastSupportMaterial.Concrete c => c.Grade.Name,
        PrecastSupportMaterial.Brickwork => "brickwork",
    };

    /// <summary>
    /// Casting and reinforcement are lower-cased to sit mid-sentence after the grade name, giving
    /// "&lt;grade&gt; cast in situ, plain".
    /// </summary>
    public static string MaterialInFull(PrecastSupportMaterial material) => material switch
    {
        PrecastSupportMaterial.NotStated => "Support not stated",
        PrecastSupportMaterial.Steel => "Steel support",
        PrecastSupportMaterial.Concrete c => c.Grade.Name + " " + CastingLabel(c.Casting).ToLowerInvariant() + ", " + ReinforcementLabel(c.Reinforcement).ToLowerInvariant(),
        PrecastSupportMaterial.Brickwork b => "Brickwork, design strength " + Megapascals(b.DesignCompressiveStrength_MPa),
    };

    public static string Bedding(PrecastBedding bedding) => bedding switch
    {
        PrecastBedding.NotStated => "not stated",
        PrecastBedding.Dry => "dry",
        PrecastBedding.Bedded b => "bedded " + Megapascals(b.BeddingStrength_MPa),
    };

    /// <summary>Both ends' values, left first.</summary>
    public static string EachEnd(string left, string right) => left + " / " + right;

    /// <summary>
    /// The summary is printed when either the material or the bedding is stated. When both are
    /// unstated the result is only NotStated, and the fill is not shown even if cores are filled.
    /// </summary>
    public static string BearingSummary(PrecastBearing bearing) => bearing.Material is not PrecastSupportMaterial.NotStated || bearing.Bedding is not PrecastBedding.NotStated
        ? Material(bearing.Material) + ", " + BeddingShort(bearing.Bedding) + FillShort(bearing.Fill)
        : NotStated;

    /// <summary>The fill as a row on the screen says it: the count alone.</summary>
    private static string FillShort(PrecastCoreFill fill) => fill switch
    {
        PrecastCoreFill.None => "",
        PrecastCoreFill.Filled f => $", {f.Cores} filled",
    };

    /// <summary>
    /// The text starts with a comma because it is appended after the bedding. None adds nothing.
    /// One core takes the singular, and the length goes from metres to whole millimetres, so 1 core
    /// over 0.45 m gives ", 1 core filled over 450 mm in …".
    /// </summary>
    private static string FillInFull(PrecastCoreFill fill) => fill switch
    {
        PrecastCoreFill.None => "",
        PrecastCoreFill.Filled f => FormattableString.Invariant(
            $", {f.Cores} {(f.Cores == 1 ? "core" : "cores")} filled over {f.Length_m * 1000.0:0} mm in {f.Grade.Name}"),
    };

    /// <summary>
    /// The short form drops the bedding strength. BearingInFull shows the strength through Bedding.
    /// </summary>
    private static string BeddingShort(PrecastBedding bedding) => bedding switch
    {
        PrecastBedding.NotStated => NotStated,
        PrecastBedding.Dry => "dry",
        PrecastBedding.Bedded => "bedded",
    };

    public static string BearingInFull(BearingEnd end, PrecastBearing bearing) =>
        EndLabel(end) + " final bearing: " + MaterialInFull(bearing.Material) + ", bedding " + Bedding(bearing.Bedding) + FillInFull(bearing.Fill);

    public static string ConcreteSupportUnfinished(BearingEnd end) =>
        EndLabel(end) + " final bearing: a concrete support needs its grade, reinforcement and casting";

    public static string BrickworkSupportUnfinished(BearingEnd end) =>
        EndLabel(end) + " final bearing: a brickwork support needs its design strength";

    /// <summary>
    /// held is the count that stays after the typed value is refused. With no cores the sentence
    /// offers no upper limit, because only zero fits.
    /// </summary>
    public static string MoreFilledThanCores(int typed, int cores, int held) => cores == 0
        ? $"This unit has no cores, so none can be filled; the number stays at {held}."
        : $"This unit has {cores} cores, so {typed} cannot be filled. Enter {cores} or fewer; the number stays at {held}.";

    public static string FillUnfinished(BearingEnd end) =>
        EndLabel(end) + " final bearing: filled cores need the fill's length and concrete";

    public static string BeddingUnfinished(BearingEnd end) =>
        EndLabel(end) + " final bearing: a bedded support needs its bedding strength";

    public static string EndLabel(BearingEnd end) => end switch
    {
        BearingEnd.Left => Left,
        BearingEnd.Right => Right,
    };

    /// <summary>The supports on the model print a reinforced support the way the fields label it.</summary>
    public static string ReinforcementLabel(SupportReinforcement reinforcement) => reinforcement switch
    {
        SupportReinforcement.Reinforced => Reinforced,
        SupportReinforcement.Plain => Plain,
    };

    public static string CastingLabel(SupportCasting casting) => casting switch
    {
        SupportCasting.Precast => Precast,
        SupportCasting.CastInSitu => CastInSitu,
    };

    public static string SupportAt(Stage stage, BearingEnd end) => EndLabel(end) + " support in " + ResultText.Stage(stage);

    public static string BearingLengthAt(Stage stage, BearingEnd end) => EndLabel(end) + " bearing length in " + ResultText.Stage(stage);

    public static string StartAt(Stage stage) => "Start of " + ResultText.Stage(stage);

    public static string HumidityAt(Stage stage) => "Relative humidity in " + ResultText.Stage(stage);

    public static string ToppingPhiAt(Stage stage) => "Topping creep coefficient in " + ResultText.Stage(stage);

    public static string ToppingEpsCsAt(Stage stage) => "Topping shrinkage strain in " + ResultText.Stage(stage);

    public static string PhiAt(Stage stage) => "Creep coefficient in " + ResultText.Stage(stage);

    public static string EpsCsAt(Stage stage) => "Shrinkage strain in " + ResultText.Stage(stage);

    public static string CamberDerivationIn(Stage stage) => "Camber derivation in " + ResultText.Stage(stage);

    /// <summary>The symbol a sentence names a quantity by.</summary>
    private static string Symbol(AgeingQuantity quantity) => quantity switch
    {
        AgeingQuantity.Phi => "φ",
        AgeingQuantity.EpsCs => "εcs",
    };

    /// <summary>A cell's value with its unit: φ is numberless, strain is ‰.</summary>
    private static string Figure(AgeingQuantity quantity, double value) => quantity switch
    {
        AgeingQuantity.Phi => Phi(value),
        AgeingQuantity.EpsCs => EpsCs(value) + " ‰",
    };

    /// <summary>
    /// Converts metres to millimetres with one decimal, so 0.00123 gives "1.2". There is no unit,
    /// because the row heading carries it.
    /// </summary>
    public static string Shortened(double shortening_m) => (shortening_m * 1000.0).ToString("0.0", CultureInfo.InvariantCulture);

    /// <summary>The pair a support label carries, left first.</summary>
    public static string ReactionPair(double left_kN, double right_kN) => Reaction(left_kN) + " / " + Reaction(right_kN);

    /// <summary>
    /// One decimal, the same as ReactionLine, so the label pair and the full line agree.
    /// </summary>
    public static string Reaction(double reaction_kN) => reaction_kN.ToString("0.0", CultureInfo.InvariantCulture);

    /// <summary>One combination's reactions, in full.</summary>
    public static string ReactionLine(string combination, SupportReactions reactions) => string.Create(CultureInfo.InvariantCulture,
        $"{combination}: left {reactions.Left_kN:0.0} kN, right {reactions.Right_kN:0.0} kN");

    /// <summary>A combination's reaction line, with the loads the reactions carry.</summary>
    public static string WithLoads(string reactionLine, double loads_kN) =>
        string.Create(CultureInfo.InvariantCulture, $"{reactionLine}; loads {loads_kN:0.0} kN");

    /// <summary>The statics check's complaint when the reactions do not sum to the loads.</summary>
    public static string OutOfBalance(double loads_kN, double reactions_kN) => string.Create(CultureInfo.InvariantCulture,
        $"The reactions sum to {reactions_kN:0.0} kN against {loads_kN:0.0} kN of load, a fault in the member's statics. Please report it.");

    /// <summary>A reading before and with the loads that start in Erection, each with its unit.</summary>
    public static string Topped(string before, string after, string unit) =>
        before + " " + unit + " before the loads that start in Erection, " + after + " " + unit + " with them";

    public static string Draw(Stage stage) => "Draw " + ResultText.Stage(stage);

    /// <summary>Typed creep and shrinkage still need the cement class for the strength at each stage.</summary>
    public static string TypedNeedsCementClass =>
        "Choose a cement class: typed creep and shrinkage still need it for the concrete's strength at each stage (" +
        ResultText.Clause("3.1.2(6)") + ").";

    public static string TypedCellMissing(AgeingQuantity quantity) =>
        "Enter " + Symbol(quantity) + ": typed creep and shrinkage need φ and εcs in every stage.";

    /// <summary>
    /// Arm order matters here. Each guarded arm (when n.Stage == cell) must come before the
    /// unguarded arm of the same type, or the unguarded arm would catch every case. The guarded arm
    /// words the refusal from the stage whose value is refused, giving a lower bound or an equal
    /// value. The unguarded arm words it from the neighbouring cell that holds the other value, so
    /// a falling value there gets an upper bound: the later stage's value. TransferHasNoDuration
    /// names Transfer whichever cell is asked.
    /// </summary>
    public static string AgeingRefusalAt(AgeingRefusal refusal, Stage cell) => refusal switch
    {
        AgeingRefusal.TransferHasNoDuration => "φ must be 0: " + ResultText.Stage(Stage.Transfer) + " has zero duration.",
        AgeingRefusal.NoDuration n when n.Stage == cell =>
            $"{Symbol(n.Quantity)} must equal {ResultText.Stage(n.Before)}'s {Figure(n.Quantity, n.BeforeValue)}: {ResultText.Stage(n.Stage)} has zero duration.",
        AgeingRefusal.NoDuration n => Stages.Name(n.Stage) + " has zero duration, so its " + Symbol(n.Quantity) + " must equal this one.",
        AgeingRefusal.Falls n when n.Stage == cell => n.Quantity switch
        {
            AgeingQuantity.Phi => $"φ must be at least {ResultText.Stage(n.Before)}'s {Phi(n.BeforeValue)}: creep only accumulates.",
            AgeingQuantity.EpsCs => $"εcs must be at least as large as {ResultText.Stage(n.Before)}'s {EpsCs(n.BeforeValue)} ‰: shrinkage only accumulates.",
        },
        AgeingRefusal.Falls n => n.Quantity switch
        {
            AgeingQuantity.Phi => $"φ must be at most {ResultText.Stage(n.Stage)}'s {Phi(n.Value)}: creep only accumulates.",
            AgeingQuantity.EpsCs => $"εcs must be no larger than {ResultText.Stage(n.Stage)}'s {EpsCs(n.Value)} ‰: shrinkage only accumulates.",
        },
    };

    /// <summary>The φ line's title: the typed cells the analysis is calibrated to, and what EC2 alone gives.</summary>
    public static string Calibrated(PhiCalibration calibration) => calibration switch
    {
        PhiCalibration.By b => "Calibrated to " + ResultText.Stage(b.Typed) +
            "'s typed φ. EC2 alone gives " + Phi(b.Ec2Phi) + ".",
        PhiCalibration.Between b => "Calibrated between " + ResultText.Stage(b.Earlier) + "'s and " +
            ResultText.Stage(b.Later) + "'s typed φ. EC2 alone gives " + Phi(b.Ec2Phi) + ".",
    };

    /// <summary>What each stage does, in one line, for the card and the row header. Null for the stages with no line.</summary>
    public static string? StagePurpose(Stage stage) => stage switch
    {
        Stage.Transfer or Stage.Storage or Stage.Erection => null,
        Stage.Transport => "Checks the member on the truck's bearers, with the loads of storage shaken by the dynamic factor.",
        Stage.FinalShort => "Checks the service loads before long-term creep has developed.",
        Stage.FinalLong => "Checks the same service loads after long-term creep, with the ultimate and fire checks.",
    };

    /// <summary>The stage's purpose, if it has one, then what the grid draws, one line each.</summary>
    public static string StageHover(Stage stage) => StagePurpose(stage) is { } purpose ? purpose + Environment.NewLine + Draw(stage) : Draw(stage);

    /// <summary>
    /// The stage card's whole tooltip: what the stage does, then the state of its result, one line each. Null when
    /// there is nothing to say, so no empty tooltip is attached.
    /// </summary>
    public static string? StageCardHover(Stage stage, string? result) =>
        string.Join(Environment.NewLine, new[] { StagePurpose(stage), result }.OfType<string>()) is { Length: > 0 } text
            ? text : null;

    /// <summary>
    /// The support header's tooltip when the member has no bearing at either end.
    /// </summary>
    public static string NoBearingsHover { get; } = "No support is stated at either end, so the bearing on the support is not " +
        "checked. The support and its bedding are stated for the final support, in " + ResultText.Stage(Stage.FinalLong) + ".";

    /// <summary>The beam's restraint's header tooltip: held from storage on.</summary>
    public static string HeldFromStorage { get; } = "The beam's restraint against rotation is stated from " +
        ResultText.Stage(Stage.Storage) + " on.";

    /// <summary>
    /// Get-only properties with an initializer are built once, when the type initializes, from what
    /// ResultText.Stage returns at that moment. TypedNeedsCementClass is expression-bodied and is
    /// built again on every read.
    /// </summary>
    public static string TransportName { get; } = ResultText.Stage(Stage.Transport);

    /// <summary>The Transport band's hover: what is checked, and by which loads.</summary>
    public static string TransportExplained { get; } = "Checks the member on the truck's bearers, with the loads of " +
        ResultText.Stage(Stage.Storage) + " times the dynamic factor and times 2 minus it. 1.3 unless the producer states another.";

    public static string TransportStartsWithErection { get; } =
        ResultText.Stage(Stage.Transport) + " takes no time of its own: it starts when " + ResultText.Stage(Stage.Erection) + " starts.";

    public static string TransportAgesAsStorage { get; } = ResultText.Stage(Stage.Transport) +
        " takes no time of its own, so the member creeps and shrinks as in " + ResultText.Stage(Stage.Storage) + ".";

    public static string NoSlabsOnTheTruck { get; } = "No slabs are placed on the truck.";

    /// <summary>The support header's tooltip once the member has bearings: they are stated for the final support.</summary>
    public static string BearingOnFinalOnly { get; } = "The support and its bedding are stated for the final support, in " + ResultText.Stage(Stage.FinalLong) + ".";

    /// <summary>Why the shortening row is blank, once per grid.</summary>
    public static string ShorteningNotRead { get; } = "Shortening is read in " + ResultText.Stage(Stage.Transfer) + ", " +
        ResultText.Stage(Stage.Storage) + ", " + ResultText.Stage(Stage.Erection) + " and at the final age; " + ResultText.Stage(Stage.FinalShort) + " has no reading of its own.";

    /// <summary>The deflection row's blank, before the stage that first states one.</summary>
    public static string FrequentNotYet { get; } = "This preview does not compute the frequent deflection before " + ResultText.Stage(Stage.FinalShort) + ".";

    public static string StatedStrengthHover { get; } = "Strength at transfer: " + "Stated strength".ToLowerInvariant() +
        ", not developed from the age.";

    /// <summary>Why the camber row prints no derivation: no load starts in Erection, so it has one reading and none to trace.</summary>
    public static string NoLoadStartsInErection { get; } = "No load starts in " + ResultText.Stage(Stage.Erection) + ", so it has one reading, before the topping.";

    public static string StartsBeforeTransfer { get; } = "The stage starts before " + ResultText.Stage(Stage.Transfer) + ".";

    public static string ToppingAgesFromFinalShort { get; } = "The topping acts with the slab from " + ResultText.Stage(Stage.FinalShort) +
        ", so its creep and shrinkage start there.";
}

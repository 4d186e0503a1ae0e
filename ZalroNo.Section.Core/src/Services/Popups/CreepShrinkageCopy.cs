/*
 * Holds the fixed wording for the creep and shrinkage results and their popups, as constants and
 * small formatters that join caller-supplied pieces into sentences. The formatters keep no state,
 * and the domain-breach wording is taken from the shared checks copy under the given clause.
 */
using ZalroNo.Section.DesignCodes.Checks.Copy;
using CreepShrinkageBreach = ZalroNo.Section.DesignCodes.Eurocode2.CreepShrinkage.CreepShrinkageDomainBreach;

namespace ZalroNo.Section.Core.Services.Popups;

/// <summary>
/// Wording for the creep and shrinkage results and their popups.
/// </summary>
public static class CreepShrinkageCopy
{
    /// <summary>
    /// The results' titles.
    /// </summary>
    public const string CreepCoefficientTitle = "Creep Coefficient";
    public const string ShrinkageStrainTitle = "Shrinkage Strain";

    public const string NotionalSizeTitle = "Notional Size";
    /// <summary>
    /// The two drying perimeter labels differ only in their parenthesis; DryingPerimeterBySides
    /// builds the same form of label for any other case.
    /// </summary>
    public const string DryingPerimeterAllFaces = "Drying perimeter (all faces exposed)";
    public const string DryingPerimeterManual = "Drying perimeter (manual override)";

    public const string DryingPerimeterExcludesEnclosedVoids = "Enclosed voids are excluded, a convention EC2 does not rule on. PCI also excludes the cores; AS 3600 adds half the perimeter of a closed void.";

    public const string EffectiveElasticModulusTitle = "Effective Elastic Modulus";

    public const string EffectiveModularRatioTitle = "Effective Modular Ratio";

    public const string EffectiveModularRatioResult = "Effective modular ratio";

    public const string EffectiveModularRatioDescription = "On a reinforced section the quasi-permanent rows read the section on this ratio. The characteristic and frequent rows use the short-term ratio, taken on the secant modulus.";

    /// <summary>
    /// The clause is placed mid-sentence, so a clause "X" makes the text end "The X deflection
    /// calculation is not performed."
    /// </summary>
    public static string EffectiveElasticModulusDescription(string deflectionClause)
        => "On a reinforced section the quasi-permanent rows read this value: the concrete stress and the steel stress behind the crack width. A prestressed section takes creep through its losses. The " + deflectionClause + " deflection calculation is not performed.";

    /// <summary>
    /// NotComputableBecause builds on this value: a reason "r" reads "Not computable. r", so the
    /// reason follows as its own sentence.
    /// </summary>
    public const string NotComputableValue = "Not computable";

    /// <summary>
    /// Shown in place of a figure.
    /// </summary>
    public const string NoFigure = "-";

    /// <summary>
    /// The mark that opens a footnote.
    /// </summary>
    public const string FootnoteMark = "\u00b9";

    /// <summary>
    /// Prefixes the footnote mark and one space, so Footnoted("Text.") gives "¹ Text."
    /// </summary>
    public static string Footnoted(string sentence)
        => FootnoteMark + " " + sentence;

    public static string NotComputableBecause(string reason)
        => NotComputableValue + ". " + reason;

    /// <summary>
    /// What a breach of the creep and shrinkage domain reads, under the given clause.
    /// </summary>
    public static string OutsideDomain(
        CreepShrinkageBreach breach,
        string clause)
        => CreepShrinkageDomainCopy.OutsideDomain(breach, clause);

    /// <summary>
    /// The cement class picker's options.
    /// </summary>
    public static IReadOnlyList<string> CementClassOptions { get; } = ["S - Slow", "N - Normal", "R - Rapid"];

    /// <summary>
    /// For sides "two faces" the label reads "Drying perimeter (two faces)", matching the form of
    /// the fixed labels above.
    /// </summary>
    public static string DryingPerimeterBySides(string sides)
        => $"Drying perimeter ({sides})";

    /// <summary>
    /// The two manual-entry prompts mirror each other, one for creep and one for shrinkage, each
    /// pointing back to Auto.
    /// </summary>
    public const string ManualCreepCoefficientNotEntered = "No creep coefficient entered. Enter one, or set creep to Auto.";

    public const string ManualShrinkageStrainNotEntered = "No shrinkage strain entered. Enter one, or set shrinkage to Auto.";

    public const string CreepLeftAtOldDefault =
        "Creep was left at an earlier version's default, φ = 0, so the quasi-permanent checks and any prestress losses take no creep.";

    /// <summary>
    /// Same sentence as CreepLeftAtOldDefault plus a pointer to the Creep page, so the two are
    /// edited together.
    /// </summary>
    public const string CreepLeftAtOldDefaultOnOpen =
        "Creep was left at an earlier version's default, φ = 0, so the quasi-permanent checks and any prestress losses take no creep. Open the Creep page to switch.";
    public const string CalculateByAnnexB = "Calculate by Annex B";

    /// <summary>
    /// Validation wording for a negative creep coefficient and for an entered value that is not a
    /// number.
    /// </summary>
    public const string NegativeCreepCoefficient = "The creep coefficient is negative.";

    public const string NotAFiniteNumber = "The entered value is not a number.";

    public const string FollowDesignLife = "Follow design life";

    /// <summary>
    /// What the design life rows say, with and without a life class.
    /// </summary>
    public static string FollowsDesignWorkingLife(string lifeClass, string years)
        => $"Follows the design working life: life class {lifeClass}, {years}.";

    /// <summary>
    /// Only the years are interpolated, so "50 years" gives "Follows the design working life, taken
    /// as 50 years." followed by the fixed sentence.
    /// </summary>
    public static string FollowsDesignWorkingLifeWithoutLifeClass(string years)
        => $"Follows the design working life, taken as {years}. This National Annex sets durability by structural class, so the project states no life class.";
}

/*
 * Holds the fixed label and subtitle text for the Load Cases page, plus three helpers that build
 * messages. One helper picks a message for a reason nothing could be combined, and the other two
 * insert caller-supplied names into sentence templates.
 */
using ZalroNo.Section.DesignCodes.Combinations;

namespace ZalroNo.Section.Core.ViewModels.LoadCases;

/// <summary>Shared user-visible labels and formatting for Load Cases.</summary>
public static class LoadCombinationCopy
{
    public const string FactorBreakdownToggle = "Show the factor each characteristic load contributed";
    public const string UltimateLimitState = "Ultimate Limit State";
    public const string Equilibrium = "Equilibrium";
    public const string Characteristic = "Characteristic";
    public const string Frequent = "Frequent";
    public const string QuasiPermanent = "Quasi-permanent";
    public const string Accidental = "Accidental";
    public const string UltimateLimitStateSubtitle = "Structural safety";
    public const string EquilibriumSubtitle = "Ex: overturning, sliding, uplift";
    public const string CharacteristicSubtitle = "Irreversible, damage that limits use";
    public const string FrequentSubtitle = "Reversible, comfort and appearance";
    public const string QuasiPermanentSubtitle = "Ex: creep, long-term deflections";
    public const string AccidentalSubtitle = "Ex: fire, impact, explosion";
    /// <summary>
    /// These two read as range keys rather than labels, so editing the text also changes the key
    /// value that any comparison against it sees.
    /// </summary>
    public const string RangeMaxKey = "max";
    public const string RangeMinKey = "min";
    public const string ApplyThisEquation = "Apply this equation";
    public const string FireEquationFollowsFirePage = "Applied while a fire class is set on the Fire page";
    public const string SafetyClassFactorMeaning = "Partial factor for the safety class this project is designed to.";
    public const string XiMeaning = "Reduction factor on the unfavourable permanent action, from the National Annex in force.";
    public const string EquPermanentMeaning = "Permanent action, unfavourable / favourable, from the National Annex in force.";

    /// <summary>
    /// The six lambdas are passed to Match by position, so their order decides which reason gets
    /// which message; reordering them would attach the wrong text to a reason.
    /// </summary>
    public static string NothingToCombine(NothingToCombine reason) => reason.Match(
        () => "No permanent load",
        () => "No variable load",
        () => "No permanent or variable load",
        () => "No accidental load",
        () => "No permanent load, and every variable load has ψ₁ = 0",
        () => "No permanent load, and every variable load has ψ₂ = 0");

    /// <summary>
    /// For example, a short name of "B" gives "Security class B, already included in the factors
    /// below."
    /// </summary>
    public static string SafetyClassNote(string safetyClassShortName) => $"Security class {safetyClassShortName}, already included in the factors below.";

    /// <summary>
    /// Both arguments are inserted as given, so the caller formats the citation list, for example
    /// "6.10a and 6.10b".
    /// </summary>
    public static string CombinationsRemoved(string citations, string setName) => $"Removed {citations} from your load combinations: not part of the {setName} combination set.";
}

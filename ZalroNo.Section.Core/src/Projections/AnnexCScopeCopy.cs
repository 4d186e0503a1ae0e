namespace ZalroNo.Section.Core.Projections;

using System.Globalization;
using System.Linq;
using ZalroNo.Section.DomainObjects.Materials;

/// <summary>
/// The words for a bar whose characteristic yield strength falls outside Table C.1's
/// 400 to 600 MPa span, and for the span itself. Eurocode 2 supplies no stress-strain
/// rule below 400 MPa, and the table tabulates none above 600 MPa.
/// </summary>
public static class AnnexCScopeCopy
{
    /// <summary>
    /// Built with the invariant culture so the two bounds print as plain digits whatever the user's
    /// locale.
    /// </summary>
    private static readonly string OutsideTheTable =
        string.Create(CultureInfo.InvariantCulture,
            $"Eurocode 2 tabulates ductility values for bars from {400d:0} to {600d:0} MPa, so it does not cover this bar.");

    /// <summary>
    /// Leads the sentence for an unclassified bar inside the span; the class comparison, when there
    /// is one, follows it.
    /// </summary>
    private const string NoClassStated = "No ductility class stated for this bar.";

    /// <summary>
    /// The sentence for an entered pair of values, or "" where none is wanted: a
    /// classified bar within the span.
    /// </summary>
    public static string For(double fyk_MPa, bool isUnclassified, double epsilonUk_Percent, double hardeningRatio)
    {
        // Outside the span no class comparison is offered. A classified bar is also told how to
        // describe its own ductility.
        if (!DuctilityClass.TableC1Covers(fyk_MPa))
        {
            return isUnclassified
                ? OutsideTheTable
                : OutsideTheTable + " For the bar's own ductility, set it to unclassified and enter $\\varepsilon_{uk}$ and $k$.";
        }

        // Inside the span a classified bar needs no words, so the empty string is returned.
        return isUnclassified
            ? Join(NoClassStated, ClassComparison(epsilonUk_Percent, hardeningRatio))
            : string.Empty;
    }

    /// <summary>
    /// Drops null and empty parts, so when no comparison applies only the leading sentence remains,
    /// with no trailing space.
    /// </summary>
    private static string Join(params string[] sentences) =>
        string.Join(" ", sentences.Where(s => !string.IsNullOrEmpty(s)));

    /// <summary>
    /// Compares only once both values are entered: a strain of zero or less, or a hardening ratio
    /// below 1.0, gives null. Unclassified throws because HighestClassMet should report only a
    /// table class or null, and null means Class A is not reached.
    /// </summary>
    private static string? ClassComparison(double epsilonUk_Percent, double hardeningRatio)
    {
        return epsilonUk_Percent > 0 && hardeningRatio >= 1.0
            ? DuctilityClass.HighestClassMet(epsilonUk_Percent, hardeningRatio) switch
            {
                DuctilityClass.A => "Those values reach Eurocode 2's Class A but not its Class B.",
                DuctilityClass.B => "Those values reach Eurocode 2's Class B but not its Class C.",
                DuctilityClass.C => "Those values reach Eurocode 2's Class C.",
                DuctilityClass.Unclassified =>
                    throw new System.InvalidOperationException(
                        "Unclassified is not an Annex C Table C.1 ductility class, so there is no sentence describing where a bar's values fall against it."),
                null => "Those values do not reach Eurocode 2's Class A.",
            }
            : null;
    }

    /// <summary>
    /// The same words for a <see cref="ReinforcementGrade"/>.
    /// </summary>
    public static string For(ReinforcementGrade grade) =>
        For(grade.Fyk_MPa, grade.Ductility is DuctilityClass.Unclassified, grade.EpsilonUk_Percent.Value, grade.HardeningRatio.Value);
}

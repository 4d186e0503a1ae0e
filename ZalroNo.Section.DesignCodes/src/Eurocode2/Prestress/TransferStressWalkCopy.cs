using System.Globalization;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Prestress;

/// <summary>
/// The text the transfer stress walk writes beside its steps.
/// </summary>
public static class TransferStressWalkCopy
{
    /// <summary>
    /// Lowercase because these loading phrases are spliced mid-sentence after "under" by AtTheFibre
    /// and Uniform.
    /// </summary>
    public const string UnderThePrestressAlone = "the prestress alone";
    public const string TopFace = "The top face";
    public const string BottomFace = "The bottom face";
    public const string ModulusAtTransfer =
        "The concrete modulus at the age of transfer, EC2 §3.1.3(3), which the transfer section is analysed with.";
    public const string StrandStress =
        "The strand stress on the transfer section, after the immediate losses.";
    public const string BondedStrandForce = "Force of the bonded strands at zero concrete strain";
    public const string UnbondedTendonForce = "Force of the unbonded tendons";

    public static string UnderCombination(string combinationName) =>
        $"the prestress and load combination '{combinationName}'";

    /// <summary>"The fibre at <paramref name="axes"/>'s horizontal = X mm, its vertical = Y mm".</summary>
    public static string FibreAt(SectionAxisLetters axes, double horizontal_mm, double vertical_mm) =>
        string.Create(CultureInfo.InvariantCulture, $"The fibre at {axes.Horizontal} = {horizontal_mm:F1} mm, {axes.Vertical} = {vertical_mm:F1} mm");

    /// <summary>"the fibre, under the loading": the fibre the depths are measured from.</summary>
    public static string AtTheFibre(string fibre, string loading) =>
        $"{fibre}, under {loading}. The depths are measured from it.";

    public static string Uniform(string loading) =>
        $"Uniform over the section, under {loading}.";
}

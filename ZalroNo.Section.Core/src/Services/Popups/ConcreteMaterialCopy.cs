/*
 * Supplies the fixed titles for the concrete property popups and two sentence builders that only
 * join text.
 */
namespace ZalroNo.Section.Core.Services.Popups;

/// <summary>
/// Titles and wording for the concrete material's property popups.
/// </summary>
internal static class ConcreteMaterialCopy
{
    public const string MeanCompressiveStrengthTitle = "Mean Compressive Strength";
    public const string MeanTensileStrengthTitle = "Mean Tensile Strength";
    public const string CharacteristicTensileStrengthTitle = "Characteristic Tensile Strength";
    public const string SecantModulusTitle = "Secant Modulus of Elasticity";
    public const string UltimateStrainTitle = "Ultimate Compressive Strain";
    public const string DesignCompressiveStrengthTitle = "Design Compressive Strength";

    /// <summary>
    /// Concatenation treats a null citation as empty, so LookedUpStep(null) gives "From " with
    /// nothing after it.
    /// </summary>
    public static string LookedUpStep(string? citedIn)
        => "From " + citedIn;

    public static string DerivedFrom(string convertedFrom)
        => "Derived by EC2 from a strength published in " + convertedFrom + ".";
}

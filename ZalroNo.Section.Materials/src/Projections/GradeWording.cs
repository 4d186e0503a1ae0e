using ZalroNo.Section.DomainObjects.Materials;

namespace ZalroNo.Section.Materials.Projections;

/// <summary>The words a reinforcement grade's ductility rows read in.</summary>
public static class GradeWording
{
    /// <summary>The class as a short label: "Class B", or "Unclassified" where the supplied values stand.</summary>
    public static string DuctilityShort(DuctilityClass ductility) =>
        ductility.Match("Class A", "Class B", "Class C", "Unclassified");

    /// <summary>ε_uk in percent, one decimal: 5 reads "5.0".</summary>
    public static string FractureStrainRow(MaterialValue<double> epsilonUk_Percent) =>
        $"{epsilonUk_Percent.Value:F1}";

    /// <summary>(f_t/f_y)_k, two decimals: 1.08 reads "1.08".</summary>
    public static string HardeningRatioRow(MaterialValue<double> hardeningRatio) =>
        $"{hardeningRatio.Value:F2}";
}

namespace ZalroNo.Section.DomainObjects.Materials.Prestress;

public abstract record PrestressingSteelProduct
{
    /// <summary>
    /// Only the nested records can derive, so the product kinds form a closed set. They carry no
    /// data, so two instances of one kind compare equal.
    /// </summary>
    private PrestressingSteelProduct() { }

    /// <summary>A single wire.</summary>
    public sealed record Wire : PrestressingSteelProduct;

    /// <summary>EN 10138-3 seven-wire strand.</summary>
    public sealed record SevenWireStrand : PrestressingSteelProduct;

    /// <summary>Prestressing steel bar.</summary>
    public sealed record Bar : PrestressingSteelProduct;
}

/// <summary>Seven-wire strand geometry.</summary>
public static class SevenWireStrand
{
    /// <summary>Nominal strand diameter of a seven-wire construction (core + 6, each of diameter d) carrying <paramref name="areaPerStrand_mm2"/>: A = 7πd²/4
    /// → d = √(4A/7π), nominal D = 3d. Returns 0 for a non-positive area.</summary>
    public static double NominalDiameter_mm(double areaPerStrand_mm2) => areaPerStrand_mm2 > 0 ? 3.0 * System.Math.Sqrt(4.0 * areaPerStrand_mm2 / (7.0 * System.Math.PI)) : 0.0;
}

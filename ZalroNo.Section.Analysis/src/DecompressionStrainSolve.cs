using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// The outcome of a decompression strain-plane solve: the axial and bending stiffness,
/// the centroid, the concrete modulus, whether the bars are counted, the prestress
/// actions, and the strain the solve settled on.
/// </summary>
public sealed class DecompressionStrainSolve
{
    /// <summary>
    /// Kept as a delegate so the strain can be evaluated at any point on request.
    /// </summary>
    private readonly StrainField _strainAt;

    internal DecompressionStrainSolve(
        StrainField strainAt,
        UnitsNet.Force ea,
        double ei_xx_NewtonSquareMeters,
        Point centroid,
        UnitsNet.Pressure? concreteModulus,
        bool countsBars,
        UnitsNet.Force prestressForce,
        UnitsNet.Torque prestressMomentAboutCentroid_x,
        PrestressStatedUnder actions)
    {
        _strainAt = strainAt;
        EA = ea;
        EI_xx_NewtonSquareMeters = ei_xx_NewtonSquareMeters;
        Centroid = centroid;
        // Null when no concrete modulus was supplied.
        ConcreteModulus = concreteModulus;
        CountsBars = countsBars;
        PrestressForce = prestressForce;
        PrestressMomentAboutCentroid_x = prestressMomentAboutCentroid_x;
        Actions = actions;
    }

    public UnitsNet.Force EA { get; }

    /// <summary>
    /// A plain double in newton square meters, not a UnitsNet quantity.
    /// </summary>
    public double EI_xx_NewtonSquareMeters { get; }

    public Point Centroid { get; }

    /// <summary>The concrete modulus, when one was given.</summary>
    public UnitsNet.Pressure? ConcreteModulus { get; }

    public bool CountsBars { get; }

    public UnitsNet.Force PrestressForce { get; }

    /// <summary>
    /// Taken about the x axis through Centroid, not about the origin.
    /// </summary>
    public UnitsNet.Torque PrestressMomentAboutCentroid_x { get; }

    public PrestressStatedUnder Actions { get; }

    /// <summary>The compression-positive strain the solve settled on at a point given in meters.</summary>
    public double CompressionPositiveStrainAt(double x_Meters, double y_Meters) => _strainAt(x_Meters, y_Meters);
}

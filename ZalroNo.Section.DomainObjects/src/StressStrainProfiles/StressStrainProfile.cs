/*
 * Builds a piecewise-linear stress-strain curve from matched strain and stress lists, storing
 * stresses in pascals inside a MathNet linear interpolation. The constructor validates the lists,
 * takes the largest and smallest strains as the ultimate compressive and tensile strains, and uses
 * either a given elastic modulus or one derived from the curve. Stress and tangent queries read
 * that interpolation; virtual members let subclasses refine them, while the base returns null for
 * plateau and polynomial data.
 */
using ZalroNo.Section.NumericExtensions;
using MathNet.Numerics;
using MathNet.Numerics.Interpolation;
using UnitsNet;
using static ZalroNo.Section.NumericExtensions.UnitsNetExtensions;
using static System.Math;

namespace ZalroNo.Section.DomainObjects.StressStrainProfiles;

public class StressStrainProfile
{
    private readonly Lazy<List<double>> _getUniqueStrains;
    private readonly IInterpolation _stressInterpolation;

    public StressStrainProfile(List<double> strains, List<Pressure> stresses, Pressure? elasticModulus = null)
    {
        if (strains.Count != stresses.Count)
            throw new ArgumentException("Length of strains must equal length of stresses");

        if (strains.Count < 2)
            throw new ArgumentException("Length of strains and stresses must be greater than 1");

        // Equal neighbours pass, so a vertical step at one strain is allowed; only a decrease
        // throws.
        for (int i = 1; i < strains.Count; ++i)
        {
            if (strains[i] < strains[i - 1])
                throw new ArgumentException("Strains must contain increasing or equal values.");
        }

        _stressInterpolation = Interpolate.Linear(strains, stresses.Select(x => x.Pascals));
        // Distinct sorted strains are computed on first use, e.g. [0, 0.001, 0.001, 0.002] gives
        // [0, 0.001, 0.002].
        _getUniqueStrains = new(() => strains.Distinct().OrderBy(x => x).ToList());

        // Compression is the positive side: the largest strain is compressive and the smallest
        // tensile.
        UltimateCompressiveStrain = strains.DefaultIfEmpty(0.0).Max();
        UltimateTensileStrain = strains.DefaultIfEmpty(0.0).Min();

        // Must run after the interpolation is assigned, because GetElasticModulus reads stress
        // through it.
        ElasticModulus = elasticModulus ?? GetElasticModulus();
    }

    public virtual double? PlateauStrain => null;

    public Pressure ElasticModulus { get; }

    public double UltimateCompressiveStrain { get; }

    public double UltimateTensileStrain { get; }

    public List<double> UniqueStrains => _getUniqueStrains.Value;

    public virtual IReadOnlyList<double> KinkStrains => UniqueStrains;

    public virtual Pressure GetStress(double strain) =>
        _stressInterpolation.Interpolate(strain).Pascals();

    /// <summary>
    /// Returns the slope of the linear segment containing the strain.
    /// </summary>
    public virtual Pressure TangentModulus(double strain) =>
        _stressInterpolation.Differentiate(strain).Pascals();

    public virtual double StressInPascals(double strain) =>
        GetStress(strain).Pascals;

    public virtual double TangentModulusInPascals(double strain) =>
        TangentModulus(strain).Pascals;

    public virtual StressPolynomial? StressPolynomialBetween(double lower, double upper) =>
        null;

    private Pressure GetElasticModulus()
    {
        // Secant from the origin at a tiny strain, e.g. a stress of 30 kPa at 1e-6 gives 30 GPa.
        var small = GetStress(1E-6) / 1E-6;

        // Only an exactly zero result throws; a negative value passes and becomes a negative
        // modulus.
        if (small.Abs() <= Pressure.Zero)
            throw new ArgumentException("The stress-strain profile has no initial stiffness: its stress at a small strain is zero, so no elastic modulus can be derived from it.");

        return small;
    }
}

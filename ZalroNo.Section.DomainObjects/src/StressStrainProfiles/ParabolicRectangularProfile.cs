using ZalroNo.Section.DomainObjects.Materials;
using UnitsNet;

namespace ZalroNo.Section.DomainObjects.StressStrainProfiles;

/// <summary>
/// The parameters a profile was built from, carried with it.
///
/// The rectangular block that replaces this shape begins at its peak (2.1.10),
/// and where it begins is the whole difference between a block that holds the
/// same axial load and one that holds the same moment. That start is this
/// shape's ε_c2 and so is recoverable from the stored profile's
/// <see cref="StressStrainProfile.KinkStrains"/> — except that a profile may also
/// be <b>given</b> its curve by hand. A concrete derived through Eq. 3.18 is a
/// real case, so "the second of the two kinks" is not a place to start reading.
///
/// <para>Alpha and Beta are not stored. They are a function of n (Eq. 3.19) and
/// the code fixes no second normative definition of them; holding the fraction
/// severs them from that function.</para>
/// </summary>
public sealed record ParabolicRectangularEurocode2Params(
    DesignCompressiveStrength F_cd,
    double EpsilonC2,
    double EpsilonCu2,
    double N)
{
    /// <summary>2.1.7(8): α = ∫σC dεC ÷ (f_cd·εC2).</summary>
    public double Alpha => Shape.Alpha;

    /// <summary>2.1.7(8): β = εC2 ÷ ∫(σC/f_cd) dεC.</summary>
    public double Beta => Shape.Beta;

    /// <summary>
    /// The shape is rebuilt on every read, so Alpha and Beta always follow the record's current
    /// ε_c2, ε_cu2 and n, including copies made with `with`.
    /// </summary>
    private ConcreteUlsBlock.ParabolaRectangle Shape =>
        new(EpsilonC2, EpsilonCu2, N);
}

/// <summary>
/// Parabolic/rectangular stress-strain profile per AS3600 Cl. 8.1.3.3.2, using Eurocode 2 TYPE C parabolic stress-strain relationship.
/// 
/// Parabola phase (0 ≤ εc ≤ εc2):
///     Strain formula: εc = εc2 × (1 − (1 − σc/f_cd)^(1/n))
///     Stress formula: σc = f_cd × (1 − (1 − εc/εc2)^n)
/// 
/// Plateau phase (εc2 < εc ≤ εcu):
///     Stress remains constant: σc = f_cd
///     Strain: εc2 < εc ≤ εcu
/// 
/// Where:
///     - εc2: Plateau onset strain (typical 2.0mm/m)
///     - εc_u2: Ultimate strain (typical 3.5mm/m) - AS 3600 ultimate strain for all concrete
///     - n: Exponent (typical 2.0)
///     - f_cd: Design compressive strength
/// 
/// This profile provides smooth transition between phases, avoiding numerical instability
/// at strains exactly equal to εc2.
/// </summary>
public sealed class ParabolicRectangularProfile : StressStrainProfile
{
    private readonly UnitsNet.Pressure _fcd;
    private readonly double _epsilonC2;
    private readonly double _epsilonCu2;
    private readonly double _n;

    /// <summary>
    /// The constructor is private so that every profile passes the factory checks. The base tables
    /// are built from the same four numbers as GetStress, so the two agree.
    /// </summary>
    private ParabolicRectangularProfile(
        UnitsNet.Pressure fcd,
        double epsilonC2,
        double epsilonCu2,
        double n,
        Pressure? elasticModulus = null,
        ParabolicRectangularEurocode2Params? eurocode2 = null)
        : base(
            BuildStrainPoints(fcd, epsilonC2, epsilonCu2, n),
            BuildStressPoints(fcd, epsilonC2, epsilonCu2, n),
            elasticModulus)
    {
        _fcd = fcd;
        _epsilonC2 = epsilonC2;
        _epsilonCu2 = epsilonCu2;
        _n = n;
        // This stays null for profiles made through Create.
        Eurocode2 = eurocode2;
        // Create allows ε_cu2 equal to ε_c2, and then the last two kinks coincide.
        KinkStrains = new List<double> { 0.0, epsilonC2, epsilonCu2 }.AsReadOnly();
    }

    /// <summary>
    /// The f_cd, ε_c2, ε_cu2 and n these tables were computed from — carried, or
    /// <see langword="null"/> when the curve was supplied rather than derived.
    /// Kept so that a fraction of the bounding rectangular stress block
    /// (2.1.10, Note 2) can be written down, and written <b>once</b>.
    /// </summary>
    public ParabolicRectangularEurocode2Params? Eurocode2 { get; }

    public override double? PlateauStrain => _epsilonC2;

    /// <summary>
    /// At 0, at ε_c2, and at ε_cu2.
    /// </summary>
    public override IReadOnlyList<double> KinkStrains { get; }

    /// <summary>
    /// Creates a parabolic-rectangular stress-strain profile per AS3600 Cl. 8.1.3.3.2, using Eurocode 2 TYPE C parabolic stress-strain relationship.
    /// </summary>
    /// <param name="fcd">Design compressive strength (f_cd) in Pascals</param>
    /// <param name="epsilonC2">Plateau onset strain (default: 0.002)</param>
    /// <param name="epsilonCu2">Ultimate strain (default: 0.0035) - AS 3600 ultimate strain for all concrete (N/A per Cl.8.1.3.3.2)</param>
    /// <param name="n">Exponent for parabola phase (default: 2.0)</param>
    /// <returns>A ParabolicRectangularProfile instance</returns>
    public static ParabolicRectangularProfile Create(
        UnitsNet.Pressure fcd,
        double epsilonC2 = 0.002,
        double epsilonCu2 = 0.0035,
        double n = 2.0,
        Pressure? elasticModulus = null)
    {
        if (fcd <= Pressure.Zero)
        {
            throw new ArgumentException("Design compressive strength must be positive", nameof(fcd));
        }

        if (epsilonC2 <= 0)
        {
            throw new ArgumentException("εc2 must be positive", nameof(epsilonC2));
        }

        // Equality is allowed and leaves no plateau: the curve ends at its peak.
        if (epsilonCu2 < epsilonC2)
        {
            throw new ArgumentException("εcu2 must be greater than or equal to εc2", nameof(epsilonCu2));
        }

        if (n <= 0)
        {
            throw new ArgumentException("Exponent n must be positive", nameof(n));
        }

        return new ParabolicRectangularProfile(fcd, epsilonC2, epsilonCu2, n, elasticModulus);
    }

    /// <summary>
    /// Eurocode 2 TYPE C parabolic stress-strain relationship for ultimate strength
    /// </summary>
    /// <param name="f_cd">Design compressive strength per Eurocode 2 Cl. 8.1.3.3.2</param>
    /// <param name="epsilonC2">Strain at peak of parabolic branch (εc2)</param>
    /// <param name="epsilonCu2">Ultimate strain (εcu2)</param>
    /// <param name="n">Power exponent</param>
    /// <param name="elasticModulus">Optional for DiscreteProfile compatibility</param>
    /// <returns>Stress-strain profile with f_cd as plateau height</returns>
    public static ParabolicRectangularProfile CreateEurocode2(
        DesignCompressiveStrength f_cd,
        double epsilonC2 = 0.002,
        double epsilonCu2 = 0.0035,
        double n = 2.0,
        Pressure? elasticModulus = null)
    {
        // The design parameters travel with the profile so that the closed-form
        // shape (ConcreteUlsBlock) can be recovered from it.
        var parameters = new ParabolicRectangularEurocode2Params(f_cd, epsilonC2, epsilonCu2, n);

        // The parameters record does no checks of its own, so the values it holds are validated
        // here.
        if (f_cd.F_cd.Value <= Pressure.Zero)
        {
            throw new ArgumentException("Design compressive strength must be positive", nameof(f_cd));
        }

        if (epsilonC2 <= 0)
        {
            throw new ArgumentException("εc2 must be positive", nameof(epsilonC2));
        }

        if (epsilonCu2 < epsilonC2)
        {
            throw new ArgumentException("εcu2 must be greater than or equal to εc2", nameof(epsilonCu2));
        }

        if (n <= 0)
        {
            throw new ArgumentException("Exponent n must be positive", nameof(n));
        }

        return new ParabolicRectangularProfile(f_cd.F_cd.Value, epsilonC2, epsilonCu2, n, elasticModulus, parameters);
    }

    public override Pressure GetStress(double strain)
    {
        // Zero and tensile strain carry no stress, and beyond ε_cu2 the concrete carries none
        // either.
        if (strain <= 0)
        {
            return Pressure.Zero;
        }

        if (strain > _epsilonCu2)
        {
            return Pressure.Zero;
        }

        // At ε_c2 the ratio is 1 and 1 − 0ⁿ = 1 for n > 0, so both branches give f_cd there. For n
        // 2, ε_c2 0.002 and strain 0.001, the ratio is 0.5 and the stress is 0.75·f_cd.
        if (strain <= _epsilonC2)
        {
            // Parabola phase: σc = f_cd * (1 - (1 - εc/εc2)^n)

            var ratio = strain / _epsilonC2;
            var oneMinusRatioPowerN = 1.0 - Math.Pow(1.0 - ratio, _n);
            return _fcd * oneMinusRatioPowerN;
        }
        else
        {
            // Plateau phase: σc = f_cd (constant)
            return _fcd;
        }
    }

    /// <summary>
    /// Tangent modulus — the slope of the parabola below ε_c2, and zero at and
    /// beyond ε_c2, where the curve is cut off onto the plateau.
    /// </summary>
    public override Pressure TangentModulus(double strain)
    {
        // For ordinary numbers this means 0 ≤ strain < ε_c2. Negative strains get zero here,
        // matching GetStress.
        if (!(strain < 0) && !(strain >= _epsilonC2))
        {
            var ratio = strain / _epsilonC2;
            // This is the derivative of the parabola. For n 2 and ε_c2 0.002 at zero strain, it
            // gives 1000·f_cd. For n below 1 it grows without bound as the strain nears ε_c2.
            return _fcd * (_n / _epsilonC2 * Math.Pow(1.0 - ratio, _n - 1.0));
        }
        else
        {
            return Pressure.Zero;
        }
    }

    /// <summary>
    /// The table has twelve points: 0, then 0.1·ε_c2 to 1.0·ε_c2 in tenths, then ε_cu2. When ε_cu2
    /// equals ε_c2, the last two are equal.
    /// </summary>
    private static List<double> BuildStrainPoints(UnitsNet.Pressure fcd, double epsilonC2, double epsilonCu2, double n)
    {
        var strains = new List<double>();

        // Initial point: strain 0
        strains.Add(0.0);

        // Parabola: 10 points from 0.1*εc2 to εc2
        for (int i = 1; i <= 10; i++)
        {
            // Dividing i by 10.0 instead of adding 0.1 each time makes the tenth point exactly
            // ε_c2.
            double frac = i / 10.0;
            strains.Add(frac * epsilonC2);
        }

        // Ultimate strain: εcu2
        strains.Add(epsilonCu2);

        return strains;
    }

    private static List<Pressure> BuildStressPoints(UnitsNet.Pressure fcd, double epsilonC2, double epsilonCu2, double n)
    {
        var stresses = new List<Pressure>();

        // Initial point: stress = 0
        stresses.Add(Pressure.Zero);

        // Parabola: 10 points from 0.1*εc2 to εc2
        // Stresses: f_cd * (1 - (1 - εc/εc2)^n)
        for (int i = 1; i <= 10; i++)
        {
            double frac = i / 10.0;
            // This reduces to frac, so the stresses do not depend on the size of ε_c2.
            var ratio = frac * epsilonC2 / epsilonC2;
            var oneMinusRatio = 1.0 - Math.Pow(1.0 - ratio, n);
            var stress = fcd * oneMinusRatio;
            stresses.Add(stress);
        }

        // Ultimate strain: f_cd (plateau)
        stresses.Add(fcd);

        // The stresses match BuildStrainPoints index for index. The last two are both f_cd, which
        // spans the plateau from ε_c2 to ε_cu2.
        return stresses;
    }
}

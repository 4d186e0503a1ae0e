using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using ZalroNo.Section.NumericExtensions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2;

/// <summary>
/// EC2 prestressing steel grades &mdash; wire, seven-wire strand and bar &mdash; with their
/// strain limits and the standard design curve. The call-site spelling is
/// <c>EC2PrestressingSteel.Y1860C(stress)</c>.
/// </summary>
public static class EC2PrestressingSteel
{
    /// <summary>
    /// Default ULS partial safety factor for prestressing steel.
    /// </summary>
    private const double GammaSForPrestressing = 1.15;

    /// <summary>
    /// The full EC2 prestressing-steel set: cold-drawn wire, seven-wire strand and bars.
    /// </summary>
    public static readonly ImmutableArray<PrestressingSteelGrade> Grades = ImmutableArray.Create(
        // Cold-drawn prestressing wire and strand
        new PrestressingSteelGrade("Y1860C", 1860, 1600, 205, 0.035, new PrestressingSteelProduct.Wire()),
        new PrestressingSteelGrade("Y1770C", 1770, 1520, 205, 0.035, new PrestressingSteelProduct.Wire()),
        new PrestressingSteelGrade("Y1670C", 1670, 1440, 205, 0.035, new PrestressingSteelProduct.Wire()),
        new PrestressingSteelGrade("Y1570C", 1570, 1300, 205, 0.035, new PrestressingSteelProduct.Wire()),
        new PrestressingSteelGrade("Y2060S", 2060, 1830, 195, 0.035, new PrestressingSteelProduct.SevenWireStrand()),
        new PrestressingSteelGrade("Y1960S", 1960, 1740, 195, 0.035, new PrestressingSteelProduct.SevenWireStrand()),
        new PrestressingSteelGrade("Y1860S", 1860, 1640, 195, 0.035, new PrestressingSteelProduct.SevenWireStrand()),
        new PrestressingSteelGrade("Y1760S", 1760, 1520, 195, 0.035, new PrestressingSteelProduct.SevenWireStrand()),
        // Prestressing bars
        new PrestressingSteelGrade("Y1030", 1030, 830, 205, 0.040, new PrestressingSteelProduct.Bar()),
        new PrestressingSteelGrade("Y1100", 1100, 900, 205, 0.040, new PrestressingSteelProduct.Bar()),
        new PrestressingSteelGrade("Y1230", 1230, 1080, 205, 0.040, new PrestressingSteelProduct.Bar()));

    /// <summary>
    /// Look up an EC2 grade by name (e.g. <c>"Y1860C"</c>, <c>"Y2060S"</c>).
    /// </summary>
    public static PrestressingSteelGrade GradeByName(string name) =>
        Grades.FirstOrDefault(g => g.Name == name)
        ?? throw new ArgumentException($"Unknown prestressing steel grade '{name}'.", nameof(name));

    /// <summary>
    /// Instantiate an EC2 prestressing-steel strand for the given grade and prestress stress,
    /// building the standard design curve (<c>γ<sub>s</sub> = 1.15</c>) and
    /// deferring the tendon makeup to the grade's own product (single strand / wire / bar).
    /// </summary>
    public static SteelStrand Create(PrestressingSteelGrade grade, Pressure prestressStress) =>
        Create(grade, prestressStress, gamma_p: GammaSForPrestressing);

    /// <summary>
    /// Instantiate an EC2 prestressing-steel strand at a caller-supplied partial safety factor.
    /// The two-argument overload above defaults to <see cref="GammaSForPrestressing"/>.
    /// </summary>
    public static SteelStrand Create(PrestressingSteelGrade grade, Pressure prestressStress, double gamma_p) =>
        new(
            CreateEC2DesignCurve(grade, gamma_p),
            prestressStress,
            new TendonMakeup.Single(grade.Product));

    /// <summary>
    /// Build the EC2 standard design curve for a prestressing-steel grade without
    /// instantiating a full <see cref="SteelStrand"/>. The strand factory
    /// <see cref="Create(PrestressingSteelGrade,Pressure)"/> is a thin wrapper around this.
    /// </summary>
    public static StrandDesignCurve DesignLaw(PrestressingSteelGrade grade) =>
        CreateEC2DesignCurve(grade, GammaSForPrestressing);

    /// <summary>
    /// Instantiate an EC2 strand whose design law is capped at the given anchorage stress.
    /// When the cap is not below the law's stress at the ultimate tensile strain (sign
    /// reversed), the uncapped law is used.
    /// </summary>
    public static SteelStrand CreateAnchored(
        PrestressingSteelGrade grade,
        Pressure prestressStress,
        Pressure anchorageCap)
    {
        // DesignLaw always applies the default γ = 1.15, so an anchored strand never uses a
        // caller-supplied partial factor.
        StrandDesignCurve law = DesignLaw(grade);
        // The cap is compared against this end-of-law stress with its sign flipped.
        Pressure reversalStress = law.GetStress(law.UltimateTensileStrain);
        // Written as a negated less-than, so a cap equal to or above the limit keeps the uncapped
        // law, and so does a NaN cap, because it fails the comparison.
        if (!(anchorageCap.Pascals < -reversalStress.Pascals))
        {
            return new SteelStrand(
                law,
                prestressStress,
                new TendonMakeup.Single(grade.Product));
        }

        // The capped profile wraps the uncapped law rather than rebuilding the curve.
        AnchorageCappedStrandProfile capped = new(
            law,
            anchorageCap);
        return new SteelStrand(
            capped,
            prestressStress,
            new TendonMakeup.Single(grade.Product));
    }

    /// <summary>Y1860C &mdash; cold-drawn wire.</summary>
    public static SteelStrand Y1860C(Pressure prestressStress) => Create(GradeByName("Y1860C"), prestressStress);
    /// <summary>Y1770C &mdash; cold-drawn wire.</summary>
    public static SteelStrand Y1770C(Pressure prestressStress) => Create(GradeByName("Y1770C"), prestressStress);
    /// <summary>Y1670C &mdash; cold-drawn wire.</summary>
    public static SteelStrand Y1670C(Pressure prestressStress) => Create(GradeByName("Y1670C"), prestressStress);
    /// <summary>Y1570C &mdash; cold-drawn wire.</summary>
    public static SteelStrand Y1570C(Pressure prestressStress) => Create(GradeByName("Y1570C"), prestressStress);
    /// <summary>Y2060S &mdash; seven-wire strand.</summary>
    public static SteelStrand Y2060S(Pressure prestressStress) => Create(GradeByName("Y2060S"), prestressStress);
    /// <summary>Y1960S &mdash; seven-wire strand.</summary>
    public static SteelStrand Y1960S(Pressure prestressStress) => Create(GradeByName("Y1960S"), prestressStress);
    /// <summary>Y1860S &mdash; seven-wire strand.</summary>
    public static SteelStrand Y1860S(Pressure prestressStress) => Create(GradeByName("Y1860S"), prestressStress);
    /// <summary>Y1760S &mdash; seven-wire strand.</summary>
    public static SteelStrand Y1760S(Pressure prestressStress) => Create(GradeByName("Y1760S"), prestressStress);
    /// <summary>Y1030 &mdash; prestressing bar.</summary>
    public static SteelStrand Y1030(Pressure prestressStress) => Create(GradeByName("Y1030"), prestressStress);
    /// <summary>Y1100 &mdash; prestressing bar.</summary>
    public static SteelStrand Y1100(Pressure prestressStress) => Create(GradeByName("Y1100"), prestressStress);
    /// <summary>Y1230 &mdash; prestressing bar.</summary>
    public static SteelStrand Y1230(Pressure prestressStress) => Create(GradeByName("Y1230"), prestressStress);

    /// <summary>
    /// Builds the symmetric EC2 standard design curve: an elastic branch up to
    /// <c>f<sub>p0,1k</sub> / γ<sub>p</sub></c> (rounded), then a linear branch toward
    /// <c>f<sub>pk</sub> / γ<sub>p</sub></c> at <c>ε<sub>uk</sub></c>, evaluated at
    /// <c>0.9 · ε<sub>uk</sub></c> and held constant from there to <c>ε<sub>uk</sub></c>.
    /// </summary>
    private static StrandDesignCurve CreateEC2DesignCurve(PrestressingSteelGrade grade, double gamma_p)
    {
        // Grade data is in MPa, GPa and strain as a plain fraction.
        double fpkMPa = grade.Fpk_MPa;
        double EpGPa = grade.Ep_GPa;
        double euk = grade.Euk;

        // Find the knee stress f (idealised law).
        // fp01k from grade data is the characteristic 0.1% proof stress.
        double fp01kMPa = Math.Round(grade.Fp01k_MPa / gamma_p);
        // The knee stress is fp01k/γ rounded to whole MPa, and the knee strain follows from that
        // rounded value. For Y1860S, 1640/1.15 = 1426.09 rounds to 1426, and 1426/195000 ≈
        // 0.00731.
        double eps_e_eff = fp01kMPa / (EpGPa * 1000.0); // Elastic strain portion (GPa → MPa)
        double eps_uk = euk;

        // This strain is where the law stops rising. For εuk = 0.035 it is 0.0315.
        double eps_limit = 0.9 * eps_uk;
        // This design strength is not rounded, unlike the knee stress.
        double f_design = fpkMPa / gamma_p;
        // Linear interpolation on the line from (ε_e, fp01k/γ) to (εuk, fpk/γ), taken at 0.9·εuk.
        // It needs εuk > ε_e; every catalogue grade meets this with a wide margin. For Y1860S:
        // 1426 + (0.0315 − 0.00731)/(0.035 − 0.00731) × (1617.39 − 1426) ≈ 1593 MPa.
        double s = fp01kMPa + (eps_limit - eps_e_eff) / (eps_uk - eps_e_eff) * (f_design - fp01kMPa);
        // The same value serves at 0.9·εuk and at εuk, which gives a flat plateau over the last
        // tenth of the strain range.
        double f = s;

        // Symmetric breakpoints at ±eps_uk (tip-to-tip)
        List<double> offsets = [];
        // Offsets must stay strictly ascending. They pair index by index with the seven stresses
        // below, so both lists change together.
        offsets.Add(-eps_uk);
        offsets.Add(-eps_limit);
        offsets.Add(-eps_e_eff);
        offsets.Add(0.0);
        offsets.Add(eps_e_eff);
        offsets.Add(eps_limit);
        offsets.Add(eps_uk);

        // Symmetric stresses
        List<Pressure> stresses =
        [
            -f.Megapascals(), -f.Megapascals(), -fp01kMPa.Megapascals(),
            Pressure.Zero,
            fp01kMPa.Megapascals(), f.Megapascals(), f.Megapascals(),
        ];

        // The parameters record both the unrounded characteristic proof stress and the rounded
        // design knee, plus the interpolated stress s.
        return new StrandDesignCurve(offsets, stresses, new StrandDesignCurveParameters(
            fpkMPa.Megapascals(),
            grade.Fp01k_MPa.Megapascals(),
            gamma_p,
            fp01kMPa.Megapascals(),
            eps_e_eff,
            eps_limit,
            euk,
            s.Megapascals()));
    }
}

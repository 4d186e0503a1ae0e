using ZalroNo.Section.NumericExtensions;
using UnitsNet;

namespace ZalroNo.Section.DomainObjects.StressStrainProfiles;

/// <summary>
/// An anchorage-regime strand law: the prestressing strand curve with its
/// TENSION branch capped at the anchorage bound. Strains below the strain at
/// which the curve crosses the cap carry the cap stress; above it the
/// underlying curve is used unchanged.
/// </summary>
public sealed class AnchorageCappedStrandProfile : SteelStressStrainProfile
{
    /// <summary>Anchorage-capped profile over a <see cref="SteelStressStrainProfile"/> and its anchorage tension cap.</summary>
    public AnchorageCappedStrandProfile(SteelStressStrainProfile law, Pressure cap)
        : this(law, cap, Clip(law, cap))
    {
    }

    /// <summary>
    /// The constructor is private so that Clip runs once. Reporting no yield plateau is fixed here,
    /// whatever the underlying law reports.
    /// </summary>
    private AnchorageCappedStrandProfile(
        SteelStressStrainProfile law,
        Pressure cap,
        (List<double> Strains, List<Pressure> Stresses, double CapStrain) clipped)
        : base(clipped.Strains, clipped.Stresses, law.YieldStrength, false, law.StrainLimit, law.Eurocode2, law.ElasticModulus)
    {
        Law = law;
        Cap = cap;
        CapStrain = clipped.CapStrain;
    }

    /// <summary>The unlimited strain-hardening curve.</summary>
    public SteelStressStrainProfile Law { get; }

    /// <summary>The anchorage tension cap on the strand stress.</summary>
    public Pressure Cap { get; }

    /// <summary>The strain at which the (unlimited) tension curve crosses the cap.</summary>
    public double CapStrain { get; }

    ///<inheritdoc/>
    public override double? TensionAnchorageCapStrain => CapStrain;

    private static (List<double> Strains, List<Pressure> Stresses, double CapStrain) Clip(SteelStressStrainProfile law, Pressure cap)
    {
        List<double> strains = law.UniqueStrains;
        double floor = -cap.Pascals;
        // The first breakpoint must already lie beyond the tension cap. Otherwise the cap would
        // never bind and there would be no crossing to find.
        if (cap < Pressure.Zero || law.GetStress(strains[0]).Pascals >= floor)
            throw new ArgumentOutOfRangeException(nameof(cap), cap, "An anchorage cap lies between zero and the law's ultimate tensile stress; above it the cap never binds.");

        // This finds the first breakpoint at or inside the cap. It is at least 1, because the
        // check above rules out breakpoint 0.
        int index = strains.FindIndex(e => law.GetStress(e).Pascals >= floor);
        // This interpolates inversely on the segment that brackets the cap, returning the strain
        // at which the law reaches stress x.
        double P(double x) => strains[index - 1]
            + (x - law.GetStress(strains[index - 1]).Pascals) / (law.GetStress(strains[index]).Pascals - law.GetStress(strains[index - 1]).Pascals)
            * (strains[index] - strains[index - 1]);

        // For example, breakpoints at -0.02 (-1800 MPa) and -0.01 (-1600 MPa) with a 1700 MPa cap
        // give a cap strain of -0.015.
        double capStrain = P(floor);
        List<double> clippedStrains = [];
        List<Pressure> clippedStresses = [];
        // Every breakpoint more tensile than the cap strain carries the cap stress.
        foreach (double e in strains.Where(e => e < capStrain))
        {
            clippedStrains.Add(e);
            clippedStresses.Add(floor.Pascals());
        }
        // The cap strain is added once. A breakpoint exactly equal to it is excluded by both
        // strict filters, so it never appears twice.
        clippedStrains.Add(capStrain);
        clippedStresses.Add(floor.Pascals());
        // Beyond the cap strain the underlying law's stresses are kept unchanged, including the
        // whole compression side.
        foreach (double e in strains.Where(e => e > capStrain))
        {
            clippedStrains.Add(e);
            clippedStresses.Add(law.GetStress(e));
        }
        return (clippedStrains, clippedStresses, capStrain);
    }
}

using ZalroNo.Section.NumericExtensions;
using UnitsNet;

namespace ZalroNo.Section.DomainObjects.StressStrainProfiles;

/// <summary>
/// An anchorage-regime steel law: the underlying law with its stress held
/// between the anchorage caps. Tension caps at
/// <c>BarAnchorageAtSection.TensionCap</c> and compression caps at
/// <c>BarAnchorageAtSection.CompressionCap</c>. Wherever the underlying law
/// crosses a cap the clipped law gets a breakpoint of its own, and past it the
/// stress stays at the cap with a zero tangent.
/// </summary>
public sealed class AnchorageCappedBarProfile : SteelStressStrainProfile
{
    /// <summary>
    /// The sign convention is tension negative and compression positive. The floor is therefore
    /// minus the tension cap.
    /// </summary>
    private readonly double _floor;
    private readonly double _ceiling;

    /// <summary>Anchorage-capped profile over a <see cref="SteelStressStrainProfile"/> and its anchorage.</summary>
    public AnchorageCappedBarProfile(SteelStressStrainProfile law, BarAnchorageAtSection anchorage)
        : this(law, anchorage, Clip(law, anchorage.TensionCap.Value, anchorage.CompressionCap.Value))
    {
    }

    /// <summary>
    /// This constructor is private so that Clip runs once. Its tuple feeds both the base lists and
    /// the cap-strain properties. The base's yield-plateau flag is kept only when neither cap
    /// binds.
    /// </summary>
    private AnchorageCappedBarProfile(
        SteelStressStrainProfile law,
        BarAnchorageAtSection anchorage,
        (List<double> Strains, List<Pressure> Stresses, bool Plateau, double? TensionCapStrain, double? CompressionCapStrain) clipped)
        : base(clipped.Strains, clipped.Stresses, law.YieldStrength, law.HasYieldPlateau && !clipped.Plateau, law.StrainLimit, law.Eurocode2, law.ElasticModulus)
    {
        Law = law;
        Anchorage = anchorage;
        _floor = -anchorage.TensionCap.Value.Pascals;
        _ceiling = anchorage.CompressionCap.Value.Pascals;
        TensionAnchorageCapStrain = clipped.TensionCapStrain;
        CompressionAnchorageCapStrain = clipped.CompressionCapStrain;
    }

    ///<inheritdoc/>
    public override double? TensionAnchorageCapStrain { get; }

    ///<inheritdoc/>
    public override double? CompressionAnchorageCapStrain { get; }

    /// <summary>The underlying, unlimited law.</summary>
    public SteelStressStrainProfile Law { get; }

    /// <summary>The anchorage regime this profile limits by.</summary>
    public BarAnchorageAtSection Anchorage { get; }

    /// <summary>The underlying law's stress, limited by the anchorage caps.</summary>
    public override Pressure GetStress(double strain)
        => Math.Clamp(Law.GetStress(strain).Pascals, _floor, _ceiling).Pascals();

    /// <summary>
    /// The underlying law's tangent modulus where the stress is not capped, zero
    /// where it is.
    /// </summary>
    public override Pressure TangentModulus(double strain)
    {
        double stress = Law.GetStress(strain).Pascals;
        // The inequalities are strict, so a stress sitting exactly on a cap already gives a zero
        // tangent.
        return stress > _floor && stress < _ceiling ? Law.TangentModulus(strain) : Pressure.Zero;
    }

    /// <summary>
    /// The law's breakpoints plus the strains where it crosses the caps.
    /// </summary>
    public override IReadOnlyList<double> KinkStrains => UniqueStrains;

    private static (List<double> Strains, List<Pressure> Stresses, bool Plateau, double? TensionCapStrain, double? CompressionCapStrain) Clip(
        SteelStressStrainProfile law,
        Pressure tensionCap,
        Pressure compressionCap)
    {
        // Caps are magnitudes. A zero cap makes that side carry no stress at all.
        if (tensionCap < Pressure.Zero || compressionCap < Pressure.Zero)
            throw new ArgumentOutOfRangeException(nameof(tensionCap), "An anchorage cap is a stress magnitude, zero or more.");

        double floor = -tensionCap.Pascals;
        double ceiling = compressionCap.Pascals;
        List<double> lawStrains = law.UniqueStrains;
        SortedSet<double> strains = [.. lawStrains];
        List<double> tensionCapStrains = [];
        List<double> compressionCapStrains = [];

        // Each segment between neighbouring breakpoints is tested against both caps.
        for (int i = 1; i < lawStrains.Count; i++)
        {
            double a = lawStrains[i - 1], sa = law.GetStress(lawStrains[i - 1]).Pascals;
            double b = lawStrains[i], sb = law.GetStress(lawStrains[i]).Pascals;
            foreach ((double cap, List<double> home) in new[] { (floor, tensionCapStrains), (ceiling, compressionCapStrains) })
                if ((sa - cap) * (sb - cap) < 0)
                {
                    // A crossing gets a strain of its own so the interpolation
                    // kinks at it.
                    double cross = a + (cap - sa) / (sb - sa) * (b - a);
                    // The set ignores a crossing that coincides with an existing strain. The
                    // strict product test above already skips segments that merely end on a cap.
                    // For example, stresses of 200 and 400 MPa over strains 0.001 to 0.002 against
                    // a 300 MPa cap give a crossing at 0.0015.
                    strains.Add(cross);
                    home.Add(cross);
                }
        }

        // Whether the law exceeds either cap anywhere.
        bool tension = lawStrains.Any(e => law.GetStress(e).Pascals < floor);
        // Exceedance is checked only at the law's breakpoints.
        bool compression = lawStrains.Any(e => law.GetStress(e).Pascals > ceiling);
        // The reported strain is the crossing of the tension cap nearest zero, where the cap first
        // binds. It falls back to 0 when the law exceeds the cap but no negative-strain crossing
        // exists.
        double? tensionCapStrain = tension ? tensionCapStrains.Where(e => e < 0).DefaultIfEmpty(0).Max() : null;
        // This mirrors the tension case: the smallest positive crossing, or 0 when there is none.
        double? compressionCapStrain = compression ? compressionCapStrains.Where(e => e > 0).DefaultIfEmpty(0).Min() : null;
        List<double> sorted = [.. strains];
        // Each stored stress is clamped exactly as GetStress clamps it, so the stored points agree
        // with direct evaluation.
        List<Pressure> stresses = [.. sorted.Select(e => Math.Clamp(law.GetStress(e).Pascals, floor, ceiling).Pascals())];
        return (sorted, stresses, tension || compression, tensionCapStrain, compressionCapStrain);
    }
}

using ZalroNo.Section.DomainObjects.Materials;

namespace ZalroNo.Section.DomainObjects.StressStrainProfiles;

/// <summary>
/// Carried by a <see cref="StressStrainProfile"/> rather than its contract: a
/// shape without a rectangular equivalent has no use for these numbers, and
/// putting them on the base type would hand every profile a place to lie about
/// what it holds.
/// </summary>
public sealed record RectangularStressBlockEurocode2Params(
    DesignCompressiveStrength F_cd,
    double Eta,
    double Lambda,
    ParabolicRectangularProfile ShortOfUltimate);

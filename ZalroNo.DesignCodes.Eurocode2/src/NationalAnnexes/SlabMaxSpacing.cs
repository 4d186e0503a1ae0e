using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

/// <summary>
/// The <b>h/s</b> and <b>h<sub>f</sub>/n</b> factors of <b>EN 1992-1-1 §7.2(2)</b>, with the
/// absolute cap that accompanies each.
/// </summary>
/// <remarks>
/// <para>
/// A dimensionless factor multiplies a structural depth into a length only when applied; the
/// absolute cap that accompanies it bounds the result. <b>h</b> is the slab's total depth, not
/// its clear span.
/// </para>
/// <para>
/// A record rather than a lone threshold because it is one requirement: neither factor may
/// stand without its cap beside it.
/// </para>
/// </remarks>
/// <param name="NormalDepthFactor">The h/s factor for the normal loading regions.</param>
/// <param name="NormalCap">The absolute cap for the normal loading regions.</param>
/// <param name="PeakDepthFactor">The h<sub>f</sub>/n factor for the maximum-moment and
/// concentrated-load regions.</param>
/// <param name="PeakCap">The absolute cap for the maximum-moment and concentrated-load regions.</param>
public sealed record SlabMaxSpacing(
    double NormalDepthFactor,
    Length NormalCap,
    double PeakDepthFactor,
    Length PeakCap)
{
    /// <summary>The limit on bar spacing in the slab for the given region.</summary>
    /// <remarks>The slab's total depth, as laid, regardless of how big the element is.</remarks>
    public Length MaxSpacing(Length totalSlabDepth, bool maxMomentOrConcentratedLoadRegion)
    {
        // The factor and cap are chosen together so that a region's factor is never paired with
        // the other region's cap.
        double factor;
        Length cap;
        if (maxMomentOrConcentratedLoadRegion)
        {
            factor = PeakDepthFactor;
            cap = PeakCap;
        }

        else
        {
            factor = NormalDepthFactor;
            cap = NormalCap;
        }

        // The factor scales the total depth; for example, 200 mm times 1.5 gives 300 mm, which a
        // 250 mm cap then reduces to 250 mm.
        Length raw = totalSlabDepth * factor;
        // When raw equals the cap, the cap is returned; the result is never larger than the cap
        // for that region.
        return raw < cap ? raw : cap;
    }
}

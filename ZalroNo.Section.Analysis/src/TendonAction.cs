using ZalroNo.Section.DomainObjects.Geometry;
using UnitsNet;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// The action of one applied tendon at its datum (REINF). A post-tensioned tendon enters the section's equilibrium at the
/// stress it was datumed to.
/// </summary>
public readonly record struct TendonAction(StrandGeometry Tendon, Pressure StressAtItsDatum)
{
    /// <summary>The tendon's tension at its datum: its datum stress times its area.</summary>
    public Force TensionAtItsStressDatum => StressAtItsDatum * Tendon.Area;

    /// <summary>The compression the tendon applies to the section: the opposite of its tension.</summary>
    public Force AxialOnTheSection => -TensionAtItsStressDatum;

    /// <summary>The moment the tendon's tension carries about <paramref name="reference"/>, y up and height above it counted up.</summary>
    public Torque MomentOnTheSectionAbout(Point reference) => TensionAtItsStressDatum * (Tendon.Centroid.Y - reference.Y);
}

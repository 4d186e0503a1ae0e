using ZalroNo.Section.DomainObjects.Formatting;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

/// <summary>
/// The two torsion popups' shared gate: whether the torsion design carries the torque at all.
/// </summary>
public static class TorsionDemand
{
    /// <summary>
    /// A torque too small to show as non-zero at the forces page's precision counts as no torque,
    /// so the popups agree with the displayed value.
    /// </summary>
    public static bool Carries(Torque t) => !ForcesPagePrecision.ShowsAsZero(t.KilonewtonMeters);
}

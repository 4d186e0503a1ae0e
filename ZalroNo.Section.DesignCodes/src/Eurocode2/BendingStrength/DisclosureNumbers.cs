using System.Globalization;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

// The one gate every displayed design number passes through -- a resultant, a length in millimetres, a
// utilization: formatted with the invariant culture, either whole or to at most one decimal, followed by its unit.
internal static class DisclosureNumbers
{
    /// <summary>
    /// "F0" always drops the decimals, so 1234.6 kN shows as "1235 kN".
    /// </summary>
    private static string Whole(double value, string unit) =>
        string.Format(CultureInfo.InvariantCulture, "{0:F0} {1}", value, unit);

    /// <summary>
    /// "0.#" shows one decimal only when it is non-zero: 12.04 gives "12" and 12.36 gives "12.4".
    /// </summary>
    private static string Fine(double value, string unit) =>
        string.Format(CultureInfo.InvariantCulture, "{0:0.#} {1}", value, unit);

    public static string WholeForce(Force force, PerMetreUnits units) =>
        Whole(force.Kilonewtons, units.ForceLabel);

    public static string WholeMoment(double knm, PerMetreUnits units) => Whole(knm, units.MomentLabel);

    public static string FineMoment(double knm, PerMetreUnits units) => Fine(knm, units.MomentLabel);

    public static string WholeMillimetres(double mm) => Whole(mm, "mm");

    public static string FineMillimetres(double mm) => Fine(mm, "mm");

    /// <summary>
    /// 0.8765 gives "87.7", then a narrow no-break space and "%", so the sign never wraps onto its
    /// own line.
    /// </summary>
    public static string Percent(double fraction) => (fraction * 100.0).ToString("F1", CultureInfo.InvariantCulture) + "\u202F%";
}

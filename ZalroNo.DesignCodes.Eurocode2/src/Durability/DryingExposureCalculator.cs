/*
 * Computes the notional size 2·A/u from a section area and the perimeter exposed to drying. The
 * settings mode picks that perimeter: the full perimeter, the sum of the chosen sides, or a manual
 * value clamped to the full perimeter.
 */
namespace ZalroNo.DesignCodes.Eurocode2.Durability;

public static class DryingExposureCalculator
{
    /// <summary>
    /// Unknown modes fall back to the full perimeter. Example: a manual 900 with a total of 800
    /// gives 800, and a negative manual value gives 0.
    /// </summary>
    public static double EffectiveExposedPerimeter_mm(
        DryingExposureSettings settings,
        IPerimeterByExposedSide sides) =>
        settings.Mode switch
        {
            DryingExposureMode.AllSidesExposed => sides.TotalPerimeter_mm,
            DryingExposureMode.BySides => SumEnabledSides(settings, sides),
            DryingExposureMode.Manual => Math.Clamp(settings.ManualExposedPerimeter_mm, 0, sides.TotalPerimeter_mm),
            _ => sides.TotalPerimeter_mm
        };

    /// <summary>
    /// Returns 0 instead of dividing when nothing is exposed, as in BySides with every side off.
    /// Example: 120000 mm² over 1200 mm gives 200 mm.
    /// </summary>
    public static double NotionalSize_mm(double area_mm2, double exposedPerimeter_mm) =>
        exposedPerimeter_mm > 0 ? 2.0 * area_mm2 / exposedPerimeter_mm : 0.0;

    public static double NotionalSize_mm(
        DryingExposureSettings settings,
        IPerimeterByExposedSide sides,
        double area_mm2) =>
        NotionalSize_mm(area_mm2, EffectiveExposedPerimeter_mm(settings, sides));

    /// <summary>
    /// Adds only the sides whose flag is set, so with all four flags off the result is 0.
    /// </summary>
    private static double SumEnabledSides(DryingExposureSettings s, IPerimeterByExposedSide sides)
    {
        double result = 0;
        if (s.TopExposed)    result += sides.TopPerimeter_mm;
        if (s.BottomExposed) result += sides.BottomPerimeter_mm;
        if (s.LeftExposed)   result += sides.LeftPerimeter_mm;
        if (s.RightExposed)  result += sides.RightPerimeter_mm;
        return result;
    }
}

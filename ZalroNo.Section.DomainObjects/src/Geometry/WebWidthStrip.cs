namespace ZalroNo.Section.DomainObjects.Geometry;

/// <summary>
/// One stretch of a <see cref="WebWidthScan.Profile{TSlices}"/>'s ascending axis over which no edge starts or
/// stops crossing it.
/// </summary>
public readonly record struct WebWidthStrip(
    double Low,
    double High,
    double WidthAtLow,
    double WidthAtHigh)
{
    /// <summary>The width at <paramref name="level"/>, which must lie within the strip.</summary>
    public double WidthAt(double level) => High > Low
        ? WidthAtLow + (WidthAtHigh - WidthAtLow) * (level - Low) / (High - Low)
        : WidthAtLow;
}

using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Anchorage;

/// <summary>Bond conditions for anchorage design.</summary>
public abstract record BarBondCondition
{
    /// <summary>
    /// The private constructor limits subtypes to the nested Good and Poor records.
    /// </summary>
    private BarBondCondition()
    {
    }

    /// <summary>Good when the bar is within 300 mm of the formwork bottom or at least 300 mm below the free surface.</summary>
    public static BarBondCondition FromFigure114(Length aboveFormworkBottom, Length belowFreeSurface)
    {
        // Either test alone is enough, and both 300 mm limits are inclusive.
        bool inGoodZone = aboveFormworkBottom <= Figure114GoodZone || belowFreeSurface >= Figure114GoodZone;
        return inGoodZone ? new Good() : new Poor();
    }

    /// <summary>EN 1992-1-1 Figure 8.2. Height is measured from the bottom of the concrete section.</summary>
    public static BarBondCondition FromFigure82(Length sectionDepth, Length heightAboveBottom)
    {
        double h = sectionDepth.Millimeters;
        double heightAboveBottomMm = heightAboveBottom.Millimeters;

        // Depths up to 250 mm are always good. From 250 to 600 mm only the bottom 250 mm is good.
        // Above 600 mm a bar needs at least 300 mm of concrete above it: h = 700 with the bar at
        // 450 leaves 250, which is poor.
        bool goodZone =
            h <= 250 ||
            (h <= 600 && heightAboveBottomMm <= 250) ||
            (h > 600 && h - heightAboveBottomMm >= 300);

        return goodZone ? new Good() : new Poor();
    }

    /// <summary>Coefficient eta_1 as in EN 1992-1-1 Figure 8.2.</summary>
    internal abstract double Eta1 { get; }

    /// <summary>Coefficient k_b; 1.2 means poor bond.</summary>
    internal abstract double Kb2023 { get; }

    internal abstract string Explanation { get; }

    private static readonly Length Figure114GoodZone = Length.FromMillimeters(300);

    public sealed record Good : BarBondCondition
    {
        internal override double Eta1 => 1.0;
        /// <summary>
        /// This is 0.9 for good bond, against 1.2 for poor.
        /// </summary>
        internal override double Kb2023 => 0.9;
        internal override string Explanation => $"Good bond conditions (Figure 8.2), $\\eta_1 = 1.0$.";
    }

    public sealed record Poor : BarBondCondition
    {
        internal override double Eta1 => 0.7;
        internal override double Kb2023 => 1.2;
        internal override string Explanation => "Poor bond conditions (Figure 8.2), $\\eta_1 = 0.7$.";
    }
}

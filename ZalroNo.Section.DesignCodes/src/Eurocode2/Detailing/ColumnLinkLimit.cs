namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

/// <summary>The column-link rule of EC2 9.5.3 that governs.</summary>
public enum ColumnLinkLimit
{
    Diameter,
    Spacing,
    ReducedSpacing,
    BarRestraint
}

namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

/// <summary>The stirrup rule of EC2 9.3.2 that governs.</summary>
public enum StirrupDetailingLimit
{
    MinimumRatio,
    LongitudinalSpacing,
    TransverseLegSpacing,
    SlabDepth
}

/*
 * Seven longitudinal-reinforcement limits with implicit values 0 to 6, so inserting or reordering
 * members shifts their integers.
 */
namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

/// <summary>The longitudinal-reinforcement rule that governs.</summary>
public enum LongitudinalReinforcementLimit
{
    MinimumArea,
    MaximumArea,
    MinimumBarDiameter,
    CornerBars,
    CircularColumnBarCount,
    WallFaceArea,
    WallVerticalBarSpacing
}

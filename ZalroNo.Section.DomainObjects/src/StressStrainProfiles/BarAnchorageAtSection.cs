using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DomainObjects.StressStrainProfiles;

/// <summary>
/// Snapshot of a single location on a reinforcing bar after anchorage-length resolution.
/// Tension and compression anchorage lengths and caps are pre-resolved, so a profile can
/// pick one based on the actual stress direction.
/// </summary>
public sealed record BarAnchorageAtSection(
    int Bar,
    Length Diameter,
    Expr AnchoredLength,
    CalcValue<Length> TensionAnchorageLength,
    CalcValue<Length> CompressionAnchorageLength,
    CalcValue<Pressure> TensionCap,
    CalcValue<Pressure> CompressionCap,
    BarLapping Lap)
{
    /// <summary>
    /// The expression's result is read as millimetres, so it must be built in millimetres.
    /// </summary>
    public Length DistanceToEnd
        => Length.FromMillimeters(AnchoredLength.Evaluate());

    /// <summary>
    /// Zero stress counts as tension and gets the tension cap.
    /// </summary>
    public CalcValue<Pressure> CapFor(Pressure tensionPositiveStress)
        => tensionPositiveStress >= Pressure.Zero
            ? TensionCap
            : CompressionCap;
}

/*
 * Immutable holder of values for the longitudinal prune passes; every property is required and
 * init-only, so callers must set them all in one object initializer, and none can change
 * afterwards.
 */
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// Section geometry and pruning context shared between the sagging and hogging
/// zone-prune passes.
/// </summary>
public sealed record LongitudinalPruneContext
{
    public required double Width_mm { get; init; }
    public required double Height_mm { get; init; }
    public required double Ac_mm2 { get; init; }
    public required bool IsRectangular { get; init; }
    public required double F_cd_MPa { get; init; }
    public required double F_yd_MPa { get; init; }
    public required CompressionBlockFactors Block { get; init; }
    /// <summary>
    /// Moments are in kNm while lengths are in mm and strengths in MPa (N/mm²), so comparing them
    /// with a resistance in N·mm needs a factor of 1e6; for example, 150 kNm is 1.5e8 N·mm.
    /// </summary>
    public required double MaxSaggingM_Ed_kNm { get; init; }
    public required double MaxHoggingM_Ed_kNm { get; init; }
    public required bool NoAxialCompression { get; init; }
    public required double PruneMargin { get; init; }
}

/*
 * Immutable drying-exposure options read by DryingExposureCalculator. By default Mode is the
 * enum's zero value and all four sides are exposed.
 */
namespace ZalroNo.DesignCodes.Eurocode2.Durability;

public sealed record DryingExposureSettings
{
    public static DryingExposureSettings Default { get; } = new();

    public DryingExposureMode Mode { get; init; }
    public bool TopExposed { get; init; } = true;
    public bool BottomExposed { get; init; } = true;
    public bool LeftExposed { get; init; } = true;
    public bool RightExposed { get; init; } = true;
    /// <summary>
    /// Read only in Manual mode, where the calculator clamps it to the total perimeter.
    /// </summary>
    public double ManualExposedPerimeter_mm { get; init; } = 0;
}

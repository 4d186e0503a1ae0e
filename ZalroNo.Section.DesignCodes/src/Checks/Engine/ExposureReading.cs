using ZalroNo.DesignCodes.Eurocode2.Durability;
namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>The reading of the member's exposure and refinement inputs, over the shared
/// DurabilityInputParameters.</summary>
public sealed record ExposureReading(
    ExposureClass ExposureClass,
    FreezeThawClass? FreezeThaw,
    bool IsAutomatic,
    double? ManualMaxCrackWidth_mm,
    DurabilityInputParameters Durability,
    ManualMaxCrackWidthControl ManualMaxSetIn,
    CrackSafetyFactorReading CrackSafetyFactor)
{
    /// <summary>The exposure class plus the optional freeze-thaw refinement: "X + Y" when
    /// FreezeThaw is set, else just the bare class.</summary>
    public string Label => FreezeThaw is { } ft
        ? $"{ExposureClass} + {ft}"
        : ExposureClass.ToString();

    /// <summary>
    /// Whether the exposure is XD, XF or XS, where EC2 7.2(2) limits the characteristic-combination
    /// concrete compression to k1·f_ck.
    /// </summary>
    public bool IsXdXfOrXs =>
        FreezeThaw is not null
        || ExposureClass is ExposureClass.XD1 or ExposureClass.XD2 or ExposureClass.XD3
            or ExposureClass.XS1 or ExposureClass.XS2 or ExposureClass.XS3;
}

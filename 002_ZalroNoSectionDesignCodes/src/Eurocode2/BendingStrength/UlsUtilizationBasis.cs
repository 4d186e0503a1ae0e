namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

/// <summary>What a ULS utilization is measured on.</summary>
public enum UlsUtilizationBasis
{
    ProportionalScale,
    AxialForce,
    MomentAtHeldAxial,

    // Names the callers in 007 use (issue 13).
    InteractionSurface,
    ScanLimitReached,
    StabilizedAxialResistance,
}

namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

/// <summary>What a ULS utilization is measured on.</summary>
public enum UlsUtilizationBasis
{
    ProportionalScale,
    AxialForce,
    MomentAtHeldAxial,

    // Bases ZalroNo.Section.Core's readings name; the engine gives none of them.
    InteractionSurface,
    ScanLimitReached,
    StabilizedAxialResistance,
}

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>How the creep input is determined.</summary>
public abstract record CreepBasis
{
    /// <summary>
    /// Private, so Stated, Computed and ComputedWithLosses are the only possible creep bases.
    /// </summary>
    private CreepBasis() { }

    /// <summary>A stated creep value.</summary>
    public sealed record Stated : CreepBasis;

    /// <summary>A computed creep value.</summary>
    public sealed record Computed : CreepBasis;

    /// <summary>A computed creep value, including losses.</summary>
    public sealed record ComputedWithLosses : CreepBasis;
}

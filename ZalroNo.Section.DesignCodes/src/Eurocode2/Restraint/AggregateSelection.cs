namespace ZalroNo.Section.DesignCodes.Eurocode2.Restraint;

/// <summary>
/// The coarse aggregate rock and the sand used with it, which set the concrete's thermal expansion and stiffness coefficient.
/// </summary>
public sealed record AggregateSelection(AggregateType Rock, AggregateSand Sand)
{
    /// <summary>
    /// α<sub>T</sub>, per °C.
    /// </summary>
    public double ThermalExpansion_perDegC => ThermalExpansion_microstrainPerDegC * 1e-6;

    /// <summary>
    /// α<sub>T</sub>, in units of 10<sup>−6</sup>/°C.
    /// </summary>
    public double ThermalExpansion_microstrainPerDegC => (Rock, Sand) switch
    {
        (AggregateType.ChertOrFlint, AggregateSand.SandFromSameRock) => 12,
        (AggregateType.ChertOrFlint, AggregateSand.SiliceousSand) => 12,
        (AggregateType.Quartzite, AggregateSand.SandFromSameRock) => 14,
        (AggregateType.Quartzite, AggregateSand.SiliceousSand) => 14,
        (AggregateType.Sandstone, AggregateSand.SandFromSameRock) => 12.5,
        (AggregateType.Sandstone, AggregateSand.SiliceousSand) => 12.5,
        (AggregateType.Marble, AggregateSand.SandFromSameRock) => 7,
        (AggregateType.Marble, AggregateSand.SiliceousSand) => 8,
        (AggregateType.SiliceousLimestone, AggregateSand.SandFromSameRock) => 10.5,
        (AggregateType.SiliceousLimestone, AggregateSand.SiliceousSand) => 11,
        (AggregateType.Granite, AggregateSand.SandFromSameRock) => 10,
        (AggregateType.Granite, AggregateSand.SiliceousSand) => 10.5,
        (AggregateType.Dolerite, AggregateSand.SandFromSameRock) => 9.5,
        (AggregateType.Dolerite, AggregateSand.SiliceousSand) => 10,
        (AggregateType.Basalt, AggregateSand.SandFromSameRock) => 10,
        (AggregateType.Basalt, AggregateSand.SiliceousSand) => 10.5,
        (AggregateType.Limestone, AggregateSand.SandFromSameRock) => 9,
        (AggregateType.Limestone, AggregateSand.SiliceousSand) => 9.5,
        (AggregateType.GlacialGravel, AggregateSand.SandFromSameRock) => 13,
        (AggregateType.GlacialGravel, AggregateSand.SiliceousSand) => 13,
        (AggregateType.Lytag, AggregateSand.SandFromSameRock) => 7,
        (AggregateType.Lytag, AggregateSand.SiliceousSand) => 8,
        (AggregateType.LytagWithNaturalFines, AggregateSand.SandFromSameRock) => 9,
        (AggregateType.LytagWithNaturalFines, AggregateSand.SiliceousSand) => 9.5
    };

    /// <summary>
    /// The stiffness coefficient for the rock type.
    /// </summary>
    public double StiffnessCoefficient => Rock switch
    {
        AggregateType.ChertOrFlint => 1.1,
        AggregateType.Quartzite => 1.0,
        AggregateType.Sandstone => 0.8,
        AggregateType.Marble => 1.0,
        AggregateType.SiliceousLimestone => 1.0,
        AggregateType.Granite => 1.0,
        AggregateType.Dolerite => 1.0,
        AggregateType.Basalt => 1.2,
        AggregateType.Limestone => 0.9,
        AggregateType.GlacialGravel => 1.0,
        AggregateType.Lytag => 0.7,
        AggregateType.LytagWithNaturalFines => 0.7
    };

    /// <summary>
    /// Whether the rock type has no tabulated stiffness, so its coefficient is a fallback value.
    /// </summary>
    public bool StiffnessIsTable4_14Unknown => Rock is AggregateType.Marble or AggregateType.SiliceousLimestone or AggregateType.Dolerite or AggregateType.GlacialGravel;
}

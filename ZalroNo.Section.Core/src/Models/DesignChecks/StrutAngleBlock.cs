namespace ZalroNo.Section.Core.Models.DesignChecks;

/// <summary>
/// A block of the strut angle check, ranked by <see cref="Rank"/>.
/// </summary>
public abstract record StrutAngleBlock {
    private StrutAngleBlock() { }

    /// <summary>
    /// A block the candidate fails, with its utilization.
    /// </summary>
    public sealed record Fails(double Utilization) : StrutAngleBlock;

    /// <summary>
    /// A block that warns, naming the row concerned.
    /// </summary>
    public sealed record Warns(string RowName) : StrutAngleBlock;

    /// <summary>
    /// Warnings outrank every failure; failures rank by utilization, so 1.2 outranks 0.9.
    /// </summary>
    public double Rank => this switch {
        Fails f => f.Utilization,
        Warns => double.PositiveInfinity,
    };
}

/*
 * A closed set of edge-restraint readings where each variant fixes which restraint methodology
 * applies. EnEdge carries one R_ax value for En1992_3. CiriaEdge carries up to three optional
 * factors plus an aggregate selection for CiriaC766.
 */
namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public abstract record RestraintEdgeReading
{
    /// <summary>
    /// The private constructor means only the nested records can derive, so matching on EnEdge and
    /// CiriaEdge covers every possible edge reading.
    /// </summary>
    private RestraintEdgeReading() { }

    public abstract Eurocode2.Restraint.RestraintMethodology Methodology { get; }

    public sealed record EnEdge(double R_ax) : RestraintEdgeReading
    {
        public double R_ax { get; init; } = R_ax;

        public override Eurocode2.Restraint.RestraintMethodology Methodology =>
            Eurocode2.Restraint.RestraintMethodology.En1992_3;
    }

    public sealed record CiriaEdge(
        double? R1,
        double? R2,
        double? R3,
        Eurocode2.Restraint.AggregateSelection Aggregate) : RestraintEdgeReading
    {
        /// <summary>
        /// R1, R2 and R3 are nullable, so a CIRIA edge reading may leave any of them unset.
        /// </summary>
        public double? R1 { get; init; } = R1;

        public double? R2 { get; init; } = R2;

        public double? R3 { get; init; } = R3;

        public Eurocode2.Restraint.AggregateSelection Aggregate { get; init; } = Aggregate;

        public override Eurocode2.Restraint.RestraintMethodology Methodology =>
            Eurocode2.Restraint.RestraintMethodology.CiriaC766;
    }
}

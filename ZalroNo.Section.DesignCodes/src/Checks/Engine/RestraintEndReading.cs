/*
 * Models how a restraint end is read: an EN end carries no data, while a CIRIA end holds an end
 * restraint factor, known or unknown, plus an aggregate choice.
 */
using ZalroNo.Section.DesignCodes.Eurocode2.Restraint;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public abstract record RestraintEndReading
{
    /// <summary>
    /// The private constructor lets only the nested records derive, so the set of cases stays
    /// closed.
    /// </summary>
    private RestraintEndReading() { }

    public abstract RestraintMethodology Methodology { get; }
    public sealed record EnEnd : RestraintEndReading
    {
        public override RestraintMethodology Methodology => RestraintMethodology.En1992_3;
    }

    public sealed record CiriaEnd(
        EndRestraintFactorReading Restraint,
        AggregateSelection Aggregate) : RestraintEndReading
    {
        public override RestraintMethodology Methodology => RestraintMethodology.CiriaC766; 
    }
}

public abstract record EndRestraintFactorReading
{
    private EndRestraintFactorReading() { }

    public sealed record Unknown : EndRestraintFactorReading;
    
    public sealed record Known(double R_end) : EndRestraintFactorReading;
}

/*
 * Describes a section's restraint state as either None or one of three Restrained forms.
 * Restrained holds the shared cracking age and T1, and each form decides its end factors and its
 * methodology. EndRestrained and EdgeMechanism both expose their End reading as end factors.
 * InternallyRestrained has none and always reports CiriaC766.
 */
using ZalroNo.Section.DesignCodes.Eurocode2.Restraint;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public abstract record RestraintReading
{
    /// <summary>
    /// The private constructor closes the hierarchy to the nested records declared here.
    /// </summary>
    private RestraintReading() { }

    public sealed record None : RestraintReading;

    public abstract record Restrained : RestraintReading
    {
        /// <summary>
        /// Because of this constructor and the outer private one, no type outside this record can
        /// add another restrained form.
        /// </summary>
        private protected Restrained() { }

        public required double EarlyAgeCrackingAge_days { get; init; }

        public required double? T1_degC { get; init; }

        public abstract RestraintEndReading? EndMechanismFactors { get; }

        /// <summary>
        /// Returns false only for InternallyRestrained, whose override returns null.
        /// </summary>
        public bool IncludesEndMechanism => EndMechanismFactors is not null;

        public abstract RestraintMethodology Methodology { get; }
    }

    public sealed record EndRestrained : Restrained
    {
        public required RestraintEndReading End { get; init; }

        public override RestraintEndReading EndMechanismFactors => End;

        public override RestraintMethodology Methodology => End.Methodology;
    }

    public sealed record EdgeMechanism : Restrained
    {
        public required RestraintEdgeReading Edge { get; init; }

        public required double? T2_degC { get; init; }

        public required RestraintEndReading End { get; init; }

        public override RestraintEndReading EndMechanismFactors => End;

        /// <summary>
        /// Methodology follows the edge reading, not End, so the edge and end readings may report
        /// different methodologies.
        /// </summary>
        public override RestraintMethodology Methodology => Edge.Methodology;
    }

    public sealed record InternallyRestrained : Restrained
    {
        public required double? DeltaT_degC { get; init; }

        public required AggregateSelection Aggregate { get; init; }

        public override RestraintEndReading? EndMechanismFactors => null;

        public override RestraintMethodology Methodology => RestraintMethodology.CiriaC766;
    }
};

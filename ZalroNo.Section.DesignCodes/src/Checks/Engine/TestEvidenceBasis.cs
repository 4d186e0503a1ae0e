/*
 * Closed union of three test-evidence bases, each wrapping the producer's evidence, so callers can
 * read Evidence from the base type without matching on the case.
 */
namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public abstract record TestEvidenceBasis
{
    public abstract ProducersEvidence Evidence { get; }

    /// <summary>
    /// The private constructor limits derivation to these nested records.
    /// </summary>
    private TestEvidenceBasis()
    {
    }

    public sealed record OverTheClauseFigure(

    ProducersEvidence Evidence) : TestEvidenceBasis
    {
        /// <summary>
        /// Because the override is declared here and set from the positional parameter, the record
        /// generates no second Evidence property.
        /// </summary>
        public override ProducersEvidence Evidence { get; } = Evidence;
    }

    public sealed record WithoutAFigure(

    ProducersEvidence Evidence) : TestEvidenceBasis
    {
        public override ProducersEvidence Evidence { get; } = Evidence;
    }

    public sealed record BesideTheFigure(

    ProducersEvidence Evidence) : TestEvidenceBasis
    {
        public override ProducersEvidence Evidence { get; } = Evidence;
    }
}

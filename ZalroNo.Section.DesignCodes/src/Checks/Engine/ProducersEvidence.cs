/*
 * Closed union with exactly two cases, since the private constructor lets only the nested records
 * derive: evidence from a published pattern, or a producer the engineer states.
 */
namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public abstract record ProducersEvidence
{
    private ProducersEvidence()
    {
    }

    public sealed record Published(PublishedPattern Pattern) : ProducersEvidence;
    public sealed record StatedByTheEngineer(string Producer) : ProducersEvidence;
}

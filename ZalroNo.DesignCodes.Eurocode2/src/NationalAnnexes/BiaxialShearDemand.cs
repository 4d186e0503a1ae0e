using System.Diagnostics;

namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

// How a national annex combines shear acting in both directions of a section at once.
public abstract record BiaxialShearDemand
{
    private BiaxialShearDemand()
    {
    }

    public T Match<T>(Func<EachDirectionAlone, T> eachDirectionAlone, Func<ResultantInBothDirections, T> resultantInBothDirections) => this switch
    {
        EachDirectionAlone alone => eachDirectionAlone(alone),
        ResultantInBothDirections resultant => resultantInBothDirections(resultant),
        _ => throw new UnreachableException(),
    };

    /// Each direction is checked with its own shear force.
    public sealed record EachDirectionAlone() : BiaxialShearDemand;

    /// Past the ratio of the smaller to the larger force, the resultant is the demand in both directions.
    public sealed record ResultantInBothDirections(double EachDirectionAloneAtOrBelow) : BiaxialShearDemand;
}

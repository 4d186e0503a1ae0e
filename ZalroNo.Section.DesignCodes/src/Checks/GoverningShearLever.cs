using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
namespace ZalroNo.Section.DesignCodes.Checks;

public abstract record GoverningShearLever
{
    /// <summary>
    /// Private so that only the nested Withheld and Truss records can derive, keeping the set of
    /// states closed.
    /// </summary>
    private GoverningShearLever()
    {
    }

    /// <summary>No truss lever arm was determined for the governing shear scenario.</summary>
    public sealed record Withheld : GoverningShearLever;

    /// <summary>The truss (tension-tie) lever arm, carried with its <see cref="Eurocode2.ShearStrength.ShearTensilePartition"/>.</summary>
    public sealed record Truss(ShearTensilePartition Partition) : GoverningShearLever;
}

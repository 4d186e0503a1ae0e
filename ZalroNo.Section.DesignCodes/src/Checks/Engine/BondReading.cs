/*
 * Pairs a section bond state with a strand anchorage state; FullyBonded gives the default pairing.
 */
namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public sealed record BondReading(SectionBond Bond, StrandAnchorage Anchorage)
{
    public static BondReading FullyBonded { get; } = new(new SectionBond.FullyBonded(), new StrandAnchorage.Developed());
}

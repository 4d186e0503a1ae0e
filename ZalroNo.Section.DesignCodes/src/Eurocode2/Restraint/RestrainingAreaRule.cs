namespace ZalroNo.Section.DesignCodes.Eurocode2.Restraint;

/// <summary>How the restraining area ratio of a new pour against an old one is read.</summary>
public enum RestrainingAreaRule
{
    WallAtSlabEdge,
    SlabAgainstSlab,
    WallRemoteFromSlabEdge
}

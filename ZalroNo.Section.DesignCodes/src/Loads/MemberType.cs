namespace ZalroNo.Section.DesignCodes.Loads;

/// <summary>
/// The member family a section belongs to.
/// </summary>
public enum MemberType
{
    /// <summary>No special case: the general reading of every clause applies.</summary>
    Beam,

    /// <summary>A slab.</summary>
    Slab,

    /// <summary>A hollow-core slab.</summary>
    HollowCoreSlab,

    /// <summary>A beam acting with a slab cast over it.</summary>
    CompositeBeam,
}

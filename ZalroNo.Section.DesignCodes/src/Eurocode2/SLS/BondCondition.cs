using ZalroNo.Section.DomainObjects.Materials;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// The bond condition of a reinforcing bar, given as its surface configuration and, where the bar is
/// indented rather than smooth, whether the profile was taken from a declared design table or read off
/// the surface as measured. The factor the design code cannot see is recorded where the value is taken.
/// </summary>
/// <param name="Surface">The four surface configurations EN 1992-1-1 §7.3.4 distinguishes.</param>
/// <param name="ProfiledSource">
/// The provenance of an indented profile — the standard's declared table, or the engineer reading the
/// lugs off the surface as measured. Meaningful only when
/// <paramref name="Surface"/> is <see cref="BondType.Profiled"/>; sourceless where the surface is
/// smooth.
/// </param>
public readonly record struct BondCondition(BondType Surface,
    ProfiledBarBondSource ProfiledSource);

namespace ZalroNo.Section.DesignCodes.Checks.MemberRows;

/// <summary>Where one beam end could be checked: either from the support face, or from a
/// cross-section where secants reach its depth. <see cref="F_ctd"/> is the bond it assumes, and
/// <see cref="BondOf"/> looks up the bond of a member bar at that end.</summary>
/// <param name="FromBeamEnd">Distance to the cross-section where its secants could be drawn from.</param>
/// <param name="F_ctd">Concrete tension strength assumed at the anchorage.</param>
/// <param name="BondOf">The one-way bond of the named member bar at this end's beam.</param>
public sealed record BeamEndReach(
    UnitsNet.Length FromBeamEnd,
    ZalroNo.Section.DomainObjects.Expressions.CalcValue<UnitsNet.Pressure> F_ctd,
    Func<BeamBar, StraightBarBond> BondOf);

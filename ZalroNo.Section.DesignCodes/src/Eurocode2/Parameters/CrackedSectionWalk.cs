namespace ZalroNo.Section.DesignCodes.Eurocode2.Parameters;

using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;

/// <summary>
/// The bundle of §7.3.4's solver inputs for the commit-free cracked-state walk: the section
/// and its live strain state, the bare design actions, the quasi-permanent stress actions of
/// the serviceability combination, the native section axes, the units carrier, and the
/// concrete stiffness mode (Cracked or Uncracked).
/// Equality is structural — distinct bundles never alias in a walk cache.
/// </summary>
/// <param name="Section">
/// The section and its live strain state.
/// </param>
/// <param name="Actions">
/// The bare design actions N, M_east, M_north, V_east, V_north.
/// </param>
/// <param name="Combination">
/// The quasi-permanent stress actions of the serviceability combination.
/// </param>
/// <param name="Axes">
/// The native section axes.
/// </param>
/// <param name="Units">
/// The units carrier for N/mm stress-field values.
/// </param>
/// <param name="Stiffness">
/// The concrete stiffness option - Cracked (with its origin) or Uncracked (with its engine).
/// </param>
public sealed record CrackedSectionWalk(
    ElasticSectionState Section,
    DesignActions Actions,
    StressActions Combination,
    SectionAxisLetters Axes,
    PerMetreUnits Units,
    ConcreteStiffness Stiffness);

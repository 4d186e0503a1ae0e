using System.Globalization;
using ZalroNo.Section.DomainObjects.Materials;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// Standard-aware wording for a profiled bar's bond reading: the clause, the reading, the branch
/// and the <c>k₁</c> that each <see cref="ProfiledBarBondSource"/> cites. <c>k₁</c> is BBK 04's
/// where that standard reads (<see cref="DomainObjects.Materials.ProfiledBarBondSource.Bbk04"/>),
/// and otherwise the value EC2 provides for an effectively plain surface.
/// Keep every piece of bond wording here verbatim.
/// </summary>
public static class BondProvenanceCopy
{
    /// <summary>
    /// The clause wording cited when BBK 04 supports <c>k₁</c>.
    /// </summary>
    public const string Bbk04Clause = "BBK 04 §4.5.5";

    /// <summary>
    /// The clause wording cited when EC2 supports <c>k₁</c>.
    /// </summary>
    public const string Ec2Clause = "EC2 §7.3.4(3)";

    /// <summary>
    /// The wording of EC2's note that no value is given.
    /// </summary>
    public const string EurocodeStatesNoValue = "EC2 states no $k_1$ for a profiled surface.";

    /// <summary>
    /// The clause supporting <paramref name="source"/>'s <c>k₁</c>.
    /// </summary>
    public static string Clause(ProfiledBarBondSource source) =>
        source switch
        {
            ProfiledBarBondSource.Bbk04 => Bbk04Clause,
            ProfiledBarBondSource.En1992 => Ec2Clause,
        };

    /// <summary>
    /// How <paramref name="source"/> reads a profiled bar's <c>k₁</c>, for the bond provenance note.
    /// </summary>
    public static string Reading(ProfiledBarBondSource source) =>
        source switch
        {
            ProfiledBarBondSource.Bbk04 => "Profiled bars",
            ProfiledBarBondSource.En1992 => "Profiled bars read as effectively plain",
        };

    /// <summary>
    /// The branch a profiled bar takes under <paramref name="source"/>.
    /// </summary>
    public static string Branch(ProfiledBarBondSource source) =>
        source switch
        {
            ProfiledBarBondSource.Bbk04 => $"{Bbk04Clause}'s {Coefficient(source)} for a profiled bar",
            ProfiledBarBondSource.En1992 => $"{Ec2Clause}'s {Coefficient(source)} for an effectively plain surface",
        };

    /// <summary>
    /// The interpretation the opposite setting chooses.
    /// </summary>
    public static ProfiledBarBondSource Declined(ProfiledBarBondSource source) =>
        source switch
        {
            ProfiledBarBondSource.Bbk04 => ProfiledBarBondSource.En1992,
            ProfiledBarBondSource.En1992 => ProfiledBarBondSource.Bbk04,
        };

    /// <summary>
    /// Which way <paramref name="source"/>'s rib widths run, as wording.
    /// </summary>
    public static string WidthDirection(ProfiledBarBondSource source) =>
        source switch
        {
            ProfiledBarBondSource.Bbk04 => "narrower",
            ProfiledBarBondSource.En1992 => "wider",
        };

    /// <summary>
    /// <paramref name="source"/>'s <c>k₁</c>, formatted for the wording.
    /// </summary>
    public static string Coefficient(ProfiledBarBondSource source) =>
        EC2CrackWidthCalculator.K1Profiled(source).ToString("0.0", CultureInfo.InvariantCulture);
}

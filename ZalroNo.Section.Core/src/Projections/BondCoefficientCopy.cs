namespace ZalroNo.Section.Core.Projections;

using System.Globalization;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DomainObjects.Materials;

/// <summary>
/// The words for the bond rows beside $k_1$, in the results tab's credit table and in the
/// design record. The number alone reads as an arbitrary pair; EC2 states which coefficient
/// each takes, so the row names its own origin.
/// </summary>
public static class BondCoefficientCopy
{
    /// <summary>
    /// Every bond condition in current use descends from the numbers EC2 fixed, so the
    /// reference does not branch on which number was chosen.
    /// </summary>
    public const string Ec2Clause = "EC2 §7.3.4(3)";

    /// <summary>
    /// Formatted to one decimal with the invariant culture, so a coefficient of 0.8 reads "0.8" and
    /// more digits are rounded.
    /// </summary>
    public static string Row(BondCondition bond) =>
        EC2CrackWidthCalculator.k1_bond(bond).ToString("0.0", CultureInfo.InvariantCulture);

    /// <summary>
    /// Plain bars read EC2's coefficient against <see cref="Ec2Clause"/>; the named strand
    /// reads the source the enterer named on <see cref="ProfiledTendonBond"/>.
    /// </summary>
    public static string Reference(BondCondition bond) =>
        bond.Surface switch
        {
            BondType.HighBond => Ec2Clause,
            BondType.Plain => Ec2Clause,
            BondType.Profiled => ProfiledBondSourceCopy.ClauseReference(bond.ProfiledSource),
        };
}

namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

/// <summary>
/// The upper prestress factor, by prestressing system.
/// </summary>
/// <remarks>
/// <list type="bullet">
/// <item>one factor for pre-tensioned members and members with <b>unbonded</b> tendons;</item>
/// <item>one factor for members with grouted post-tensioned <b>bonded</b> tendons.</item>
/// </list>
/// </remarks>
public sealed record UpperPrestressFactor(
    double PreTensionedOrUnbonded,
    double PostTensionedBonded);

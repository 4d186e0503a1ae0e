using ZalroNo.Section.DesignCodes.Eurocode2.CreepShrinkage;

namespace ZalroNo.Section.DesignCodes.Checks.Copy;

/// <summary>
/// Copy for the reasons a creep and shrinkage derivation ends without
/// a shown derivation.
/// </summary>
public static class CreepShrinkageDomainCopy
{
    /// <summary>
    /// Returned by OutsideDomain for the first arm of the breach's Match.
    /// </summary>
    public const string AgeBeforeLoading =
        "The age of concrete is less than the age at loading.";

    /// <summary>
    /// Returned for the second arm; OutsideFormulaRange covers breaches none of the three named
    /// reasons describe.
    /// </summary>
    public const string AgeBeforeDrying =
        "The age of concrete is less than the age at drying.";

    /// <summary>
    /// Names the shrinkage path's input that cannot be zero.
    /// </summary>
    public const string NotionalSizeIsZero =
        "The notional size is zero.";

    /// <summary>
    /// The reason an input the implemented ranges exclude gives, where
    /// none of the three breaches names it.
    /// </summary>
    public static string OutsideFormulaRange(string clause) =>
        "The inputs are outside the range " + clause + " covers.";

    /// <summary>
    /// Phrases one domain breach as the reason it gives a finding no
    /// evaluated occurrence, so the two arms cannot drift.
    /// </summary>
    public static string OutsideDomain(CreepShrinkageDomainBreach breach, string clause) =>
        breach.Match(
            () => AgeBeforeLoading,
            () => AgeBeforeDrying,
            () => NotionalSizeIsZero,
            () => OutsideFormulaRange(clause));
}

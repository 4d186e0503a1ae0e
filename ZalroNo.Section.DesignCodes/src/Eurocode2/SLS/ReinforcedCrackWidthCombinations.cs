using ZalroNo.DesignCodes.Eurocode2.Durability;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// Combination discipline for reinforced crack width design.
/// </summary>
public sealed record ReinforcedCrackWidthCombinations
{
    /// <summary>
    /// Companion is null, so the quasi-permanent combination is the only one checked.
    /// </summary>
    public static readonly ReinforcedCrackWidthCombinations QuasiPermanentOnly =
        new(LimitState.SLS_QuasiPermanent, null);

    /// <summary>
    /// SLS_Exceedance is the prescribed check and the quasi-permanent combination is checked
    /// alongside it.
    /// </summary>
    public static readonly ReinforcedCrackWidthCombinations FrequentAndQuasiPermanent =
        new(LimitState.SLS_Frequent, LimitState.SLS_QuasiPermanent);

    /// <summary>
    /// No validation is done, so any pairing of limit states is accepted.
    /// </summary>
    public ReinforcedCrackWidthCombinations (
        LimitState CodePrescribed,
        LimitState? Companion )
    {
        this.CodePrescribed = CodePrescribed;
        this.Companion = Companion;
    }

    public LimitState CodePrescribed { get; init; }

    /// <summary>
    /// This companion is checked in addition to the code-prescribed combination.
    /// </summary>
    public LimitState? Companion { get; init; }

    /// <summary>
    /// Lets callers unpack as (prescribed, companion); test the companion for null before checking
    /// it.
    /// </summary>
    public void Deconstruct (
        out LimitState CodePrescribed,
        out LimitState? Companion )
    {
        CodePrescribed = this.CodePrescribed;
        Companion = this.Companion;
    }

    /// <summary>
    /// Selects the combination discipline prescribed by the National Annex reinforced crack width combination mapping.
    /// </summary>
    public static ReinforcedCrackWidthCombinations For (
        IEurocode2NationalAnnex nationalAnnex,
        ExposureClass exposureClass )
        => nationalAnnex.ReinforcedCrackWidthCombination.For(exposureClass).Match(
            _ => QuasiPermanentOnly,
            _ => FrequentAndQuasiPermanent );
}

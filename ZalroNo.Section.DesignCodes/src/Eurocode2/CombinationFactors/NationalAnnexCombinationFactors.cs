using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DomainObjects;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

using static ZalroNo.Section.DomainObjects.NationalAnnexCodes;

namespace ZalroNo.Section.DesignCodes.Eurocode2.CombinationFactors;

// Nationally determined factors, as published in each country's national annex,
// keyed on the country codes of NationalAnnexCodes.

/// <summary>
/// The ψ factor table for the variable actions, by country code. A country
/// uses one of the two tables below; the Swedish one differs from the general
/// one only in the wind factor.
/// </summary>
public static class NationalAnnexPsiTables
{
    /// <summary>EC 1990 Table A1.1.</summary>
    public static readonly VariableActionPsiTable General = new()
    {
        CategoryA = (0.7, 0.5, 0.3),
        CategoryB = (0.7, 0.5, 0.3),
        CategoryC = (0.7, 0.7, 0.6),
        CategoryD = (0.7, 0.7, 0.6),
        CategoryE = (1.0, 0.9, 0.8),
        CategoryF = (0.7, 0.7, 0.6),
        CategoryG = (0.7, 0.5, 0.3),
        CategoryH = (0, 0, 0),
        Wind = (0.6, 0.2, 0),
        Temperature = (0.6, 0.5, 0),
    };

    /// <summary>SS-EN 1990:2002 NAS, table A1.1.</summary>
    public static readonly VariableActionPsiTable Swedish = General with
    {
        Wind = (0.3, 0.2, 0),
    };

    /// <summary>The ψ factors a country's national annex gives the variable
    /// actions. Finland's follows the general Eurocode.</summary>
    public static VariableActionPsiTable For(string countryCode) => Canonical(countryCode) switch
    {
        SE => Swedish,
        EU or NO or DK or FI => General,
        _ => throw Unknown(countryCode),
    };
}

/// <summary>
/// The nationally determined factors of the load combinations: the factor on
/// the permanent actions where a variable action dominates, the EQU factors
/// on the permanent actions and the main variable action's value in the
/// accidental combination.
/// </summary>
public static class NationalAnnexCombinationFactors
{
    /// <summary>
    /// The factor on the permanent actions where a variable action dominates,
    /// per national annex edition. The general Eurocode's is a reduction of
    /// 0.85; the figures differ by country and, within Sweden, between the
    /// printed editions.
    /// </summary>
    public static NationalAnnexEditionTable<VariableDominantPermanentFactor> VariableDominantPermanentByEdition { get; } = new()
    {
        General = new VariableDominantPermanentFactor.Reduction(0.85),
        Norwegian = new VariableDominantPermanentFactor.Reduction(0.89),
        Danish = new VariableDominantPermanentFactor.Reduction(0.85),
        Finnish = new VariableDominantPermanentFactor.Reduction(0.85),
        SwedishEks11 = new VariableDominantPermanentFactor.PrintedProduct(0.89, 1.35),
        SwedishEks12 = new VariableDominantPermanentFactor.PrintedProduct(0.89, 1.35),
        SwedishBfs2024_6 = new VariableDominantPermanentFactor.Printed(1.2),
    };

    /// <summary>The factor on the permanent actions where a variable action
    /// dominates, under the edition the national annex names.</summary>
    public static VariableDominantPermanentFactor VariableDominantPermanent(IEurocode2NationalAnnex nationalAnnex) =>
        VariableDominantPermanentByEdition.For(nationalAnnex);

    /// <summary>The EQU factors on the permanent actions (unfavourable,
    /// favourable) a country's national annex gives.</summary>
    public static (double gammaG_unfav, double gammaG_fav) EquPermanent(string countryCode) => Canonical(countryCode) switch
    {
        NO => (1.2, 0.90),
        EU or SE or DK or FI => (1.1, 0.90),
        _ => throw Unknown(countryCode),
    };

    /// <summary>The value the main variable action takes in the accidental
    /// combination.</summary>
    public static AccidentalMainVariableValue AccidentalMainVariable(string countryCode) => Canonical(countryCode) switch
    {
        SE => AccidentalMainVariableValue.Frequent,
        NO => AccidentalMainVariableValue.QuasiPermanentExceptWind,
        EU or DK or FI => AccidentalMainVariableValue.Frequent,
        _ => throw Unknown(countryCode),
    };
}

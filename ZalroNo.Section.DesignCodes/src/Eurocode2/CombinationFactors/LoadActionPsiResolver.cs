using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.DesignCodes.Eurocode2.CombinationFactors;

/// <summary>
/// Resolves a <see cref="LoadAction"/>'s (ψ0, ψ1, ψ2) triple.
/// </summary>
public static class LoadActionPsiResolver
{
    /// <summary>
    /// A caller-supplied triple wins for <see cref="LoadAction.Custom"/>; imposed,
    /// wind and temperature actions resolve through the national annex tables,
    /// snow through its snow class.
    /// </summary>
    /// <exception cref="InvalidOperationException"><paramref name="action"/> is
    /// not a variable action (no ψ factors).</exception>
    public static (double psi0, double psi1, double psi2) Resolve(
        LoadAction action, IEurocode2NationalAnnex na) => action switch
    {
        LoadAction.Custom cust => (cust.Psi0, cust.Psi1, cust.Psi2),
        LoadAction.Imposed i => NationalAnnexPsiTables.For(na.CountryCode).Resolve(i.Category),
        LoadAction.Wind => NationalAnnexPsiTables.For(na.CountryCode).Wind,
        LoadAction.Temperature => NationalAnnexPsiTables.For(na.CountryCode).Temperature,
        LoadAction.Snow sn => SnowPsiTable.Resolve(sn.Class),
        LoadAction.Permanent or LoadAction.Accidental =>
            throw new InvalidOperationException(
                $"{action.GetType().Name} is not a variable action and has no ψ factors - "
                + "check IsVariable before calling."),
    };
}

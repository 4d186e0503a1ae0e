using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.DesignCodes.Eurocode2.CombinationFactors;

/// <summary>
/// The ψ factors of a snow load, by its snow class.
/// </summary>
public static class SnowPsiTable
{
    /// <summary>
    /// With no discard arm, a SnowClass value not listed here throws SwitchExpressionException
    /// instead of returning factors.
    /// </summary>
    public static (double psi0, double psi1, double psi2) Resolve(SnowClass snowClass) =>
        snowClass switch
        {
            SnowClass.FinlandWinterOnLand => (0.7, 0.5, 0.2),
            SnowClass.SnowyEuropeAreaI => (0.5, 0.2, 0.0),
            SnowClass.FinlandHighMountain => (0.7, 0.5, 0.2),
            SnowClass.Sea => (0.6, 0.3, 0.1),
            SnowClass.Mediterranean => (0.7, 0.4, 0.2),
            SnowClass.Alpine => (0.8, 0.6, 0.2),
        };
}

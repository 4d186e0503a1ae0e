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
            SnowClass.SnowNordic => (0.7, 0.5, 0.2),
            SnowClass.SnowBelow1000m => (0.5, 0.2, 0.0),
            SnowClass.SnowAbove1000m => (0.7, 0.5, 0.2),
            SnowClass.SnowZone1 => (0.6, 0.3, 0.1),
            SnowClass.SnowZone2 => (0.7, 0.4, 0.2),
            SnowClass.SnowZone3Plus => (0.8, 0.6, 0.2),
        };
}

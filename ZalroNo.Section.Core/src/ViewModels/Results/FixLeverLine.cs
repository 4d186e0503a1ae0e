namespace ZalroNo.Section.Core.ViewModels.Results;

using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.FixLevers;
using ZalroNo.Section.DesignCodes.Checks;

/// <summary>
/// One line of the assigned spec: the lever it names, the change in words, what the re-run left
/// it at, the utilisation bar's fill and colour band, and what the proposal added in capability.
/// </summary>
/// <param name="Lever">The proposal this line narrates.</param>
/// <param name="Words">The change, in words.</param>
/// <param name="Result">What the re-run left it at.</param>
/// <param name="Fill">The utilisation bar's fill.</param>
/// <param name="Band">The bar's colour band.</param>
/// <param name="Adds">What the proposal added in capability, by name.</param>
public sealed record FixLeverLine(FixLever Lever, string Words, string Result, double Fill, UtilizationBand Band, string? Adds)
{
    /// <summary>
    /// Builds the line for one proposal; the band is read from the measured ratio, or from zero
    /// when the utilisation was not measured.
    /// </summary>
    public static FixLeverLine Of(FixLever lever) => new(
        lever,
        FixLeverCopy.Words(lever.Change),
        FixLeverCopy.Result(lever.Row.Utilization),
        lever.Row.Utilization.BarFill,
        UtilizationBands.OfAPassingProposal(lever.Row.Utilization is RowUtilization.Measured m ? m.Ratio : 0, UtilizationBands.DefaultWarning),
        FixLeverCopy.Adds(lever));
}

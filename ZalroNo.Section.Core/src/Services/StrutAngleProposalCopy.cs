using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.DomainObjects.Formatting;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// The words around the proposed cot θ. Where the regulation's value is found
/// is the member's business and stays on the model; presenting it belongs here.
/// </summary>
public static class StrutAngleProposalCopy
{
    /// <summary>
    /// Inline TeX, so these strings need a view that renders math.
    /// </summary>
    private const string CotTheta = "$\\cot\\theta$";

    public static string Passes(double cotTheta)
        => $"{CotTheta} = {DisplayFormat.AsCoefficient(cotTheta)} is the flattest strut every case passes at.";

    public static string NoSingleAngle(StrutAngleProposal.NoSingleAngle none)
    {
        // Each StrutAngleBlock needs an arm here, because any other value throws at run time. Each
        // arm ends with its own full stop, which closes the message.
        var remaining = none.Block switch
        {
            StrutAngleBlock.Fails          => "still fails.",
            StrutAngleBlock.Warns w        => $"still raises a warning on the {w.RowName} row.",
        };

        return $"No {CotTheta} from {DisplayFormat.AsCoefficient(none.Steepest)} to {DisplayFormat.AsCoefficient(none.Flattest)} "
             + $"passes every case. The nearest is {CotTheta} = {DisplayFormat.AsCoefficient(none.Nearest)}, "
             + $"where {none.CaseName} {remaining}";
    }
}

using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects.Expressions;
using Serilog;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

/// <summary>
/// Walks the failure state a numerical moment search settled on into a verification block, or gives
/// the sentence that explains how the resistance was found where no block can be shown.
/// </summary>
public static class MomentResistanceVerification
{
    /// <summary>
    /// The share of the bending-axis moment above which the moment about the other axis makes the
    /// section count as coupled: a tenth of a percent.
    /// </summary>
    private const double OffAxisMomentRelOfACoupledSection = 0.001;

    /// <summary>
    /// The walked state, or the one-sentence reason why no walk is shown.
    /// </summary>
    /// <param name="prestressLosses">
    /// The final prestress losses the failure state's forces were found against.
    /// </param>
    public static Result For(
        ConcreteSection section,
        SolvedFailure? solved,
        bool weakAxis,
        SymbolDef? momentSymbol,
        double numericalKnm,
        PerMetreUnits units,
        FinalPrestressLosses prestressLosses,
        IReadOnlySet<Guid> barsInTheLinksBend,
        ILogger? log = null)
    {
        if (solved is { } failure)
        {
            var steps = FailureStateWalk.For(section, failure.State, failure.Theta, momentSymbol ?? SymbolDef.Natural("M_Rd"), numericalKnm, units, prestressLosses, barsInTheLinksBend, log);
            // When the walk produces a block it is shown, and no reason sentence goes with it.
            if (steps is not null)
                return new Result(steps, null);

            // An inclined neutral axis is named where the section also bends about the other axis.
            var coupling = IsCoupled(failure.State, weakAxis)
                ? MomentCapacityMethodCopy.InclinedNeutralAxis
                : MomentCapacityMethodCopy.NumericallyIntegrated;

            // Reaching here means the walk returned null, so the reason sentence replaces the
            // block.
            return new Result(null, coupling);
        }

        // With no solved state there is nothing to test for coupling, so the inclined-axis
        // sentence is never given here.
        return new Result(null, MomentCapacityMethodCopy.NumericallyIntegrated);
    }

    /// <summary>
    /// True where the moment about the other axis at failure is more than a small share of the moment
    /// about the bending axis.
    /// </summary>
    private static bool IsCoupled(UltimateBendingResults state, bool weakAxis)
    {
        // Only magnitudes count, so the sign of either moment does not matter. If both moments are
        // zero, 0 > 0 is false and the section is not coupled.
        var M_xOf = Math.Abs(state.M_x.KilonewtonMeters);
        var M_yOf = Math.Abs(state.M_y.KilonewtonMeters);
        // Weak-axis bending is about y, so the off-axis moment is M_x. For example, M_y = 200 kNm
        // and M_x = 0.3 kNm gives 0.3 > 0.2, so the section is coupled.
        var coupling = weakAxis ? M_xOf : M_yOf;
        var sigma = weakAxis ? M_yOf : M_xOf;
        return coupling > OffAxisMomentRelOfACoupledSection * sigma;
    }

    /// <summary>
    /// The state a moment search converged on, and the angle it ended on.
    /// </summary>
    public readonly record struct SolvedFailure(UltimateBendingResults State, Angle Theta);

    /// <summary>
    /// The walked state, or why the walk has nothing to show (Block null).
    /// The reason is the sentence printed when there is no block, and the block is what is printed when there is.
    /// </summary>
    public readonly record struct Result(PopupVerification? Block, string? Reason);
}

/*
 * Holds, once each, the sentences that explain why a row gets no estimate from the search:
 * cracking-based minimum steel, restraint cracking, the fire tables and the product-standard row.
 */
using System.Collections.Immutable;

using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>The claims of the estimate-coverage clause, each written once.</summary>
public static class EstimateCoverageCopy {
    /// <summary>
    /// Gives the same reason as SkinReinforcementIsNotScored, so keep the two in step if the
    /// search's scope changes.
    /// </summary>
    public const string MinimumCrackControlSteelIsNotScored =
        "Minimum crack-control steel needs the tension zone just before cracking, which the search does not work out.";

    public const string RestraintCrackingIsNotScored =
        "Restraint cracking follows the pour and what restrains it, not the section, so the search does not score it.";

    public const string SkinReinforcementIsNotScored =
        "Side reinforcement needs the tension zone just before cracking, which the search does not work out.";

    public const string FireResistanceIsNotScored
        = "The fire tables' width and axis distance are not part of the search's score.";

    /// <summary>
    /// Unlike the other entries, this says the row has nothing to estimate, not that the search
    /// leaves it out.
    /// </summary>
    public const string ProductStandardCarriesNoUtilization
        = "This row states which product standard was identified; it carries no utilisation to estimate.";
}

/*
 * Holds the fixed English sentences and labels for writing out the failure-state bending check,
 * along with small helpers that splice fragments into them. Inside the strings, dollar signs mark
 * inline math, so LaTeX arguments are passed without delimiters of their own and come out wrapped
 * as $…$. Plain text arguments, such as already formatted loss values, are inserted as given. Only
 * Layered formats a number, and it does so with the invariant culture.
 */
using System.Globalization;

namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

public static class FailureStateWalkCopy
{
    public const string Heading = "Verification: failure state (EC2 §6.1)";

    /// <summary>
    /// $C$ and $s$ in these sentences are math symbols, so the surrounding text must be rendered
    /// with inline math for them to display.
    /// </summary>
    public const string NeutralAxisDepth =
        "Found numerically: the depth at which the concrete force equals the steel forces.";

    public const string ConcreteCrushes = "Reached at the compression face: the concrete crushes.";
    public const string ConcreteNotReached = "Not reached: the bars reach their strain limit first.";
    public const string StrandLimitNotReached = "Not reached by any strand.";
    public const string StrandLimitPassed = "Passed by a strand: its design curve is flat past this strain.";
    public const string AnchorageCap = "The stress the strand's anchorage develops at this section (EC2 8.10.2.3).";
    public const string Unbonded = "Unbonded: not strain-compatible (EC2 5.10.8(2)).";
    public const string DisplacedConcrete = "Adds back the concrete the steel displaces, which $C$ counts.";
    public const string ConcreteIntegrated = "Integrated over the compression zone.";
    public const string ResultantDepth = "$s$ is the depth below the compression face.";
    public const string BalanceOfSum = "Equals $C$: the forces balance at this $x$.";
    public const string BalanceOfOneLayer = "Equals the steel force: the forces balance at this $x$.";

    public const string CornerBarsInTheBend =
        "Corner bars, seated in the link's bend: further from the nearest face than the row's middle bars.";

    public const string CornerBarsInTheBendSeat =
        "Tangent to the inner arc of the link's mandrel (EC2 8.3(2)).";

    /// <summary>
    /// These short quantity labels can be passed to Layered, which appends a layer number when one
    /// applies.
    /// </summary>
    public const string BarStrain = "Bar strain";
    public const string BarStrainInCompression = "Bar strain in compression";
    public const string BarStress = "Bar stress";
    public const string BarForce = "Bar force";
    public const string DesignYieldStrain = "Design yield strain";
    public const string StrandPlaneStrain = "Strand strain from the plane";
    public const string StrandPrestrain = "Strand prestrain";
    public const string StrandStrain = "Strand strain";
    public const string PrestressForce = "Prestress force";
    public const string ConcreteStrainAtTheStrand = "Concrete strain at the strand";
    public const string ConcreteStressAtTheStrand = "Concrete stress at the strand";
    public const string PrestressEccentricity = "Measured down from the centroid of the net section.";

    public const string LossesComputed =
        "After the computed losses: elastic shortening, creep, shrinkage and relaxation (EC2 5.10).";

    /// <summary>
    /// Only the two LaTeX arguments are wrapped in dollar signs, while elasticLoss and
    /// timeDependentLoss appear exactly as the caller formatted them, units included.
    /// </summary>
    public static string LossesEntered(string elasticLossLatex, string elasticLoss, string timeDependentLossLatex,
        string timeDependentLoss) =>
        $"After the losses entered: ${elasticLossLatex}$ = {elasticLoss} and ${timeDependentLossLatex}$ = {timeDependentLoss}.";

    public const string StrandStress = "Strand stress";
    public const string StrandForce = "Strand force";
    public const string StrandYieldStrain = "Strain at the strand design strength";
    public const string StrandStressAtLimit = "Strand stress at the strain limit";
    public const string ConcreteStrain = "Concrete strain at the compression face";
    public const string TabulatedEndStress = "From the National Annex table, by ductility class.";
    public const string ConcreteForce = "Concrete force";
    public const string ConcreteForceDepth = "Depth of the concrete force";
    public const string SteelForceSum = "Sum of the steel forces";
    public const string MomentResistance = "Moment resistance";

    /// <summary>
    /// When layer is null, quantity comes back unchanged; layer 2 turns "Bar force" into "Bar
    /// force, layer 2". The invariant culture keeps the digits independent of the thread's culture.
    /// </summary>
    public static string Layered(string quantity, int? layer) =>
        layer is { } n ? string.Create(CultureInfo.InvariantCulture, $"{quantity}, layer {n}") : quantity;

    public static string Elastic(string limitLatex) => $"Elastic: below ${limitLatex}$.";
    public static string Yielded(string limitLatex) => $"Yielded: past ${limitLatex}$.";

    /// <summary>
    /// capLatex names the cap the strand stress is held to, inserted as inline math.
    /// </summary>
    public static string Capped(string capLatex) =>
        $"Capped: the strand law gives more than ${capLatex}$ at this strain.";

    public static string StrainLimitReached(string depthLatex) =>
        $"Reached by the bars at ${depthLatex}$, before the concrete crushes.";

    /// <summary>
    /// This sentence takes two strains: the parabola-rectangle face strain actually reached, and
    /// the strain the rectangular block assumes.
    /// </summary>
    public static string ParabolaShortOfTheBlock(string faceStrainLatex, string blockStrainLatex) =>
        $"Parabola-rectangle up to ${faceStrainLatex}$; the block assumes ${blockStrainLatex}$.";

    /// <summary>
    /// Unlike ParabolaShortOfTheBlock, this takes only the block strain, for the case where the
    /// parabola-rectangle runs to that same strain because no block depth gives balance.
    /// </summary>
    public static string ParabolaWhereNoBlockBalances(string blockStrainLatex) =>
        $"Parabola-rectangle up to ${blockStrainLatex}$: the block balances at no depth.";

    /// <summary>
    /// Both arguments become inline math, one for the strain limit and one for the stress held
    /// beyond it.
    /// </summary>
    public static string PastStrandLimit(string limitLatex, string stressLatex) =>
        $"Past ${limitLatex}$: the stress is held at ${stressLatex}$ (EC2 3.3.6(7)).";

    /// <summary>
    /// When one argument is null, the other is returned unchanged (null if both are); otherwise the
    /// two are joined by a single space.
    /// </summary>
    public static string Joined(string? first, string? second) =>
        first is null ? second : second is null ? first : $"{first} {second}";
}

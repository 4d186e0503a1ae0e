using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using System.Collections.Immutable;
using System.Linq;
using UnitsNet;
using UnitsNet.Units;
using Var = ZalroNo.Section.DomainObjects.Expressions.Expr;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>
/// Which bars of the longitudinal tension reinforcement count in the shear resistance
/// of a member without shear reinforcement, at a given distance along the length.
///
/// EC2 6.2.2(5) defines $A_{sl}$ as the area of longitudinal reinforcement that
/// extends to at least $(d + l_{bd})$ beyond the section under consideration.
/// A bar that falls short either does not count, or counts with a share that grows
/// with the anchorage it has beyond $d$.
///
/// Both readings are offered here: they agree on a bar that is fully anchored, and
/// diverge beneath one that is not.
/// </summary>
public abstract record ShearTensionAnchorage
{
    /// <summary>
    /// The private constructor means only the records nested here can derive, so the set of
    /// readings is closed.
    /// </summary>
    private ShearTensionAnchorage() { }

    /// <summary>The clause these shares of the bars are taken under.</summary>
    public abstract string Clause { get; }

    /// <summary>
    /// Total longitudinal tension reinforcement counted towards $\rho_l$,
    /// with each bar weighted by its share.
    ///
    /// Bars with no entry in <paramref name="partlyAnchored"/> are counted in full;
    /// the rest count with their share of <see cref="PartlyAnchoredTension.Area"/>.
    /// </summary>
    public Var LongitudinalArea(
        Area A_sl,
        ImmutableArray<PartlyAnchoredTension> partlyAnchored,
        Var d)
    {
        // A default or empty array means no bar is partly anchored, so all of A_sl counts in full.
        // The result is then a plain variable with no clause attached.
        if (partlyAnchored.IsDefaultOrEmpty)
            return Var.Var("A_sl", A_sl, AreaUnit.SquareMillimeter) with { Label = "tension reinforcement area" };

        // The bars counted in full are what is left of A_sl once the partly anchored
        // bars are taken out.
        var fullyAnchored = A_sl - partlyAnchored.Aggregate(Area.Zero, (sum, bar) => sum + bar.Area);

        // Each partly anchored bar's area is weighted by its share from the chosen reading, so the
        // total depends on which subclass is used.
        var counted = partlyAnchored
            .Select(bar => Share(bar.Anchorage, d) * Var.Var(SymbolDef.Natural("A_s").Indexed(bar.Anchorage.Bar), bar.Area, AreaUnit.SquareMillimeter) with
            {
                Label = "partly anchored bar area"
            })
            .ToList();

        var A_slEff = fullyAnchored.SquareMillimeters > 1e-9
            ? counted.Aggregate(
                (Expr)(Var.Var("A_s,anch", fullyAnchored, AreaUnit.SquareMillimeter) with
                {
                    Label = "fully anchored bar area",
                    Explanation = "Tension bars anchored beyond the section."
                }),
                (sum, share) => sum + share)
            // Nothing anchored beyond the section: the shares carry the whole of A_sl.
            : counted.Aggregate((sum, share) => sum + share);

        // The step is tagged with the clause of the reading that produced the shares.
        return Var.Step("A_sl", A_slEff,
            "Longitudinal tension reinforcement counted in shear",
            UnitConversion.SquareMillimeters)
            with { EurocodeRef = Clause };
    }

    /// <summary>
    /// This is the weight, from 0 to 1, for one bar at the section.
    /// </summary>
    internal abstract StepExpr Share(BarAnchorageAtSection bar, Var d);

    /// <summary>
    /// Step function that is $1$ while the bar reaches $d + l_{bd}$ beyond the
    /// section, and $0$ beneath it; a bar that falls short is not counted in
    /// $A_{sl}$ at all.
    /// </summary>
    public sealed record CountedBeyondAnchorage : ShearTensionAnchorage
    {
        public override string Clause => "EC2 Figure 6.3";

        internal override StepExpr Share(BarAnchorageAtSection bar, Var d)
        {
            // d is evaluated and added to a length in millimetres, so it must come out in
            // millimetres. The test uses >=, so a bar ending exactly at l_bd + d still counts.
            // Example: l_bd = 400 and d = 450 need 850.
            var counted = bar.DistanceToEnd.Millimeters
                >= bar.TensionAnchorageLength.Value.Millimeters + d.Evaluate();

            // The share is fixed as 0 or 1 when the step is built and does not stay symbolic in d.
            return Var.Step(
                SymbolDef.Natural("β").Indexed(bar.Bar),
                new Const(counted ? 1 : 0),
                "Share of the bar counted in shear",
                UnitConversion.Dimensionless) with
                {
                    EurocodeRef = Clause,
                    Annotation = counted
                        ? "The bar extends $l_{bd} + d$ beyond the section and counts in $A_{sl}$."
                        : "The bar ends within $l_{bd} + d$ of the section and does not count in $A_{sl}$."
                };
        }
    }

    /// <summary>
    /// The full anchorage is $l_{bd}$ measured from where the bar's strength is first
    /// needed, and the share grows in proportion to the portion of anchorage the section
    /// has passed.
    /// </summary>
    public sealed record ProportionalBeyondDepth : ShearTensionAnchorage
    {
        // The anchorage available beyond $d$ is divided by the development length
        // to get the share the bar contributes:
        //
        // $$\beta_i = \operatorname{clamp}\!\left(\frac{l_i - d}{l_{bd}},\,0,\,1\right)$$
        public override string Clause => "EC2 8.2.2(2), Figure 8.7";

        internal override StepExpr Share(BarAnchorageAtSection bar, Var d)
        {
            var anchorage = bar.Lap.DevelopmentLength(bar.TensionAnchorageLength).Expr;

            // Example: l_i = 650, d = 450 and a development length of 400 give (650 − 450)/400 =
            // 0.5. Any l_i ≤ d gives 0.
            return Var.Step(
                SymbolDef.Natural("β").Indexed(bar.Bar),
                Var.Clamp((bar.AnchoredLength - d) / anchorage, new Const(0), new Const(1)),
                "Share of the bar counted in shear",
                UnitConversion.Dimensionless) with
                { EurocodeRef = Clause };
        }
    }
}

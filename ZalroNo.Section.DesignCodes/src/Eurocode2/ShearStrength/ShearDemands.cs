using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using UnitsNet;
using static System.Math;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>The design shear force for the solve: the same <c>Vy</c> &amp; <c>Vx</c> either carried alone or combined.</summary>
public abstract record ShearDemands
{
    /// <summary>
    /// The private constructor means only the nested records can derive, so the four-case Match
    /// always covers every case.
    /// </summary>
    private ShearDemands()
    {
    }

    /// <summary>True when a shear force is carried along an axis, <c>V ≠ 0</c>.
    /// The zero test runs on the rounded display value.</summary>
    public static bool Carries(Force v) => !ForcesPagePrecision.ShowsAsZero(v.Kilonewtons);

    /// <summary>The absolute demand of the direction that carries shear, the smaller when both carry, or null when neither carries.</summary>
    public static Force? SmallerCarried(Force vy, Force vx) =>
        new[] { vy, vx }.Where(Carries).Select(v => (Force?)Force.FromKilonewtons(Abs(v.Kilonewtons))).MinBy(v => v!.Value.Kilonewtons);

    /// <summary>
    /// The absolute demands under a national annex's biaxial rule: each direction alone, or, when both carry and the resultant rule applies
    /// past the ratio limit, the root of the squares in both directions.
    /// </summary>
    internal static (Force vy, Force vx) ValuesOf(Force vy, Force vx, BiaxialShearDemand rule)
    {
        var absVy = Force.FromKilonewtons(Abs(vy.Kilonewtons));
        var absVx = Force.FromKilonewtons(Abs(vx.Kilonewtons));
        // If either direction shows as zero, the ratio is never formed. This keeps Max above zero,
        // so the division cannot give NaN or infinity. A small force that rounds to zero on
        // display counts as not carried.
        if (!Carries(vy) || !Carries(vx)) return (absVy, absVx);
        var vyKn = absVy.Kilonewtons;
        var vxKn = absVx.Kilonewtons;
        // The ratio of the smaller to the larger always lies in (0, 1]. For example, Vy = 30 kN
        // and Vx = 40 kN gives 0.75.
        var ratio = Min(vyKn, vxKn) / Max(vyKn, vxKn);
        return rule.Match(
            eachDirectionAlone: _ => (absVy, absVx),
            resultantInBothDirections: r =>
            {
                // The limit is inclusive: a ratio equal to it still takes each direction alone.
                if (ratio <= r.EachDirectionAloneAtOrBelow) return (absVy, absVx);
                // For 30 kN and 40 kN this gives a resultant of 50 kN. The same resultant becomes
                // the demand in both directions.
                var resultant = Force.FromKilonewtons(Sqrt(vxKn * vxKn + vyKn * vyKn));
                return (resultant, resultant);
            });
    }

    /// <summary>
    /// The shear demands with each direction as its own step: when both directions carry, the annex's biaxial rule decides—each direction alone,
    /// or, past the ratio limit, their root of the squares in its own step.
    /// </summary>
    public static ShearDemands Of(Force vy, Force vx, BiaxialShearDemand rule, PerMetreUnits units, SectionAxisLetters letters)
    {
        var steppedVy = Along(ShearAxis.Vy, vy, units, letters);
        var steppedVx = Along(ShearAxis.Vx, vx, units, letters);
        // This uses the same zero test as ValuesOf, so both methods pick the same case for the
        // same inputs.
        if (!Carries(vy) || !Carries(vx)) return new AtMostOneDirection(steppedVy, steppedVx);
        var each = new EachDirection(steppedVy, steppedVx);
        // The stepped values are already absolute, so the ratio here matches the one in ValuesOf.
        var dy = steppedVy.Value.Kilonewtons;
        var dx = steppedVx.Value.Kilonewtons;
        // As in ValuesOf, for 30 kN and 40 kN this gives 0.75, and equality with the limit keeps
        // each direction alone.
        var ratio = Min(dy, dx) / Max(dy, dx);
        return rule.Match<ShearDemands>(
            eachDirectionAlone: _ => each,
            resultantInBothDirections: r => ratio <= r.EachDirectionAloneAtOrBelow
                ? new EachDirectionWithinRatio(each.Vy, each.Vx, ratio, r.EachDirectionAloneAtOrBelow)
                : new Resultant(ResultantStep(each, ratio, r.EachDirectionAloneAtOrBelow, units), ratio, r.EachDirectionAloneAtOrBelow));
    }

    /// <summary>A direction's design shear force as a named step: the axis-letter subscripted symbol beside the absolute value,
    /// the shear sign not printed.</summary>
    public static CalcValue<Force> Along(ShearAxis axis, Force v, PerMetreUnits units, SectionAxisLetters letters)
    {
        // One symbol serves as both the step name and its variable, so the report shows a single
        // subscripted V_Ed.
        var symbol = Symbol(axis, letters);
        return Expr.Named(
                symbol,
                Expr.Var(symbol, Abs(v.Kilonewtons), units.ForceLabel) with { Label = "design shear force" },
                units.ForceKn)
            .AsCalcValue<Force>();
    }

    /// <summary>The demand symbol, the section-axis letter in its subscript.</summary>
    static SymbolDef Symbol(ShearAxis axis, SectionAxisLetters letters) => axis switch
    {
        ShearAxis.Vy => SymbolDef.Natural("V_Ed").WithSubscriptSuffix(letters.Vertical),
        ShearAxis.Vx => SymbolDef.Natural("V_Ed").WithSubscriptSuffix(letters.Horizontal)
    };

    /// <summary>The resultant design shear force step, the root of the squares of both demands.</summary>
    static CalcValue<Force> ResultantStep(EachDirection each, double ratio, double limit, PerMetreUnits units) =>
        (Expr.Step("V_Ed", Expr.Sqrt(each.Vx.Expr.Squared() + each.Vy.Expr.Squared()), "Resultant design shear force", units.ForceKn) with
            {
                EurocodeRef = "NA.6.2.2(1)",
                Annotation = BiaxialShearCopy.ResultantInBothDirections(ratio, limit)
            })
            .AsCalcValue<Force>();

    /// <summary>At most one direction carries shear, absolute values.</summary>
    public sealed record AtMostOneDirection(CalcValue<Force> Vy, CalcValue<Force> Vx) : ShearDemands
    {
        public override CalcValue<Force> For(ShearAxis axis) => axis == ShearAxis.Vy ? Vy : Vx;

        /// <summary>
        /// Each case calls only its own delegate; the other three delegates are ignored.
        /// </summary>
        public override T Match<T>(
            Func<AtMostOneDirection, T> atMostOneDirection,
            Func<EachDirection, T> eachDirection,
            Func<EachDirectionWithinRatio, T> eachDirectionWithinRatio,
            Func<Resultant, T> resultant) => atMostOneDirection(this);
    }

    /// <summary>Both carry, each direction taken alone, absolute values.</summary>
    public sealed record EachDirection(CalcValue<Force> Vy, CalcValue<Force> Vx) : ShearDemands
    {
        public override CalcValue<Force> For(ShearAxis axis) => axis == ShearAxis.Vy ? Vy : Vx;

        public override T Match<T>(
            Func<AtMostOneDirection, T> atMostOneDirection,
            Func<EachDirection, T> eachDirection,
            Func<EachDirectionWithinRatio, T> eachDirectionWithinRatio,
            Func<Resultant, T> resultant) => eachDirection(this);
    }

    /// <summary>Both carry, the ratio of the smaller to the larger at or below the limit, so each direction is taken alone.</summary>
    public sealed record EachDirectionWithinRatio(CalcValue<Force> Vy, CalcValue<Force> Vx, double Ratio, double Limit) : ShearDemands
    {
        public override CalcValue<Force> For(ShearAxis axis) => axis == ShearAxis.Vy ? Vy : Vx;

        public override T Match<T>(
            Func<AtMostOneDirection, T> atMostOneDirection,
            Func<EachDirection, T> eachDirection,
            Func<EachDirectionWithinRatio, T> eachDirectionWithinRatio,
            Func<Resultant, T> resultant) => eachDirectionWithinRatio(this);
    }

    /// <summary>Both carry, the ratio above the limit, the root of the squares as the demand of both directions—the calc carries the step and the reasoning.</summary>
    public sealed record Resultant(CalcValue<Force> V_Ed, double Ratio, double Limit) : ShearDemands
    {
        /// <summary>
        /// Both axes return the one resultant step, so callers get the same demand whichever axis
        /// they ask for.
        /// </summary>
        public override CalcValue<Force> For(ShearAxis axis) => V_Ed;

        public override T Match<T>(
            Func<AtMostOneDirection, T> atMostOneDirection,
            Func<EachDirection, T> eachDirection,
            Func<EachDirectionWithinRatio, T> eachDirectionWithinRatio,
            Func<Resultant, T> resultant) => resultant(this);
    }

    /// <summary>The force carried along the given axis.</summary>
    public abstract CalcValue<Force> For(ShearAxis axis);

    /// <summary>The caller's branch for exhaustively matching over the different demand cases.</summary>
    public abstract T Match<T>(
        Func<AtMostOneDirection, T> atMostOneDirection,
        Func<EachDirection, T> eachDirection,
        Func<EachDirectionWithinRatio, T> eachDirectionWithinRatio,
        Func<Resultant, T> resultant);
}

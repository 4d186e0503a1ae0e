using System;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// The effective height <c>h_c,eff</c> of concrete carrying the tensile zone, EN 1992-1-1 7.3.2(3).
/// </summary>
/// <remarks>
/// The value is a closed set of five depths rather than a number on a rule:
/// <list type="bullet">
///   <item><description><see cref="Bending"/> and <see cref="FlooredBending"/>, which differ in that the
///         floored form never lets the band fall below <c>h − d + 1,5φ</c>;</description></item>
///   <item><description><see cref="ThroughTension"/> and <see cref="FlooredThroughTension"/>, the same
///         pair for the pure-tension face, where the band is measured from that face; and</description></item>
///   <item><description><see cref="HalfDepth"/>, for a face with no steel in its half at all.</description></item>
/// </list>
/// </remarks>
public abstract record EffectiveTensionDepth
{
    /// <summary>
    /// Only the unfloored readings cite this. The floored ones cite the section passed in as their
    /// citation instead.
    /// </summary>
    private const string Reference = "EC2 7.3.2(3)";
    private const string Description = "Effective tension zone depth";

    /// <summary>
    /// The depth <c>h_c,eff</c>.
    /// </summary>
    public abstract Length Value { get; }

    /// <summary>
    /// The depth as a calculation step.
    /// </summary>
    public abstract StepExpr Step(ChainLeaves chain, BandSymbols symbols);

    /// <summary>
    /// The same depth, its <c>d</c> measured to <paramref name="steel"/>.
    /// </summary>
    public abstract EffectiveTensionDepth MeasuredTo(EffectiveDepthSteel steel);

    /// <summary>
    /// The private constructor means only the nested records can derive, which keeps the set of
    /// five depths closed.
    /// </summary>
    private EffectiveTensionDepth()
    {
    }

    /// <summary>
    /// The depth as a step, cited to EC2 7.3.2(3).
    /// </summary>
    private static StepExpr HcEffStep(BandSymbols symbols, Expr formula) =>
        Expr.Step(symbols.HcEff, formula, Description, UnitConversion.Millimeters, 1) with { EurocodeRef = Reference };

    /// <summary>
    /// The same depth with the Norwegian floor of <c>h − d + 1,5φ</c> (ISY Design 10.4 p. 53; G-PROG 7.00
    /// p. 92) bolted on, <paramref name="reference"/> being that code's own section.
    /// </summary>
    private static StepExpr FlooredHcEffStep(BandSymbols symbols, Expr formula, string reference) =>
        Expr.Step(symbols.HcEff, formula, Description, UnitConversion.Millimeters, 1) with
        {
            EurocodeRef = reference,
            Annotation = "Norwegian NA: h_c,eff ≥ h − d + 1,5φ (ISY Design 10.4 p. 53; G-PROG 7.00 p. 92).",
        };

    /// <summary>
    /// <c>d</c> with its caveat stating what it is measured to (EC2 7.3.2(3)).
    /// </summary>
    private static StepExpr DStep(BandSymbols symbols, Length d, string annotation) =>
        Expr.Step(symbols.D, new Const(d.Millimeters), "Effective depth", UnitConversion.Millimeters, 1) with
        {
            Annotation = annotation,
        };

    /// <summary>
    /// <c>φ</c> as the floored reading uses it: the chain's <c>φ</c> leaf where it carries the same value,
    /// otherwise a locally owned symbol for the equivalent bar of <c>d</c>.
    /// </summary>
    private static Expr PhiLeaf(Expr? chainPhi, Length phi, BandSymbols symbols) =>
        chainPhi is not null && Math.Abs(chainPhi.Evaluate() - phi.Millimeters) < 1e-9
            ? chainPhi
            : new Var(symbols.PhiT, phi.Millimeters, "mm")
            {
                Label = "equivalent bar diameter",
                Explanation = "Equivalent diameter (Eq. 7.12) of the steel d is measured to.",
            };

    /// <summary>
    /// The three leaves of the bending readings: <c>h</c>, <c>d</c> with its caveat, and the neutral-axis
    /// depth <c>x</c> bending supplies.
    /// </summary>
    /// <remarks>
    /// Where the band is a single one and the chain's <see cref="ChainLeaves.X"/> carries the same value as
    /// <paramref name="x"/>, that leaf is referenced; otherwise <paramref name="x"/> is restated.
    /// </remarks>
    private static (Expr H, Expr D, Expr X) BendingLeaves(Length h, Length d, Length x, EffectiveDepthSteel steel,
        Var? chainX, BandSymbols symbols) =>
        (symbols.H(h),
            DStep(symbols, d, EffectiveTensionAreaCopy.DInBending(steel.Phrase)),
            symbols is BandSymbols.OneBand && chainX is not null
                && Math.Abs(chainX.Evaluate() - x.Millimeters) < 1e-9
                ? chainX
                : symbols.X(x));

    /// <summary>
    /// The two leaves of the pure-tension readings: <c>h</c> and <c>h − edge distance</c>.
    /// </summary>
    private static (Expr H, Expr D) ThroughTensionLeaves(Length edgeDistance, Length h, EffectiveDepthSteel steel,
        BandSymbols symbols) =>
        (symbols.H(h), DStep(symbols, h - edgeDistance, EffectiveTensionAreaCopy.DInThroughTension(steel.Phrase)));

    /// <summary>
    /// <c>min[2,5·(h−d); (h−x)/3; h/2]</c>, EN 1992-1-1 7.3.2(3).
    /// </summary>
    public sealed record Bending(Length H, Length D, Length X, EffectiveDepthSteel Steel) : EffectiveTensionDepth
    {
        /// <inheritdoc />
        public override Length Value => EffectiveTensionDepthRule.EnBending(H, D, X);

        /// <inheritdoc />
        public override StepExpr Step(ChainLeaves chain, BandSymbols symbols)
        {
            (Expr h, Expr d, Expr x) = BendingLeaves(H, D, X, Steel, chain.X, symbols);
            // This must stay the same formula as EffectiveTensionDepthRule.EnBending, so the
            // printed step agrees with Value. For example, h = 500, d = 450 and x = 150 give
            // min(125; 116,7; 250) = 116,7 mm.
            Expr value = Expr.Min(Expr.Min(2.5 * (h - d), (h - x) / 3), h / 2);
            return HcEffStep(symbols, value);
        }

        /// <inheritdoc />
        public override EffectiveTensionDepth MeasuredTo(EffectiveDepthSteel steel) => this with { Steel = steel };
    }

    /// <summary>
    /// <c>max[min[2,5·(h−d); (h−x)/3; h/2]; h − d + 1,5·φ]</c>. <paramref name="Citation"/> is the section of
    /// the code carrying the floor.
    /// </summary>
    public sealed record FlooredBending(Length H, Length D, Length X, Length PhiEq, EffectiveDepthSteel Steel,
        string Citation) : EffectiveTensionDepth
    {
        /// <inheritdoc />
        public override Length Value =>
            EffectiveTensionDepthRule.Max(EffectiveTensionDepthRule.EnBending(H, D, X),
                H - D + 1.5 * PhiEq);

        /// <inheritdoc />
        public override StepExpr Step(ChainLeaves chain, BandSymbols symbols)
        {
            (Expr h, Expr d, Expr x) = BendingLeaves(H, D, X, Steel, chain.X, symbols);
            // The floor sits outside the minimum, so it can lift the band above h/2 or (h−x)/3.
            // For example, h = 300, d = 250, x = 100 and φ = 20 give min(125; 66,7; 150) = 66,7.
            // The floor 50 + 30 = 80 then wins, so the result is 80 mm.
            Expr value = Expr.Max(
                Expr.Min(Expr.Min(2.5 * (h - d), (h - x) / 3), h / 2),
                h - d + 1.5 * PhiLeaf(chain.Phi, PhiEq, symbols));
            // This records the national code's section in place of EC2 7.3.2(3) and adds the floor
            // annotation.
            return FlooredHcEffStep(symbols, value, Citation);
        }

        /// <inheritdoc />
        public override EffectiveTensionDepth MeasuredTo(EffectiveDepthSteel steel) => this with { Steel = steel };
    }

    /// <summary>
    /// <c>min[2,5·e; h/2]</c>, the band being measured from the faces' extreme layer of steel.
    /// </summary>
    public sealed record ThroughTension(Length EdgeDistance, Length H, EffectiveDepthSteel Steel) : EffectiveTensionDepth
    {
        /// <inheritdoc />
        public override Length Value => EffectiveTensionDepthRule.Min(2.5 * EdgeDistance, H / 2);

        /// <inheritdoc />
        public override StepExpr Step(ChainLeaves chain, BandSymbols symbols)
        {
            (Expr h, Expr d) = ThroughTensionLeaves(EdgeDistance, H, Steel, symbols);
            // Here d is built as h − e, so h − d equals EdgeDistance and the step matches Value.
            // Going through d shows the edge distance as an effective depth with its caveat. For
            // example, h = 300 and e = 50 give d = 250 and min(125; 150) = 125 mm.
            return HcEffStep(symbols, Expr.Min(2.5 * (h - d), h / 2));
        }

        /// <inheritdoc />
        public override EffectiveTensionDepth MeasuredTo(EffectiveDepthSteel steel) => this with { Steel = steel };
    }

    /// <summary>
    /// <c>min[max[2,5·e; e + 1,5·φ] ; h/2]</c>, the Norwegian floor over the faces' extreme layer.
    /// <paramref name="Citation"/> is the section of the code carrying the floor.
    /// </summary>
    public sealed record FlooredThroughTension(Length EdgeDistance, Length H, Length PhiEq, EffectiveDepthSteel Steel,
        string Citation) : EffectiveTensionDepth
    {
        /// <inheritdoc />
        public override Length Value =>
            EffectiveTensionDepthRule.Min(
                EffectiveTensionDepthRule.Max(2.5 * EdgeDistance, EdgeDistance + 1.5 * PhiEq),
                H / 2);

        /// <inheritdoc />
        public override StepExpr Step(ChainLeaves chain, BandSymbols symbols)
        {
            (Expr h, Expr d) = ThroughTensionLeaves(EdgeDistance, H, Steel, symbols);
            // Unlike FlooredBending, the h/2 cap is applied after the floor, so the floor can
            // never push the band past mid-depth. For example, e = 30 and φ = 25 give max(75;
            // 67,5) = 75 and min(75; 150) = 75 mm. With h = 120, the cap brings the same case down
            // to 60 mm.
            Expr value = Expr.Min(
                Expr.Max(2.5 * (h - d), h - d + 1.5 * PhiLeaf(chain.Phi, PhiEq, symbols)),
                h / 2);
            // h − d here stands for the edge distance, matching EdgeDistance + 1,5·PhiEq in Value.
            return FlooredHcEffStep(symbols, value, Citation);
        }

        /// <inheritdoc />
        public override EffectiveTensionDepth MeasuredTo(EffectiveDepthSteel steel) => this with { Steel = steel };
    }

    /// <summary>
    /// <c>h/2</c>, for a face with no reinforcement in its half of the section at all.
    /// </summary>
    public sealed record HalfDepth(Length H) : EffectiveTensionDepth
    {
        /// <inheritdoc />
        public override Length Value => H / 2;

        /// <inheritdoc />
        public override StepExpr Step(ChainLeaves chain, BandSymbols symbols) =>
            HcEffStep(symbols, symbols.H(H) / 2) with
            {
                Annotation = "No steel lies in this face's half, so the band runs to mid-depth.",
            };

        /// <inheritdoc />
        public override EffectiveTensionDepth MeasuredTo(EffectiveDepthSteel steel) => this;
    }
}

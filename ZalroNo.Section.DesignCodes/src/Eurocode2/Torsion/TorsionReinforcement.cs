using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

/// <summary>
///     The EC2 provision for designing the <b>closed links</b> and the longitudinal reinforcement for torsion.
/// </summary>
public abstract record
    TorsionReinforcement
{
    private const string LinksDescription = "Torsion resistance of the closed links";

    /// <summary>
    /// Only the nested provision records can derive from this, so the set of provisions is closed.
    /// </summary>
    private TorsionReinforcement()
    {
    }

    private string LongitudinalRef => ClauseCitation.Reference(LongitudinalFormula);

    /// <summary>The clause the closed links' torsional strength is taken from.</summary>
    protected abstract string LinksRef { get; }

    /// <summary>The resistance of the closed links, T_{Rd,sw}, under the provision's own formula.</summary>
    /// <param name="leg">The outer closed link, or null where there is none; the resistance is then zero.</param>
    public StepExpr LinkResistance(SymbolDef symbol, Expr A_k, Expr t_ef, Expr cotθ, OuterLinkLeg? leg, double gamma_s)
    {
        // With no outer closed link the step shows zero, so the value is already in kN·m and needs
        // no conversion.
        if (leg == null)
            return Expr.Step(symbol, 0.0,
                LinksDescription,
                UnitConversion.KilonewtonMeters).In(LinksRef);

        // The design yield strength of the links comes from their characteristic strength and
        // gamma_s.
        var f_ywd = MaterialExprs.Fywd(leg.F_ywk, gamma_s).Expr;

        // The torque is built in N·mm and shown in kN·m.
        return Expr.Step(symbol, LinkTorque(A_k, t_ef, cotθ, leg, f_ywd),
            LinksDescription,
            UnitConversion.NewtonMm_to_kNm, 1, 0).In(LinksRef);
    }

    /// <summary>The clause the longitudinal-force formula is taken from (e.g. "Eq. 6.28" or "Formula (8.83)").</summary>
    public abstract string LongitudinalFormula { get; }

    /// <summary>The provision's tensile force that must still be resisted by the section's longitudinal reinforcement — Formula (6.28), or (8.83) where the 2023 method is in use.</summary>
    public StepExpr LongitudinalForce(Expr T_Ed, Expr cotθ, TorsionSubSectionGeometry sub, int? index)
    {
        // Each subsection gets its own symbol, e.g. index 2 gives "sl,2"; a null index means a
        // single section.
        var symbol = index == null ? "sl" : $"sl,{index}";
        var (body, conversion) = LongitudinalBody(T_Ed, cotθ, sub, index);

        // Doubled braces in the interpolated string produce the literal LaTeX braces.
        return Expr.Step(new SymbolDef($@"\Sigma A_{{\mathrm{{{symbol}}}}} f_{{\mathrm{{yd}}}}", null, true), body,
            "Longitudinal force for torsion",
            conversion).In(LongitudinalRef);
    }

    /// <summary>
    ///     The closed link's torsional strength T_{Rd,sw}, under the provision's own formula. Every provision reads the
    ///     outer closed link, which is why the caller hands it the same <see cref="OuterLinkLeg" /> for every one of them.
    /// </summary>
    protected abstract Expr LinkTorque(Expr A_k, Expr t_ef, Expr cotθ, OuterLinkLeg leg, Expr f_ywd);

    /// <summary>
    ///     The body of the provision's longitudinal-force formula (6.28, or 8.83), with the unit conversion it is
    ///     displayed with. <paramref name="index" /> suffixes the subsection's symbols.
    /// </summary>
    protected abstract (Expr body, UnitConversion conversion) LongitudinalBody(Expr T_Ed, Expr cotθ,
        TorsionSubSectionGeometry sub, int? index);

    /// <summary>The 2004 provision: the links' strength per unit length, and Eq. 6.28 for the longitudinal force.</summary>
    public sealed record Ec2004Eq628 : TorsionReinforcement
    {
        /// <summary>The one instance of it there is.</summary>
        public static Ec2004Eq628 Instance { get; } = new();

        /// <inheritdoc />
        protected override string LinksRef => "EC2 6.3.2(1)";

        /// <inheritdoc />
        public override string LongitudinalFormula => "Eq. 6.28";

        /// <inheritdoc />
        protected override Expr LinkTorque(Expr A_k, Expr t_ef, Expr cotθ, OuterLinkLeg leg, Expr f_ywd)
        {
            // This is a plain number in mm²/mm, e.g. a 78.5 mm² leg at 150 mm spacing gives 0.523.
            var A_sw_over_s = new Var(@"\frac{A_{\mathrm{sw,1}}}{s}",
                leg.A_sw1.SquareMillimeters / leg.Spacing.Millimeters, "mm²/mm")
            {
                Label = "link leg area per unit length",
                Explanation = "One leg of the outer closed link, the leg each wall's torsion flow runs in."
            };
            // Example: A_k 40000 mm², 0.523 mm²/mm, f_ywd 435 MPa and cotθ 1 give 18,200,400 N·mm,
            // about 18.2 kN·m.
            return 2 * A_k * A_sw_over_s * f_ywd * cotθ;
        }

        /// <inheritdoc />
        protected override (Expr body, UnitConversion conversion) LongitudinalBody(Expr T_Ed, Expr cotθ,
            TorsionSubSectionGeometry sub, int? index) =>
            (T_Ed * cotθ * sub.u_k.Expr / (2 * sub.A_k.Expr), UnitConversion.KilonewtonMetrePerMm_to_kN);
    }

    /// <summary>The 2023 provision: Formulae (8.82) and (8.83).</summary>
    public sealed record Ec2023Formulae882883 : TorsionReinforcement
    {
        /// <summary>The one instance of it there is.</summary>
        public static Ec2023Formulae882883 Instance { get; } = new();

        /// <inheritdoc />
        protected override string LinksRef => "EC2 Formula (8.79)";

        /// <inheritdoc />
        public override string LongitudinalFormula => "Formula (8.83)";

        /// <inheritdoc />
        // Formula (8.82): T_{Rd,sw} = 2 · A_k · t_ef · τ_{t,Rd,sw}.
        protected override Expr LinkTorque(Expr A_k, Expr t_ef, Expr cotθ, OuterLinkLeg leg, Expr f_ywd)
        {
            var A_sw = Expr.Var("A_sw", leg.A_sw1, AreaUnit.SquareMillimeter)
                with
                {
                    Label = "area of one link leg",
                    Explanation = "One leg of the outer closed link, the leg inside each wall's effective thickness."
                };
            var s = Expr.Var("s", leg.Spacing, LengthUnit.Millimeter)
                with
                {
                    Label = "link spacing"
                };

            // t_ef divides here and multiplies again in the return, so the torque equals the 2004
            // form 2·A_k·(A_sw/s)·f_ywd·cotθ. It is kept so the stress appears as its own step.
            var stressResistance = Expr.Step("τ_t,Rd,sw", A_sw / (t_ef * s) * cotθ * f_ywd,
                "Torsional stress resistance of the closed links",
                UnitConversion.Megapascals).In("EC2 Formula (8.82)");

            return 2 * A_k * t_ef * stressResistance;
        }

        /// <inheritdoc />
        protected override (Expr body, UnitConversion conversion) LongitudinalBody(Expr T_Ed, Expr cotθ,
            TorsionSubSectionGeometry sub, int? index)
        {
            // This value is the stress step times t_ef, not the stress itself. Their product is
            // T_Ed/(2·A_k), so the force matches Eq. 6.28.
            var τ_t = Expr.Step(TorsionSubSectionGeometries.Suffix("τ_t", index),
                T_Ed / (2 * sub.A_k.Expr * sub.t_ef.Expr),
                "Torsional shear stress in the wall",
                UnitConversion.KilonewtonMetrePerCubicMm_to_MPa).In("EC2 Formula (8.79)") * sub.t_ef.Expr;
            // τ_t·t_ef·u_k works out in N (N/mm² × mm × mm), so it is shown in kN.
            return (τ_t * sub.u_k.Expr * cotθ, UnitConversion.Newtons_to_kN);
        }
    }
}

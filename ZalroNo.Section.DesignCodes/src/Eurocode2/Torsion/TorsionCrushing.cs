using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

/// <summary>
/// A closed set of code editions: the private constructor lets only the nested records derive, so
/// these two are the only crushing checks.
/// </summary>
public abstract record TorsionCrushing
{
    /// <summary>The clause the result ends at.</summary>
    public abstract string EurocodeRef { get; }

    /// <summary>
    /// The clause the result's own popup is at, when it is not the clause the result ends at.
    /// </summary>
    public abstract string PopupClause { get; }

    /// <summary>
    /// The strength reduction factor <c>ν</c> of the concrete in the compression field, as a
    /// result of its own.
    /// </summary>
    public abstract Expr Nu(Pressure f_ck, Expr cot_θ, TorsionWallSteel wallSteel, double gamma_s);

    /// <summary>
    /// The crushing capacity's multiple of <c>f_cd</c>: <c>2 ν α_cw</c> for the 2004 code,
    /// <c>2 ν</c> for Formula (8.84).
    /// </summary>
    protected abstract Expr Reduction(Expr ν, Expr α_cw);

    /// <summary>
    /// Private so no type outside this record can add an edition.
    /// </summary>
    private TorsionCrushing() { }

    /// <summary>The factors both <see cref="T_Rdmax"/> and the strut angle's own check share.</summary>
    public SharedLeaves LeavesFor(
        Pressure f_ck,
        Expr α_cw,
        Expr f_cd,
        Expr cot_θ,
        TorsionWallSteel wallSteel,
        double gamma_s
    ) =>
        new(
            α_cw,
            Nu(f_ck, cot_θ, wallSteel, gamma_s),
            f_cd,
            cot_θ,
            1.0 / cot_θ
        );

    /// <summary>
    /// The strut capacity, as a result of its own,
    /// <c>(reduction · f_cd · A_k · t_ef) / (cot θ + tan θ)</c>. The shape is shared; only the
    /// reduction is not.
    /// </summary>
    public StepExpr T_Rdmax(SymbolDef symbol, Expr A_k, Expr t_ef, SharedLeaves leaves)
    {
        // The numerator. Only Reduction differs between the editions, so the edition decides
        // whether α_cw appears at all.
        Expr strength = Reduction(leaves.ν, leaves.α_cw) * leaves.f_cd * A_k * t_ef;
        // At cot θ = 1.0 the denominator is 1 + 1 = 2. With ν = 0.6 under (8.84), the capacity is
        // 2·0.6·f_cd·A_k·t_ef / 2 = 0.6·f_cd·A_k·t_ef. cot θ must be non-zero, because tan θ is
        // taken as 1 / cot θ.
        return Expr.Step(
                symbol,
                strength / (leaves.cot_θ + leaves.tan_θ),
                "Maximum torsional resistance",
                UnitConversion.NewtonMm_to_kNm,
                1,
                0
            )
            with
            {
                // Replaces the step's clause with the edition's own, so the report cites 6.3.2 or
                // (8.84) to match the check that ran.
                EurocodeRef = EurocodeRef,
            };
    }

    /// <summary>
    /// EN 1992-1-1:2004's crushing check, § 6.3.2, with the strength reduction factor
    /// <c>ν</c> from <c>f_ck</c> alone.
    /// </summary>
    public sealed record Ec2004Eq630 : TorsionCrushing
    {
        public static Ec2004Eq630 Instance { get; } = new();
        public override string EurocodeRef => "EC2 6.3.2";
        public override string PopupClause => "EC2 §6.3.2(4)";

        /// <summary>
        /// For this edition ν depends only on f_ck. The strut angle, the wall steel and γ_s are
        /// accepted for the shared signature and ignored.
        /// </summary>
        public override Expr Nu(
            Pressure f_ck,
            Expr cot_θ,
            TorsionWallSteel wallSteel,
            double gamma_s
        ) =>
            Expr.Var("ν", EC2Formulas.v(f_ck.Megapascals))
                with
                {
                    Label = "strength reduction factor",
                };

        /// <summary>
        /// The 2004 edition keeps α_cw in the capacity.
        /// </summary>
        protected override Expr Reduction(Expr ν, Expr α_cw) => 2 * ν * α_cw;
    }

    /// <summary>
    /// 8.3.4(3)'s value, and Formula (G.9)'s: the Annex G value, for EN 1992-1-1:2023's torsion.
    /// </summary>
    public sealed record Ec2023Formula884 : TorsionCrushing
    {
        public static Ec2023Formula884 Instance { get; } = new();
        public override string EurocodeRef => "EC2 Formula (8.84)";
        public override string PopupClause => "EC2 §8.3.4(3)";

        /// <summary>8.3.4(3)'s value, permitted at <c>cot θ = 1.0</c> only.</summary>
        public const double NuAtCotThetaOne_8_3_4_3 = 0.6;

        /// <summary>
        /// Formula (G.8)'s value, used without a refined calculation at every angle other than cot
        /// θ = 1.0.
        /// </summary>
        public const double NuWithoutRefinedCalculation_G_8 = 0.4;

        /// <summary>Formula (G.9)'s <c>110 ε₁</c>.</summary>
        public const double StrainCoefficient_G_9 = 110.0;

        /// <summary>Formula (G.10)'s and (G.11)'s <c>0.001</c>.</summary>
        public const double StrutStrainTerm_G_10 = 0.001;

        /// <summary>The clause of the design yield strength of either steel.</summary>
        const string DesignYieldClause_5_11 = "EC2 Formula (5.11)";

        /// <summary>
        /// Formula (G.9)'s ν when the wall's steel is stated, with ε₁ the larger of Formulae
        /// (G.10) and (G.11); otherwise 8.3.4(3)'s value at <c>cot θ = 1.0</c> and Formula
        /// (G.8)'s at every other angle.
        /// </summary>
        public override Expr Nu(
            Pressure f_ck,
            Expr cot_θ,
            TorsionWallSteel wallSteel,
            double gamma_s
        )
        {
            // Only the two wall-steel cases are matched. Any other subtype, or null, makes the
            // switch expression throw.
            return wallSteel switch
            {
                TorsionWallSteel.Stated s => RefinedNu(cot_θ, s, gamma_s),
                // At cot θ = 1.0 (8.3.4(3)): the cap, not Formula (G.8), is the step that fires.
                TorsionWallSteel.NotStated => cot_θ.Evaluate() == 1.0
                    ? NuStep(
                        NuAtCotThetaOne_8_3_4_3,
                        "EC2 8.3.4(3)",
                        "8.3.4(3) permits this value at $\\cot\\theta$ = 1.0 only; at any other angle "
                            + "$\\nu$ = 0.40, Formula (G.8)."
                    )
                    : NuStep(
                        NuWithoutRefinedCalculation_G_8,
                        "EC2 Formula (G.8)",
                        "Annex G value without a refined calculation. At $\\cot\\theta$ = 1.0 only, "
                            + "8.3.4(3) permits $\\nu$ = 0.60."
                    ),
            };
        }

        static StepExpr RefinedNu(Expr cot_θ, TorsionWallSteel.Stated steel, double gamma_s)
        {
            // One partial factor serves both the bars and the links.
            var γ_s = Expr.Var("γ_s", gamma_s) with
            {
                Label = "partial factor for reinforcement",
            };
            var f_yk = Expr.Var("f_yk", steel.Longitudinal.F_yk, PressureUnit.Megapascal) with
            {
                Label = "characteristic yield strength",
            };
            var f_yd = Materials.MaterialExprs.DesignYield(f_yk, γ_s, "f_yd") with
            {
                EurocodeRef = DesignYieldClause_5_11,
            };
            var f_ywk = Expr.Var("f_ywk", steel.Links.F_yk, PressureUnit.Megapascal) with
            {
                Label = "characteristic link yield strength",
            };
            var f_ywd = Materials.MaterialExprs.DesignYield(f_ywk, γ_s, "f_ywd") with
            {
                EurocodeRef = DesignYieldClause_5_11,
            };

            // An equal modulus is one symbol (the bars and the links are one steel); a
            // different one is its own.
            (Var E_s_l, Var E_s_w) =
                steel.Longitudinal.E_s.Megapascals != steel.Links.E_s.Megapascals
                    ? (
                        Modulus(
                            "E_s,l",
                            "longitudinal bar elastic modulus",
                            steel.Longitudinal
                        ),
                        Modulus("E_s,w", "link elastic modulus", steel.Links)
                    )
                    : OneModulus(Modulus("E_s", "steel elastic modulus", steel.Longitudinal));

            var ε_x = YieldStrain("ε_x", f_yd / E_s_l, "Design yield strain of the longitudinal reinforcement");
            var ε_y = YieldStrain("ε_y", f_ywd / E_s_w, "Design yield strain of the links");
            var cot_θ_sq = Expr.Pow(cot_θ, 2.0);
            // Example with both steels at f_yd/E_s = 435/200000 = 0.002175. At cot θ = 1.0 both
            // terms equal 0.002175 + 0.003175 = 0.00535, so ν = 1/(1 + 110·0.00535) ≈ 0.63. At cot
            // θ = 2.0 the (G.10) term is 0.014875 and wins, so ν ≈ 0.38: a flatter strut lowers ν.
            var ε_1 = Expr.Step(
                "ε_1",
                Expr.Max(
                    ε_x + (ε_x + StrutStrainTerm_G_10) * cot_θ_sq,
                    ε_y + (ε_y + StrutStrainTerm_G_10) / cot_θ_sq
                ),
                "Principal tensile strain across the compression field",
                UnitConversion.Dimensionless,
                mandatoryDecimals: 5
            ) with
            {
                EurocodeRef = "EC2 G.3(7)(b)",
                Explanation = "The wall is reinforced in both directions, so $\\varepsilon_1$ is the larger of "
                    + "Formulae (G.10) and (G.11) with each steel at its design yield strain.",
            };
            return Expr.Step(
                    "ν",
                    1.0 / (1 + StrainCoefficient_G_9 * ε_1),
                    "Strength reduction factor for the compression field",
                    UnitConversion.Dimensionless,
                    mandatoryDecimals: 2
                ) with
                {
                    EurocodeRef = "EC2 Formula (G.9)",
                    Explanation = "The refined Annex G value, from the strain across the compression field. "
                        + "Without it $\\nu$ = 0.40, Formula (G.8), or 0.60 at $\\cot\\theta$ = 1.0, 8.3.4(3).",
                };
        }

        static Var Modulus([NaturalNotation] string symbol, string label, WallSteelGrade grade) =>
            Expr.Var(symbol, grade.E_s, PressureUnit.Megapascal) with
            {
                Label = label,
            };

        // One expression for both directions when their moduli agree, writing E_s once.
        static (Var, Var) OneModulus(Var E_s) => (E_s, E_s);

        /// <summary>A direction's design yield strain, f over E.</summary>
        static StepExpr YieldStrain([NaturalNotation] string symbol, Expr body, string description) =>
            Expr.Step(symbol, body, description, UnitConversion.Dimensionless, mandatoryDecimals: 5)
                with
                {
                    EurocodeRef = "EC2 G.3(7)(b)",
                };

        /// <summary>
        /// α_cw is deliberately dropped here. Formula (8.84)'s multiple is 2ν alone, and the
        /// parameter exists only for the shared signature.
        /// </summary>
        protected override Expr Reduction(Expr ν, Expr α_cw) => 2 * ν;

        /// <summary>
        /// A fixed ν with no strain working, used when the wall's steel is not stated.
        /// </summary>
        static StepExpr NuStep(double value, string clause, string explanation)
        {
            return Expr.Step(
                    "ν",
                    new Const(value),
                    "Strength reduction factor for the compression field",
                    UnitConversion.Dimensionless,
                    mandatoryDecimals: 2
                ) with
                {
                    EurocodeRef = clause,
                    Explanation = explanation,
                };
        }
    }

    /// <summary>
    /// The factors the crushing checks of both codes share, with the denominator
    /// <c>cot θ + tan θ</c>.
    /// </summary>
    public sealed record SharedLeaves(
        Expr α_cw,
        Expr ν,
        Expr f_cd,
        Expr cot_θ,
        Expr tan_θ
    );
}

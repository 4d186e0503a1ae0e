using System.Runtime.CompilerServices;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DesignCodes.Fire;
using UnitsNet;
using UnitsNet.Units;
using ZalroNo.Section.DomainObjects.Expressions;
using Serilog;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    private sealed partial record BeamFireOutline;

    private sealed record BeamFireSteel(
        List<FireBar> Bars,
        List<FireBar> Tendons,
        FireSteelNotation BarNotation,
        FireSteelNotation TendonNotation,
        FireSteel Prestressing,
        FireSteel.Reinforcing Reinforcing);

    /// <summary>
    /// The beam's outline and exposure and the fire duration checked, with the quantities read off them.
    /// <c>FlangeDepth</c> holds the inverted-T's effective depth and the table's minimum width;
    /// it is absent when the section has no bottom flange.
    /// </summary>
    private sealed partial record BeamFireReading(BeamFireOutline Outline, BeamFireExposure Exposure, FireDuration Duration, double Gamma_s)
    {
        private (StepExpr FlangeDepth, StepExpr B_min)? FlangeDepth { get; } = Outline.BottomFlange is { } flange
            ? (EffectiveDepth(flange), FireBeamTable.B_min(Duration, SupportCondition.SimplySupported))
            : null;

        /// <summary>
        /// The table reading for a continuous beam at the given load level: the width the table is read at,
        /// then the axis distances of the bars and of the tendons read at it.
        /// </summary>
        public FireAxisDistanceResult Continuous(BeamFireSteel counted, LimitCheck loadLevel)
        {
            // Only tendons produce a critical temperature for continuous spans. With bars alone,
            // theta_cr stays null and no Eq. (5.4) reduction applies.
            var theta_cr = counted.Tendons.Count > 0 ? FireAxisDistance.ContinuousCriticalTemperature(counted.Prestressing, counted.TendonNotation) : null;
            // Continuous spans are never read as tension members.
            var b_tab = TableWidth(counted, tension: false, theta_cr: theta_cr);

            return Assemble(SupportCondition.Continuous, b_tab, [loadLevel], a_tab =>
            [
                .. counted.Bars.Count <= 0 ? [] : Read(a_tab, new FireAxisAdjustment.None(), counted.Bars, counted.BarNotation,
                    SupportCondition.Continuous),
                .. counted.Tendons.Count <= 0 ? [] : Read(a_tab,
                    FireAxisDistance.Continuous(counted.Prestressing, counted.TendonNotation),
                    counted.Tendons, counted.TendonNotation, SupportCondition.Continuous)
            ]);
        }

        /// <summary>
        /// The table reading for a simply supported beam. Each worked steel is read with its own
        /// critical-temperature term; the width is read at the lowest of these temperatures.
        /// Returns null when a worked steel yields no such term.
        /// </summary>
        public FireAxisDistanceResult SimplySupported(BeamFireSteel counted, FireBendingDemand demand, string premise, bool tension)
        {
            StepExpr? barTheta = counted.Bars.Count > 0 ? BarDistance(counted.Reinforcing, counted.BarNotation) : null;
            StepExpr? tendonTheta = counted.Tendons.Count > 0 ? BarDistance(counted.Prestressing, counted.TendonNotation) : null;
            // `&&` binds tighter than `||`, so this returns null only when a list has steel but
            // its critical-temperature term came back null. An empty list with a null term passes.
            if (counted.Bars.Count > 0 && barTheta == null || counted.Tendons.Count > 0 && tendonTheta == null)
                return null;

            // The width is read at the lowest critical temperature of the worked steels.
            var theta_cr = new StepExpr?[] { barTheta, tendonTheta }.OfType<StepExpr>().MinBy(t => t.Evaluate());
            var b_tab = TableWidth(counted, tension, theta_cr: theta_cr);

            return Assemble(SupportCondition.SimplySupported, b_tab, [], a_tab =>
            [
                .. counted.Bars.Count <= 0 ? [] : Read(a_tab, new FireAxisAdjustment.ByCriticalTemperature(barTheta!, FireBeamTable.A_R30(b_tab)), counted.Bars, counted.BarNotation,
                    SupportCondition.SimplySupported),
                .. counted.Tendons.Count <= 0 ? [] : Read(a_tab, new FireAxisAdjustment.ByCriticalTemperature(tendonTheta!, FireBeamTable.A_R30(b_tab)), counted.Tendons, counted.TendonNotation,
                    SupportCondition.SimplySupported)
            ]);

            // The steel's critical temperature from Figure 5.1 under this demand.
            StepExpr? BarDistance(FireSteel steel, FireSteelNotation notation) =>
                FireAxisDistance.CriticalTemperature(demand, steel, Gamma_s, premise, notation);
        }

        /// <summary>
        /// The design tensile resistance of the counted steels: the bar area times f_yk plus the
        /// tendon area times f_p0,1k, divided by γ_s.
        /// </summary>
        public StepExpr TensionResistance(BeamFireSteel counted)
        {
            var terms = new List<Expr>();

            if (counted.Bars.Count > 0)
                terms.Add(Expr.Var("A_s", Area.FromSquareMillimeters(counted.Bars.Sum(b => b.Area)), AreaUnit.SquareMillimeter) with { Label = "reinforcement area" }
                    * (Expr.Var("f_yk", counted.Reinforcing.f_yk, PressureUnit.Megapascal) with { Label = "characteristic yield strength" }));

            if (counted.Tendons.Count > 0)
            {
                // Tendons must carry prestressing steel. Reinforcing steel here throws instead of
                // giving a proof stress.
                var f_p01k = counted.Prestressing switch
                {
                    FireSteel.Prestressing tendon => tendon.f_p01k,
                    FireSteel.PrestressingBar bar => bar.f_p01k,
                    FireSteel.Reinforcing => throw new InvalidOperationException("Tendons read curve 2 or 3.")
                };
                terms.Add(Expr.Var("A_p", Area.FromSquareMillimeters(counted.Tendons.Sum(t => t.Area)), AreaUnit.SquareMillimeter) with { Label = "tendon area" }
                    * (Expr.Var("f_p0,1k", f_p01k, PressureUnit.Megapascal) with { Label = "tendon 0.1\u202F% proof stress" }));
            }

            // `Aggregate` has no seed, so it throws when both lists are empty. At least one
            // counted steel is required.
            var N_Rd = terms.Aggregate((x, y) => x + y) / (Expr.Var("γ_s", Gamma_s, 2) with { Label = "partial factor for reinforcement" });
            // mm² times MPa gives N, which is converted to kN. Example: A_s = 1000 mm², f_yk = 500
            // MPa, γ_s = 1.15 gives 500000 / 1.15 = 434783 N, or 434.8 kN.
            return Expr.Step("N_Rd", N_Rd, "Tension resistance of the steel", UnitConversion.Newtons_to_kN, 1);
        }

        /// <summary>
        /// The width the table is read at.
        /// </summary>
        private Expr TableWidth(BeamFireSteel counted, bool tension, StepExpr? theta_cr)
        {
            var b = Expr.Var("b", Outline.B, "mm") with { Label = "beam width" };

            // When a counted steel lies above the bottom flange, the table is read at the web width.
            if (Outline.BottomFlange is { } flange && counted.Bars.Concat(counted.Tendons).Any(s => s.Y > flange.FlangeDepth))
                b = Expr.Var("b_w", flange.WebWidth, "mm") with
                {
                    Label = "web width",
                    Explanation = "The web width governs the table reading when the steel being checked extends above the bottom flange."
                };

            var fourSided = Exposure == BeamFireExposure.AllSides;
            var candidates = new List<Expr> { b };
            var clauses = new List<string>();

            // Four exposed sides: the depth bounds the width as well.
            if (fourSided)
            {
                candidates.Add(Expr.Var("h", Outline.H, "mm") with { Label = "section depth" });
                clauses.Add("§5.6.3");
            }

            if (tension) clauses.Add("§5.5(3)");

            // Four exposed sides and tension members: the width at which A_c = 2 b² bounds it too.
            if (fourSided || tension)
                candidates.Add(Expr.Step("b_A", Expr.Sqrt((Expr.Var("A_c", Outline.A_c, "mm²") with { Label = "concrete area" }) / 2.0), "Width at which $A_c = 2 b^2$", UnitConversion.Millimeters, 1)
                    with { EurocodeRef = fourSided ? "EN 1992-1-2 Eq. (5.12)" : "EN 1992-1-2 §5.5(3)" });

            // Below a critical temperature of 400 °C the width is reduced by Δb = 0.8 · (400 − θ_cr).
            if (theta_cr != null && theta_cr.Evaluate() < 400)
            {
                // Example: θ_cr = 350 °C gives Δb = 0.8 · 50 = 40 mm. With b = 300 mm, the
                // candidate is then 260 mm.
                var reduction = Expr.Step("Δ b", 0.8 * (400 - theta_cr), "Widening for a critical temperature below 400 °C", UnitConversion.Millimeters, 1) with
                {
                    EurocodeRef = "EN 1992-1-2 Eq. (5.4)"
                };
                candidates.Add(b - reduction);
                clauses.Add("§5.2(10)");
            }

            // With no extra rule, the plain width is returned and no b_tab step appears in the
            // output.
            if (candidates.Count == 1) return b;

            // The smallest candidate governs. The clause list names only the rules that added a
            // candidate or applied.
            return Expr.Step("b_tab", candidates.Aggregate(Expr.Min), "Width the table is read at", UnitConversion.Millimeters, 1) with
            {
                EurocodeRef = "EN 1992-1-2 " + string.Join(", ", clauses),
                Explanation = "The narrowest of the widths the section meets the rules for: $h$ and $A_c = 2 b^2$ bound it on four exposed sides (§5.6.3), " +
                              "$A_c = 2 b^2$ in a tension member (§5.5(3)), and Eq. (5.4) below a critical temperature of 400 °C (§5.2(10))."
            };
        }
    }
}

using System.Collections.Concurrent;

using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.DomainObjects.Materials;

using BeamFireExposure = ZalroNo.Section.DesignCodes.Fire.BeamFireExposure;
using RectangularFireOutline = ZalroNo.Section.DesignCodes.Checks.Engine.FireOutline;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    private sealed partial record BeamFireReading
    {
        /// <summary>
        /// Results are listed as steel checks first, then the flange depth, beam width and web
        /// thickness. Steel checks appear only when the table gives an axis distance for this
        /// duration, support and width.
        /// </summary>
        private FireAxisDistanceResult Assemble(SupportCondition support, Expr b_tab,
            IReadOnlyList<LimitCheck> lines, Func<StepExpr, IEnumerable<FireAxisDistanceResult>> perSteel)
        {
            var width = FireAxisDistanceResult.Of(FireBeamTable.B_min(Duration, support), b_tab, line: "Beam width");
            var web = FireAxisDistanceResult.Of(FireBeamTable.B_w_min(Duration, support), WebWidth(), line: "Web thickness");
            FireAxisDistanceResult[] flange = FlangeDepth is { } f
                ? [FireAxisDistanceResult.Of(f.Item2, f.Item1, "Effective depth of the bottom flange")]
                : [];
            // A null table value yields no axis or side distance checks, while the width and web
            // checks still run.
            var a_tab = FireBeamTable.A_tab(Duration, support, b_tab);
            var steel = a_tab is { } @required ? [.. perSteel(@required)] : new List<FireAxisDistanceResult>();
            return FireAxisDistanceResult.Front([.. steel, .. flange, width, web], lines);
        }

        private Var WebWidth()
        {
            // Without a bottom flange, the web is taken as the full section width, X_right -
            // X_left.
            double b_w = Outline.BottomFlange?.WebWidth ?? Outline.X_right - Outline.X_left;
            return Expr.Var("b_w", b_w, "mm") with { Label = "web width" };
        }

        private static StepExpr EffectiveDepth(RectangularFireOutline.InvertedT flange)
        {
            // §5.6.1(5) Eq.(5.9): the constant depth d_1 plus half the depth of the taper d_2.
            const string id = "d_eff";
            // With d_2 fixed at 0, d_eff equals d_1. For example, d_1 = 120 mm gives d_eff = 120
            // mm.
            var value = (Expr.Var("d_1", flange.FlangeDepth, "mm") with { Label = "constant flange depth" })
                      + 0.5 * (Expr.Var("d_2", 0, "mm") with { Label = "depth of any taper" });
            return Expr.Step(id, value, "Effective depth of the bottom flange", UnitConversion.Millimeters) with
            {
                EurocodeRef = ClauseCitation.Reference("EN 1992-1-2 §5.6.1(5), Eq. (5.9)"),
            };
        }

        /// <summary>
        /// Returns the required distance unchanged when there is no bottom flange or when neither
        /// Eq. (5.10) condition holds.
        /// </summary>
        private StepExpr RaiseForBottomFlange(StepExpr @required, StepExpr a_tab, FireSteelNotation notation)
        {
            if (FlangeDepth is not (var d_eff, var flangeWidth))
                return @required;
            var b = Expr.Var("b", Outline.B, "mm") with { Label = "bottom flange width" };
            var b_w = WebWidth();

            // §5.6.1(6) Eq.(5.10): where b > 1.4 b_w and b·d_eff < 2 b_min², the axis distance is
            // raised by the factor 1.85 - d_eff/b_min·√(b_w/b); where the required distance is
            // below the table value, the increase is also taken on the table value.
            if (b.Evaluate() <= 1.4 * b_w.Evaluate() || d_eff.Evaluate() * b.Evaluate() >= 2 * Math.Pow(flangeWidth.Evaluate(), 2))
                return @required;
            // For example, d_eff/b_min = 0.5 and b_w/b = 0.25 give 1.85 - 0.5·0.5 = 1.6.
            var raised = 1.85 - d_eff / flangeWidth * Expr.Sqrt(b_w / b);
            // The Max keeps the result from dropping below the required distance when the factor
            // is below 1.
            var increased = Expr.Max(@required, @required * raised);
            // For example, required 30 mm, table 40 mm and factor 1.6 give max(48, 30 + 40·0.6 =
            // 54) = 54 mm.
            bool clamped = @required.Evaluate() < a_tab.Evaluate();
            if (clamped)
                increased = Expr.Max(increased, @required + a_tab * (raised - 1));

            return Expr.Step(notation.Q("a_eff"), increased, "Required axis distance for the bottom flange",
                UnitConversion.Millimeters, 1) with
            {
                EurocodeRef = ClauseCitation.Reference("EN 1992-1-2 §5.6.1(6), Eq. (5.10)"),
                Explanation = clamped
                    ? "The axis distance increases where $b > 1.4 b_w$ and $b d_{eff} < 2 b_{min}^2$. The minimum width comes from Table 5.5. When the critical temperature reduces the required distance, the flange increase is also checked on the table value."
                    : "The axis distance increases where $b > 1.4 b_w$ and $b d_{eff} < 2 b_{min}^2$. The minimum width comes from Table 5.5.",
            };
        }

        private IEnumerable<FireAxisDistanceResult> Read(StepExpr a_tab, FireAxisAdjustment adjustment,
            List<FireBar> steel, FireSteelNotation notation, SupportCondition support)
        {
            // Bars whose heights round to the same 0.1 mm count as one layer, and a lone bar is a
            // single layer. An empty list is not a single layer.
            bool singleLayer = steel.Select(s => Math.Round(s.Y, 1)).Distinct().Count() == 1;
            var flange = Outline.BottomFlange;

            // A single layer in a flanged section takes the smallest distance of its bars to any exposed face.
            var layerMinimum = singleLayer && flange is not null
                ? steel.Min(s => Outline.NearestFace(s.X, s.Y, Exposure))
                : (double?)null;

            // Each bar's distance is the flanged layer minimum if that applies, else the soffit
            // distance for a single layer, else the bar's own nearest exposed face.
            var a = steel.Select(s => new FireSteelLevel(
                UnitsNet.Length.FromMillimeters(layerMinimum
                    ?? (singleLayer ? Outline.SoffitDistance(s.Y, Exposure) : Outline.NearestFace(s.X, s.Y, Exposure))),
                UnitsNet.Area.FromSquareMillimeters(s.Area))
            { Annotation = layerMinimum is not null ? "The smallest distance in the layer to any exposed face. The ledges are exposed." : null }).ToList();
            var axis = FireAxisDistance.Check(a_tab, adjustment, a, notation,
                required => RaiseForBottomFlange(required, a_tab, notation));
            yield return axis;
            // The corner side distance is checked only for a single layer.
            if (!singleLayer)
                yield break;

            // §5.6.1(8): the side distance of the corner bars of a single layer is measured to the
            // sides of the bottom flange where all bars lie in it, otherwise to the sides of the
            // section; up to the tabulated corner width the corner bars need 10 mm more.
            bool inFlange = flange is not null && steel.All(s => s.Y <= flange.FlangeDepth);
            // Inside the flange the bounds are 0 and B. Otherwise they are X_left and X_right. For
            // example, bars at X = 40 and 260 with B = 300 give min(40, 40) = 40 mm.
            double origin = inFlange ? 0 : Outline.X_left;
            double width = inFlange ? Outline.B : Outline.X_right;
            var a_sd = Expr.Var(notation.Q("a_sd"), UnitsNet.Length.FromMillimeters(
                    Math.Min(steel.Min(s => s.X) - origin, width - steel.Max(s => s.X))),
                    UnitsNet.Units.LengthUnit.Millimeter, 1) with { Label = "side distance of corner bars" };
            var corner = FireBeamTable.CornerWidth(Duration, support);

            // Bars above a bottom flange are compared against the web width.
            double b = flange is not null && !inFlange ? flange.WebWidth : Outline.B;
            // The bound is inclusive, and the limit-check operator below mirrors it.
            bool narrow = b <= corner.Evaluate();
            var requiredSd = narrow
                ? axis.Utilization.Numerator + (Expr.Var("Δ a_sd", 10, "mm") with { Label = "extra side distance at narrow widths" })
                : axis.Utilization.Numerator;
            var required = Expr.Step(notation.Q("a_sd,req"), requiredSd,
                "Required side distance of the corner bars",
                UnitConversion.Millimeters, 1) with { EurocodeRef = "EN 1992-1-2 §5.6.1(8)" };
            yield return FireAxisDistanceResult.Of(required, a_sd, "Side distance of the corner bars") with
            {
                LimitChecks = [new("Width up to which corner bars keep 10 mm more", Expr.Var("b", b, "mm") with { Label = "beam width" }, narrow ? LimitOperator.LessOrEqual : LimitOperator.GreaterThan, corner, "EN 1992-1-2 §5.6.1(8)")],
            };
        }
    }

    /// <summary>
    /// Bending scan that resolves the Eurocode 2 failure state of the section,
    /// caching the resolutions for pure bending about one axis.
    /// </summary>
    private sealed partial record ExactScan(ZalroNo.Section.Analysis.ConcreteSection Section, CancellationToken Ct) : IBendingScan
    {
        /// <summary>
        /// Pure-bending resolutions per sign and load path: they do not depend on
        /// the applied magnitude, so each is resolved once and scaled afterwards.
        /// </summary>
        private UlsFailureResolution? _saggingProportional, _hoggingProportional, _saggingConstantAxial, _hoggingConstantAxial;

        public BendingScanReading Scan(UlsDesignActions actions, UlsLoadPath loadPath, bool sectionHasCoupledBendingAxes)
        {
            var (value, basis) = ScanValue(actions, loadPath, sectionHasCoupledBendingAxes);
            return new(value, basis);
        }

        /// <summary>
        /// Pure bending about one axis - no axial force, no My and an empty set of
        /// alternates - reuses the cached resolution for the sign of Mx and the load
        /// path, scaled by |Mx|. Two calls racing on the same cache may both resolve
        /// it and store the same value. All other actions resolve their governing arm.
        /// </summary>
        public ValueTuple<double, UlsUtilizationBasis> ScanValue(UlsDesignActions actions, UlsLoadPath loadPath, bool sectionHasCoupledBendingAxes)
        {
            // This is the pure-bending shortcut. It needs non-null actions, a non-null empty set
            // of alternates, and N and My exactly zero.
            if (actions is not null && actions.Alternates is { IsEmpty: true }
                && actions.N.Kilonewtons == 0 && actions.My.KilonewtonMeters == 0)
            {
                double mx = actions.Mx.KilonewtonMeters;
                // Mx = 0 takes the sagging branch and yields a utilization of 0. Every load path
                // other than Proportional uses the constant-axial caches. A null resolution is not
                // stored, so it is resolved again on the next call.
                UlsFailureResolution? resolution = mx >= 0
                    ? loadPath != UlsLoadPath.Proportional
                        ? _saggingConstantAxial ??= ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength.UlsFailureStateResolver.Sagging(Section, loadPath, Ct)
                        : _saggingProportional ??= ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength.UlsFailureStateResolver.Sagging(Section, loadPath, Ct)
                    : loadPath != UlsLoadPath.Proportional
                        ? _hoggingConstantAxial ??= ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength.UlsFailureStateResolver.Hogging(Section, loadPath, Ct)
                        : _hoggingProportional ??= ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength.UlsFailureStateResolver.Hogging(Section, loadPath, Ct);

                // The utilization scales linearly with |Mx|. For example, 0.004 per kNm at Mx =
                // -250 kNm gives 1.0.
                return resolution is UlsFailureResolution.Resolved resolved
                    ? (Math.Abs(mx) * resolved.State.Utilization, resolved.State.Basis)
                    : RankedAsSectionsSurfaceRanksItValue(actions);
            }

            // In the general path a failed resolution is ranked on the governing arm, not on the
            // original actions.
            var arm = ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength.UlsFailureStateResolver.GoverningArm(Section, actions, loadPath, Ct);
            return ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength.UlsFailureStateResolver.Resolve(Section, arm, loadPath, Ct) is UlsFailureResolution.Resolved governing
                ? (governing.State.Utilization, governing.State.Basis)
                : RankedAsSectionsSurfaceRanksItValue(arm);
        }
    }
}

using System.Runtime.CompilerServices;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    private sealed partial record NibLinks(LedgeSide Side, double Required_mm2PerM, double ShearRatio, string RowNote, string Reason);

    /// <summary>
    /// The strut-and-tie model of a beam ledge carrying a slab reaction: the tie and its lever arm, the node
    /// under the strut, and the links the ledge needs.
    /// </summary>
    private sealed partial class LedgeTieModel
    {
        private readonly SectionCheckInput _basis;
        private readonly LedgeReactions _ledges;
        private readonly FlangeTransverseBars? _bars;
        private readonly Var _cover;
        // The distance from the concrete face to the link centreline: cover plus half the diameter.
        private readonly StepExpr _linkCentre;
        // The strength the node under the strut is checked against, reused for every reaction.
        private readonly StepExpr _nodeStrength;
        private readonly double _designStrength_MPa;

        // The fixed geometry of each ledge's tie, built once per ledge and shared by every load case.
        private readonly ConditionalWeakTable<LedgeReaction, TieGeometry> _ledgeGeometry = [];

        public LedgeTieModel(
            SectionCheckInput basis,
            LedgeReactions ledges,
            LinkCageReading cage,
            FlangeTransverseBars? bars
        )
        {
            _basis = basis;
            _ledges = ledges;
            _bars = bars;

            _cover = Expr.Var("c", cage.OuterCover, LengthUnit.Millimeter) with { Label = "link cover" };
            var halfLink = _cover + (Expr.Var("φ_w", cage.Diameter, LengthUnit.Millimeter) with { Label = "link diameter" }) / new Const(2.0);
            // How far the link centreline is into the concrete face, the same for both ledges.
            _linkCentre = Expr.Step(
                "c_l",
                halfLink,
                "Concrete face to the link centreline",
                UnitConversion.Millimeters
            );

            var code = basis.DesignCode;
            var annex = code.NationalAnnex;
            var version = code.Version;
            var fck = UnitsNet.Pressure.FromMegapascals(basis.ConcreteGrade.Fck_MPa);

            // A ledge loaded before its concrete reaches the characteristic strength is checked on the
            // design strength at that age.
            var stageStrength = ledges.StrengthAtTheStage.Megapascals < fck.Megapascals
                ? MaterialExprs.FcdAtAge(version, ledges.StrengthAtTheStage, annex, annex.GammaConcrete)
                : MaterialExprs.Fcd(version, fck, annex, annex.GammaConcrete);
            // Stored as a plain number for the scalar shear resistance in NibConcreteShear.
            _designStrength_MPa = stageStrength.Expr.Evaluate();

            SymbolDef nu = @"\nu'"; // strength reduction for cracked concrete, EC2 (6.57N)
            // ν' is always taken from f_ck, not the stage strength. For f_ck = 30 it is 1 − 30/250
            // = 0.88.
            Expr k_nu = new Const(1.0) - (Expr.Var("f_ck", fck, PressureUnit.Megapascal) with { Label = "characteristic concrete strength" }) / new Const(250.0);
            var nuStep = Expr.Step(nu, k_nu, "Strength reduction for cracked concrete", UnitConversion.Dimensionless) with { EurocodeRef = "EC2 Eq. (6.57N)" };
            Expr sigmaRdMaxExpr = (Expr.Var("k_2", LedgeNodeFactor, null) with { Label = "node factor, one tie direction" }) * nuStep * stageStrength.Expr;
            _nodeStrength = Expr.Step("σ_Rd,max", sigmaRdMaxExpr, "Strength of the node under the strut", UnitConversion.Megapascals) with { EurocodeRef = "EC2 Eq. (6.61)" };
        }

        /// <summary>Tie bar steel per millimetre of ledge - zero when the cage left no room for bars.</summary>
        public double Provided_mm2PerMm => _bars is { } b ? b.BarArea.SquareMillimeters / b.Spacing.Millimeters : 0.0;

        /// <summary>The result summary: what a load case sees, without any of the documentation.</summary>
        public SectionCheckEngine.TieScalars For(IDesignCase lc, LedgeReaction ledge)
        {
            var tie = Build(lc, ledge);
            var depth_mm = tie.Depth.Evaluate();
            // This is the same term under the root as in LeverArm and must stay in step with it. A
            // negative value means no real lever arm satisfies the node strength for this
            // reaction.
            var disc = (depth_mm * depth_mm) - ((2.0 * tie.Reaction.Evaluate() * tie.Arm.Evaluate()) / _nodeStrength.Evaluate());
            // The false flag and zeros stand in for a tie that cannot form. Callers read the flag,
            // not the zeros.
            if (disc < 0) return new SectionCheckEngine.TieScalars(false, 0.0, 0.0);

            // The lever arm: the same formula the lever arm report carries.
            var d_mm = (depth_mm + Math.Sqrt(disc)) / 2.0;
            // The second value is tan θ, the lever arm over the arm. The third is the tie area per
            // millimetre, V·a/z/f_yd.
            return new SectionCheckEngine.TieScalars(
                true,
                d_mm / tie.Arm.Evaluate(),
                (tie.Reaction.Evaluate() * tie.Arm.Evaluate()) / d_mm / tie.YieldStrength.Evaluate()
            );
        }

        /// <summary>The full derivation of a case's tie, from the tension it resolves to down to the bars it sizes:
        /// the lever arm the geometry supplies, the resolution into a force per metre, and the area that carries
        /// it, each built from the exact values its own formula read.</summary>
        public LedgeTieResult Derivation(IDesignCase lc, LedgeReaction ledge)
        {
            var tie = Build(lc, ledge);
            // This is the same lever arm Node and the scalar summary use. It is rebuilt per call
            // from the cached geometry.
            var z = LeverArm(tie);

            // The strut's inclination is the lever arm over the distance from the reaction to the tie.
            var theta = Expr.Step(
                (SymbolDef)@"\tan\theta",
                z / tie.Arm,
                "Strut inclination",
                UnitConversion.Dimensionless
            ) with { EurocodeRef = ClauseCitation.Reference("J.3(1)") };

            // F = V a / z, per metre of ledge.
            var force = Expr.Step(
                "F_t",
                (tie.Reaction * tie.Arm) / z,
                "Tie force per metre",
                UnitConversion.NewtonsPerMillimetre_to_kNPerMetre
            ) with { EurocodeRef = ClauseCitation.Reference("J.3(1)") };

            var area = Expr.Step(
                "A_s,req",
                force / tie.YieldStrength,
                "Tie area required",
                UnitConversion.SquareMillimetersPerMillimetre_to_SquareMillimetersPerMetre
            ) with
            {
                EurocodeRef = ClauseCitation.Reference("6.5.3(2)"),
            };

            // Provided_mm2PerMm reports zero without bars, but the derivation cannot proceed
            // without them.
            var bars = _bars ?? throw new InvalidOperationException("The ledge tie derivation needs the tie bars.");
            var bar = Expr.Var("A_bar", bars.BarArea, AreaUnit.SquareMillimeter) with { Label = "area of one tie bar" };
            var spacing = Expr.Var("s_t", bars.Spacing, LengthUnit.Millimeter) with { Label = "tie bar spacing" };
            var provided = Expr.Step(
                "A_s,prov",
                bar / spacing,
                "Ledge tie bars provided",
                UnitConversion.SquareMillimetersPerMillimetre_to_SquareMillimetersPerMetre
            );

            return new LedgeTieResult(area, provided, z, force, theta);
        }

        /// <summary>A reaction that only hangs at the outer edge of the ledge carries no strut at all: there
        /// is no face of the ledge between there and the beam, so nothing transfers the load back.</summary>
        public static bool Bears(LedgeReaction ledge) =>
            Math.Min(ledge.Setback.Evaluate(), ledge.Projection.Millimeters - ledge.Setback.Evaluate()) > 0.0;

        /// <summary>The nodal zone check of a case's ledge reaction: the stresses on the bearing face and on the
        /// strut face against the strength of the node.</summary>
        public LedgeNodeResult Node(IDesignCase lc, LedgeReaction ledge)
        {
            var tie = Build(lc, ledge);
            var z = LeverArm(tie);
            var projection = Expr.Var("b_p", ledge.Projection, LengthUnit.Millimeter) with { Label = "ledge projection" };

            // Two stresses on one node, on the bearing face and the strut face of EC2 Figure 6.27. The bearing
            // width is twice the nearer of the setback and the distance to the far end of the ledge.
            var a1 = Expr.Step(
                "a_1",
                new Const(2.0) * Expr.Min(ledge.Setback, projection - ledge.Setback),
                "Slab bearing across the ledge",
                UnitConversion.Millimeters
            );
            var sigma1 = Expr.Step("σ_Ed,1", tie.Reaction / a1, "Stress on the bearing face", UnitConversion.Megapascals)
                with { EurocodeRef = "EC2 Figure 6.27" };
            var ls = Expr.Step("l_s", Expr.Sqrt((z * z) + (tie.Arm * tie.Arm)), "Strut length", UnitConversion.Millimeters);
            var force = Expr.Step("F_c", (tie.Reaction * ls) / z, "Strut force per metre", UnitConversion.NewtonsPerMillimetre_to_kNPerMetre);
            // The strut face width combines the bearing width and the 2·a_c band at the tie,
            // projected onto the strut through z/l_s and a/l_s.
            var a2 = Expr.Step(
                "a_2",
                ((a1 * z) + (new Const(2.0) * tie.TieCentre * tie.Arm)) / ls,
                "Width of the strut face",
                UnitConversion.Millimeters
            ) with { EurocodeRef = "EC2 Figure 6.27" };
            var sigma2 = Expr.Step("σ_Ed,2", force / a2, "Stress on the strut face", UnitConversion.Megapascals)
                with { EurocodeRef = "EC2 Figure 6.27" };

            var stress = Expr.Step(
                "σ_Ed",
                Expr.Max(sigma1, sigma2),
                "Largest stress on the node",
                UnitConversion.Megapascals
            ) with { EurocodeRef = ClauseCitation.Reference("6.5.4(4)") };
            return new LedgeNodeResult(stress, _nodeStrength, sigma1, sigma2);
        }

        /// <summary>The links a case's ledge needs: horizontal links when the arm is short, none when the
        /// concrete carries the reaction on its own, and vertical links otherwise.</summary>
        public SectionCheckEngine.NibLinks Nib(IDesignCase lc, LedgeReaction ledge)
        {
            var tie = Build(lc, ledge);
            double arm = tie.Arm.Evaluate();
            double depth = _ledges.Depth.Millimeters;
            // The tie steel over one strip is the tension steel for the concrete shear check and
            // the base for the horizontal link share.
            double mainBars = Provided_mm2PerMm * NibStrip_mm;

            // A ledge whose arm is at most half its depth gets horizontal links only. No shear
            // ratio is reported, so it stays 0.
            if (arm <= depth / 2.0)
            {
                // A short arm: the ledge takes horizontal links, a share of the main tie bars.
                double horizontal = HorizontalNibLinkShare * mainBars;

                return new SectionCheckEngine.NibLinks(
                    ledge.Side,
                    horizontal,
                    0.0,
                    LedgeCopy.HorizontalNibLinksRow(ledge.Side, horizontal),
                    LedgeCopy.HorizontalNibLinks(ledge.Side, arm, depth, HorizontalNibLinkShare, mainBars, horizontal)
                );
            }

            // The shear resistance of the ledge concrete per millimetre, with the tie bars as its tension steel.
            double tensionLeg = depth - tie.TieCentre.Evaluate();
            double concreteMaterial = NibConcreteShear(tensionLeg, mainBars, depth);

            // Above 1 means the concrete alone cannot carry the reaction.
            double shearRatio = tie.Reaction.Evaluate() / concreteMaterial;

            // A reaction exactly equal to the concrete resistance still needs no links.
            if (tie.Reaction.Evaluate() <= concreteMaterial)
            {
                // The concrete carries the reaction on its own.
                return new SectionCheckEngine.NibLinks(
                    ledge.Side,
                    0.0,
                    shearRatio,
                    LedgeCopy.NoNibLinksRow(ledge.Side),
                    LedgeCopy.NoNibLinks(ledge.Side, arm, depth, tie.Reaction.Evaluate(), concreteMaterial)
                );
            }

            // The reaction does not fit the concrete, so the ledge carries it on vertical links: half the
            // reaction, scaled by the arm over the lever arm where the National Annex asks for it.
            double z = LeverArm(tie).Evaluate();
            string? factorNote = ArmScaledVerticalLinkFactor.For(_basis.DesignCode.NationalAnnex);
            // Without a National Annex note the factor is a flat 0.5. With one it is 0.5·a/z, so
            // with a = 100 and z = 200 it becomes 0.25.
            double factor = factorNote == null
                ? 0.5
                : 0.5 * arm / z;

            double yieldStrength = tie.YieldStrength.Evaluate();
            // Links are sized on the factored reaction over f_yd and scaled to one strip. For
            // example, 0.5 × 100 / 435 × NibStrip_mm.
            double links = factor * tie.Reaction.Evaluate() / yieldStrength * NibStrip_mm; // mm^2 per metre

            return new SectionCheckEngine.NibLinks(
                ledge.Side,
                links,
                shearRatio,
                LedgeCopy.VerticalNibLinksRow(ledge.Side, links),
                LedgeCopy.VerticalNibLinks(ledge.Side, new NibLinkFigures(arm, depth, tie.Reaction.Evaluate(), concreteMaterial, factor, z, yieldStrength, links), factorNote)
            );
        }

        /// <summary>
        /// The design shear resistance of the ledge concrete per millimetre of ledge, EC2 (6.2.2), with the tie
        /// bars as its tension steel and no axial force.
        /// </summary>
        private double NibConcreteShear(double d_mm, double main_mm2PerM, double h_c)
        {
            var annex = _basis.DesignCode.NationalAnnex;
            // The concrete strength is the smaller of the stage strength and f_ck, before the
            // National Annex limit is applied.
            var limitedStrength = Math.Min(_ledges.StrengthAtTheStage.Megapascals, _basis.ConcreteGrade.Fck_MPa);
            var strengthAtTheEnds = annex.ShearConcreteStrengthLimit.Apply(UnitsNet.Pressure.FromMegapascals(limitedStrength));

            // The resistance is computed over a strip NibStrip_mm wide, with gross area h_c times
            // that width, then brought back to per millimetre.
            var resistance = EC2Formulas.VRdc(
                strengthAtTheEnds.Megapascals,
                d_mm,
                main_mm2PerM,
                NibStrip_mm,
                0.0,
                h_c * NibStrip_mm,
                _designStrength_MPa,
                0.15,
                annex.GammaConcrete,
                annex.GetCRdc(annex.GammaConcrete, _basis.Project.ShearAggregate),
                annex.VMinCoefficient
            );
            return resistance / NibStrip_mm;
        }

        private StepExpr LeverArm(TieTerms tie)
        {
            Expr depth = tie.Depth;
            // The lever arm is the larger root of z(d_0 − z) = V_Ed·a_c/(2σ_Rd,max). With d_0 =
            // 200, V·a = 10000 and σ = 10, this gives z = (200 + √38000)/2 ≈ 197.5.
            Expr narrower = depth * depth - (((new Const(2.0) * tie.Reaction) * tie.Arm) / _nodeStrength);
            Expr halved = (depth + Expr.Sqrt(narrower)) / new Const(2.0);
            return Expr.Step("z", halved, "Lever arm of the tie", UnitConversion.Millimeters) with { EurocodeRef = ClauseCitation.Reference("6.5.4(4)") };
        }

        private TieTerms Build(IDesignCase lc, LedgeReaction ledge)
        {
            // Only the reaction depends on the case. Everything else comes from the cached
            // geometry.
            Expr reaction = Expr.Var("V_Ed", ledge.Reaction_kNPerM[lc.Id], "kN/m") with { Label = "design slab reaction on the ledge" };
            // ConditionalWeakTable matches keys by reference, so a distinct but equal ledge
            // instance builds its geometry again. Entries drop when the ledge is collected.
            return new TieTerms(reaction, _ledgeGeometry.GetValue(ledge, GeometryOf));
        }

        private TieGeometry GeometryOf(LedgeReaction ledge)
        {
            // The arm runs from the reaction to the centreline of the hanger leg: the setback plus the cover
            // and half the link.
            var tieCentre = Expr.Step(
                "a_c",
                ledge.Setback + _linkCentre,
                "Slab reaction to the hanger leg",
                UnitConversion.Millimeters
            ) with { EurocodeRef = ClauseCitation.Reference("J.3(1)") };

            // The tie bar's centre is the cover plus half its diameter below the ledge top; the depth left is
            // the ledge's less that and the bottom link centre.
            var legCentre = Expr.Step("t_1", _cover + (Expr.Var("φ_t", _bars?.Diameter ?? UnitsNet.Length.Zero, LengthUnit.Millimeter) with { Label = "ledge tie bar diameter" }) / new Const(2.0), "Ledge top to the tie centreline", UnitConversion.Millimeters);
            var depth = Expr.Step("d_0", (Expr.Var("h_c", _ledges.Depth, LengthUnit.Millimeter) with { Label = "ledge depth" }) - legCentre - _linkCentre, "Tie to the bottom link leg", UnitConversion.Millimeters);

            // The tie bars' own f_yk is used when present, otherwise the project's reinforcement
            // grade.
            var yield = _basis.DesignCode.GetSteelDesignStrength(_bars?.Fyk ?? _basis.Project.ReinforcementFyk).Expr;

            return new TieGeometry(tieCentre, depth, legCentre, yield);
        }

        private sealed partial record TieGeometry(Expr Arm, Expr Depth, Expr TieCentre, Expr YieldStrength);
    }
}

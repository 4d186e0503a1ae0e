/*
 * Reproduces the solver's concrete compression result as recorded expressions for a failure-state
 * walk. Rectangle checks, against the solver's numbers, whether the compression zone can be
 * written as a plain η·f_cd·b·λ·x block, and returns null otherwise. RectangularConcrete and
 * IntegratedConcrete then build the concrete force and its depth, either from that zone or from
 * the solver's integrated values. Reg, Own and Record keep one symbol table and conflict list
 * shared by every step. BarGrade and StrandGrade build each material value for a grade lazily
 * through Own, so a value is recorded on its first read and reused afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Extensions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using Serilog;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength
{
    public static partial class FailureStateWalk
    {
        private sealed partial class Walker
        {
            /// <summary>
            /// Runs a chain of checks and gives up with null at the first one that fails, so a
            /// RectangleZone comes back only when the block, the clipped geometry, the holes and
            /// the total force all reproduce the solver.
            /// </summary>
            private RectangleZone? Rectangle(IReadOnlyList<Hole> holes)
            {
                // An exact comparison: any plateau factor other than exactly 1 sends the walk to
                // the integrated form.
                if (concrete.PlateauFactor != 1d)
                    return null;

                var concreteProfiles = ConcreteProfiles(section);
                // Needs exactly one concrete profile, and it must be a rectangular stress block
                // carrying Eurocode 2 parameters. The concrete law at the current pivot must still
                // resolve that block to a rectangular block.
                if (concreteProfiles == null || concreteProfiles.Count != 1 || (concreteProfiles[0] is not RectangularStressBlock block) || block.Eurocode2 is not { } ec2 || terms.ConcreteLaw.For(terms.Pivot, block) is not RectangularStressBlock)
                    return null;
                var plateauStress = block.PlateauStress;
                var plateau = plateauStress.Pascals;
                // The f_cd expression's value is scaled by 1e6 before it is compared with the
                // plateau in pascals. For example, η = 1 and f_cd evaluating to 20 give 20e6,
                // which must agree with the block's plateau stress.
                if (!Agrees(ec2.Eta * ec2.F_cd.Expr.Evaluate() * 1e6, plateau))
                    return null;

                // The block covers only λ·x below the compression face. For example, x = 0.2 m and
                // λ = 0.8 give a band 0.16 m deep.
                var bandDepth = terms.DepthNA * ec2.Lambda;
                var face = terms.CompressionFaceLocalY;
                // Each concrete geometry is clipped to the band between the compression face and
                // face − λx, at the section's bending angle Theta.
                var zones = section.ConcreteGeometries
                    .SelectMany(g => g.ClipToBand(terms.Theta, face, face - bandDepth, section.ReinforcementCentroids))
                    .ToList();
                // The band must come out as exactly one polygon with no interior rings. A split or
                // holed zone cannot be written as b·λx.
                if(zones == null || zones.Count != 1 || zones[0] is not { Polygon.NumInteriorRings: 0 } zone)
                    return null;

                // Rotating the points into the local frame lets the width and height below be read
                // as the extents of the bounding box in the bending direction.
                var points = zone.ExteriorPoints.Select(p => p.ToLocal(terms.Theta)).ToList();
                double width = points.Max(p => p.X.Meters) - points.Min(p => p.X.Meters);
                double height = points.Max(p => p.Y.Meters) - points.Min(p => p.Y.Meters);
                // If the height falls short of λx, the section ends inside the band and the block
                // is not a full rectangle.
                if (!Agrees(height, bandDepth.Meters, RectangleRel))
                    return null;
                // An area equal to the bounding box area means the zone is a rectangle. For
                // example, 0.3 m × 0.16 m must give about 0.048 m².
                if(!Agrees(zone.Area.SquareMeters, width * height, RectangleRel))
                    return null;
                if(DisplacedArea(holes, bandDepth) is not { } displaced)
                    return null;
                // The rectangle, less any displaced hole area, times the plateau must agree with
                // the solver's compressive force, which is the negated tension-positive force. For
                // example, 20e6 × (0.048 − 0.001) = 940,000 N must match a solver force of 940 kN.
                if(!Agrees(plateau * (width * bandDepth.Meters - displaced), -concrete.TensionPositiveForce.Newtons, ForceAgreementRel, 1d))
                    return null;

                // Every factor is passed through Reg, so b, η, λ and f_cd land in the symbol table
                // before the force step that uses them.
                return new RectangleZone(
                    Reg(Expr.Var("b", Length.FromMeters(width), LengthUnit.Meter) with {Label = "section width"}),
                    Reg(Expr.Var("η_f", ec2.Eta) with { Label = "effective strength factor" }),
                    Reg(Expr
                            .Var("λ", ec2.Lambda) with
                        {Label = "effective compression zone factor"}),
                    Reg(ec2.F_cd.Expr),
                    bandDepth);
            }

            /// <summary>
            /// The concrete area, in square metres, that the holes lying wholly inside the compression
            /// band take out of it. <see langword="null"/> when a hole, with its radius allowance,
            /// straddles the edge of the band.
            /// </summary>
            private static double? DisplacedArea(IReadOnlyList<Hole> holes, Length bandDepth)
            {
                // Stays 0 when there are no holes, or when every hole lies wholly below the band.
                double displaced = 0;
                foreach (var hole in holes)
                {
                    // The hole's radius, taken from the diameter of a circle of its area, scaled
                    // by HoleRadiusAllowance to give a margin either side of its depth.
                    double inflated = RebarGeometry.DiameterOf(hole.Area).Meters / 2 * HoleRadiusAllowance;
                    // A hole whose inflated extent ends within the band counts in full. One that
                    // starts below the band is skipped, and one in between makes the whole result
                    // null.
                    if (hole.Depth.Meters + inflated <= bandDepth.Meters)
                        displaced += hole.Area.SquareMeters;
                    else if (hole.Depth.Meters - inflated < bandDepth.Meters)
                        return null;
                }

                return displaced;
            }

            /// <summary>
            /// The concrete force of a rectangular stress block, <c>η·f_cd·b·λ·x</c>, and its depth
            /// <c>λ·x/2</c> below the compression face.
            /// </summary>
            private (StepExpr ConcreteForce, StepExpr Depth) RectangularConcrete(
                RectangleZone zone,
                string? annotation)
            {
                // The force is written as the product of the zone's registered factors and the
                // neutral-axis depth symbol _x, and is shown in the walk's force unit.
                var thrust = Reg(Expr
                    .Step("C",
                        zone.Eta * zone.DesignStrength * zone.Width * zone.Lambda * _x,
                        "Concrete force", units.Force) with
                    {
                        EurocodeRef = "EC2 3.1.7(3)",
                        Annotation = annotation
                    });
                // The resultant of a uniform block lies at half its depth, so a_C is λx/2. For
                // example, λx = 160 mm gives 80 mm.
                var depth = Reg(Expr.Step("a_C", zone.Lambda * _x / 2, "Depth of the concrete force",
                    UnitConversion.Millimeters));
                return (thrust, depth);
            }

            /// <summary>
            /// Reports the solver's own concrete force and resultant depth as integrals over the
            /// compression zone, with text that depends on the concrete law at the pivot.
            /// </summary>
            private (StepExpr ConcreteForce, StepExpr Depth) IntegratedConcrete(
                StrainPlane plane,
                string? annotation)
            {
                // True only for a single rectangular-block profile that the concrete law at the
                // pivot turns into a parabolic-rectangular profile. Only then is the EC2 3.1.7(1)
                // reference given.
                var parabolicRectangular = ConcreteProfiles(section) is { Count: 1 } profiles
                                           && profiles[0] is RectangularStressBlock block
                                           && terms.ConcreteLaw.For(terms.Pivot, block) is ParabolicRectangularProfile;
                // Without a parabolic-rectangular law the text is generic. With one, concrete
                // crushing and the other pivots get different explanations of why the parabola is
                // used.
                var interior = (!parabolicRectangular)
                    ? "Integrated over the compression zone."
                    : terms.Pivot is UltimatePivot.ConcreteCrushing
                    ? FailureStateWalkCopy.ParabolaWhereNoBlockBalances(_epsilonCu.ToSymbol())
                    : FailureStateWalkCopy.ParabolaShortOfTheBlock(
                        plane.FaceStrain.ToSymbol(),
                        _epsilonCu.ToSymbol());

                // Negated, so the compressive force reads positive in kN.
                var force = -concrete.TensionPositiveForce.Kilonewtons;
                var thrust = Reg(
                    Expr.Step("C",
                        new IntegralExpr("\\sigma_{\\mathrm{c}} \\, dA", force,
                            units.ForceLabel),
                        "Concrete force",
                        units.ForceKn) with
                    {
                        EurocodeRef = parabolicRectangular ? "EC2 3.1.7(1)" : null,
                        Annotation = FailureStateWalkCopy.Joined(interior, annotation)
                    });
                // The moment is the force times the solver's resultant depth in millimetres. Its
                // unit label is per metre when the walk reports per-metre values.
                var moment = new IntegralExpr("\\sigma_{\\mathrm{c}} \\, s \\, dA",
                    force * concrete.ResultantDepthFromCompressionFace.Millimeters,
                    units.IsPerMetre ? "kN·mm/m" : "kN·mm");

                // Dividing the moment by the force gives back the resultant depth. For example,
                // 500 kN × 80 mm = 40,000 kN·mm, and 40,000 / 500 = 80 mm.
                var depth = Reg(Expr.Step("a_C", moment / thrust, "Depth of the concrete force", UnitConversion.Millimeters) with
                {
                    Annotation = "$s$ is the depth below the compression face."
                });
                return (thrust, depth);
            }

            /// <summary>
            /// Notes a strain limit once, by reference, in the list of limits, and returns its symbol.
            /// </summary>
            private string Limit(Expr limit)
            {
                // Compares by reference, so two equal but separate expression objects are both
                // listed.
                if (_limits.All(e => !ReferenceEquals(e, limit)))
                    _limits.Add(limit);

                return limit.ToSymbol();
            }

            /// <summary>
            /// Records an expression's value under its symbol, with no owning grade, and returns it.
            /// </summary>
            private T Reg<T>(T expr) where T : Expr
            {
                // A null owner means a conflict raised through Reg is never flagged as lying
                // between grades.
                Record(expr, null);
                return expr;
            }

            /// <summary>
            /// Builds an expression for a grade and records its value, suffixing its symbol with the
            /// grade's tag when the plain symbol is one of the symbols in <c>tagged</c>.
            /// </summary>
            private T Own<T>(Grade grade, Func<string, T> build) where T : Expr
            {
                // build is called once with an empty suffix just to learn the plain symbol. When
                // that symbol is tagged, build runs again with a comma and the grade's tag; for
                // example, tag B turns f_yk into f_yk,B.
                var plain = build("");
                var owned = tagged.Contains(plain.ToSymbol()) ? build("," + grade.Tag) : plain;
                Record(owned, grade);
                return owned;
            }

            /// <summary>
            /// Records an expression's value under its symbol, and notes a value that disagrees with
            /// the one already recorded for that symbol, flagging it when the two values belong to
            /// different grades.
            /// </summary>
            private void Record(Expr expr, Grade? owner)
            {
                string symbol = expr.ToSymbol();
                double value = expr.Evaluate();
                // The first value recorded for a symbol is kept. A later value that differs beyond
                // the 1e-9 tolerance does not replace it and is added as a conflict.
                if (!_symbols.TryGetValue(symbol, out var prior))
                    _symbols[symbol] = (value, owner);
                else if (!Agrees(value, prior.Value, 1e-9))
                    _conflicts.Add(new Conflict(symbol, prior.Value, value,
                        owner != null && prior.Owner != null && owner != prior.Owner));
            }

            /// <summary>
            /// Logs which quantity of which layer failed to reproduce the solver.
            /// </summary>
            private bool Mismatch(string what, string tag)
            {
                log?.Warning(
                    "Failure-state walk: the {What} of layer {Tag} does not reproduce the solver's; the walk is withheld.",
                    what, tag);
                // This always returns false, so a check can end with return Mismatch(...). When
                // log is null, nothing is logged.
                return false;
            }

            /// <summary>
            /// The reinforcement values of one bar grade, each written once and recorded under the grade.
            /// A bar in compression reads <c>f_scd</c> and <c>ε_scd</c> when the compression yield
            /// strength differs from the tensile one, and <c>f_yd</c> and <c>ε_yd</c> otherwise.
            /// </summary>
            private sealed class BarGrade
            {
                /// <summary>
                /// The walker whose Own call records every value this grade builds.
                /// </summary>
                Walker _walker;

                Grade _grade;

                SteelEurocode2Params _ec2;

                /// <summary>
                /// Each nullable field caches a value built by Own, so that value is recorded once
                /// and then reused.
                /// </summary>
                Var? _hardeningRatio;

                Var? _ultimateStrain;

                StepExpr? _strainLimit;

                Var? _endStressRatio;

                public BarGrade(Walker walker, Grade grade, SteelEurocode2Params ec2)
                {
                    _walker = walker;
                    _grade = grade;
                    _ec2 = ec2;
                }

                private Var? _es;

                public Var Es => _es ??= _walker.Own(_grade, s => Expr
                    .Var("E_s" + s, _ec2.E_s, PressureUnit.Gigapascal) with {Label = "steel elastic modulus"});

                private Var? _fyk;

                private Var Fyk => _fyk ??= _walker.Own(_grade, s => Expr
                    .Var("f_yk" + s, _ec2.F_yk, PressureUnit.Megapascal) with
                        {Label = "characteristic yield strength"});

                private Var? _fsck;

                private Var Fsck => _fsck ??= _walker.Own(_grade, s => Expr
                    .Var("f_sck" + s, _ec2.F_sck,
                        PressureUnit.Megapascal) with
                    {
                        Label = "characteristic compression yield strength"
                    });

                private Var? _gammaS;

                private Var GammaS => _gammaS ??= _walker.Own(_grade, s => Expr
                        .Var("γ_s" + s, _ec2.GammaS) with
                    {
                        Label = "partial factor for reinforcement"
                    });

                private StepExpr? _fyd;

                private StepExpr Fyd => _fyd ??= _walker.Own(_grade,
                    s => MaterialExprs.DesignYield(Fyk, GammaS, "f_yd" + s));

                private StepExpr? _fscd;

                private StepExpr Fscd => _fscd ??= _walker.Own(_grade,
                    s => MaterialExprs.Fscd(Fsck, GammaS, "f_scd" + s));

                private StepExpr? _epsilonYd;

                private StepExpr EpsilonYd => _epsilonYd ??= _walker.Own(_grade, s => YieldStrainOf(Fyd, "ε_yd" + s));

                private StepExpr? _epsilonScd;

                private StepExpr EpsilonScd => _epsilonScd ??= _walker.Own(_grade, s => YieldStrainOf(Fscd, "ε_scd" + s));

                /// <summary>
                /// Tension always reads the design yield values. Compression switches to f_scd only
                /// when f_sck and f_yk differ exactly in pascals.
                /// </summary>
                private bool ReadsFscd(bool tension) => !tension && _ec2.F_sck.Pascals != _ec2.F_yk.Pascals;

                public Expr Strength(bool tension) => ReadsFscd(tension) ? Fscd : Fyd;

                public StepExpr YieldStrain(bool tension) => ReadsFscd(tension) ? EpsilonScd : EpsilonYd;

                /// <summary>
                /// The hardening ratio <c>k = f_t / f_y</c> read from the inclined line, recorded once
                /// under the grade.
                /// </summary>
                public Var HardeningRatio(InclinedTopBranch.OnTheKLine line) => _hardeningRatio ??= _walker.Own(_grade,
                    s => Expr.Var(new SymbolDef("\\left(\\frac{f_{t}}{f_{y}}\\right)", "k" + s, true),
                        line.HardeningRatio) with { Label = "tensile to yield strength ratio" });

                /// <summary>
                /// <c>ε_uk</c>, the strain at maximum force read from the inclined line, recorded once
                /// under the grade.
                /// </summary>
                public Var UltimateStrain(InclinedTopBranch.OnTheKLine line) => _ultimateStrain ??= _walker.Own(_grade, s => Expr
                    .Strain("ε_uk" + s, line.UltimateStrain) with {Label = "strain at maximum force"});

                /// <summary>
                /// The bar's design strain limit <c>ε_ud</c>, built once from the hardening branch.
                /// </summary>
                public StepExpr StrainLimit(SteelInclinedHardening hardening) => _strainLimit ??= _walker.Own(_grade,
                    s => MaterialExprs.StrainLimitPermille(hardening.Branch, UltimateStrain, "ε_ud" + s));

                /// <summary>
                /// The with expression makes an annotated copy of the limit. That copy replaces the
                /// cache without being recorded again, so later StrainLimit calls return the
                /// annotated copy.
                /// </summary>
                public StepExpr StrainLimitReached(SteelInclinedHardening hardening, string? annotation)
                    => _strainLimit = StrainLimit(hardening) with {Annotation = annotation};

                /// <summary>
                /// <c>(σ_ud/f_yd)</c>, the stress ratio at the tabulated end, recorded once under the grade.
                /// </summary>
                public Var EndStressRatio(
                    InclinedTopBranch.ToATabulatedEnd end) => _endStressRatio ??= _walker.Own(_grade,
                    s => Expr.Var(
                        new SymbolDef("\\left(\\frac{\\sigma_{\\mathrm{ud}}}{f_{\\mathrm{yd}}}\\right)",
                            s.Length == 0 ? null : s.Substring(1), true),
                        end.StressRatio) with
                    {
                        Label = "tabulated end stress ratio",
                        Annotation = "From the National Annex table, by ductility class."
                    });

                /// <summary>
                /// The yield strain is strength / E_s, shown in permille to two decimals. For
                /// example, 435 MPa / 200 GPa = 2.175‰, which is shown as 2.18‰.
                /// </summary>
                private StepExpr YieldStrainOf(StepExpr strength, [NaturalNotation] string symbol) => Expr
                    .Step(symbol, strength / Es, "Design yield strain", UnitConversion.PermilleIdentity,
                        mandatoryDecimals: 2) with
                    {
                        EurocodeRef = "EC2 3.2.7(2)"
                    };
            }

            private sealed partial class StrandGrade
            {
                /// <summary>
                /// The walker whose Own call records this strand grade's values.
                /// </summary>
                Walker _walker;

                Grade _grade;

                StrandDesignCurve _curve;

                public StrandGrade(Walker walker, Grade grade, StrandDesignCurve curve)
                {
                    _walker = walker;
                    _grade = grade;
                    _curve = curve;
                }

                /// <summary>
                /// A shorthand for the curve's parameters; ε_ud is read from it.
                /// </summary>
                private StrandDesignCurveParameters P => _curve.Parameters;

                /// <summary>
                /// A settable flag that is not read or written by the members here.
                /// </summary>
                public bool PastLimit { get; set; }

                Var? _ep;

                public Var Ep => _ep ??= _walker.Own(_grade, s => Expr
                    .Var("E_p" + s, _curve.ElasticModulus, PressureUnit.Gigapascal) with
                        {Label = "tendon elastic modulus"});

                Var? _epsilonUd;

                public Var EpsilonUd => _epsilonUd ??= _walker.Own(_grade, s => Expr
                    .Strain("ε_ud" + s, P.EpsilonUd) with {Label = "design strain limit"});

                /// <summary>
                /// <c>ε_pd = f_pd / E_p</c>, the strain at the strand's design strength.
                /// </summary>
                StepExpr? _epsilonPd;

                /// <summary>
                /// Built from Fpd and the cached E_p, so E_p is recorded first if it has not been
                /// read yet. For example, 1400 MPa / 195 GPa ≈ 7.18‰.
                /// </summary>
                public StepExpr EpsilonPd => _epsilonPd ??= _walker.Own(_grade, s => Expr
                    .Step("ε_pd" + s, Fpd / Ep, "Strain at the strand design strength",
                        UnitConversion.PermilleIdentity, mandatoryDecimals: 2) with {EurocodeRef = "EC2 3.3.6(7)"});
            }
        }
    }
}

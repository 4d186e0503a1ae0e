/*
 * Computes the ultimate bending resistance and the uncracked and cracked transformed-section
 * properties of a T-section whose flange lies on the tension side. Because of this, the
 * compression zone first grows in the web of width bw and only reaches the full width b once it
 * passes hw = h − tf. Every result is a Calculation that pairs the numeric value with symbol and
 * value LaTeX strings for reports, and all geometry is read from five symbol-only Calculations
 * built in the constructor. Depths are measured from the compression (web) edge: main layers sit
 * at Height − DistanceToEdge and opposite layers at DistanceToEdge. Get_MRd tries closed-form
 * stress-block solutions first and falls back to a Brent root search when any layer does not
 * yield. The serviceability methods take one another's results as parameters: x_II feeds A_II, the
 * areas feed the centroids, and the centroids feed the second moments.
 */
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Core.Eurocode.NationalAnnex;
using BeamEC2.Core.Gecko.ExpressionHandling;
using BeamEC2.Core.ISO31000;
using BeamEC2.Core.Logging;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Core.Material.Reinforcement;
using BeamEC2.Core.Reporting;
using BeamEC2.Core.Result;
using BeamEC2.Core.ResultMessages;
using BeamEC2.Core.ResultMessages.ResultMessage;
using BeamEC2.Core.Sessions;
using BeamEC2.Core.TorqueLoadAggregations;
using BeamEC2.Core.TorqueLoadAggregator_SLS;
using BeamEC2.Core.Utilities;
using BeamEC2.Core.Utilities.Caching;
using BeamEC2.Core.Utilities.Rounding;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using MathNet.Numerics;
using MathNet.Numerics.RootFinding;
using ReactiveUI;
using Serilog;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using UnitsNet;
using UnitsNet.Units;
namespace BeamEC2.Core.Domain.Geometry.CrossSection
{
    /// <summary>
    /// Overrides the section-specific formulas of the base class for the T-section orientation with
    /// the flange on the tension edge.
    /// </summary>
    public class TSectionUpperEdgeTensionCalculations : ConcreteSectionCalculationsBase
    {
        /// <summary>
        /// The five dimensions are kept as symbol-only Calculations so that report strings can show
        /// both their symbols (Symbol) and their formatted values (ResStr). The expression-bodied
        /// properties below unwrap them to plain Lengths for the arithmetic.
        /// </summary>
        private readonly Calculation<Length> _b;
        private readonly Calculation<Length> _h;
        private readonly Calculation<Length> _tf;
        private readonly Calculation<Length> _hw;
        private readonly Calculation<Length> _bw;
        private Length b => _b.Result;
        private Length h => _h.Result;
        private Length tf => _tf.Result;
        private Length hw => _hw.Result;
        private Length bw => _bw.Result;
        /// <summary>
        /// Assignment order matters: _h and _tf must exist before _hw, because _hw reads them
        /// through the h and tf properties. For example, h = 600 mm and tf = 150 mm give hw = 450
        /// mm.
        /// </summary>
        public TSectionUpperEdgeTensionCalculations(TSection section)
        {
            // Height is created first so that _h can share the same Calculation instance instead
            // of building a second one.
            Height = Calculation<Length>.SymbolOnly(section.Height, "h", x => x.ToUnitValue());
            _h = Height;
            _b = Calculation<Length>.SymbolOnly(section.FlangeWidth, "b", x => x.ToUnitValue());
            _tf = Calculation<Length>.SymbolOnly(section.FlangeThickness, "t" + "f".Sub(),  x => x.ToUnitValue());
            _hw = Calculation<Length>.SymbolOnly(h - tf, "h" + "w".Sub(), x => x.ToUnitValue());
            _bw = Calculation<Length>.SymbolOnly(section.WebWidth, "b" + "w".Sub(), x => x.ToUnitValue());
            // A depth z up to and including tf lies in the flange and gets the full width b; any
            // deeper point gets the web width bw. With tf = 150 mm, z = 150 mm returns b and z =
            // 151 mm returns bw.
            ReinforcementWidth = z => z <= tf ? _b : bw;
        }


        public override Func<Length, Calculation<Length>> ReinforcementWidth { get; }

        public override Calculation<Length> Height { get; }


        /// <summary>
        /// Calculates the bending resistance and the compression height x of a T-section for the given steel reinforcement and material properties.
        /// </summary>
        /// <param name="reinforcement">total steel reinforcement in the section</param>
        /// <param name="fyd">calculated yield strength for steel</param>
        /// <param name="fcd">calculated compression limit of concrete</param>
        /// <param name="fck">characteristic compressive strength of concrete</param>
        /// <returns> 
        /// Calculation objects containing all information about calculation steps and final results.
        /// </returns>
        public override (Calculation<Torque>, Calculation<Length>) Get_MRd(CrossSectionReinforcement reinforcement, Pressure fyd, Pressure fcd, Pressure fck)
        {
            // With no steel, x_ULS would be zero, and every strain check below divides by the
            // neutral-axis depth, so empty input is rejected first.
            if (!reinforcement.Any())
            {
                throw new ArgumentException("Section has no reinforcement.");
            }
            // reinforcementArea and d are Calculations; their equation lines are chained into the
            // reported results so the report shows where they came from.
            var reinforcementArea = reinforcement.Area;
            var d = reinforcement.EffectiveHeight;

            string Latex;
            string valueLatex;
            // The four stress-block factors depend only on fck. alpha and beta drive the web-only
            // formulas, while eta and lambda drive the flanged formulas and the numerical
            // fallback.
            var (alpha, beta, eta, lambda) = new StressBlockFactors(fck);

            // Latex and valueLatex hold the steel force term As·fyd in symbol and number form and
            // are reused in several numerators below.
            Latex = $@"{reinforcementArea.Symbol} \cdot f" + "yd".Sub();

            valueLatex = $@"{reinforcementArea.Symbol} \cdot {fyd.ToUnitValue().ToLaTeX(includeUnit: false)}";

            // The first pass assumes that all steel yields and that the compressed block stays
            // within the web: As·fyd = alpha·fcd·bw·x. Example: As = 1500 mm², fyd = 435 MPa,
            // alpha = 0.8, fcd = 20 MPa and bw = 300 mm give x = 652500 N / 4800 N/mm ≈ 136 mm.
            Length x_ultemp = reinforcementArea.Result * fyd.NewtonsPerSquareMeter / (alpha * fcd.NewtonsPerSquareMeter * bw);
            string x_ULSSymbol = $@"x" + "ULS".Sub();
            string x_ULSLatex = $@"\frac{{ {Latex} }}{{ \alpha \cdot f{"cd".Sub()} \cdot {_bw.Symbol} }}";
            string x_ULSValueLatex = $@"\frac{{ {valueLatex} }}{{ {alpha.RoundToDisplayStringLatex(1, 2)} \cdot {fcd.ToUnitValue().ToLaTeX(includeUnit: false)} \cdot {_bw.ResStr} }}";
            Calculation<Length> x_ULS = Calculation<Length>.Success(x_ultemp, x_ULSSymbol, x_ULSLatex, x_ULSValueLatex, x => x.ToUnitValue(1, 0, ""), reinforcementArea.LatexEquationLines);



            // The steel modulus is fixed at 200 GPa. ε_syd = fyd / E_s is the yield strain, e.g.
            // 435 MPa / 200 GPa = 0.002175.
            Pressure E_s = 200.Gigapascals();
            double ε_syd = fyd / E_s;

            Calculation<Torque> MRd;
            bool allYield;
            // The test uses hw because the compression zone starts at the web end; the flange
            // width b only joins in beyond that depth.
            if (x_ULS <= hw) // Can be solved analytically for simple formulation. Initial designation of x can be used for bending capacity.
            {
                // allYield is true only if every layer's strain reaches ε_syd. The strain comes
                // from a linear profile with 0.0035 at the compression edge and zero at x.
                // Example: a layer at depth 550 mm with x = 136 mm gives (550 − 136)/136·0.0035 ≈
                // 0.0107.
                allYield = reinforcement.ReinforcementLayers.All(layer =>
                {
                    double εs = (reinforcement.Height - layer.DistanceToEdge - x_ULS.Result) / x_ULS.Result * 0.0035;
                    var σs = UnitMath.Min(E_s * εs, fyd);

                    return εs >= ε_syd;
                });

                string calcSymbol = $@"M" + "Rd".Sub();
                string calcLatex = $@"{Latex} \cdot \left({d.Symbol} - \beta \cdot {x_ULS.Symbol}\right)";
                string calcValueLatex = $@"{valueLatex} \cdot \left({d.ResStr} - {beta.RoundToDisplayStringLatex(1, 2)} \cdot {x_ULS.ResStr}\right)";
                // The lever arm d − beta·x places the concrete resultant at beta·x from the
                // compression edge. The equation lines of x_ULS and d are appended so that both
                // derivations appear before this step.
                MRd = Calculation<Torque>.Success(
                    reinforcementArea.Result * fyd * (d - beta * x_ULS.Result),
                    calcSymbol,
                    calcLatex, calcValueLatex,
                    x => x.ToUnitValue(1, 0),
                    x_ULS.LatexEquationLines.Concat(d.LatexEquationLines).ToList());
            }
            else
            {
                // fcd_η wraps η·fcd as a symbol-only Calculation so the flanged formulas can print
                // it as one term.
                Calculation<Pressure> fcd_η = Calculation<Pressure>.SymbolOnly(eta * fcd, $@"\eta f" + "cd".Sub(), x => x.ToUnitValue());

                // Flanged closed form: a full-width block of depth λx, minus the empty strip (b −
                // bw)·hw beside the web, must balance As·fyd. Solving gives λx = (As·fyd +
                // η·fcd·(b − bw)·hw)/(η·fcd·b). Example: As·fyd = 1 MN, η·fcd = 20 MPa, b = 1000
                // mm, bw = 300 mm and hw = 100 mm give 2,400,000 N / 20,000 N/mm = 120 mm.
                Calculation<Length> x_PNA = Calculation<Length>.Success(
                    (reinforcementArea.Result * fyd.NewtonsPerSquareMeter + eta * fcd.NewtonsPerSquareMeter * (b - bw) * hw) / (eta * fcd.NewtonsPerSquareMeter * b),
                    $@"\lambda {x_ULSSymbol}",
                    $@"\frac{{ {Latex} - {fcd_η.Symbol} \cdot \left({_b.Symbol}-{_bw.Symbol}\right) \cdot {_hw.Symbol} }}{{ {fcd_η.Symbol} \cdot {_b.Symbol} }}",
                    $@"\frac{{ {valueLatex} - {fcd_η.ResStr} \cdot \left({_b.ResStr}-{_bw.ResStr}\right) \cdot {_hw.ResStr} }}{{ {fcd_η.ResStr} \cdot {_b.ResStr} }}",
                    x => x.ToUnitValue());

                // This is the same yield check as in the web-only branch, except that x_PNA is the
                // depth used in the strain formula.
                allYield = reinforcement.ReinforcementLayers.All(layer =>
                {
                    double εs = (reinforcement.Height - layer.DistanceToEdge - x_PNA.Result) / x_PNA.Result * 0.0035;
                    var σs = UnitMath.Min(E_s * εs, fyd);
                    return εs >= ε_syd;
                });

                // The guard compares the first-pass x_ULS, not x_PNA, against d. It stores an
                // Error calculation, and execution still continues to the yield test below.
                if (x_ULS.Result > d.Result)
                {
                    MRd = Calculation<Torque>.Error(default, "Compressive Zone is larger than the effective height.");
                }
                else
                {
                    
                    string calcSymbol = $@"M" + "Rd".Sub();
                    string calcLatex = $@"{fcd_η.Symbol} \cdot {_b.Symbol} \cdot {x_PNA.Symbol} \cdot \left({d.Symbol}-0.5 \cdot {x_PNA.Symbol}\right) - {fcd_η.Symbol} \cdot \left({_b.Symbol}-{_bw.Symbol}\right) \cdot {_hw.Symbol} \cdot \left({d.Symbol}-0.5 \cdot {_hw.Symbol}\right)";
                    string calcValueLatex = $@"{fcd_η.ResStr} \cdot {_b.ResStr} \cdot {x_PNA.ResStr} \cdot \left({d.ResStr}-0.5 \cdot {x_PNA.ResStr}\right) - {fcd_η.ResStr} \cdot \left({_b.ResStr}-{_bw.ResStr}\right) \cdot {_hw.ResStr} \cdot \left({d.ResStr}-0.5 \cdot {_hw.ResStr}\right)";
                    // Moments are taken about the steel: the full-width block b·x_PNA acts at
                    // lever arm d − 0.5·x_PNA, and the strip beside the web is subtracted at lever
                    // arm d − 0.5·hw.
                    MRd = Calculation<Torque>.Success(
                        eta * fcd * (b * x_PNA) * (d - 0.5 * x_PNA.Result) - eta * fcd * ((b - bw) * hw) * (d - 0.5 * hw),
                        calcSymbol,
                        calcLatex,
                        calcValueLatex,
                        x => x.ToUnitValue(1, 0),
                        x_PNA.LatexEquationLines.Concat(d.LatexEquationLines).ToList());
                }

            }

            // When every layer yields, the closed-form result is returned. In both branches the
            // returned depth is the web-width x_ULS, while the flanged MRd was computed from
            // x_PNA.
            if (allYield)
            {
                return (MRd, x_ULS);
            }

            // Probably more a perfomance issue than a legit non convergence, but necassary as long as the unknown strain approach wasnt adopted for this type of section.
            try
            {
                // Otherwise equilibrium is found numerically. The function returns steel force
                // minus concrete force in kN for a neutral-axis depth x in mm. Brent searches
                // between 1e−6·d and d with accuracy 0.01 and at most 100 iterations. The lower
                // bound keeps x away from zero, where the strain formula would divide by zero.
                double x = Brent.FindRoot(x =>
                {

                    // Steel forces are summed in kN so they can be compared directly with the
                    // concrete force, which is built from fcd in kN/mm² times millimetres.
                    double steelForce = reinforcement.ReinforcementLayers.Sum(layer =>
                    {
                        // Each layer's stress is limited to ±fyd and is otherwise elastic with E_s =
                        // 200 GPa. Layers on the compression side of x get a negative strain, so
                        // they reduce the steel force.
                        double εs = ((reinforcement.Height - layer.DistanceToEdge).Millimeters - x) / x * 0.0035;
                        var σs = UnitMath.Max(UnitMath.Min(E_s * εs, fyd), -fyd);
                        return (σs * layer.Area).Kilonewtons;
                    });
                    // The concrete force has three regimes. If x is within hw, it is
                    // alpha·fcd·bw·x. If the block depth λx is within hw, it is λx·η·fcd·bw.
                    // Beyond that, it is the full-width block minus the strip beside the web.
                    // Example: with hw = 150 mm and λ = 0.8, x = 200 mm gives λx = 160 mm, so the
                    // third form applies.
                    double concreteForce = x <= hw.Millimeters ?
                        (x * alpha * fcd.KilonewtonsPerSquareMillimeter * bw.Millimeters) :
                        lambda * x <= hw.Millimeters ?
                        (lambda * x * eta * fcd.KilonewtonsPerSquareMillimeter * bw.Millimeters) :
                        (lambda * x * eta * fcd.KilonewtonsPerSquareMillimeter * b.Millimeters) - (eta * fcd.KilonewtonsPerSquareMillimeter * (b - bw).Millimeters * hw.Millimeters);

                    // The result is positive while the steel pulls harder than the concrete
                    // pushes; the root is the depth where the two forces balance.
                    return steelForce - concreteForce;
                }, 1E-06 * d.Result.Millimeters, d.Result.Millimeters, 0.01, 100);


                // The root selects the moment formula. Within hw, the concrete resultant sits at
                // beta·x; beyond hw, the lever arms use half of lambdax.
                if (x <= hw.Millimeters)
                {
                    // x_ULS is replaced by the iterated root so that the caller receives the
                    // equilibrium depth. Its text line and note mark the value as coming from
                    // iteration, not from a formula.
                    x_ULS = Calculation<Length>.Custom(x.Millimeters(), new List<LatexEquationLine>() { LatexEquationLine.Text("Overreinforced section, not all reinforcement is yielding.") }, $@"x" + "ULS".Sub(), x => x.ToUnitValue(1, 0), "(Value from numerical iteration)");

                    // This is the same guard as in the closed form: a depth beyond d produces an
                    // Error calculation instead of a moment.
                    if (x_ULS.Result > d.Result)
                    {
                        MRd = Calculation<Torque>.Error(default, "Compressive Zone is larger than the effective height.");
                    }
                    else
                    {
                        // MRd is the sum over layers of clamped stress times area times lever arm
                        // d_i − beta·x. Layers on the compression side have negative stress and
                        // reduce the sum. The value LaTeX is empty, so only the symbolic sum
                        // appears in the report.
                        MRd = Calculation<Torque>.Success(
                        (reinforcement.ReinforcementLayers.Sum(layer =>
                        {
                            var dx = (reinforcement.Height - layer.DistanceToEdge);
                            double εs = (dx - x_ULS.Result) / x_ULS.Result * 0.0035;
                            var σs = UnitMath.Max(UnitMath.Min(E_s * εs, fyd), -fyd);
                            return (σs * layer.Area * (dx - beta * x_ULS.Result)).KilonewtonMeters;
                        })).KilonewtonMeters(),
                        $@"M" + "Rd".Sub(),
                        "\\sum \\left( A" + "s,i".Sub() + " \\cdot \\sigma" + "s,i".Sub() + " \\cdot \\left( d" + "i".Sub() + " - \\beta \\cdot " + x_ULS.Symbol + " \\right) \\right)","",
                        x => x.ToUnitValue(1, 0),
                        d.LatexEquationLines.Concat(x_ULS.LatexEquationLines).ToList()
                        );
                    }
                }
                else
                {
                    x_ULS = Calculation<Length>.Custom(x.Millimeters(), new List<LatexEquationLine>() { LatexEquationLine.Text("Overreinforced section, not all reinforcement is yielding.") }, $@"x" + "ULS".Sub(), x => x.ToUnitValue(1, 0), "(Value from numerical iteration)");
                    // lambdax is built from the same root value x as x_ULS and differs from it
                    // only in its symbol.
                    var lambdax = Calculation<Length>.Custom(x.Millimeters(), new List<LatexEquationLine>() { LatexEquationLine.Text("Overreinforced section, not all reinforcement is yielding.") }, $@"\lambda " + x_ULS.Symbol, x => x.ToUnitValue(1, 0), "(Value from numerical iteration)");

                    if (x_ULS.Result > d.Result)
                    {
                        MRd = Calculation<Torque>.Error(default, "Compressive Zone is larger than the effective height.");
                    }
                    else
                    {
                        // In this branch both the strain and the lever arm of each layer use
                        // lambdax, with the lever arm d_i − 0.5·lambdax.
                        MRd = Calculation<Torque>.Success(
                        (reinforcement.ReinforcementLayers.Sum(layer =>
                        {
                            var dx = (reinforcement.Height - layer.DistanceToEdge);
                            double εs = (dx - lambdax.Result) / lambdax.Result * 0.0035;
                            var σs = UnitMath.Max(UnitMath.Min(E_s * εs, fyd), -fyd);
                            return (σs * layer.Area * (dx - 0.5 * lambdax.Result)).KilonewtonMeters;
                        })).KilonewtonMeters(),
                        $@"M" + "Rd".Sub(),
                        "\\sum \\left( A" + "s,i".Sub() + " \\cdot \\sigma" + "s,i".Sub() + " \\cdot \\left( d" + "i".Sub() + " - 0.5 \\cdot " + lambdax.Symbol + " \\right) \\right)","",
                        x => x.ToUnitValue(1, 0),
                        d.LatexEquationLines.Concat(lambdax.LatexEquationLines).ToList()
                        );
                    }
                }



                // Both iterated branches return the new x_ULS, not the first-pass value.
                return (MRd, x_ULS);
            }
            catch (NonConvergenceException)
            {
                // A NonConvergenceException from the root search passes to the caller unchanged.
                throw;
            }
        }




        /// <summary>
        /// Calculates the minimum longitudinal Reinforcement of a T-section according to Eurocode.
        /// </summary>
        /// <param name="nationalAnnex">direct access to all values and functions from Calculation Approach Table</param>
        /// <param name="considerPureTension">whether the whole flange is considered to be in tension</param>
        /// <returns> 
        /// Calculation objects for the tensile concrete area and the coefficient k_c containing all information about calculation steps and final results.
        /// </returns>

        public override (Calculation<Area>, Calculation<double>) GetMinimumLongitudinalReinforcement732(INationalAnnex nationalAnnex, bool considerPureTension)
        {
            // A_ct is half the flange area when only bending is considered and the whole flange
            // area when considerPureTension is set. Example: tf = 150 mm and b = 1000 mm give
            // 75,000 mm² or 150,000 mm².
            Calculation<Area> A_ct;
            if (!considerPureTension)
            {
                A_ct = Calculation<Area>.Success(
                    0.5 * tf * b,
                    "A" + "ct".Sub(),
                    "0.5 \\cdot " + _tf.Symbol + " \\cdot " + _b.Symbol,
                    "0.5 \\cdot " + _tf.ResStr + " \\cdot " + _b.ResStr,
                    x => x.ToUnitValue());
            }
            else
            {
                A_ct = Calculation<Area>.Success(
                    tf * b,
                    "A" + "ct".Sub(),
                    _tf.Symbol + " \\cdot " + _b.Symbol,
                    _tf.ResStr + " \\cdot " + _b.ResStr,
                    x => x.ToUnitValue());
            }

            // k_c is taken from the national annex method, which is given the flange thickness tf.
            var k_c = nationalAnnex.chp732_k(tf);

            return (A_ct, k_c);
        }

        /// <summary>
        /// The effective tension area is measured from the flange edge. Within tf the width is b;
        /// beyond tf the web width bw is added for the remaining depth. Example: tf = 150 mm, b =
        /// 1000 mm, bw = 300 mm and hc_ef = 200 mm give 150,000 + 50·300 = 165,000 mm². At hc_ef =
        /// tf both branches give the same value.
        /// </summary>
        protected override Calculation<Area> Get_Ac_ef(Calculation<Length> hc_ef)
        {
            if (hc_ef.Result <= tf)
            {
                var Ac_ef = Calculation<Area>.Success(
                (hc_ef) * b,
                "A" + "c,eff".Sub(),
                hc_ef.Symbol + " \\cdot " + _b.Symbol,
                hc_ef.ResStr + " \\cdot " + _b.ResStr,
                x => x.ToUnitValue(), hc_ef.LatexEquationLines);
                return Ac_ef;
            }
            else
            {
                var Ac_ef = Calculation<Area>.Success(
                tf * b + (hc_ef - tf) * bw,
                "A" + "c,eff".Sub(),
                $@"{_tf.Symbol} \cdot {_b.Symbol} + \left({hc_ef.Symbol}-{_tf.Symbol}\right) \cdot {_bw.Symbol}",
                $@"{_tf.ResStr} \cdot {_b.ResStr} + \left({hc_ef.ResStr}-{_tf.ResStr}\right) \cdot {_bw.ResStr}",
                x => x.ToUnitValue(), hc_ef.LatexEquationLines);
                return Ac_ef;
            }
        }

        /// <summary>
        /// The uncracked transformed area is the full flange and web plus (alpha − 1) times all
        /// steel, because the concrete at the bars is already counted once. Both reinforcement sets
        /// are added in full, wherever their layers lie.
        /// </summary>
        public override Calculation<Area> Get_A_I(Calculation<double> alpha, CrossSectionReinforcement reinforcement, CrossSectionReinforcement oppositeReinforcement)
        {

            return Calculation<Area>.Success(b * tf + (bw) * hw + ((alpha - 1) * (reinforcement.Area.Result + oppositeReinforcement.Area.Result)),
                $@"A" + "I".Sub(),
                $@"{_b.Symbol} \cdot {_tf.Symbol} + {_bw.Symbol} \cdot {_hw.Symbol} + \left( {alpha.Symbol}-1 \right) \cdot \left({reinforcement.Area.Symbol} + \right {oppositeReinforcement.Area.Symbol})",
                $@"{_b.ResStr} \cdot {_tf.ResStr} + {_bw.ResStr} \cdot {_hw.ResStr} + \left( {alpha.ResStr}-1 \right) \cdot \left({reinforcement.Area.ResStr} + \right {oppositeReinforcement.Area.ResStr})",
                x => x.ToUnitValue(),
                reinforcement.Area.LatexEquationLines);
        }

        /// <summary>
        /// Cracked transformed area: a layer within depth x_II counts (alpha − 1)·A_s because that
        /// concrete is already in the compressed area. A layer below x_II counts alpha·A_s, since
        /// cracked concrete is not counted there.
        /// </summary>
        public override Calculation<Area> Get_A_II(Calculation<Length> x_II, Calculation<double> alpha, CrossSectionReinforcement reinforcement, CrossSectionReinforcement oppositeReinforcement)
        {
            var steelArea = reinforcement.ReinforcementLayers.Sum(layer =>
            {
                // Main layers store their distance from the opposite edge, so Height −
                // DistanceToEdge converts it to a depth from the compression edge.
                var dx = (Height - layer.DistanceToEdge);
                var val = layer.Area;
                if (dx <= x_II)
                {
                    return ((alpha.Result - 1) * val).SquareMeters;
                }
                else
                {
                    return (alpha * val).SquareMeters;
                }
            }) + oppositeReinforcement.ReinforcementLayers.Sum(layer =>
            {
                // Opposite layers already measure from the compression edge, so DistanceToEdge is
                // used directly and both sets compare against x_II on the same axis.
                var dx = (layer.DistanceToEdge);
                var val = layer.Area;
                if (dx <= x_II)
                {
                    return ((alpha.Result - 1) * val).SquareMeters;
                }
                else
                {
                    return (alpha * val).SquareMeters;
                }
            });

            // A compression zone within the web contributes bw·x_II. Beyond hw, the area is the
            // web part bw·hw plus the full width b over x_II − hw.
            if (x_II <= hw)
            {
                return Calculation<Area>.Success((bw * x_II + steelArea.SquareMeters()),
                $@"A" + "II".Sub(),
                reinforcement.HasMoreThanOneLayer ?
                    $@"{_bw.Symbol} \cdot {x_II.Symbol}
                        + \sum \left({alpha.Symbol} \cdot A{"s,i".Sub()}\right)" :
                    $@"{_bw.Symbol} \cdot {x_II.Symbol}
                        + {alpha.Symbol} \cdot {reinforcement.Area.Symbol}",
                !reinforcement.HasMoreThanOneLayer ?
                    $@"{_bw.ResStr} \cdot {x_II.ResStr}
                        + {alpha.ResStr} \cdot {reinforcement.Area.ResStr}" :
                    $@"{_bw.ResStr} \cdot {x_II.ResStr}
                        + {steelArea.SquareMeters().SquareMillimeters.ToUnitValue(6, 0).ToLaTeX(includeUnit: false)}",
                x => x.ToUnitValue());
            }
            else
            {
                // Example: bw = 300 mm, hw = 450 mm, b = 1000 mm and x_II = 500 mm give 135,000 +
                // 50,000 = 185,000 mm² of concrete.
                var x_IIConcreteArea = bw * hw + b * (x_II - hw);
                var x = x_IIConcreteArea + steelArea.SquareMeters();

                return Calculation<Area>.Success(
                x,
                $@"A" + "II".Sub(),
                reinforcement.HasMoreThanOneLayer ?
                    $@"{_bw.Symbol} \cdot {_hw.Symbol}
                        + \left({x_II.Symbol} - {_hw.Symbol}\right) \cdot {_b.Symbol}
                        + \sum \left({alpha.Symbol} \cdot A{"s,i".Sub()}\right)" :
                    $@"\left({_bw.Symbol} \cdot {_hw.Symbol}
                        + \left({x_II.Symbol} - {_hw.Symbol}\right) \cdot {_b.Symbol}
                        + {alpha.Symbol} \cdot {reinforcement.Area.Symbol}",
                !reinforcement.HasMoreThanOneLayer ?
                    $@"\left({_bw.ResStr} \cdot {_hw.ResStr}
                        + \left({x_II.ResStr} - {_hw.ResStr}\right) \cdot {_b.ResStr}
                        + {alpha.ResStr} \cdot {reinforcement.Area.ResStr}" :
                    $@"\left({_bw.ResStr} \cdot {_hw.ResStr}
                        + \left({x_II.ResStr} - {_hw.ResStr}\right) \cdot {_b.ResStr}
                        + {steelArea.SquareMeters().SquareMillimeters.ToUnitValue(6, 0).ToLaTeX(includeUnit: false)}"
                ,
                x => x.ToUnitValue());
            }
        }

        /// <summary>
        /// The centroid of the uncracked transformed section is measured from the compression edge.
        /// The flange contributes its first moment with its centroid at hw + tf/2, the web with its
        /// centroid at hw/2, and the steel weighted by (alpha − 1). The sum is divided by A_I,
        /// which should come from Get_A_I with the same alpha and reinforcement so that numerator
        /// and denominator match.
        /// </summary>
        public override Calculation<Length> Get_xtp_I(Calculation<Area> A_I, Calculation<double> alpha, CrossSectionReinforcement reinforcement, CrossSectionReinforcement oppositeReinforcement)
        {
            var steel = reinforcement.ReinforcementLayers.Sum(layer =>
            {
                var dx = (Height - layer.DistanceToEdge);
                var val = layer.Area;
                // Each layer's first moment is (alpha − 1)·A_s·depth, summed in m³ and converted
                // back to a Volume below.
                return ((alpha - 1) * val * dx).CubicMeters;
            }) + oppositeReinforcement.ReinforcementLayers.Sum(layer =>
            {
                var dx = (layer.DistanceToEdge);
                var val = layer.Area;
                return ((alpha - 1) * val * dx).CubicMeters;
            });
            // This is the mean depth of the opposite layers; it is only printed as d' in the
            // single-layer value string.
            var averageLayerCentroidDistanceToEdge = oppositeReinforcement.GroupedLayers.DefaultIfEmpty().Average(x => x.DistanceToEdge.Millimeters).Millimeters();

            // Example without steel: b = 1000 mm, tf = 150 mm, hw = 450 mm and bw = 300 mm give
            // (78,750,000 + 30,375,000) mm³ / 285,000 mm² ≈ 383 mm.
            var result = (b * tf * (hw + 0.5 * tf) + bw * hw * 0.5 * hw + steel.CubicMeters()) / (Area)A_I;

            return Calculation<Length>.Success(
                result,
                $@"x" + "CoG,I".Sub(),
                reinforcement.HasMoreThanOneLayer ?
                    $@"\frac
                    {{
                        {_b.Symbol} \cdot {_tf.Symbol} \cdot \left({_hw.Symbol} + 0.5 \cdot {_tf.Symbol}\right)
                        + {_bw.Symbol} \cdot {_hw.Symbol} \cdot 0.5 \cdot {_hw.Symbol}
                        + \sum \left( \left({alpha.Symbol}-1\right) \cdot A{"s,i".Sub()} \cdot d{"i".Sub()} \right)
                    }}{{ {A_I.Symbol} }}" :
                    $@"\frac
                    {{
                        {_b.Symbol} \cdot {_tf.Symbol} \cdot \left({_hw.Symbol} + 0.5 \cdot {_tf.Symbol}\right)
                        + {_bw.Symbol} \cdot {_hw.Symbol} \cdot 0.5 \cdot {_hw.Symbol}
                        + \left({alpha.Symbol}-1\right) \cdot {reinforcement.Area.Symbol} \cdot {reinforcement.EffectiveHeight.Symbol}
                        + \left({alpha.Symbol}-1\right) \cdot {oppositeReinforcement.Area.Symbol} \cdot d'
                    }}{{ {A_I.Symbol} }}" ,
                !reinforcement.HasMoreThanOneLayer ?
                    $@"\frac
                    {{
                        {_b.ResStr} \cdot {_tf.ResStr} \cdot \left({_hw.ResStr} + 0.5 \cdot {_tf.ResStr}\right)
                        + {_bw.ResStr} \cdot {_hw.ResStr} \cdot 0.5 \cdot {_hw.ResStr}
                        + \left({alpha.ResStr}-1\right) \cdot {reinforcement.Area.ResStr} \cdot {reinforcement.EffectiveHeight.ResStr}
                        + \left({alpha.ResStr}-1\right) \cdot {oppositeReinforcement.Area.ResStr} \cdot {averageLayerCentroidDistanceToEdge.ToUnitValue(0,1,"").ToLaTeX(false)}
                    }}{{ {A_I.ResStr} }}" :
                    $@"\frac
                    {{
                        {_b.ResStr} \cdot {_tf.ResStr} \cdot \left({_hw.ResStr} + 0.5 \cdot {_tf.ResStr}\right)
                        + {_bw.ResStr} \cdot {_hw.ResStr} \cdot 0.5 \cdot {_hw.ResStr}
                        + {steel.CubicMeters().CubicMillimeters.ToUnitValue(1, 0).ToLaTeX(false)}
                    }}{{ {A_I.ResStr} }}",
                x => x.ToUnitValue(),
                alpha.LatexEquationLines.Concat(A_I.LatexEquationLines).ToList());
        }

        /// <summary>
        /// This is the centroid of the cracked transformed section. Steel weights follow the same
        /// alpha and (alpha − 1) split as Get_A_II, so A_II should be computed there with the same
        /// x_II.
        /// </summary>
        public override Calculation<Length> Get_xtp_II(Calculation<Length> x_II, Calculation<Area> A_II, Calculation<double> alpha, CrossSectionReinforcement reinforcement, CrossSectionReinforcement oppositeReinforcement)
        {
            var steel = reinforcement.ReinforcementLayers.Sum(layer =>
            {
                var dx = (Height - layer.DistanceToEdge);
                var val = layer.Area;
                if (dx <= x_II)
                {
                    return ((alpha - 1) * val * dx).CubicMeters;
                }
                else
                {
                    return (alpha * val * dx).CubicMeters;
                }
            }) + oppositeReinforcement.ReinforcementLayers.Sum(layer =>
            {
                var dx = (layer.DistanceToEdge);
                var val = layer.Area;
                if (dx <= x_II)
                {
                    return ((alpha - 1) * val * dx).CubicMeters;
                }
                else
                {
                    return (alpha * val * dx).CubicMeters;
                }
            });
            var averageLayerCentroidDistanceToEdge = oppositeReinforcement.GroupedLayers.DefaultIfEmpty().Average(x => x.DistanceToEdge.Millimeters).Millimeters();

            // The strict < here differs from the <= in Get_A_II. At x_II = hw, however, the flange
            // term of the other branch is zero, so both branches give the same centroid.
            if (x_II < hw)
            {
                // The compressed web rectangle bw·x_II has its centroid at x_II/2, which gives the
                // first moment bw·x_II²/2.
                var result = ((bw * x_II / 2d * x_II.Result) + steel.CubicMeters()) / (Area)A_II;

                return Calculation<Length>.Success(
                    result,
                    $@"x" + "CoG,II".Sub(),
                    reinforcement.HasMoreThanOneLayer ?
                        $@"\frac
                        {{
                            \frac{{ {_bw.Symbol} \cdot {x_II.Symbol}^2 }}{{ 2 }}
                            + \sum \left( \left({alpha.Symbol}\right) \cdot A{"s,i".Sub()} \cdot d{"i".Sub()} \right)
                        }}{{ {A_II.Symbol} }}" :
                        $@"\frac
                        {{
                            \frac{{ {_bw.Symbol} \cdot {x_II.Symbol}^2 }}{{ 2 }}
                            + \left({alpha.Symbol}\right) \cdot {reinforcement.Area.Symbol} \cdot {reinforcement.EffectiveHeight.Symbol}
                            + \left({alpha.Symbol}-1\right) \cdot {oppositeReinforcement.Area.Symbol} \cdot d'
                        }}{{ {A_II.Symbol} }}" ,
                    !reinforcement.HasMoreThanOneLayer ?
                        $@"\frac
                        {{
                            \frac{{ {_bw.ResStr} \cdot {x_II.ResStr}^2 }}{{ 2 }}
                            + \left({alpha.ResStr}\right) \cdot {reinforcement.Area.ResStr} \cdot {reinforcement.EffectiveHeight.ResStr}
                            + \left({alpha.ResStr}-1\right) \cdot {oppositeReinforcement.Area.ResStr} \cdot {averageLayerCentroidDistanceToEdge.ToUnitValue(0, 1, "").ToLaTeX(false)}
                        }}{{ {A_II.ResStr} }}" :
                        $@"\frac
                        {{
                            \frac{{ {_bw.ResStr} \cdot {x_II.ResStr}^2 }}{{ 2 }}
                            + {steel.CubicMeters().CubicMillimeters.ToUnitValue(1, 0).ToLaTeX(false)}
                        }}{{ {A_II.ResStr} }}" ,
                    x => x.ToUnitValue(),
                    alpha.LatexEquationLines.Concat(A_II.LatexEquationLines).ToList());
            }
            else
            {
                // The flange overhang (b − bw) over x_II − hw has its centroid at (hw + x_II)/2.
                // The web term bw·x_II²/2 covers the full compressed depth, so together they match
                // the concrete area used in Get_A_II.
                var result = ((b - bw) * (x_II - hw) * (0.5 * (hw + x_II))
                    + (bw * x_II / 2d * x_II.Result)
                    + steel.CubicMeters()) / (Area)A_II;


                return Calculation<Length>.Success(
                    result,
                    $@"x" + "CoG,II".Sub(),
                    reinforcement.HasMoreThanOneLayer ?
                        $@"\frac
                        {{
                            \left({_b.Symbol}-{_bw.Symbol}\right) \cdot \left({x_II.Symbol}-{_hw.Symbol}\right) \cdot 0.5 \left({_hw.Symbol}+{x_II.Symbol}\right)
                            + {_bw.Symbol} \cdot {x_II.Symbol} \cdot 0.5 {x_II.Symbol}
                            + \sum \left( \left({alpha.Symbol}\right) \cdot A{"s,i".Sub()} \cdot d{"i".Sub()} \right)
                        }}{{ {A_II.Symbol} }}" :
                        $@"\frac
                        {{
                            \left({_b.Symbol}-{_bw.Symbol}\right) \cdot \left({x_II.Symbol}-{_hw.Symbol}\right) \cdot 0.5 \left({_hw.Symbol}+{x_II.Symbol}\right)
                            + {_bw.Symbol} \cdot {x_II.Symbol} \cdot 0.5 {x_II.Symbol}
                            + \left({alpha.Symbol}\right) \cdot {reinforcement.Area.Symbol} \cdot {reinforcement.EffectiveHeight.Symbol}
                            + \left({alpha.Symbol}-1\right) \cdot {oppositeReinforcement.Area.Symbol} \cdot d'
                        }}{{ {A_II.Symbol} }}" ,
                    !reinforcement.HasMoreThanOneLayer ?
                        $@"\frac
                        {{
                            \left({_b.ResStr}-{_bw.ResStr}\right) \cdot \left({x_II.ResStr}-{_hw.ResStr}\right) \cdot 0.5 \left({_hw.ResStr}+{x_II.ResStr}\right)
                            + {_bw.ResStr} \cdot {x_II.ResStr} \cdot 0.5 {x_II.ResStr}
                            + \left({alpha.ResStr}\right) \cdot {reinforcement.Area.ResStr} \cdot {reinforcement.EffectiveHeight.ResStr}
                            + \left({alpha.ResStr}-1\right) \cdot {oppositeReinforcement.Area.ResStr} \cdot {averageLayerCentroidDistanceToEdge.ToUnitValue(0, 1, "").ToLaTeX(false)}
                        }}{{ {A_II.ResStr} }}" :
                        $@"\frac
                        {{
                            \left({_b.ResStr}-{_bw.ResStr}\right) \cdot \left({x_II.ResStr}-{_hw.ResStr}\right) \cdot 0.5 \left({_hw.ResStr}+{x_II.ResStr}\right)
                            + {_bw.ResStr} \cdot {x_II.ResStr} \cdot 0.5 {x_II.ResStr}
                            + {steel.CubicMeters().CubicMillimeters.ToUnitValue(1, 0).ToLaTeX(false)}
                        }}{{ {A_II.ResStr} }}" ,
                    x => x.ToUnitValue(),
                    alpha.LatexEquationLines.Concat(A_II.LatexEquationLines).ToList());
            }
        }

        /// <summary>
        /// The cracked neutral-axis depth for pure bending follows from equal first moments, about
        /// the axis, of the compressed concrete and the alpha-weighted steel. With ω1 = As/(bw·d),
        /// the web-only root is x = d·α·ω1·(√(1 + 2/(α·ω1)) − 1). Example: d = 500 mm, bw = 300 mm,
        /// As = 1500 mm² and α = 6 give ω1 = 0.01 and x ≈ 145.8 mm.
        /// </summary>
        protected override Calculation<Length> Get_x_II_OnlyBending(Calculation<double> alpha, CrossSectionReinforcement reinforcement)
        {
            var reinforcementArea = reinforcement.Area;
            var d = reinforcement.EffectiveHeight;
            double ω1 = reinforcementArea / (bw * d.Result);
            Length x_II = d * alpha * ω1 * (Math.Sqrt(1 + 2 / (alpha * ω1)) - 1);

            // The web-only root is kept if it stays within hw; otherwise the flange width enters
            // the zone and the depth is recomputed.
            if (x_II <= hw)
            {
                return Calculation<Length>.Success(
                    x_II,
                    $@"x" + "II".Sub(),
                    $@"-\frac{{ {alpha.Symbol} \cdot {reinforcementArea.Symbol} }}{{ {_bw.Symbol} }} + \sqrt{{ \left( \frac{{ {alpha.Symbol} \cdot {reinforcementArea.Symbol} }}{{ {_bw.Symbol} }} \right)^2 + \frac{{ 2 \cdot {d.Symbol} \cdot {alpha.Symbol} \cdot {reinforcementArea.Symbol} }}{{ {_bw.Symbol} }} }}",
                    $@"-\frac{{ {alpha.ResStr} \cdot {reinforcementArea.ResStr} }}{{ {_bw.ResStr} }} + \sqrt{{ \left( \frac{{ {alpha.ResStr} \cdot {reinforcementArea.ResStr} }}{{ {_bw.ResStr} }} \right)^2 + \frac{{ 2 \cdot {d.ResStr} \cdot {alpha.ResStr} \cdot {reinforcementArea.ResStr} }}{{ {_bw.ResStr} }} }}",
                    x => x.ToUnitValue());
            }
            else
            {
                // Starting from bw·hw·(x − hw/2) + b·(x − hw)²/2 = α·As·(d − x) and multiplying by
                // 2/b gives x² + a·x + c = 0. a and c are its coefficients.
                var a = 2 * bw * hw / b - 2 * hw + 2 * alpha * reinforcementArea / b;
                var c = hw * hw - bw * hw * hw / b - 2 * alpha * reinforcementArea * d.Result / b;
                // The positive root of the quadratic is taken, with a in metres and c in square
                // metres, so the result is in metres.
                x_II = (-a.Meters / 2d + Math.Sqrt(a.Meters * a.Meters / 4d - c.SquareMeters)).Meters();
                return Calculation<Length>.Custom(
                    x_II,
                    $@"x" + "II".Sub(),
                    x => x.ToUnitValue(),
                    "Solved from quadratic equation.");
            }
        }

        /// <summary>
        /// The uncracked second moment about x_tp_I uses the parallel-axis theorem. The flange adds
        /// b·tf³/12 plus b·tf times its squared offset from hw + tf/2; the web adds bw·hw³/12 plus
        /// bw·hw times its offset from hw/2; the steel is weighted by (alpha − 1). x_tp_I should be
        /// the result of Get_xtp_I.
        /// </summary>
        public override Calculation<AreaMomentOfInertia> Get_I_I(Calculation<Length> x_tp_I, Calculation<double> alpha, CrossSectionReinforcement reinforcement, CrossSectionReinforcement oppositeReinforcement)
        {
            var steel = reinforcement.ReinforcementLayers.Sum(layer =>
            {
                var dx = (Height - layer.DistanceToEdge);
                var val = layer.Area;
                // Steel terms are summed as plain doubles in m⁴, each being (alpha − 1)·A_s times
                // the squared distance of its layer from the centroid.
                return (alpha - 1) * val.SquareMeters * (dx - x_tp_I).Meters.Sqr();
            }) + oppositeReinforcement.ReinforcementLayers.Sum(layer =>
            {
                var dx = (layer.DistanceToEdge);
                var val = layer.Area;
                return (alpha - 1) * val.SquareMeters * (dx - x_tp_I).Meters.Sqr();
            });

            // The mean opposite-layer depth is used only for the printed d' value.
            var averageLayerCentroidDistanceToEdge = oppositeReinforcement.GroupedLayers.DefaultIfEmpty().Average(x => x.DistanceToEdge.Millimeters).Millimeters();

            // All terms are added as doubles in metres and converted to m⁴ at the end. The
            // multi-layer value string multiplies the steel sum by 1e12 to show it in mm⁴.
            Calculation<AreaMomentOfInertia> I_I = Calculation<AreaMomentOfInertia>.Success(
                (b.Meters * (tf.Meters).Cub() / 12d + b.Meters * tf.Meters * (hw.Meters + 0.5 * tf.Meters - x_tp_I.Result.Meters).Sqr()
                + bw.Meters * (hw.Meters).Cub() / 12d + bw.Meters * hw.Meters * Math.Pow(x_tp_I.Result.Meters - 0.5 * hw.Meters, 2)
                + steel).MetersToTheFourth(),
                $@"I" + "I".Sub(),
                reinforcement.HasMoreThanOneLayer ?
                $@"\frac{{ {_b.Symbol} \cdot {_tf.Symbol}^3 }}{{ 12 }} + {_b.Symbol} \cdot {_tf.Symbol} \left( {_hw.Symbol} + 0.5 \cdot {_tf.Symbol} - {x_tp_I.Symbol} \right)^2
                    + \frac{{ {_bw.Symbol} \cdot {_hw.Symbol}^3 }}{{ 12 }} + {_bw.Symbol} \cdot {_hw.Symbol} \left( {x_tp_I.Symbol} - 0.5 \cdot {_hw.Symbol} \right)^2
                    + \sum \left( \left({alpha.Symbol}-1\right) A{"s,i".Sub()} \left(d{"i".Sub()}-{x_tp_I.Symbol}\right)^2 \right)"
                :
                $@"\frac{{ {_b.Symbol} \cdot {_tf.Symbol}^3 }}{{ 12 }} + {_b.Symbol} \cdot {_tf.Symbol} \left( {_hw.Symbol} + 0.5 \cdot {_tf.Symbol} - {x_tp_I.Symbol} \right)^2
                    + \frac{{ {_bw.Symbol} \cdot {_hw.Symbol}^3 }}{{ 12 }} + {_bw.Symbol} \cdot {_hw.Symbol} \left( {x_tp_I.Symbol} - 0.5 \cdot {_hw.Symbol} \right)^2
                    + \left({alpha.Symbol}-1\right) {reinforcement.Area.Symbol} \left({reinforcement.EffectiveHeight.Symbol}-{x_tp_I.Symbol}\right)^2
                    + \left({alpha.Symbol}-1\right) {oppositeReinforcement.Area.Symbol} \left(d'-{x_tp_I.Symbol}\right)^2"
                 ,
                !reinforcement.HasMoreThanOneLayer ?
                $@"\frac{{ {_b.ResStr} \cdot {_tf.ResStr}^3 }}{{ 12 }} + {_b.ResStr} \cdot {_tf.ResStr} \left( {_hw.ResStr} + 0.5 \cdot {_tf.ResStr} - {x_tp_I.ResStr} \right)^2
                    + \frac{{ {_bw.ResStr} \cdot {_hw.ResStr}^3 }}{{ 12 }} + {_bw.ResStr} \cdot {_hw.ResStr} \left( {x_tp_I.ResStr} - 0.5 \cdot {_hw.ResStr} \right)^2
                    + \left({alpha.ResStr}-1\right) {reinforcement.Area.ResStr} \left({reinforcement.EffectiveHeight.ResStr}-{x_tp_I.ResStr}\right)^2
                    + \left({alpha.ResStr}-1\right) {oppositeReinforcement.Area.ResStr} \left({averageLayerCentroidDistanceToEdge.ToUnitValue(0, 1, "").ToLaTeX(false)}-{x_tp_I.ResStr}\right)^2"
                :
                $@"\frac{{ {_b.ResStr} \cdot {_tf.ResStr}^3 }}{{ 12 }} + {_b.ResStr} \cdot {_tf.ResStr} \left( {_hw.ResStr} + 0.5 \cdot {_tf.ResStr} - {x_tp_I.ResStr} \right)^2
                    + \frac{{ {_bw.ResStr} \cdot {_hw.ResStr}^3 }}{{ 12 }} + {_bw.ResStr} \cdot {_hw.ResStr} \left( {x_tp_I.ResStr} - 0.5 \cdot {_hw.ResStr} \right)^2
                    + {(steel * 1e12).ToUnitValue(1, 0).ToLaTeX(false)}",
                x => x.ToUnitValue(),
                x_tp_I.LatexEquationLines);
            return I_I;
        }

        /// <summary>
        /// The cracked second moment about x_tp_II weights layers within x_II by alpha − 1 and the
        /// others by alpha, matching Get_A_II and Get_xtp_II. x_tp_II should come from Get_xtp_II
        /// with the same x_II.
        /// </summary>
        protected override Calculation<AreaMomentOfInertia> Get_I_II(Calculation<Length> x_II, Calculation<Length> x_tp_II, Calculation<double> alpha, CrossSectionReinforcement reinforcement, CrossSectionReinforcement oppositeReinforcement)
        {
            var steel = reinforcement.ReinforcementLayers.Sum(layer =>
            {
                var dx = (Height - layer.DistanceToEdge);
                var val = layer.Area;
                if (dx <= x_II)
                {
                    return (alpha - 1) * val.SquareMeters * (dx.Meters - x_tp_II.Result.Meters).Sqr();
                }
                else
                {
                    return alpha * val.SquareMeters * (dx.Meters - x_tp_II.Result.Meters).Sqr();
                }
            }) + oppositeReinforcement.ReinforcementLayers.Sum(layer =>
            {
                var dx = (layer.DistanceToEdge);
                var val = layer.Area;
                if (dx <= x_II)
                {
                    return (alpha - 1) * val.SquareMeters * (dx.Meters - x_tp_II.Result.Meters).Sqr();
                }
                else
                {
                    return alpha * val.SquareMeters * (dx.Meters - x_tp_II.Result.Meters).Sqr();
                }
            });
            var averageLayerCentroidDistanceToEdge = oppositeReinforcement.GroupedLayers.DefaultIfEmpty().Average(x => x.DistanceToEdge.Millimeters).Millimeters();

            // When the compression zone lies within the web, the rectangle bw·x_II about its own
            // centroid at x_II/2 is taken, plus its parallel-axis term, and then the steel sum is
            // added.
            if (x_II <= hw)
            {
                Calculation<AreaMomentOfInertia> I_II = Calculation<AreaMomentOfInertia>.Success(
                    (bw.Meters * (x_II.Result.Meters).Cub() / 12d + bw.Meters * x_II.Result.Meters * (0.5 * x_II.Result.Meters - x_tp_II.Result.Meters).Sqr() + steel).MetersToTheFourth(),
                    $@"I" + "II".Sub(),
                    reinforcement.HasMoreThanOneLayer ?
                    $@"\frac{{ {_b.Symbol} \cdot {x_II.Symbol}^3 }}{{ 3 }}
                        + \sum \left( {alpha.Symbol} \cdot A{"s,i".Sub()} \cdot \left( d{"i".Sub()}-{x_tp_II.Symbol} \right)^2 \right)"
                    :
                    $@"\frac{{ {_b.Symbol} \cdot {x_II.Symbol}^3 }}{{ 3 }}
                        + {alpha.Symbol} \cdot {reinforcement.Area.Symbol} \cdot \left( {reinforcement.EffectiveHeight.Symbol}-{x_tp_II.Symbol} \right)^2
                        + \left({alpha.Symbol}-1\right) \cdot {oppositeReinforcement.Area.Symbol} \cdot \left( d'-{x_tp_II.Symbol} \right)^2"
                    ,
                    !reinforcement.HasMoreThanOneLayer ?
                    $@"\frac{{ {_b.ResStr} \cdot {x_II.ResStr}^3 }}{{ 3 }}
                        + {alpha.ResStr} \cdot {reinforcement.Area.ResStr} \cdot \left( {reinforcement.EffectiveHeight.ResStr}-{x_tp_II.ResStr} \right)^2
                        + \left({alpha.ResStr}-1\right) \cdot {oppositeReinforcement.Area.ResStr} \cdot \left( {averageLayerCentroidDistanceToEdge.ToUnitValue(0, 1, "").ToLaTeX(false)}-{x_tp_II.ResStr} \right)^2"
                    :
                    $@"\frac{{ {_b.ResStr} \cdot {x_II.ResStr}^3 }}{{ 3 }}
                        + {(steel * 1e12).ToUnitValue(1, 0).ToLaTeX(false)}",
                    x => x.ToUnitValue(),
                    x_II.LatexEquationLines);

                return I_II;
            }
            else
            {
                Calculation<AreaMomentOfInertia> I_II = Calculation<AreaMomentOfInertia>.Success(
                    ((b - bw).Meters * (tf.Meters).Cub() / 12d + (b - bw).Meters * tf.Meters * (x_II.Result.Meters - 0.5 * tf.Meters).Sqr()
                    + b.Meters * (x_II.Result.Meters).Cub() / 12d + b.Meters * x_II.Result.Meters * (0.5 * x_II.Result.Meters - x_tp_II.Result.Meters).Sqr()
                    + steel).MetersToTheFourth(),
                    $@"I" + "II".Sub(),
                    reinforcement.HasMoreThanOneLayer ?
                    $@"
                        \frac{{ \left( {_b.Symbol} - {_bw.Symbol} \right) \cdot {_tf.Symbol}^3 }}{{ 12 }}
                        + \left( {_b.Symbol} - {_bw.Symbol} \right) \cdot {_tf.Symbol} \cdot \left( {x_II.Symbol} - 0.5 \cdot {_tf.Symbol} \right)^2
                        + \frac{{ {_b.Symbol} \cdot {x_II.Symbol}^3 }}{{ 12 }}
                        + {_b.Symbol} \cdot {x_II.Symbol} \cdot \left(0.5 \cdot {x_II.Symbol} - {x_tp_II.Symbol} \right)^2
                        + \sum \left( {alpha.Symbol} \cdot A{"s,i".Sub()} \cdot \left( d{"i".Sub()}-{x_tp_II.Symbol} \right)^2 \right)"
                    :
                    $@"
                        \frac{{ \left( {_b.Symbol} - {_bw.Symbol} \right) \cdot {_tf.Symbol}^3 }}{{ 12 }}
                        + \left( {_b.Symbol} - {_bw.Symbol} \right) \cdot {_tf.Symbol} \cdot \left( {x_II.Symbol} - 0.5 \cdot {_tf.Symbol} \right)^2
                        + \frac{{ {_b.Symbol} \cdot {x_II.Symbol}^3 }}{{ 12 }}
                        + {_b.Symbol} \cdot {x_II.Symbol} \cdot \left(0.5 \cdot {x_II.Symbol} - {x_tp_II.Symbol} \right)^2
                        + {alpha.Symbol} \cdot {reinforcement.Area.Symbol} \cdot \left( {reinforcement.EffectiveHeight.Symbol}-{x_tp_II.Symbol} \right)^2"
                    ,
                    !reinforcement.HasMoreThanOneLayer ?
                    $@"
                        \frac{{ \left( {_b.ResStr} - {_bw.ResStr} \right) \cdot {_tf.ResStr}^3 }}{{ 12 }}
                        + \left( {_b.ResStr} - {_bw.ResStr} \right) \cdot {_tf.ResStr} \cdot \left( {x_II.ResStr} - 0.5 \cdot {_tf.ResStr} \right)^2
                        + \frac{{ {_b.ResStr} \cdot {x_II.ResStr}^3 }}{{ 12 }}
                        + {_b.ResStr} \cdot {x_II.ResStr} \cdot \left(0.5 \cdot {x_II.ResStr} - {x_tp_II.ResStr} \right)^2
                        + {alpha.ResStr} \cdot {reinforcement.Area.ResStr} \cdot \left( {reinforcement.EffectiveHeight.ResStr}-{x_tp_II.ResStr} \right)^2"
                    :
                    $@"
                        \frac{{ \left( {_b.ResStr} - {_bw.ResStr} \right) \cdot {_tf.ResStr}^3 }}{{ 12 }}
                        + \left( {_b.ResStr} - {_bw.ResStr} \right) \cdot {_tf.ResStr} \cdot \left( {x_II.ResStr} - 0.5 \cdot {_tf.ResStr} \right)^2
                        + \frac{{ {_b.ResStr} \cdot {x_II.ResStr}^3 }}{{ 12 }}
                        + {_b.ResStr} \cdot {x_II.ResStr} \cdot \left(0.5 \cdot {x_II.ResStr} - {x_tp_II.ResStr} \right)^2
                        + {(steel * 1e12).ToUnitValue(1, 0).ToLaTeX(false)}",
                    x =>x.ToUnitValue(),
                    x_II.LatexEquationLines);

                return I_II;
            }
        }
    }
}

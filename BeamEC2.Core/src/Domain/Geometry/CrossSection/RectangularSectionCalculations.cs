/*
 * Computes design and serviceability quantities for a rectangular reinforced-concrete section of
 * web width b and height h. Get_MRd finds the neutral axis from a concrete stress block and
 * returns the ultimate moment. It uses a closed-form depth when every layer yields and a Brent
 * root search otherwise. The other methods build transformed-section values for the uncracked
 * state I (the whole b·h) and the cracked state II (only b·x_II): areas, centroid depths from the
 * top edge, and second moments. Their parameters set the call order: A_I, then xtp_I, then I_I;
 * and x_II before A_II, xtp_II and I_II. Each result is a Calculation holding the value, LaTeX
 * symbolic and numeric strings, and the equation lines of its inputs for the report.
 */
using BeamEC2.Core.Eurocode.NationalAnnex;
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Core.Reporting;
using BeamEC2.Utilities.Extensions;
using MathNet.Numerics;
using MathNet.Numerics.RootFinding;
using System;
using System.Linq;
using UnitsNet;

namespace BeamEC2.Core.Domain.Geometry.CrossSection;

/// <summary>
/// Main reinforcement depth is Height minus each layer's edge distance, and opposite reinforcement
/// depth is the edge distance itself. Every depth here is therefore measured from the edge where
/// Get_MRd applies the concrete strain of 0.0035.
/// </summary>
public class RectangularSectionCalculations : ConcreteSectionCalculationsBase
{
    /// <summary>
    /// Width is independent of depth for a rectangle, so any argument returns the web width. Zero
    /// is passed only to read that width.
    /// </summary>
    Calculation<Length> _b => ReinforcementWidth(Length.Zero);

    /// <summary>
    /// Height under a short name, so the LaTeX strings can read _h.Symbol and _h.ResStr next to _b.
    /// </summary>
    Calculation<Length> _h => Height;

    /// <summary>
    /// Bare width used in arithmetic. Only the Calculation wrappers feed the report strings.
    /// </summary>
    Length b => _b.Result;

    /// <summary>
    /// Reads Height directly, so it always equals _h.Result.
    /// </summary>
    Length h => Height.Result;

    /// <summary>
    /// Both dimensions are fixed from the section at construction, so every method sees the same b
    /// and h.
    /// </summary>
    public RectangularSectionCalculations(RectangularSection section)
    {
        // The lambda ignores its length argument and builds a new symbol-only calculation of the
        // web width on each call, so each read of _b creates a new wrapper.
        ReinforcementWidth = _ => Calculation<Length>.SymbolOnly(section.WebWidth, "b", x => x.ToUnitValue());
        // Height is created once here, unlike the width, which is rebuilt on each call.
        Height = Calculation<Length>.SymbolOnly(section.Height, "h", x => x.ToUnitValue());
    }

    /// <summary>
    /// Get-only overrides of the base members, assigned only in the constructor.
    /// </summary>
    public override Func<Length, Calculation<Length>> ReinforcementWidth { get; }

    public override Calculation<Length> Height { get; }

    #region public

    /// <summary>
    /// Returns the design moment resistance together with the neutral-axis depth x used to get it.
    /// When x exceeds the effective height, the moment is an error result with zero value. The x
    /// calculation is returned on every non-throwing path, so the caller can still display it.
    /// </summary>
    public override (Calculation<Torque>, Calculation<Length>) Get_MRd(
        CrossSectionReinforcement reinforcement,
        Pressure fyd,
        Pressure fcd,
        Pressure fck)
    {
        // An empty reinforcement set would make x zero and divide by zero in the strain checks.
        if (!reinforcement.Any()) throw new ArgumentException("Section has no reinforcement.");
        // Total area of all layers. It drives the closed-form depth and the single As·fyd product
        // on the fast path.
        var reinforcementArea = reinforcement.Area;
        // Effective height d. It is the base of the lever arm, the upper bound of the root search
        // and the limit in the x > d guard.
        var d = reinforcement.EffectiveHeight;

        // The As·fyd term in symbolic form, with the substituted form on the next line. Both are
        // reused in the x_ULS and MRd expressions.
        var nomLHSStr = $@"{reinforcementArea.Symbol} \cdot f{"yd".Sub()}";
        var nomLHSStrWithRes = $@"{reinforcementArea.ResStr} \cdot {fyd.ToUnitValue().ToLaTeX()}";
        // Only alpha and beta are needed from the factors built from fck. The other two components
        // of the deconstruction are discarded.
        var (alpha, beta, _, _) = new StressBlockFactors(fck);

        // Force balance As·fyd = alpha·fcd·b·x. The SI units cancel to a length.
        var x_ULS = reinforcementArea.Result * fyd.NewtonsPerSquareMeter / (alpha * fcd.NewtonsPerSquareMeter * b);
        // Symbol, symbolic fraction and substituted fraction for x_ULS, in the same three-part
        // pattern used by every Calculation in this class.
        var x_ULSStrSym = $@"x{"ULS".Sub()}";
        var x_ULSStr = $@"\frac{{ {nomLHSStr} }}{{ \alpha \cdot f{"cd".Sub()} \cdot {_b.Symbol} }}";
        var x_ULSStrWithRes =
            $@"\frac{{ {nomLHSStrWithRes} }}{{ {alpha.RoundToDisplayStringLatex()} \cdot {fcd.ToUnitValue().ToLaTeX()} \cdot {_b.ResStr} }}";

        // Carries the area's equation lines, so the report shows how As was obtained before it
        // shows x_ULS.
        var x_ULSCalc = Calculation<Length>.Success(x_ULS, x_ULSStrSym, x_ULSStr, x_ULSStrWithRes, x => x.ToUnitValue(1),
            reinforcementArea.LatexEquationLines);

        // Steel modulus is fixed at 200 GPa rather than taken from the material.
        var E_s = 200.Gigapascals();
        // Yield strain as a plain ratio. Example: 435 MPa / 200 GPa = 0.002175.
        var ε_syd = fyd / E_s;

        // Fast path: every layer's strain must reach the yield strain fyd/Es. Only then does the
        // closed-form x_ULS = As·fyd/(alpha·fcd·b) hold. Example: As = 1000 mm², fyd = 435 MPa,
        // alpha = 0.85, fcd = 20 MPa, b = 300 mm gives x ≈ 85 mm.
        if (reinforcement.ReinforcementLayers.All(layer =>
            {
                // Depth of this one layer from the top edge. The outer d is the effective height
                // of the whole set.
                Length d = reinforcement.Height - layer.DistanceToEdge;
                // Strain from similar triangles with a concrete edge strain of 0.0035. Example: d
                // = 500 mm, x = 100 mm gives εs = 400/100 · 0.0035 = 0.014.
                var ε_s = (d - x_ULSCalc.Result) / x_ULSCalc.Result * 0.0035;
                var fsd = UnitMath.Min(E_s * ε_s, fyd);
                // One layer below the yield strain is enough to send the method to the numerical
                // path. A layer above x also fails this check, because its strain is negative.
                return ε_s >= ε_syd;
            }))
        {
            // Lever arm d − beta·x, where beta·x locates the compression resultant below the top
            // edge.
            var MRd = reinforcementArea.Result * fyd * (d - beta * x_ULSCalc.Result);

            // A compression block deeper than d means the lever-arm model does not apply. The
            // result is reported as an error with zero moment, while x is still returned for
            // display.
            return x_ULSCalc.Result > d.Result
                ? (
                    Calculation<Torque>.Error(Torque.Zero, "Compressive Zone is larger than the effective height."),
                    x_ULSCalc
                )
                : (
                    Calculation<Torque>.Success(
                        value: MRd,
                        symbol: $@"M{"Rd".Sub()}",
                        symbolicExpression: @$"{nomLHSStr} \cdot \left( {d.Symbol} - \beta \cdot {x_ULSCalc.Symbol} \right)",
                        numericExpression: @$"{nomLHSStrWithRes} \cdot \left( {d.ResStr} - {beta.RoundToDisplayStringLatex()} \cdot {x_ULSCalc.ResStr} \right)",
                        resFormat: x => x.ToUnitValue(1),
                        x_ULSCalc.LatexEquationLines.Concat(d.LatexEquationLines).ToList()),
                    x_ULSCalc
                );
        }

        // in overreinforced cases, the reinforcement is not yielding. We need to calculate x_ULS differently.
        try
        {
            // Solves force equilibrium for x in millimetres: the sum of layer forces (stress
            // limited to ±fyd, in kN) minus alpha·fcd·b·x (kN) must be zero. Both terms are in kN,
            // so the root is the neutral axis depth in mm.
            var x_ULSInMillimeter = Brent.FindRoot(x => reinforcement.ReinforcementLayers.Sum(layer =>
            {
                // The solver passes x as a plain double in millimetres, so depth is taken in
                // millimetres too.
                Length d = reinforcement.Height - layer.DistanceToEdge;
                // Linear strain from a concrete edge strain of 0.0035 at x. A layer above x gets
                // negative strain, so it is compressed rather than tensioned.
                var ε_s = (d.Millimeters - x) / x * 0.0035;
                // Elastic stress Es·εs, clamped to ±fyd. Example: εs = 0.001 gives 200 MPa, and εs
                // = 0.004 gives 800 MPa, which is capped at fyd = 435 MPa.
                var fsd = UnitMath.Max(UnitMath.Min(E_s * ε_s, fyd), -fyd);
                // Layer force in kN. The concrete term uses kN/mm² · mm · mm, which is also kN, so
                // the residual is in one unit.
                return (fsd * layer.Area).Kilonewtons;
            }) - x * alpha * fcd.KilonewtonsPerSquareMillimeter * b.Millimeters,
            1e-6 * d.Result.Millimeters, d.Result.Millimeters, 0.01);

            // The root search covers 1e-6·d to d with 0.01 mm accuracy, and the small lower bound
            // keeps x away from zero, where the strain division fails. The result replaces the
            // closed-form x_ULSCalc, and its equation lines become a text note because there is no
            // closed form to show.
            x_ULSCalc =
                Calculation<Length>.Custom(
                    x_ULSInMillimeter.Millimeters(),
                    [LatexEquationLine.Text("Overreinforced section, not all reinforcement is yielding.")],
                    x_ULSStrSym,
                    x => x.ToUnitValue(1),
                    "(Value from numerical iteration)");

            // Moment is summed per layer, with each layer's own stress and its lever arm d_i −
            // beta·x about the compression resultant. The capped stresses differ between layers,
            // so a single As·fyd product cannot be used here.
            var MRd =
                reinforcement.ReinforcementLayers.Sum(layer =>
                {
                    // Depth and stress are recomputed per layer from the converged x, with the
                    // same clamp as the residual function, so the moment matches the equilibrium
                    // just found.
                    Length d = reinforcement.Height - layer.DistanceToEdge;

                    var ε_s = (d - x_ULSCalc.Result) / x_ULSCalc.Result * 0.0035;
                    var fsd = UnitMath.Max(UnitMath.Min(E_s * ε_s, fyd), -fyd);

                    // Each term is a kN·m double, and the sum is wrapped back into a Torque.
                    // Example: 1000 mm² at 300 MPa with a 0.4 m lever arm gives 300 kN · 0.4 m =
                    // 120 kN·m.
                    return (fsd * layer.Area * (d - beta * x_ULSCalc.Result)).KilonewtonMeters;
                }).KilonewtonMeters();

            // The numeric expression is empty because the per-layer sum has no single substituted
            // form. The report shows the symbolic sum and the final value.
            return x_ULSCalc.Result > d.Result
                ? (
                    Calculation<Torque>.Error(Torque.Zero, "Compressive Zone is larger than the effective height."),
                    x_ULSCalc
                )
                : (
                    Calculation<Torque>.Success(
                        MRd, $@"M{"Rd".Sub()}",
                        $@"\sum \left( A{"s,i".Sub()} \cdot \sigma{"s,i".Sub()} \cdot \left( d{"i".Sub()} - \beta \cdot {x_ULSCalc.Symbol} \right) \right)",
                        "",
                        x => x.ToUnitValue(1),
                        x_ULSCalc.LatexEquationLines.Concat(d.LatexEquationLines).ToList()),
                    x_ULSCalc);
        }
        catch (MathNet.Numerics.NonConvergenceException)
        {
            // Non-convergence of the root search reaches the caller unchanged.
            throw;
        }
    }

    /// <summary>
    /// Returns the concrete tension area Act and a value supplied by the national annex. The
    /// minimum steel area itself is not formed here.
    /// </summary>
    public override (Calculation<Area>, Calculation<double>) GetMinimumLongitudinalReinforcement732(
        INationalAnnex nationalAnnex, bool considerPureTension)
    {
        // Without pure tension, Act is half the section (the tension zone under bending). Under
        // pure tension it is the full b·h. Example: h = 600 mm, b = 300 mm gives 90 000 mm² under
        // bending and 180 000 mm² under pure tension.
        var AcMin = !considerPureTension
            ? Calculation<Area>.Success(
                value: 0.5 * h * b,
                symbol: $"A{"ct".Sub()}",
                symbolicExpression: "0.5 \\cdot " + Height.Symbol + " \\cdot " + _b.Symbol,
                numericExpression: "0.5 \\cdot " + Height.ResStr + " \\cdot " + _b.ResStr,
                resFormat: x => x.ToUnitValue())
            : Calculation<Area>.Success(
                value: h * b,
                symbol: $"A{"ct".Sub()}",
                symbolicExpression: Height.Symbol + " \\cdot " + _b.Symbol,
                numericExpression: Height.ResStr + " \\cdot " + _b.ResStr,
                resFormat: x => x.ToUnitValue());

        // The whole Height calculation is passed, so the annex receives both the value and its
        // symbols.
        var k = nationalAnnex.chp732_k(Height);

        // The pure-tension flag changes only Act. The annex value is the same in both cases.
        return (AcMin, k);
    }

    #endregion
    #region protected

    /// <summary>
    /// Effective tension area as hc_ef·b, valid because the width is constant at every depth.
    /// Example: hc_ef = 100 mm and b = 300 mm give 30 000 mm². The lines that derive hc_ef are
    /// carried into the result.
    /// </summary>
    protected override Calculation<Area> Get_Ac_ef(Calculation<Length> hc_ef)
    {
        var Ac_ef = Calculation<Area>.Success(
            value: hc_ef.Result * b,
            symbol: $"A{"c,eff".Sub()}",
            symbolicExpression: hc_ef.Symbol + " \\cdot " + _b.Symbol,
            numericExpression: hc_ef.ResStr + " \\cdot " + _b.ResStr,
            resFormat: x => x.ToUnitValue(),
            hc_ef.LatexEquationLines);

        return Ac_ef;
    }

    /// <summary>
    /// Transformed uncracked area: the gross b·h plus (alpha − 1) times all steel, because the
    /// concrete each bar occupies is already in b·h. Example: b = 300 mm, h = 600 mm, alpha = 7, As
    /// = 1000 mm² and no opposite steel give 180 000 + 6·1000 = 186 000 mm².
    /// </summary>
    public override Calculation<Area> Get_A_I(
        Calculation<double> alpha,
        CrossSectionReinforcement reinforcement,
        CrossSectionReinforcement oppositeReinforcement)
    {
        // Only the main reinforcement's equation lines are attached. The opposite area appears
        // only in the strings.
        var A_I = Calculation<Area>.Success(
            (b * h) + ((alpha.Result - 1) * (reinforcement.Area.Result + oppositeReinforcement.Area.Result)),
            $@"A{"I".Sub()}",
            @$"{_b.Symbol} \cdot {_h.Symbol} + \left({alpha.Symbol}-1\right) \left({reinforcement.Area.Symbol} + {oppositeReinforcement.Area.Symbol}\right)",
            @$"{_b.ResStr} \cdot {_h.ResStr} + \left({alpha.ResStr}-1\right) \left({reinforcement.Area.ResStr} + {oppositeReinforcement.Area.ResStr}\right)",
            x => x.ToUnitValue(),
            reinforcement.Area.LatexEquationLines);

        return A_I;
    }

    /// <summary>
    /// Transformed cracked area: the compression block b·x_II plus the weighted steel. x_II must be
    /// known first, because it also decides each layer's weight.
    /// </summary>
    public override Calculation<Area> Get_A_II(
        Calculation<Length> x_II,
        Calculation<double> alpha,
        CrossSectionReinforcement reinforcement,
        CrossSectionReinforcement oppositeReinforcement)
    {
        // Both sums are plain square metres, added and then wrapped back into an Area.
        var sumA_s =
            (reinforcement.ReinforcementLayers.Sum(layer =>
             {
                 // Main reinforcement is measured from the opposite edge, so depth is Height minus
                 // its edge distance. Opposite reinforcement uses its edge distance directly as
                 // depth.
                 Length dist = Height - layer.DistanceToEdge;
                 Area layerArea = layer.Area;
                 // Layers below the neutral axis count alpha·As (cracked concrete is excluded).
                 // Layers inside the compression zone count (alpha − 1)·As, because the concrete
                 // they displace is already in b·x_II.
                 return dist > x_II ? (alpha * layerArea).SquareMeters : ((alpha - 1) * layerArea).SquareMeters;
             })
             + oppositeReinforcement.ReinforcementLayers.Sum(layer =>
             {
                 Length dist = layer.DistanceToEdge;
                 Area layerArea = layer.Area;
                 // The comparison is strict, so a layer lying exactly at x_II counts with alpha −
                 // 1.
                 return dist > x_II ? (alpha * layerArea).SquareMeters : ((alpha - 1) * layerArea).SquareMeters;
             }))
            .SquareMeters();

        // With a single main layer the report shows the symbolic alpha·As form. The value is still
        // sumA_s, which switches to alpha − 1 for layers in compression.
        if (!reinforcement.HasMoreThanOneLayer)
            return Calculation<Area>.Success(
                value: b * x_II + sumA_s,
                symbol: $@"A{"II".Sub()}",
                symbolicExpression: @$"{_b.Symbol} \cdot {x_II.Symbol} + {alpha.Symbol} \cdot {reinforcement.Area.Symbol}",
                numericExpression: @$"{_b.ResStr} \cdot {x_II.ResStr} + {alpha.ResStr} \cdot {reinforcement.Area.ResStr}",
                resFormat: x => x.ToUnitValue(),
                reinforcement.Area.LatexEquationLines);

        // With several main layers the value is the same b·x_II + sumA_s. Only the report form
        // changes.
        var A_II = b * x_II + sumA_s;

        var symbol = $@"A{"II".Sub()}";
        // The symbolic form writes alpha·As,i. The numeric form shows the whole steel term as one
        // mm² figure taken from sumA_s.
        var symbolicExpression = $@"{_b.Symbol} \cdot {x_II.Symbol} + \sum \left( {alpha.Symbol} \cdot A{"s,i".Sub()} \right)";
        var numericExpression = $@"{_b.ResStr} \cdot {x_II.ResStr} + {sumA_s.SquareMillimeters.ToUnitValue(6, 0).ToLaTeX()}";

        return Calculation<Area>.Success(A_II, symbol, symbolicExpression, numericExpression, x => x.ToUnitValue(), reinforcement.Area.LatexEquationLines);
    }

    /// <summary>
    /// Depth of the uncracked transformed centroid from the top edge: first moments of concrete and
    /// steel divided by A_I. Example: b = 300 mm, h = 600 mm, alpha = 7, As = 1000 mm² at d = 550
    /// mm and A_I = 186 000 mm² give (54 000 000 + 6·1000·550) / 186 000 ≈ 308 mm.
    /// </summary>
    public override Calculation<Length> Get_xtp_I(
        Calculation<Area> A_I,
        Calculation<double> alpha,
        CrossSectionReinforcement reinforcement,
        CrossSectionReinforcement oppositeReinforcement)
    {
        var geometricOrQuadraticMomentSum =
            (reinforcement.ReinforcementLayers.Sum(layer =>
            {
                Length d = Height - layer.DistanceToEdge;
                Area As = layer.Area;
                return ((alpha - 1) * As * d).CubicMeters;
            })
            + oppositeReinforcement.ReinforcementLayers.Sum(layer =>
            {
                Length d = layer.DistanceToEdge;
                Area As = layer.Area;
                return ((alpha - 1) * As * d).CubicMeters;
            }))
            .CubicMeters();

        // Opposite layers' mean edge distance, used only for the report string. DefaultIfEmpty
        // keeps Average from throwing when there is no opposite steel.
        var d_opp = oppositeReinforcement.GroupedLayers.DefaultIfEmpty().Average(x => x.DistanceToEdge.Millimeters)
            .Millimeters();
        // First moment of the concrete about the top edge, b·h²/2, plus the (alpha − 1)·As·d of
        // each bar, divided by the transformed area.
        var xtp_I = (((b * h * h) / 2) + geometricOrQuadraticMomentSum) / A_I.Result;

        // The single-layer form shows the main steel at its effective height and the opposite
        // steel at d'. The numeric version puts the mean opposite edge distance in place of d'.
        var symbol = $"x{"I".Sub()}";
        var symbolicExpression = !reinforcement.HasMoreThanOneLayer
            ? $@"\frac
                    {{
                        \frac{{ {_b.Symbol} \cdot {_h.Symbol}^2 }}{{ 2 }}
                        + \left({alpha.Symbol}-1\right) \cdot {reinforcement.Area.Symbol} \cdot {reinforcement.EffectiveHeight.Symbol}
                        + \left({alpha.Symbol}-1\right) \cdot {oppositeReinforcement.Area.Symbol} \cdot d'
                    }}{{ {A_I.Symbol} }}"
            : $@"\frac
                    {{
                        \frac{{ {_b.Symbol} \cdot {_h.Symbol}^2 }}{{ 2 }}
                        + \sum \left( \left({alpha.Symbol}-1\right) \cdot A{"s,i".Sub()} \cdot d{"i".Sub()} \right)
                    }}{{ {A_I.Symbol} }}";
        // The multi-layer numeric form prints the summed steel first moment as one value in mm³.
        var numericExpression = !reinforcement.HasMoreThanOneLayer
            ? $@"\frac
                    {{
                        \frac{{ {_b.ResStr} \cdot {_h.ResStr}^2 }}{{ 2 }}
                        + \left({alpha.ResStr}-1\right) \cdot {reinforcement.Area.ResStr} \cdot {reinforcement.EffectiveHeight.ResStr}
                        + \left({alpha.ResStr}-1\right) \cdot {oppositeReinforcement.Area.ResStr} \cdot {d_opp.ToUnitValue().ToLaTeX()}
                    }}{{ {A_I.ResStr} }}"
            : $@"\frac
                    {{
                        \frac{{ {_b.ResStr} \cdot {_h.ResStr}^2 }}{{ 2 }}
                        + {geometricOrQuadraticMomentSum.CubicMillimeters.ToUnitValue(1, 0).ToLaTeX()}
                    }}{{ {A_I.ResStr} }}";

        // Carries the alpha and A_I derivation lines.
        return Calculation<Length>.Success(xtp_I, symbol, symbolicExpression, numericExpression, x => x.ToUnitValue(),
            alpha.LatexEquationLines.Concat(A_I.LatexEquationLines).ToList());
    }

    /// <summary>
    /// Depth of the cracked transformed centroid from the top edge: first moments of the
    /// compression block and the weighted steel divided by A_II. The x_II given here must be the
    /// one used for A_II; otherwise area and moment split the layers differently.
    /// </summary>
    public override Calculation<Length> Get_xtp_II(
        Calculation<Length> x_II,
        Calculation<Area> A_II,
        Calculation<double> alpha,
        CrossSectionReinforcement reinforcement,
        CrossSectionReinforcement oppositeReinforcement)
    {
        var geometricOrQuadraticMomentSum =
            (reinforcement.ReinforcementLayers.Sum(layer =>
                           {
                               Length d = Height - layer.DistanceToEdge;
                               Area As = layer.Area;
                               // Same tension/compression split as in the cracked area, so the
                               // first moment matches A_II and the centroid is consistent.
                               return d > x_II ? (alpha * As * d).CubicMeters : ((alpha - 1) * As * d).CubicMeters;
                           })
                           + oppositeReinforcement.ReinforcementLayers.Sum(layer =>
                           {
                               Length d = layer.DistanceToEdge;
                               Area As = layer.Area;
                               return d > x_II ? (alpha * As * d).CubicMeters : ((alpha - 1) * As * d).CubicMeters;
                           }))
        .CubicMeters();

        // As in Get_xtp_I, the mean opposite edge distance is computed only for the report
        // strings.
        var d_opp = oppositeReinforcement.GroupedLayers.DefaultIfEmpty().Average(x => x.DistanceToEdge.Millimeters)
            .Millimeters();
        // Only the b·x_II compression block of concrete contributes. Its centroid lies at x_II/2.
        var xtp_II = ((b * x_II * x_II.Result / 2) + geometricOrQuadraticMomentSum) / A_II.Result;

        var symbol = $"x{"CoG,II".Sub()}";
        // With one main layer, the report picks the alpha or the alpha − 1 form by comparing the
        // effective height with x_II, following the same test as the value.
        var symbolicExpression = !reinforcement.HasMoreThanOneLayer
            ? reinforcement.EffectiveHeight.Result > x_II // Bemessungsdicke größer als ideelle Druckzonenhöhe
                       ? $@"\frac
                        {{
                            \frac{{ {_b.Symbol} \cdot {x_II.Symbol}^2 }}{{ 2 }}
                            + {alpha.Symbol} \cdot {reinforcement.Area.Symbol} \cdot {reinforcement.EffectiveHeight.Symbol}
                            + \left({alpha.Symbol}-1\right) \cdot {oppositeReinforcement.Area.Symbol} \cdot d'
                        }}{{ {A_II.Symbol} }}"
                       : $@"\frac
                        {{
                            \frac{{ {_b.Symbol} \cdot {x_II.Symbol}^2 }}{{ 2 }}
                            + \left({alpha.Symbol}-1\right) \cdot {reinforcement.Area.Symbol} \cdot {reinforcement.EffectiveHeight.Symbol}
                            + \left({alpha.Symbol}-1\right) \cdot {oppositeReinforcement.Area.Symbol} \cdot d'
                        }}{{ {A_II.Symbol} }}"
            : $@"\frac
                    {{
                        \frac{{ {_b.Symbol} \cdot {x_II.Symbol}^2 }}{{ 2 }}
                        + \sum \left( \left({alpha.Symbol}\right) \cdot A{"s,i".Sub()} \cdot d{"i".Sub()} \right)
                    }}{{ {A_II.Symbol} }}";
        var numericExpression = !reinforcement.HasMoreThanOneLayer
            ? reinforcement.EffectiveHeight.Result > x_II
                       ? $@"\frac
                        {{
                            \frac{{ {_b.ResStr} \cdot {x_II.ResStr}^2 }}{{ 2 }}
                            + {alpha.ResStr} \cdot {reinforcement.Area.ResStr} \cdot {reinforcement.EffectiveHeight.ResStr}
                            + \left({alpha.ResStr}-1\right) \cdot {oppositeReinforcement.Area.ResStr} \cdot {d_opp.ToUnitValue().ToLaTeX()}
                        }}{{ {A_II.ResStr} }}"
                       : $@"\frac
                        {{
                            \frac{{ {_b.ResStr} \cdot {x_II.ResStr}^2 }}{{ 2 }}
                            + \left({alpha.ResStr}-1\right) \cdot {reinforcement.Area.ResStr} \cdot {reinforcement.EffectiveHeight.ResStr}
                            + \left({alpha.ResStr}-1\right) \cdot {oppositeReinforcement.Area.ResStr} \cdot {d_opp.ToUnitValue().ToLaTeX()}
                        }}{{ {A_II.ResStr} }}"
            : $@"\frac
                    {{
                        \frac{{ {_b.ResStr} \cdot {x_II.ResStr}^2 }}{{ 2 }}
                        + {geometricOrQuadraticMomentSum.CubicMillimeters.ToUnitValue(1, 0).ToLaTeX()}
                    }}{{ {A_II.ResStr} }}";

        // Carries the alpha and A_II derivation lines.
        return Calculation<Length>.Success(xtp_II, symbol, symbolicExpression, numericExpression, x => x.ToUnitValue(),
            alpha.LatexEquationLines.Concat(A_II.LatexEquationLines).ToList());
    }

    /// <summary>
    /// Neutral-axis depth for pure bending, with all main steel lumped at the effective height d.
    /// Opposite reinforcement is not used. The symbolic string writes the same root as −k + √(k² +
    /// 2·d·k) with k = alpha·As/b, which expands to the coded d·alpha·ρ·(√(1 + 2/(alpha·ρ)) − 1).
    /// </summary>
    protected override Calculation<Length> Get_x_II_OnlyBending(
        Calculation<double> alpha,
        CrossSectionReinforcement reinforcement)
    {
        var A_s = reinforcement.Area;
        var d = reinforcement.EffectiveHeight;
        // ρ must be positive; zero reinforcement divides by zero inside the square root.
        var p = A_s / (b * d);

        // Closed-form root of b·x²/2 = alpha·As·(d − x), rewritten with ρ = As/(b·d). Example:
        // alpha·ρ = 0.1 gives x = d·0.1·(√21 − 1) ≈ 0.358·d.
        return Calculation<Length>.Success(d.Result * alpha * p * (Math.Sqrt(1 + (2 / (alpha * p))) - 1),
            $@"x{"II".Sub()}",
            $@"-\frac{{ {alpha.Symbol} \cdot {A_s.Symbol} }}{{ {_b.Symbol} }}
                + \sqrt{{ \left( \frac{{ {alpha.Symbol} \cdot {A_s.Symbol} }}{{ {_b.Symbol} }} \right)^2
                + \frac{{ 2 \cdot {d.Symbol} \cdot {alpha.Symbol} \cdot {A_s.Symbol} }}{{ {_b.Symbol} }} }}",
            $@"-\frac{{ {alpha.ResStr} \cdot {A_s.ResStr} }}{{ {_b.ResStr} }}
                + \sqrt{{ \left( \frac{{ {alpha.ResStr} \cdot {A_s.ResStr} }}{{ {_b.ResStr} }} \right)^2
                + \frac{{ 2 \cdot {d.ResStr} \cdot {alpha.ResStr} \cdot {A_s.ResStr} }}{{ {_b.ResStr} }} }}",
            x => x.ToUnitValue());
    }

    /// <summary>
    /// Second moment of the uncracked transformed section about x_tp_I. x_tp_I must come from
    /// Get_xtp_I with the same alpha and reinforcement, or the steel arms no longer refer to the
    /// true centroid.
    /// </summary>
    public override Calculation<AreaMomentOfInertia> Get_I_I(
        Calculation<Length> x_tp_I,
        Calculation<double> alpha,
        CrossSectionReinforcement reinforcement,
        CrossSectionReinforcement oppositeReinforcement)
    {
        var geometricOrQuadraticMomentSum =
            reinforcement.ReinforcementLayers.Sum(layer =>
            {
                Length d = Height - layer.DistanceToEdge;
                Area As = layer.Area;
                // Steel term (alpha − 1)·As·(d − x)² as a plain m⁴ double. It is added to the
                // concrete terms before wrapping.
                return (alpha - 1) * As.SquareMeters * (d - x_tp_I).Meters.Sqr();
            })
            + oppositeReinforcement.ReinforcementLayers.Sum(layer =>
            {
                Length d = layer.DistanceToEdge;
                Area As = layer.Area;
                return (alpha - 1) * As.SquareMeters * (d - x_tp_I).Meters.Sqr();
            });

        // Mean opposite edge distance, used only in the single-layer numeric string for d'.
        var d_opp = oppositeReinforcement.GroupedLayers.DefaultIfEmpty().Average(x => x.DistanceToEdge.Millimeters)
            .Millimeters();

        // Rectangle's own inertia b·h³/12 plus the Steiner term about the transformed centroid,
        // plus the bar terms.
        var I_I =
            (b.Meters * h.Meters.Cub() / 12
             + (b.Meters * h.Meters * (h.Meters / 2 - x_tp_I.Result.Meters).Sqr())
             + geometricOrQuadraticMomentSum).MetersToTheFourth();

        // Worked value, continuing the Get_xtp_I example with x ≈ 308 mm: 300·600³/12 = 5.4·10⁹,
        // plus 180 000·(300 − 308)² ≈ 1.2·10⁷, plus 6·1000·(550 − 308)² ≈ 3.5·10⁸, gives about
        // 5.76·10⁹ mm⁴.
        var symbol = $@"I{"I".Sub()}";
        var symbolicExpression = !reinforcement.HasMoreThanOneLayer
            ? $@"\frac{{ {_b.Symbol} \cdot {_h.Symbol}^3 }}{{ 12 }}
                    + {_b.Symbol} \cdot {_h.Symbol} \left(\frac{{ {_h.Symbol} }}{{ 2 }}-{x_tp_I.Symbol}\right)^2
                    + \left({alpha.Symbol}-1\right) {reinforcement.Area.Symbol} \left({reinforcement.EffectiveHeight.Symbol}-{x_tp_I.Symbol}\right)^2
                    + \left({alpha.Symbol}-1\right) {oppositeReinforcement.Area.Symbol} \left(d'-{x_tp_I.Symbol}\right)^2"
            : $@"\frac{{ {_b.Symbol} \cdot {_h.Symbol}^3 }}{{ 12 }}
                    + {_b.Symbol} \cdot {_h.Symbol} \left(\frac{{ {_h.Symbol} }}{{ 2 }}-{x_tp_I.Symbol}\right)^2
                    + \sum \left( \left({alpha.Symbol}-1\right) A{"s,i".Sub()} (d{"i".Sub()}-{x_tp_I.Symbol})^2 \right)";
        // The summed steel term is multiplied by 1e12 to turn m⁴ into mm⁴ for display.
        var numericExpression = !reinforcement.HasMoreThanOneLayer
            ? $@"\frac{{ {_b.ResStr} \cdot {_h.ResStr}^3 }}{{ 12 }}
                    + {_b.ResStr} \cdot {_h.ResStr} \left(\frac{{ {_h.ResStr} }}{{ 2 }}-{x_tp_I.ResStr}\right)^2
                    + \left({alpha.ResStr}-1\right) {reinforcement.Area.ResStr} \left({reinforcement.EffectiveHeight.ResStr}-{x_tp_I.ResStr}\right)^2
                    + \left({alpha.ResStr}-1\right) {oppositeReinforcement.Area.ResStr} \left({d_opp.ToUnitValue().ToLaTeX()}-{x_tp_I.ResStr}\right)^2"
            : $@"\frac{{ {_b.ResStr} \cdot {_h.ResStr}^3 }}{{ 12 }}
                    + {_b.ResStr} \cdot {_h.ResStr} \left(\frac{{ {_h.ResStr} }}{{ 2 }}-{x_tp_I.ResStr}\right)^2
                    + {(geometricOrQuadraticMomentSum * 1e12).ToUnitValue(1, 0).ToLaTeX()}";

        // Only the x_tp_I derivation lines are carried.
        return Calculation<AreaMomentOfInertia>.Success(I_I, symbol, symbolicExpression, numericExpression, x => x.ToUnitValue(),
            x_tp_I.LatexEquationLines);
    }

    /// <summary>
    /// Second moment of the cracked transformed section about x_tp_II. It is the sum of the block's
    /// own b·x_II³/12, its Steiner term, and the weighted steel terms.
    /// </summary>
    protected override Calculation<AreaMomentOfInertia> Get_I_II(
        Calculation<Length> x_II, Calculation<Length> x_tp_II, Calculation<double> alpha,
        CrossSectionReinforcement reinforcement, CrossSectionReinforcement oppositeReinforcement)
    {
        // Uses the same alpha or alpha − 1 split as Get_A_II and Get_xtp_II. The arms are measured
        // from x_tp_II, not from x_II.
        var geometricOrQuadraticMomentSum =
            reinforcement.ReinforcementLayers.Sum(layer =>
            {
                Length d = Height - layer.DistanceToEdge;
                Area As = layer.Area;
                // Steel below x_II takes alpha, steel in the compression zone takes alpha − 1,
                // matching A_II and x_tp_II.
                return d > x_II
                    ? alpha * As.SquareMeters * (d.Meters - x_tp_II.Result.Meters).Sqr()
                    : (alpha - 1) * As.SquareMeters * (d.Meters - x_tp_II.Result.Meters).Sqr();
            })
            + oppositeReinforcement.ReinforcementLayers.Sum(layer =>
            {
                Length d = layer.DistanceToEdge;
                Area As = layer.Area;
                return d > x_II
                    ? alpha * As.SquareMeters * (d.Meters - x_tp_II.Result.Meters).Sqr()
                    : (alpha - 1) * As.SquareMeters * (d.Meters - x_tp_II.Result.Meters).Sqr();
            });

        var d_opp = oppositeReinforcement.GroupedLayers.DefaultIfEmpty().Average(x => x.DistanceToEdge.Millimeters)
            .Millimeters();

        // The block's centroid lies at x_II/2, so its Steiner arm is x_II/2 − x_tp_II.
        var I_II =
            (b.Meters * x_II.Result.Meters.Cub() / 12
             + (b.Meters * x_II.Result.Meters * (x_II.Result.Meters / 2 - x_tp_II.Result.Meters).Sqr())
             + geometricOrQuadraticMomentSum).MetersToTheFourth();

        var symbol = $@"I{"II".Sub()}";
        // With one main layer, the report form again follows the effective height compared with
        // x_II.
        var symbolicExpression = !reinforcement.HasMoreThanOneLayer
            ? reinforcement.EffectiveHeight.Result > x_II
                       ? $@"\frac{{ {_b.Symbol} \cdot {x_II.Symbol}^3 }}{{ 12 }}
                        + {_b.Symbol} \cdot {x_II.Symbol} \left(\frac{{ {x_II.Symbol} }}{{ 2 }}-{x_tp_II.Symbol}\right)^2
                        + {alpha.Symbol} \cdot {reinforcement.Area.Symbol} \cdot ({reinforcement.EffectiveHeight.Symbol}-{x_tp_II.Symbol})^2
                        + \left({alpha.Symbol}-1\right) \cdot {oppositeReinforcement.Area.Symbol} \cdot (d'-{x_tp_II.Symbol})^2"
                       : $@"\frac{{ {_b.Symbol} \cdot {x_II.Symbol}^3 }}{{ 12 }}
                        + {_b.Symbol} \cdot {x_II.Symbol} \left(\frac{{ {x_II.Symbol} }}{{ 2 }}-{x_tp_II.Symbol}\right)^2
                        + \left({alpha.Symbol}-1\right) \cdot {reinforcement.Area.Symbol} \cdot ({reinforcement.EffectiveHeight.Symbol}-{x_tp_II.Symbol})^2
                        + \left({alpha.Symbol}-1\right) \cdot {oppositeReinforcement.Area.Symbol} \cdot (d'-{x_tp_II.Symbol})^2"
            : $@"\frac{{ {_b.Symbol} \cdot {x_II.Symbol}^3 }}{{ 12 }}
                    + {_b.Symbol} \cdot {x_II.Symbol} \left(\frac{{ {x_II.Symbol} }}{{ 2 }}-{x_tp_II.Symbol}\right)^2
                    + \sum \left( \left({alpha.Symbol}\right) A{"s,i".Sub()} (d{"i".Sub()}-{x_tp_II.Symbol})^2 \right)";
        // Same 1e12 conversion from m⁴ to mm⁴ for the summed steel term.
        var numericExpression = !reinforcement.HasMoreThanOneLayer
            ? reinforcement.EffectiveHeight.Result > x_II
                       ? $@"\frac{{ {_b.ResStr} \cdot {x_II.ResStr}^3 }}{{ 12 }}
                        + {_b.ResStr} \cdot {x_II.ResStr} \left(\frac{{ {x_II.ResStr} }}{{ 2 }}-{x_tp_II.ResStr}\right)^2
                        + {alpha.ResStr} \cdot {reinforcement.Area.ResStr} \cdot ({reinforcement.EffectiveHeight.ResStr}-{x_tp_II.ResStr})^2
                        + \left({alpha.ResStr}-1\right) \cdot {oppositeReinforcement.Area.ResStr} \cdot ({d_opp.ToUnitValue().ToLaTeX()}-{x_tp_II.ResStr})^2"
                       : $@"\frac{{ {_b.ResStr} \cdot {x_II.ResStr}^3 }}{{ 12 }}
                        + {_b.ResStr} \cdot {x_II.ResStr} \left(\frac{{ {x_II.ResStr} }}{{ 2 }}-{x_tp_II.ResStr}\right)^2
                        + \left({alpha.ResStr}-1\right) \cdot {reinforcement.Area.ResStr} \cdot ({reinforcement.EffectiveHeight.ResStr}-{x_tp_II.ResStr})^2
                        + \left({alpha.ResStr}-1\right) \cdot {oppositeReinforcement.Area.ResStr} \cdot ({d_opp.ToUnitValue().ToLaTeX()}-{x_tp_II.ResStr})^2"
            : $@"\frac{{ {_b.ResStr} \cdot {x_II.ResStr}^3 }}{{ 12 }}
                    + {_b.ResStr} \cdot {x_II.ResStr} \left(\frac{{ {x_II.ResStr} }}{{ 2 }}-{x_tp_II.ResStr}\right)^2
                    + {(geometricOrQuadraticMomentSum * 1e12).ToUnitValue(1, 0).ToLaTeX()}";

        // Only the x_II derivation lines are carried.
        return Calculation<AreaMomentOfInertia>.Success(I_II, symbol, symbolicExpression, numericExpression, x => x.ToUnitValue(),
            x_II.LatexEquationLines);
    }

    #endregion
}

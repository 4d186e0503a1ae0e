/*
 * Computes the nominal concrete cover for a beam from national-annex durability values, bar
 * diameters and aggregate size, and produces both numeric results and LaTeX equation lines for
 * reporting. The constructor does all the work. It first reads durability and deviation values
 * from the annex. It then builds minimum cover for the longitudinal bars and, when the shear
 * diameter is non-zero, for the links. Finally it adds the deviation allowance. The helpers chain
 * as Get_c_min_b into Get_c_min into Get_c_nom, and the instance helpers read annex-derived
 * properties, so those must be set before they are called.
 */
using BeamEC2.Core.Eurocode.NationalAnnex;
using BeamEC2.Core.Material.Concrete.ExposureClass;
using BeamEC2.Core.Material.Concrete.ExposureClass.Enums;
using BeamEC2.Core.Reporting;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using UnitsNet;

namespace BeamEC2.Core.Eurocode;

public class EurocodeConcreteCoverCalculation
{
    public EurocodeConcreteCoverCalculation(INationalAnnex nationalAnnex,
        Length longitudinalDiameter,
        Length shearDiameter,
        Length nominalAggregateSize,
        ConcreteExposureClass exposureClass,
        ExposureClassInputParameters exposureClassParameters)
    {
        // Assigned before any helper call because Get_c_nom and the final c_nom both read
        // deltac_dev.
        deltac_dev = nationalAnnex.deltac_dev;

        c_min_dur = nationalAnnex.c_min_dur(exposureClass, exposureClassParameters);
        deltac_dur_gamma = nationalAnnex.deltac_dur_gamma;
        deltac_dur_st = nationalAnnex.deltac_dur_st;
        deltac_dur_add = nationalAnnex.deltac_dur_add;

        // Order matters: the c_nom lines below drop the last entry (deviation) with SkipLast(1)
        // and re-append it after the bar-specific lines.
        DurabilityLines =
        [
            c_min_dur.LatexEquationLine,
            deltac_dur_gamma.LatexEquationLine,
            deltac_dur_st.LatexEquationLine,
            deltac_dur_add.LatexEquationLine,
            deltac_dev.LatexEquationLine
        ];

        var c_min_l = Get_c_min(Get_c_min_b(longitudinalDiameter, "\\phi", "l", nominalAggregateSize), "l");
        c_nom_l = Get_c_nom(c_min_l, "l");
        RequiredBarCover = c_nom_l.Result;

        // A zero shear diameter means no links, so c_min_w and c_nom_w stay null.
        var shearProvided = !shearDiameter.AboutEqual(Length.Zero);
        var c_min_w = shearProvided
            ? Get_c_min(Get_c_min_b(shearDiameter, $"\\phi{"w".Sub()}", "w", nominalAggregateSize), "w")
            : null;

        if (c_min_w is not null)
        {
            c_nom_w = Get_c_nom(c_min_w, "w");
            // Cover to the longitudinal bar is the larger of its own nominal cover and the link
            // cover plus link diameter; e.g. c_nom,l 35 mm, c_nom,w 25 mm and a 10 mm link give
            // max(35, 35) = 35 mm.
            RequiredBarCover = MathHelper.Max(c_nom_l.Result, c_nom_w.Result + shearDiameter);
        }

        var shearDiameterUnitValue =
            shearDiameter.ToUnit(UnitsNet.Units.LengthUnit.Millimeter).ToUnitValue().ToLaTeX(false);

        // Links govern when c_min,w exceeds c_min,l minus the link diameter; e.g. c_min,l 30, link
        // 8, c_min,w 25: 25 > 22, so c_nom = 25 + deltac_dev. Otherwise c_nom is c_min,l +
        // deltac_dev − link diameter, which is the longitudinal requirement moved out to the link
        // face.
        c_nom = c_min_w is not null && c_min_w.Result > c_min_l.Result - shearDiameter
            ? Calculation<Length>.Success(
                c_min_w.Result + deltac_dev.Result,
                "c" + "nom".Sub(),
                $"{c_min_w.Symbol} + {deltac_dev.Symbol}",
                $"{c_min_w.ResStr} + {deltac_dev.ResStr}",
                x => x.ToUnitValue(),
                DurabilityLines.SkipLast(1).Concat(c_min_w.LatexEquationLines).Append(deltac_dev.LatexEquationLine).ToList()
            )
            : Calculation<Length>.Success(
                c_min_l.Result + deltac_dev.Result - shearDiameter,
                "c" + "nom".Sub(),
                shearProvided ? $"{c_min_l.Symbol} + {deltac_dev.Symbol} - \\phi{"w".Sub()}" : $"{c_min_l.Symbol} + {deltac_dev.Symbol}",
                shearProvided ? $"{c_min_l.ResStr} + {deltac_dev.ResStr} - {shearDiameterUnitValue}" : $"{c_min_l.ResStr} + {deltac_dev.ResStr}",
                x => x.ToUnitValue(),
                DurabilityLines.SkipLast(1).Concat(c_min_l.LatexEquationLines).Append(deltac_dev.LatexEquationLine).ToList()
            );
    }

    private Calculation<Length> deltac_dev { get; }
    private Calculation<Length> c_min_dur { get; }
    private Calculation<Length> deltac_dur_gamma { get; }
    private Calculation<Length> deltac_dur_st { get; }
    private Calculation<Length> deltac_dur_add { get; }

    public IReadOnlyList<LatexEquationLine> DurabilityLines { get; }
    public Calculation<Length> c_nom { get; }
    public Calculation<Length> c_nom_l { get; }
    /// <summary>
    /// Null when the shear diameter is zero.
    /// </summary>
    public Calculation<Length> c_nom_w { get; }
    public Length RequiredBarCover { get; }

    private Calculation<Length> Get_c_nom(Calculation<Length> c_min, string piece)
    {
        return Calculation<Length>.Success(
            c_min.Result + deltac_dev.Result,
            $"c{"nom," + piece}".Sub(),
            $"{c_min.Symbol} + {deltac_dev.Symbol}",
            $"{c_min.ResStr} + {deltac_dev.ResStr}",
            x => x.ToUnitValue(),
            c_min.LatexEquationLines
        );
    }
    
    /// <summary>
    /// Returns the largest of the bond cover, the durability term (c_min_dur + gamma − st − add)
    /// and 10 mm, compared in millimetres; e.g. bond 16 and durability 25 + 0 − 5 − 0 give 20 mm.
    /// Because of the 10 mm floor, reductions never push the result below 10 mm.
    /// </summary>
    private Calculation<Length> Get_c_min(Calculation<Length> c_min_b, string piece)
    {
        return Calculation<Length>.Success(
            new[] { c_min_b.Result.Millimeters, (c_min_dur.Result + deltac_dur_gamma.Result - deltac_dur_st.Result - deltac_dur_add.Result).Millimeters, 10 }.Max().Millimeters(),
            "c" + ("min," + piece).Sub(),
            $@"\max \left\{{ {c_min_b.Symbol} ; {c_min_dur.Symbol} + {deltac_dur_gamma.Symbol} - {deltac_dur_st.Symbol} - {deltac_dur_add.Symbol} ; 10\,\mathrm{{mm}} \right\}}",
            $@"\max \left\{{ {c_min_b.ResStr} ; {c_min_dur.ResStr} + {deltac_dur_gamma.ResStr} - {deltac_dur_st.ResStr} - {deltac_dur_add.ResStr} ; 10\,\mathrm{{mm}} \right\}}",
            x => x.ToUnitValue(),
            c_min_b.LatexEquationLines
        );
    }

    /// <summary>
    /// Bond cover is the bar diameter, plus 5 mm when the nominal aggregate size exceeds 32 mm;
    /// e.g. a 20 mm bar with 40 mm aggregate gives 25 mm, while exactly 32 mm adds nothing.
    /// </summary>
    private static Calculation<Length> Get_c_min_b(Length diameter, string diameterSymbol, string piece, Length nominalAggregateSize)
    {
        var result = nominalAggregateSize.Millimeters > 32 ? diameter + 5.Millimeters() : diameter;
        var symbol = "c" + $@"min,b,{piece}".Sub();
        var symbolUnitValue = nominalAggregateSize.Millimeters > 32 ? $"{diameterSymbol} + 5\\text{{ }}\\mathrm{{mm}}" : diameterSymbol;

        // The displayed value uses the same aggregate test as result, so the report string matches
        // the number.
        var resUnitValue = !(nominalAggregateSize.Millimeters > 32)
            ? diameter.ToUnitValue().ToLaTeX(false) ?? ""
            : diameter.ToUnitValue().ToLaTeX(false) + " + 5";
        return Calculation<Length>.Success(
            result,
            symbol,
            symbolUnitValue,
            resUnitValue,
            x => x.ToUnitValue()
        );
    }
}

/*
 * Converts computed section-property objects into calculation reports and into transformed unit
 * properties. The two ToCalculationReport overloads gather each property's Expr into titled groups
 * and pass them to ExprReportGenerator.Generate. The elastic overload has no angle entry under
 * principal moments. GetTransformedProperties divides E-weighted SI values by a reference modulus
 * and rescales them from metre powers to millimetre powers.
 */
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.NumericExtensions;
using UnitsNet;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// Presentation helpers that convert CS_Props result objects (DomainObjects)
/// into CalculationReports.
/// </summary>
public static class CSPropsExtensions
{
    /// <summary>
    /// Produces a full CalculationReport from gross concrete properties,
    /// including global transformed properties, centroid location, and section moduli.
    /// </summary>
    public static CalculationReport ToCalculationReport(this GrossGeometricProperties props)
    {
        // Each tuple pairs a heading with the expressions listed under it, and the groups are
        // passed in this fixed order.
        return ExprReportGenerator.Generate(
            ("Global Properties (about origin)",
            [
                props.A_g.Expr,
                props.S_x_g.Expr,
                props.S_y_g.Expr,
                props.I_xx_g.Expr,
                props.I_yy_g.Expr,
                props.I_xy_g.Expr
            ]),

            ("Reference Point",
            [
                props.y_c.Expr,
                props.x_c.Expr,
            ]),

            ("Properties about Centroid",
            [
                props.S_x.Expr,
                props.S_y.Expr,
                props.I_xx.Expr,
                props.I_yy.Expr,
                props.I_xy.Expr,
            ]),

            ("Principal Moments",
            [
                props.I_11.Expr,
                props.I_22.Expr,
                props.Phi.Expr
            ]),

            ("Section Moduli",
            [
                props.c_top.Expr,
                props.c_bot.Expr,
                props.c_right.Expr,
                props.c_left.Expr,
                props.W_xx_pos.Expr,
                props.W_xx_neg.Expr,
                props.W_yy_pos.Expr,
                props.W_yy_neg.Expr,
            ]));
    }


    /// <summary>
    /// Produces a full CalculationReport from elastic (E-weighted) properties,
    /// including global transformed properties, centroid location, and section moduli.
    /// </summary>
    public static CalculationReport ToCalculationReport(this GrossElasticProperties props)
    {
        // This mirrors the gross overload with E-weighted values, but "Principal Moments" carries
        // no Phi entry.
        return ExprReportGenerator.Generate(
            ("Global Properties (about origin)",
            [
                props.EA_g.Expr,
                props.ES_x_g.Expr,
                props.ES_y_g.Expr,
                props.EI_xx_g.Expr,
                props.EI_yy_g.Expr,
                props.EI_xy_g.Expr
            ]),

            ("Reference Point",
            [
                props.y_c.Expr,
                props.x_c.Expr,
            ]),

            ("Properties about Centroid",
            [
                props.ES_x.Expr,
                props.ES_y.Expr,
                props.EI_xx.Expr,
                props.EI_yy.Expr,
                props.EI_xy.Expr,

            ]),

            ("Principal Moments",
            [
                props.EI_11.Expr,
                props.EI_22.Expr,
            ]),

            ("Section Moduli",
            [
                props.c_top.Expr,
                props.c_bot.Expr,
                props.c_right.Expr,
                props.c_left.Expr,
                props.EW_xx_pos.Expr,
                props.EW_xx_neg.Expr,
                props.EW_yy_pos.Expr,
                props.EW_yy_neg.Expr,
            ]));
    }


    /// <summary>
    /// Converts E-weighted SI Value properties into transformed unit properties.
    /// Intended for input into Section 7 (Prestress Losses).
    /// </summary>
    public static TransformedSectionProperties GetTransformedProperties(
        this GrossElasticProperties props,
        Pressure referenceElasticModulus)
    {
        // The reference modulus is taken in pascals (N/m²), so dividing a newton-based quantity by
        // it leaves a purely geometric quantity in powers of metres.
        double ReferenceModulus_pa = referenceElasticModulus.Pascals;

        // N / Pa gives m², and 1 m² = 1e6 mm². For example, EA = 3.2e9 N with E = 32e9 Pa gives
        // 0.1 m², which is 100000 mm².
        var EA_transformed = props.EA.Value.Newtons / ReferenceModulus_pa * 1e6;
        // This uses the centroidal ES_x, not the global ES_x_g. N·m / Pa gives m³, and the factor
        // of 1e9 converts that to mm³.
        var EQ_transformed_1st_moment = props.ES_x.Value.NewtonMeters / ReferenceModulus_pa * 1e9;
        // Here Value is divided with no unit accessor. For the factor of 1e12 to produce mm⁴, the
        // value must be in N·m², which gives m⁴.
        var EQ_transformed_2nd_moment = props.EI_xx.Value / ReferenceModulus_pa * 1e12;
        // The positive-side modulus becomes the top value and the negative-side modulus becomes
        // the bottom value.
        var EWxx_top = props.EW_xx_pos.Value.NewtonMeters / ReferenceModulus_pa * 1e9;
        var EWxx_bot = props.EW_xx_neg.Value.NewtonMeters / ReferenceModulus_pa * 1e9;


        // The arguments are positional, so their order must stay as follows: area, first moment,
        // second moment, top modulus, bottom modulus.
        return new TransformedSectionProperties(
            EA_transformed.SquareMillimeters(),
            EQ_transformed_1st_moment.CubicMillimeters(),
            EQ_transformed_2nd_moment.MillimetersToTheFourth(),
            EWxx_top.CubicMillimeters(),
            EWxx_bot.CubicMillimeters()
        );
    }
}

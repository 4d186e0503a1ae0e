namespace ZalroNo.Section.Analysis;

using UnitsNet;

using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;

/// <remarks>
/// Constructs a new gross stiffness result.
/// </remarks>
public record struct GrossElasticProperties(
    Point ReferencePoint,
    CalcInput<Force> EA_g,
    CalcInput<Torque> ES_x_g,
    CalcInput<Torque> ES_y_g,
    CalcExpr EI_xx_g,
    CalcExpr EI_yy_g,
    CalcExpr EI_xy_g,
    CalcInput<Length> y_c,
    CalcInput<Length> x_c,
    CalcInput<Force> EA,
    CalcValue<Torque> ES_x,
    CalcValue<Torque> ES_y,
    CalcExpr EI_xx,
    CalcExpr EI_yy,
    CalcExpr EI_xy,
    CalcExpr EI_11,
    CalcExpr EI_22,
    CalcInput<Length> c_top,
    CalcInput<Length> c_bot,
    CalcInput<Length> c_right,
    CalcInput<Length> c_left,
    CalcValue<Torque> EW_xx_pos,
    CalcValue<Torque> EW_xx_neg,
    CalcValue<Torque> EW_yy_pos,
    CalcValue<Torque> EW_yy_neg);

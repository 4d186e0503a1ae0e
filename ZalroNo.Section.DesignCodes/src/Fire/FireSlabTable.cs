using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Fire;

/// <summary>
/// Minimum solid slab thickness and minimum axis distance for concrete slabs (Table 5.8), simply
/// supported or continuous. The span limits of the table are geometry and are not read here.
/// </summary>
public static class FireSlabTable
{
    public const string Reference = "EN 1992-1-2 Table 5.8";

    /// <summary>Minimum solid slab thickness (mm).</summary>
    public static double H_s_mm(FireDuration duration)
    {
        // No discard arm: a FireDuration outside these five members throws
        // SwitchExpressionException at run time.
        return duration switch
        {
            FireDuration.Minutes30 => 60,
            FireDuration.Minutes60 => 80,
            FireDuration.Minutes90 => 100,
            FireDuration.Minutes120 => 120,
            FireDuration.Minutes180 => 150,
        };
    }

    /// <summary>
    /// Minimum solid slab thickness for insulation (Table 5.8).
    /// </summary>
    public static StepExpr H_s(FireDuration duration) => Expr.Step(
            "h_s",
            new Const(H_s_mm(duration)),
            "Minimum solid slab thickness for insulation",
            UnitConversion.Millimeters)
        with
        {
            // Every thickness reading cites the table alone, because the minimum depends on
            // duration only and not on the support condition.
            EurocodeRef = Reference,
        };

    /// <summary>
    /// The solid slab thickness against the minimum of the table for the fire duration.
    /// </summary>
    public static FireSlabThicknessResult CheckThickness(
        FireDuration duration,
        UnitsNet.Length h) =>
        new(RatioCheck.For(
            H_s(duration),
            Expr.Var("h", h, UnitsNet.Units.LengthUnit.Millimeter) with { Label = "slab thickness" }));

    /// <summary>Minimum axis distance of tensile reinforcement in simply supported slabs (mm).</summary>
    public static double A_SimplySupported_mm(FireDuration duration)
    {
        // Simply supported values run from 10 to 55 mm and are never below the continuous row for
        // the same duration.
        return duration switch
        {
            FireDuration.Minutes30 => 10,
            FireDuration.Minutes60 => 20,
            FireDuration.Minutes90 => 30,
            FireDuration.Minutes120 => 40,
            FireDuration.Minutes180 => 55,
        };
    }

    /// <summary>Minimum axis distance of tensile reinforcement in continuous slabs (mm).</summary>
    public static double A_Continuous_mm(FireDuration duration)
    {
        // R 30 and R 60 both read 10 mm for continuous slabs.
        return duration switch
        {
            FireDuration.Minutes30 => 10,
            FireDuration.Minutes60 => 10,
            FireDuration.Minutes90 => 15,
            FireDuration.Minutes120 => 20,
            FireDuration.Minutes180 => 30,
        };
    }

    /// <summary>
    /// Minimum axis distance of tensile reinforcement for the support addressed by
    /// <paramref name="support"/>: the simply supported or the continuous row of Table 5.8.
    /// </summary>
    public static StepExpr A_tab(FireDuration duration, SupportCondition support)
    {
        // Any other SupportCondition throws SwitchExpressionException, here and in the reference
        // switch below.
        var aTab = support switch
        {
            SupportCondition.SimplySupported => A_SimplySupported_mm(duration),
            SupportCondition.Continuous => A_Continuous_mm(duration),
        };

        return Expr.Step(
                "a_tab",
                new Const(aTab),
                "Axis distance for the class",
                UnitConversion.Millimeters)
            with
            {
                // Continuous readings cite §5.7.3(1) as well as the table, while simply supported
                // ones cite the table alone.
                EurocodeRef = support switch
                {
                    SupportCondition.SimplySupported => Reference,
                    SupportCondition.Continuous => "EN 1992-1-2 Table 5.8, §5.7.3(1)",
                },
            };
    }

    /// <summary>
    /// Tensile-reinforcement axis distance for an R 30 simply supported slab (mm) (Table 5.8): the
    /// reading that stands in for a system the table does not reach.
    /// </summary>
    public static StepExpr A_R30() => Expr.Step(
            "a_R30",
            new Const(A_SimplySupported_mm(FireDuration.Minutes30)),
            "Axis distance for R 30",
            UnitConversion.Millimeters)
        with
        {
            EurocodeRef = Reference,
        };
}

namespace ZalroNo.Section.DesignCodes.PrestressLossCalculators;

using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using UnitsNet;
using UnitsNet.Units;
using static ZalroNo.Section.DomainObjects.Expressions.Expr;

/// <summary>
/// EC2 §3.3.2(7) relaxation loss, built as a <see cref="StepExpr"/>.
/// </summary>
public static class EC2RelaxationCalculator
{
    /// <summary>Loss at long term — t = 500 000 hours (Eq. 3.27).</summary>
    public const double FinalTimeHours = 500_000d;

    /// <summary>The long-term relaxation loss — t = 500 000 hours (Eq. 3.27).</summary>
    public static CalcValue<Pressure> Compute(RelaxationInitialStress sigmaPi,
        PrestressingSteelGrade grade, RelaxationClass relaxationClass) =>
        Build(sigmaPi, grade, relaxationClass, FinalTimeHours, symbol: "Δσ_pr",
            description: "Long-term relaxation loss").AsCalcValue<Pressure>();

    /// <summary>The loss after <paramref name="hours"/> hours of relaxation (Eq. 3.27 at time t).</summary>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="hours"/> is negative or not
    /// finite.</exception>
    public static CalcValue<Pressure> At(RelaxationInitialStress sigmaPi,
        PrestressingSteelGrade grade, RelaxationClass relaxationClass, double hours)
    {
        // Written so NaN fails too: NaN is not below zero but is not finite, so it is rejected
        // along with infinities.
        if (hours < 0 || !double.IsFinite(hours))
            throw new ArgumentOutOfRangeException(nameof(hours), hours,
                "Relaxation time is at least zero hours.");

        return Build(sigmaPi, grade, relaxationClass, hours, symbol: "Δσ_pr,t",
            description: "Relaxation loss at time t after transfer").AsCalcValue<Pressure>();
    }

    /// <summary>The relaxation loss over an interval — the change in the loss between its two
    /// ends (EC2 3.3.2(7)).</summary>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="fromHours"/> is negative, or
    /// <paramref name="toHours"/> lies before it or is not finite.</exception>
    public static CalcValue<Pressure> OverInterval(RelaxationInitialStress sigmaPi,
        PrestressingSteelGrade grade, RelaxationClass relaxationClass,
        double fromHours, double toHours)
    {
        // The negated comparisons reject NaN at either end; an infinite start is caught because
        // the end must then also be infinite. Equal ends are allowed and give a zero loss.
        if (!(fromHours >= 0) || !(toHours >= fromHours) || !double.IsFinite(toHours))
            throw new ArgumentOutOfRangeException(nameof(toHours), toHours,
                $"A relaxation interval runs forward from at least zero hours; got {fromHours} h to {toHours} h.");

        var toVal = Build(sigmaPi, grade, relaxationClass, toHours, symbol: "Δσ_pr,end",
            description: "Relaxation loss at the interval's end");
        var fromVal = Build(sigmaPi, grade, relaxationClass, fromHours, symbol: "Δσ_pr,start",
            description: "Relaxation loss at the interval's start");

        // Both end losses stay in the trace as named steps. The interval loss is only their
        // difference, so the curve is evaluated from transfer each time.
        return (Step("Δσ_pr,int", toVal - fromVal,
            description: "Relaxation loss over the interval",
            conversion: UnitConversion.Megapascals) with { EurocodeRef = "EC2 3.3.2(7)" })
            .AsCalcValue<Pressure>();
    }

    private static StepExpr Build(
        RelaxationInitialStress sigmaPi, PrestressingSteelGrade grade,
        RelaxationClass relaxationClass, double hours, [NaturalNotation] string symbol, string description)
    {
        // The arms cover every named class. An undefined enum value matches none and throws
        // SwitchExpressionException.
        var (c1, c2, c3, eurocodeRef) = relaxationClass switch
        {
            RelaxationClass.Class1  => (5.39, 6.7, 8.0, "EC2 Eq. 3.28"),   // ρ₁₀₀₀ = 8 %
            RelaxationClass.Class2     => (0.66, 9.1, 2.5, "EC2 Eq. 3.29"),   // ρ₁₀₀₀ = 2.5 %
            RelaxationClass.Class3 => (1.98, 8.0, 4.0, "EC2 Eq. 3.30"),   // ρ₁₀₀₀ = 4 %
        };

        double sigmaPiMPa = sigmaPi.Value.Megapascals;
        double fpkMPa = grade.Fpk_MPa;
        double stressRatio = sigmaPiMPa / fpkMPa;
        // Exponent 0.75(1 − μ), taken as a plain number from the same ratio μ that is traced
        // below. For μ = 0.7 it is 0.225, so at 500 000 h the time term is 500^0.225 ≈ 4.05.
        double loadTransferFactor = 0.75 * (1.0 - stressRatio);   // EC2 Eq. 3.28/3.29/3.30's base

        var fpk = Var("f_pk", fpkMPa, "MPa") with { Label = "tendon tensile strength" };
        var sigmaPiV = Var(sigmaPi.Symbol, sigmaPiMPa, "MPa") with { Label = "initial tendon stress" };
        var rho1000 = Var("ρ_1000", c3) with { Label = "relaxation loss at 1000 hours" };
        var t = Var("t", hours, "h") with { Label = "time after tensioning" };

        var mu = Step("μ", sigmaPiV / fpk,
            description: "Initial-stress ratio $\\sigma_{pi}/f_{pk}$",
            conversion: UnitConversion.Dimensionless) with { EurocodeRef = "EC2 3.3.2(7)" };

        // This is a fraction of σ_pi. At t = 1000 h the time term is exactly 1. Example: Low class
        // with μ = 0.7 gives 0.66 · 2.5 · e^6.37 · 1e-5 ≈ 0.0096, about 12.5 MPa on 1302 MPa. At t
        // = 0 the time term, and so the loss, is zero.
        var relaxationRatio = c1 * rho1000 * Exp(c2 * mu) * Pow(t / 1000.0, loadTransferFactor) * 1e-5;
        // EC2's ρ₁₀₀₀ and c₁ sit in percentage points of stress already — convert through sigmaPi.
        return Step(symbol, sigmaPiV * relaxationRatio,
            description: description,
            conversion: UnitConversion.Megapascals) with { EurocodeRef = eurocodeRef };
    }
}

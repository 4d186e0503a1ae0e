using System.Collections.Immutable;
using System.Globalization;
using ZalroNo.Section.Core.Charts;
using ZalroNo.Section.Core.Services.Popups;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The development charts of a creep panel. The creep coefficient runs from <c>t₀</c> and the shrinkage
/// strain from <c>tₛ</c>, each up to the evaluation age, on a logarithmic time axis.
/// </summary>
public static class CreepDevelopmentChart {
    /// <summary>Sampling density.</summary>
    private const int Samples = 64;

    /// <summary>The first sampled step past the start age, in days.</summary>
    private const double FirstStepDays = 0.001;

    /// <summary>How far the value axis runs past the curve's extremes, as a factor.</summary>
    private const double HeadroomAboveTheFinalValue = 1.25;

    /// <summary>How far the time axis runs past the evaluation age, as a fraction of its span.</summary>
    private const double RoomPastTheFinalValue = 0.04;

    /// <summary>The least clearance, in decades, between a year tick and either end of the axis.</summary>
    private const double LeastDecadesBetweenTicks = 0.35;

    /// <summary>The creep coefficient and shrinkage strain developments for the panel's inputs.</summary>
    /// <param name="inputs">The report inputs.</param>
    public static CreepDevelopment For(CreepShrinkageReportInputs inputs) =>
        new(
            Curve(inputs.T0Days, inputs.TDays, "$t_0$",
                t => CreepPanelProjection.CreepCoefficient(inputs with { TDays = t }),
                final => FormattableString.Invariant($"φ = {final:0.00}")),
            Curve(inputs.TsDays, inputs.TDays, "$t_s$",
                t => CreepPanelProjection.ShrinkageStrain(inputs with { TDays = t }),
                final => FormattableString.Invariant($"$\\varepsilon_{{cs}}$ = {final:0.000} ‰")));

    /// <summary>
    /// Samples one development between the start age and the evaluation age, or nothing when there is no
    /// span to plot or too few samples evaluate.
    /// </summary>
    private static ChartSpec Curve(
        double startDays,
        double endDays,
        string startSymbol,
        Func<double, CreepPanelResult<CalcExpr>> at,
        Func<double, string> finalLabel)
    {
        // Rejects a non-positive or NaN start age, whose logarithm is undefined. Also rejects an
        // end within one first step of the start, where the step range would run backwards or
        // collapse.
        if (!(startDays > 0) || !(endDays > startDays + FirstStepDays))
        {
            return ChartSpec.Empty;
        }

        // Time is plotted in decades past the start age; samples are spaced evenly in log(t − start).
        var startDecade = Math.Log10(startDays);
        var span = Math.Log10(endDays) - startDecade;
        var firstStep = Math.Log10(FirstStepDays);
        var lastStep = Math.Log10(endDays - startDays);

        var samples = ImmutableArray.CreateBuilder<CurvePoint>(Samples);
        for (var n = 0; n < Samples; n++)
        {
            // Steps are spaced evenly from log(FirstStepDays) to log(end − start). For start 28
            // and end 18250, n = 0 gives t = 28.001 and n = 63 gives exactly 18250.
            var t = startDays + Math.Pow(10, firstStep + (lastStep - firstStep) * n / (Samples - 1.0));
            // A failed or non-finite evaluation drops that sample, so the curve can hold fewer
            // than 64 points.
            var value = at(t).Match<double?>(expr => expr.Value, _ => null);
            if (value is { } y && double.IsFinite(y))
            {
                // x = 0 is the start age and x = span is the evaluation age.
                samples.Add(new CurvePoint(Math.Log10(t) - startDecade, y));
            }
        }
        if (samples.Count < 3)
        {
            return ChartSpec.Empty;
        }

        var built = samples.ToImmutable();
        // This is the last kept sample, which lies short of the evaluation age when the final
        // evaluations failed.
        var finalValue = built[^1];
        var peak = built.Max(point => point.Y);
        var floor = built.Min(point => point.Y);

        var ticks = ImmutableArray.CreateBuilder<AxisTick>();
        ticks.Add(new AxisTick(0, startSymbol + " = " + Days(startDays)));
        foreach (var years in new double[] { 1, 10 })
        {
            // For start 28 d and end 18250 d the span is 2.81 decades. 1 year lands at 1.12 and 10
            // years at 2.12, both at least 0.35 from either end, so both ticks show.
            var decade = Math.Log10(years * CreepEvaluationAgeProjection.DaysPerYear) - startDecade;
            if (decade >= LeastDecadesBetweenTicks && span - decade >= LeastDecadesBetweenTicks)
            {
                ticks.Add(new AxisTick(
                    decade,
                    CreepEvaluationAgeProjection.YearsLabel(years * CreepEvaluationAgeProjection.DaysPerYear) ?? string.Empty));
            }
        }
        // Ends shorter than a year are labelled in days instead of years.
        ticks.Add(new AxisTick(span, "$t$ = " + (CreepEvaluationAgeProjection.YearsLabel(endDays) ?? Days(endDays))));

        // Both value bounds include zero, so a positive curve starts its axis at 0 and a negative
        // one ends there.
        var top = Math.Max(peak, 0) * HeadroomAboveTheFinalValue;
        var bottom = Math.Min(floor, 0) * HeadroomAboveTheFinalValue;
        var valueTicks = ImmutableArray.Create(new AxisTick(0, "0"));
        return new ChartSpec(
            new AxisSpec("", "", 0, span * (1 + RoomPastTheFinalValue), false, ticks.ToImmutable(), false, false),
            new AxisSpec("", "", bottom, top, false, valueTicks, false, false),
            [
                new CurveSeriesData("development", built, CurveRole.Primary, CurveStyle.Solid, true, null),
                new CurveSeriesData(finalLabel(finalValue.Y), [finalValue], CurveRole.Peak, CurveStyle.Solid, false, null),
            ]);
    }

    private static string Days(double days)
    {
        // Invariant culture with no decimals, so 28.4 prints as "28 d" in every locale.
        return string.Create(CultureInfo.InvariantCulture, $"{days:0} d");
    }
}

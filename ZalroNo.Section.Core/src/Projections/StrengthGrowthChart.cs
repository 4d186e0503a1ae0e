/*
 * Builds a chart of concrete strength against age, where each x coordinate is log10(days / first),
 * so the left-edge day sits at zero. For samples the grade's strength curve at 64 log-spaced ages,
 * drawing it dashed up to 3 days and solid from 3 to 90 days, then appends the transfer markers
 * chosen from the origin and basis. Unstated and Stated build those markers. Sampled, Point and X
 * all take the same left-edge day, so every series shares one axis.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.Core.Charts;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.Materials.Prestress;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The strength-development chart for the prestress transfer: the strength curve
/// over age on a logarithmic day axis, with the transfer age or the stated
/// transfer strength marked on it.
/// </summary>
public static class StrengthGrowthChart
{
    /// <summary>How many points the curve is sampled at.</summary>
    private const int Samples = 64;

    /// <summary>The horizontal limit: the last day the strength curve shows.</summary>
    private const double LastDay = 90.0;

    /// <summary>The strength scale runs this much above the reachable value.</summary>
    private const double Headroom = 1.3;

    public static ChartSpec For(ConcreteGrade grade, double s, TransferBasis basis,
        StrengthAtTransferOrigin origin, bool creepCountsFromTheMaturedAge)
    {
        // Both basis cases carry a transfer age, so the marker position is known either way.
        double age = basis.Match(
            byAge: by => by.AgeAtTransfer_days,
            byStrength: stated => stated.AgeAtTransfer_days);
        // The left edge is the first of 0.5, 0.25 and 0.1 days that lies strictly before the
        // transfer age, or the age itself when none does; age 2 gives 0.5, age 0.3 gives 0.25, age
        // 0.05 gives 0.05.
        double first = LeftEdges.FirstOrDefault(edge => edge < age, age);
        // Splits the sampled curve into its dashed part before this age and its solid part after
        // it.
        const double DeclaredAt = 3.0;
        // With fck 40 MPa and a stated 30 MPa the top is 40 × 1.3 = 52 MPa; a by-age basis counts
        // as 0 here.
        double top = Math.Max(grade.Fck_MPa,
            (basis as TransferBasis.ByStrength)?.CharacteristicStrength_MPa ?? 0.0) * Headroom;

        // A by-age basis gets a strength point only when the age lets the strength follow from it;
        // otherwise it falls back to the bare age line, as an unstated origin does.
        var series = origin is StrengthAtTransferOrigin.NotStated
            ? Unstated(first, age, top)
            : basis.Match(
                byAge: by => !ConcreteAtAge.StrengthFollowsFromTheAge(age)
                    ? Unstated(first, age, top)
                    : [new CurveSeriesData(Invariant($"$f_{{ck}}(t)$ = {At(grade, s, age):0.#} MPa at {age:0.##} d"),
                        [Point(first, age, At(grade, s, age))], CurveRole.Peak, CurveStyle.Solid)],
                byStrength: stated => Stated(grade, s, stated, first, creepCountsFromTheMaturedAge));

        // The x ticks start at the left edge and keep only the fixed days after it, so an edge of
        // 0.5 d gives 0.5, 1, 3, 7, 28 and 90 d; the solid curve passes first so its x is measured
        // from that edge, not from 3 d.
        return new ChartSpec(
            new AxisSpec("", "",
            0.0, X(first, LastDay), false,
            [.. TickDays.Where(days => days > first).Prepend(first)
                .Select(days => new AxisTick(X(first, days), Invariant($"{days:0.##} d")))
                .ToArray()],
            false, false),
            new AxisSpec("", "",
            0.0, top, false,
            [new AxisTick(0.0, "0"),
                new AxisTick(grade.Fck_MPa, Invariant($"$f_{{ck}}$ = {grade.Fck_MPa:0} MPa"))],
            false, false),
            [
            new CurveSeriesData("before 3 d", Sampled(grade, s, first, DeclaredAt),
                CurveRole.Reference, CurveStyle.Dashed),
            new CurveSeriesData("strength development", Sampled(grade, s, DeclaredAt, LastDay, first),
                CurveRole.Primary, CurveStyle.Solid, Filled: true),
            ..series]);
    }

    /// <summary>
    /// A vertical line at the transfer age from zero to the top of the scale, with a label point at
    /// its top.
    /// </summary>
    private static ImmutableArray<CurveSeriesData> Unstated(double first, double age, double top) =>
        [
            new CurveSeriesData("transfer age",
                [Point(first, age, 0.0), Point(first, age, top)],
                CurveRole.Annotation, CurveStyle.Solid),
            new CurveSeriesData(Invariant($"{age:0.##} d"),
                [Point(first, age, top)],
                CurveRole.Note, CurveStyle.Solid),
        ];

    private static ImmutableArray<CurveSeriesData> Stated(
        ConcreteGrade grade, double s, TransferBasis.ByStrength stated, double first,
        bool creepCountsFromTheMaturedAge)
    {
        double age = stated.AgeAtTransfer_days;
        double fck = stated.CharacteristicStrength_MPa;

        var stated0 = new CurveSeriesData(
            Invariant($"{fck:0.#} MPa at {age:0.##} d, stated"),
            [Point(first, age, fck)],
            CurveRole.Peak, CurveStyle.Solid);

        double maturedAge = ConcreteAtAge.MaturedAge(stated, grade, s, statedSource: null).Evaluate();
        // The negated comparisons also reject a NaN matured age, since NaN fails both tests;
        // without the flag or outside the shown day range only the stated point is drawn.
        if (!creepCountsFromTheMaturedAge || !(maturedAge >= first) || !(maturedAge <= LastDay))
            return [stated0];

        // A dotted horizontal at the stated strength joins the transfer age to the age where the
        // EN curve reaches the same value.
        return
            [
            new CurveSeriesData("same strength",
                [Point(first, age, fck), Point(first, maturedAge, fck)],
                CurveRole.Annotation, CurveStyle.Dotted),
            stated0,
            new CurveSeriesData(
                Invariant($"same strength at {maturedAge:0.#} d on the EN curve"),
                [Point(first, maturedAge, fck)], CurveRole.Peak, CurveStyle.Solid),
            ];
    }

    /// <summary>
    /// Without a first value the range's own start is the axis origin, which suits the dashed piece
    /// that begins at the left edge.
    /// </summary>
    private static ImmutableArray<CurvePoint> Sampled(
        ConcreteGrade grade, double s, double fromDays, double toDays, double? first = null)
    {
        double from = Math.Log10(fromDays), to = Math.Log10(toDays);

        // Sample i sits at 10^(from + (to − from)·i/63), so both ends are hit; from 3 to 90 d each
        // step multiplies the age by about 1.055.
        return
        [
            .. Enumerable.Range(0, Samples)
            .Select(i => Math.Pow(10.0, from + ((to - from) * i / (Samples - 1))))
            .Select(days => Point(first ?? fromDays, days, At(grade, s, days))),
        ];
    }

    private static double At(ConcreteGrade grade, double s, double days) =>
        ConcreteAtAge.ByAge(s, days).Fck(grade).Value;

    private static CurvePoint Point(double first, double days, double strength_MPa) =>
        new CurvePoint(X(first, days), strength_MPa);

    /// <summary>
    /// With first 0.5, 90 d maps to log10(180) ≈ 2.26.
    /// </summary>
    private static double X(double first, double days) => Math.Log10(days / first);

    /// <summary>
    /// Formats numbers with the invariant culture, so labels use a point as the decimal mark
    /// whatever the current culture.
    /// </summary>
    private static string Invariant(FormattableString text) => FormattableString.Invariant(text);

    /// <summary>
    /// Searched in this order, so the largest edge below the transfer age wins.
    /// </summary>
    private static readonly double[] LeftEdges = [0.5, 0.25, 0.1];

    private static readonly double[] TickDays = [1.0, 3.0, 7.0, 28.0, 90.0];
}

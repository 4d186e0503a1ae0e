/*
 * Builds the charts a precast member's diagram page draws from a member reading, using static
 * functions only. For one combination equation, Of reduces that equation's combinations to one
 * force per section by largest magnitude. It then inserts moment peaks between sections from a
 * cubic fit and hands each quantity to Chart, which sizes the axis, splits resistance lines above
 * or below the curve and labels peaks. For an envelope, EnvelopeOf keeps upper and lower bounds
 * together with the combination giving each. Resistance lines and utilization standings come from
 * the design checks that Judges or the envelope kind selects, and the internal helpers read hover
 * cards and cursor values from the curves built here.
 */
using System.Collections.Immutable;
using ZalroNo.Section.Core.Charts;
using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Combinations;
using ZalroNo.Section.Member;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// Turns a member reading into the <c>ChartSpec</c>s the member page draws — pure static functions
/// no view model holds: moment, shear, and axial force along the span as lines, and deflection where
/// it was computed, under one combination or an envelope of them, each with the resistance its
/// checks reached drawn as a distinct series.
/// </summary>
public static class MemberDiagrams
{
    /// <summary>
    /// Reach scales the curve by this factor: a resistance point affects the axis only where the
    /// curve at its section, times this factor, is at least the resistance. A curve of 100
    /// therefore admits a resistance of 150, since 160 ≥ 150, but not one of 170.
    /// </summary>
    private const double MostResistanceTheAxisReachesFor = 1.6;
    /// <summary>
    /// Two x positions closer than this, in metres, count as one section. This separates real gaps
    /// from a section listed twice at a jump, and it matches curve points to resistance points and
    /// peak labels.
    /// </summary>
    internal const double NearestSection_m = 1e-06;
    /// <summary>
    /// This is the largest magnitude the Hermite slope shapes t − 2t² + t³ and t³ − t² reach for 0
    /// ≤ t ≤ 1, namely 4/27 at t = 1/3 and t = 2/3. The two moment shapes are non-negative and sum
    /// to one, so max(|Ma|, |Mb|) plus this value times h times the two end shears bounds the
    /// interpolated moment anywhere in the gap.
    /// </summary>
    private const double HermiteSlopeShapeReach = 0.14814814814814814;
    /// <summary>
    /// Tolerance for matching an x to a point exactly. Steps also subtracts it, so that a side that
    /// is an exact multiple of the step, such as 100 over a step of 50, takes 2 steps and is not
    /// pushed to 3 by rounding.
    /// </summary>
    private const double ReachRoundOff = 1e-09;
    /// <summary>
    /// A side of a chart counts as not drawn, and a peak goes unlabelled, when it holds less than
    /// this share of the larger extreme. With a largest magnitude of 130, a trough of −12 gets
    /// neither a label nor its own ticks, while one of −13 gets both.
    /// </summary>
    private const double SmallestLabelledShareOfTheLargerExtreme = 0.1;
    /// <summary>
    /// Padding, as a share of the larger extreme, added past the data on a side of the axis that
    /// gets no ticks.
    /// </summary>
    private const double Margin = 0.08;
    /// <summary>
    /// The most tick intervals an axis may hold across both sides together.
    /// </summary>
    private const int MaxTickIntervals = 6;
    /// <summary>
    /// An axis step whose ticks the data fill to at least this share is taken at once, without
    /// trying finer steps.
    /// </summary>
    private const double LeastFill = 0.8;

    /// <summary>
    /// The combinations the page can show at the stage: the sustained case first, then every other
    /// equation the engine evaluated, serviceability before the rest.
    /// </summary>
    public static ImmutableArray<CombinationEquationKey> CombinationsIn(StageDiagramReading? diagram)
    {
        ArgumentNullException.ThrowIfNull(diagram);
        // An equation with several combinations appears once. Within the serviceability group and
        // within the rest, keys fall back to their own ordering.
        var serviceabilityFirst = diagram.Combinations
            .Select(combination => combination.Combination.Equation)
            .Where(equation => equation != CombinationEquationKey.Sls616)
            .Distinct()
            .OrderBy(equation => IsServiceability(equation) ? 0 : 1)
            .ThenBy(equation => equation);
        // The sustained case is placed first whether or not any evaluated combination carries it,
        // so the list is never empty.
        return [CombinationEquationKey.Sls616, .. serviceabilityFirst];
    }

    /// <summary>
    /// Whether the deflection drawn follows the combination shown rather than the sustained state —
    /// it does under the serviceability combinations.
    /// </summary>
    public static bool DeflectionFollows(CombinationEquationKey shown) => IsServiceability(shown);

    /// <inheritdoc cref="DeflectionFollows(CombinationEquationKey)"/>
    public static bool DeflectionFollows(ChartCombination shown) => shown switch
    {
        ChartCombination.Equation equation => DeflectionFollows(equation.Key),
        ChartCombination.UltimateEnvelope => false,
        ChartCombination.ServiceabilityEnvelope => true,
    };

    /// <summary>
    /// The downward deflection drawn under the combination shown: the sustained curve where the
    /// deflection doesn't follow the combination, else the combination's curve that sags deepest at
    /// midspan — <c>null</c> where the stage computed none, or the combination left one uncomputed.
    /// </summary>
    private static ImmutableArray<double>? DeflectionUnder(StageDiagramReading diagram, CombinationEquationKey shown)
    {
        if (diagram.Deflection is not StageDeflection.Computed computed) return null;
        // The sustained case, and any combination the deflection doesn't follow (ultimate and
        // accidental ones), draw the stage's sustained downward curve.
        if (shown == CombinationEquationKey.Sls616 || !DeflectionFollows(shown)) return computed.Downward_m;
        var combinations = computed.Combinations.Where(combination => combination.Combination.Equation == shown).ToImmutableArray();
        // An equation with no deflection entry, or with any entry left uncomputed, draws nothing
        // rather than a partial curve.
        if (combinations.IsEmpty || combinations.Any(combination => combination is CombinationDeflection.NotComputed)) return null;
        // The section closest to midway between the supports.
        var statics = diagram.Supports.Statics;
        // Midspan is the section nearest the midpoint of the static supports. Supports at 0.1 m
        // and 5.9 m give 3.0 m, so the section at or closest to 3.0 m is used, and on a tie MinBy
        // keeps the first.
        var midspan = diagram.Sections_m.Index()
            .MinBy(section => Math.Abs(section.Item - (statics.Left_m + statics.Right_m) / 2d))
            .Index;
        // The combination that sags deepest at midspan.
        return combinations.OfType<CombinationDeflection.Computed>()
            .Select(combination => combination.Downward_m)
            .MaxBy(downward => downward[midspan]);
    }

    private static bool IsServiceability(CombinationEquationKey equation)
    {
        return equation.LimitState() switch
        {
            LimitState.SLS_Characteristic or LimitState.SLS_Frequent or LimitState.SLS_QuasiPermanent => true,
            LimitState.ULS or LimitState.ACC => false,
        };
    }

    /// <summary>
    /// How many combinations the reading evaluated under the equation drawn — the sustained case
    /// being the one case the sweep prices, so it is always one.
    /// </summary>
    public static int CountOf(StageDiagramReading? diagram, CombinationEquationKey shown)
    {
        ArgumentNullException.ThrowIfNull(diagram);
        // Any other equation counts its own combinations, which gives zero for an equation the
        // reading didn't evaluate.
        return shown == CombinationEquationKey.Sls616
            ? 1
            : diagram.Combinations.Count(combination => combination.Combination.Equation == shown);
    }

    /// <summary>The moment, shear, axial, and where computed deflection charts the stage drew under the combination shown.</summary>
    /// <param name="governingX_m">A section every chart marks.</param>
    public static MemberDiagramCharts Of(
        MemberReading reading,
        Stage stage,
        CombinationEquationKey shown,
        GoverningDemand.Shear? shearGoverning,
        double? governingX_m)
    {
        ArgumentNullException.ThrowIfNull(reading);
        var diagram = reading.Diagrams[stage];
        var sections = diagram.Sections_m;
        // Each is the list of per-section forces of every combination under the equation, or the
        // sustained forces alone. Both the force curves and the moment peaks between sections are
        // built from it.
        var each = EachUnder(diagram, shown);
        // For the sustained case the forces are read directly. Otherwise ForcesUnder keeps, per
        // section and per component, the signed value of largest magnitude over the combinations,
        // so moment and shear at one section can come from different combinations.
        var forces = shown == CombinationEquationKey.Sls616
            ? diagram.Sustained
            : ForcesUnder(sections.Length, each, shown);
        // One moment point per section. The x values come from the stage's sections, so the forces
        // must hold at least as many entries as there are sections.
        var moment = sections.Select((x, i) => new CurvePoint(x, forces[i].M_kNm)).ToImmutableArray();
        // Peaks between sections are added only to the drawn moment curve; the hover keeps the
        // plain per-section points.
        var momentBounding = WithPeaksBetweenSections(sections, moment, each);
        // Shear takes two points at each x, just left then just right, so a concentrated force
        // draws as a vertical step rather than as a slope between sections.
        var shear = sections.SelectMany((x, i) => new[] { new CurvePoint(x, forces[i].VJustLeft_kN), new CurvePoint(x, forces[i].VJustRight_kN) }).ToImmutableArray();
        // Deflection is drawn in millimetres at every section, camber up.
        var downward = DeflectionUnder(diagram, shown);
        // Downward metres become millimetres with the sign flipped, so a sag of 0.012 m plots at
        // −12 and camber plots above zero. A curve whose length differs from the section count is
        // not drawn.
        ImmutableArray<CurvePoint>? deflection = downward is { } sagging && sagging.Length == sections.Length
            ? sections.Select((x, i) => new CurvePoint(x, -sagging[i] * 1000d)).ToImmutableArray()
            : null;
        // A camber beyond the reach says nothing about the member, so it isn't drawn.
        var beyondReach = deflection?.Any(point => CamberReach.IsBeyond(point.Y, reading.Length_m)) == true;
        // If any point lies beyond the camber reach for the member length, the whole curve is
        // dropped and the charts report this through DeflectionIsBeyondReach.
        if (beyondReach) deflection = null;
        var axial = AxialAlong(reading, stage);
        var picked = new ChartCombination.Equation(shown);
        // Whether one of the shear peaks Chart will label is the one the governing shear demand
        // names. The shear curve serves as both upper and lower curve here, matching what Chart
        // labels on a chart with no lower bound.
        var labelled = Extremes(shear).Any(extreme => shearGoverning?.Labels(extreme, picked) ?? false);
        // Accidental combinations are read as fire: they switch the shear checks, the resistance
        // name and its symbol.
        var fire = shown.LimitState() == LimitState.ACC;
        // Ambient shear resistance comes from the ULS shear check and the hollow-core web, topping
        // and filled-core checks. In fire only the shear-at-support fire check counts, and only
        // where its governing load case is the equation shown.
        var shears = Judges(shown, check => check.CheckType is
                DesignCheckType.UlsShear or
                DesignCheckType.HollowCoreWebShear or
                DesignCheckType.HollowCoreToppingShearTension or
                DesignCheckType.HollowCoreFilledCores,
            check => check.CheckType == DesignCheckType.FireShearAtSupport);
        // Bending passes no fire selector, so an accidental combination draws no bending
        // resistance line and has no moment standing.
        var moments = Judges(shown, check => check.CheckType == DesignCheckType.UlsBending, null);
        // Both resistance lines are empty for the sustained case and for serviceability
        // combinations, since Judges returns null there.
        var shearResistance = Resistance(reading, stage, shears, reading.Units.ForceLabel);
        var bending = Resistance(reading, stage, moments, reading.Units.MomentLabel);
        // The design-value symbols label only ultimate and accidental combinations; the sustained
        // case and serviceability combinations leave them null.
        var momentSymbol = shown == CombinationEquationKey.Sls616 || IsServiceability(shown) ? null : "$M_{Ed}$";
        var shearSymbol = shown == CombinationEquationKey.Sls616 || IsServiceability(shown) ? null : "$V_{Ed}$";
        // Only the moment chart passes inverted as true to its vertical axis. Every chart marks
        // the governing section passed in through MarkedX.
        var momentChart = Chart(reading.Length_m, "M, kNm", reading.Units.MomentLabel, momentSymbol, momentBounding, inverted: true,
            filled: true, governing: null, resistance: bending, resistanceName: "Bending resistance") with
        { MarkedX = governingX_m };
        // Shear resistance is mirrored onto both sides of zero. A peak is drawn as governing only
        // when the governing shear demand labels that very extreme under the equation shown.
        var shearChart = Chart(reading.Length_m, "V, kN", reading.Units.ForceLabel, shearSymbol, shear, inverted: false,
            filled: true, governing: extreme => (shearGoverning?.Labels(extreme, picked) ?? false)
                ? MemberDrawingCopy.GoverningPeak(shearGoverning!.SymbolLatex, shearGoverning.AtPosition)
                : null, resistance: shearResistance,
            resistanceName: fire ? "Shear resistance in fire" : "Shear resistance", bothSides: true) with
        { MarkedX = governingX_m };
        // The axial chart is empty when no section solved in the stage, and it never carries a
        // resistance line.
        var axialChart = AxialChart(reading.Length_m, axial, reading.Units) with
        { MarkedX = governingX_m };
        // Deflection is filled but left open at the member ends, unlike moment and shear, which
        // Chart closes to zero at 0 and at the member length.
        ChartSpec? deflectionChart = deflection is { } drawn
            ? Chart(reading.Length_m, "δ, mm", "mm", null, drawn, inverted: false, filled: true, governing: null,
                named: extreme => extreme.Y > 0 ? "camber" : "δ", closedToZeroAtTheEnds: false) with
            { MarkedX = governingX_m }
            : null;
        // The hover keeps the unpadded moment curve, the two-point shear curve, the axial curve
        // and the deflection in millimetres. Deflection is empty when it was dropped or never
        // computed.
        var hover = new MemberDiagramHover(moment, shear, axial, deflection ?? [])
        {
            Shown = ResultText.Combination(shown),
            AxialShown = MemberDrawingCopy.AxialIn(stage),
            MomentResistance = bending,
            ShearResistance = shearResistance,
            ShearResistanceSymbol = fire ? "$V_{Rd,fi}$" : "$V_{Rd}$",
            Units = reading.Units,
        };
        // A standing accepts the worst check only when that check's governing load case resolves
        // to the equation shown; a check governed by another combination leaves the standing null.
        return new MemberDiagramCharts(momentChart, shearChart, axialChart, deflectionChart, labelled, hover)
        {
            DeflectionIsBeyondReach = beyondReach,
            MomentStanding = Standing(reading, stage,
                equation => equation == shown, moments),
            ShearStanding = Standing(reading, stage,
                equation => equation == shown, shears),
            MomentSymbol = momentSymbol, ShearSymbol = shearSymbol,
        };
    }

    /// <summary>
    /// The axial force along the member: the prestress each section solved in the stage recorded,
    /// sign flipped, in order along the span.
    /// </summary>
    internal static ImmutableArray<CurvePoint> AxialAlong(MemberReading reading, Stage stage) =>
        reading.Sections
            .Where(section => section.Stages[stage] is SectionAt.Solved)
            .OrderBy(section => section.X_m)
            .Select(section => new CurvePoint(
                section.X_m,
                -((SectionAt.Solved)section.Stages[stage]).Prestress_kN))
            .ToImmutableArray();

    /// <summary>
    /// The axial chart, <c>ChartSpec.Empty</c> where there is no axial curve.
    /// </summary>
    internal static ChartSpec AxialChart(double length_m, ImmutableArray<CurvePoint> axial, PerMetreUnits units) =>
        axial.IsEmpty
            ? ChartSpec.Empty
            : Chart(length_m, "N, kN", units.ForceLabel, null, axial, inverted: false,
                filled: true, governing: null);

    /// <summary>
    /// Which checks the resistance of the shown combination is read from — none for the sustained
    /// case and serviceability combinations, the <paramref name="inFire"/> ones of the shown
    /// equation under an accidental fire combination, else <paramref name="ambient"/>.
    /// </summary>
    private static Func<DesignCheckResult, bool>? Judges(
        CombinationEquationKey shown,
        Func<DesignCheckResult, bool> ambient,
        Func<DesignCheckResult, bool>? inFire)
    {
        // The sustained case and serviceability combinations have no resistance line and no
        // standing.
        if (shown == CombinationEquationKey.Sls616 || IsServiceability(shown)) return null;
        // Any remaining non-accidental combination uses the ambient selector as it is, without
        // filtering on the check's governing combination.
        if (shown.LimitState() != LimitState.ACC) return ambient;
        // Under an accidental combination, a quantity with no fire selector draws nothing.
        // Otherwise a check counts only where the fire selector accepts it and its governing load
        // case name resolves to the equation shown.
        return inFire is null
            ? null
            : check => inFire(check) && MemberCombinationNames.EquationOf(check.GoverningLoadCaseName) == shown;
    }

    /// <summary>
    /// The most utilized passing or near-limit check with a measured utilization among the judged
    /// checks, with the section it was found at, else <c>null</c>.
    /// </summary>
    private static (DesignCheckResult Check, double X_m)? Worst(MemberReading reading, Stage stage, Func<DesignCheckResult, bool>? judges) =>
        judges is null
            ? null
            : reading.Sections
                .SelectMany(section => section.Stages[stage] is SectionAt.Solved solved
                    ? solved.Checks.Where(judges).Select(check => ((DesignCheckResult Check, double X_m)?)(check, section.X_m))
                    : [])
                .Where(found => found!.Value.Check is { Status: DesignCheckStatus.Pass or DesignCheckStatus.Warning,
                    Utilization: RowUtilization.Measured })
                .MaxBy(found => ((RowUtilization.Measured)found!.Value.Check.Utilization).Ratio);

    /// <summary>
    /// How the worst judged check stands, or <c>null</c> when there is none or its governing
    /// combination isn't one <paramref name="shows"/> accepts.
    /// </summary>
    private static QuantityStanding? Standing(
        MemberReading reading, Stage stage,
        Func<CombinationEquationKey?, bool> shows,
        Func<DesignCheckResult, bool>? judges)
    {
        // Worst already leaves out failed checks and checks without a measured utilization, so a
        // member whose only judged checks fail gets no standing.
        if (Worst(reading, stage, judges) is not { } worst) return null;
        var check = worst.Check;
        // The standing is dropped when the worst check's governing combination isn't one the
        // caller shows, even if a less utilized check under a shown combination exists.
        if (!shows(MemberCombinationNames.EquationOf(check.GoverningLoadCaseName))) return null;
        // The bar fill is the check's own. The band comes from classifying its status,
        // utilization, standing and flags against the default warning level.
        return new QuantityStanding(ResultText.Eta(check), check.Utilization.BarFill,
            UtilizationBands.Classify(check.Status, check.Utilization, check.Standing, check.IsActivated, check.FlaggedUtilization, UtilizationBands.DefaultWarning));
    }

    /// <summary>
    /// The resistance the judged checks reached at each section in <paramref name="unit"/>, carried
    /// out flat to the sections whose check was declined near the support.
    /// </summary>
    private static ImmutableArray<CurvePoint> Resistance(MemberReading reading, Stage stage, Func<DesignCheckResult, bool>? judges, string unit)
    {
        // A null selector means no line at all.
        if (judges is null) return ImmutableArray<CurvePoint>.Empty;
        // Sections are sorted by position, so the line runs left to right whatever order the
        // reading lists them in.
        var ordered = reading.Sections.OrderBy(section => section.X_m).ToArray();
        // A section adds a point only when it solved in the stage and one of its judged checks has
        // a demand–limit pair in the unit with a positive limit. Units are compared after removing
        // \mathrm{ and }, so \mathrm{kN} matches kN.
        var checkedAt = ordered.SelectMany(section =>
            section.Stages[stage] is SectionAt.Solved solved && ResistanceOf(solved.Checks.Where(judges), unit) is { } limit
                ? new[] { new CurvePoint(section.X_m, limit) }
                : []).ToImmutableArray();
        // With no checked resistance there is nothing to carry out to declined sections, so the
        // empty line is returned.
        if (checkedAt.IsEmpty) return checkedAt;
        // Sections whose check was declined within 0.5h of the support take the nearest checked
        // resistance, so the line reaches them.
        var declinedNear = ordered.Where(section =>
            section.Stages[stage] is SectionAt.Solved solved && solved.Checks.Where(judges).Any(NotCheckedNearTheSupport))
            .Select(section => section.X_m).ToArray();
        var dense = new List<CurvePoint>();
        // Declined sections before the first checked point take its value, and those after the
        // last take the last value; declined sections between checked ones add nothing. Checks at
        // 0.3 m to 5.7 m with declines at 0.1 m and 0.2 m give flat points at 0.1 m and 0.2 m
        // carrying the 0.3 m resistance.
        dense.AddRange(declinedNear.Where(x => x < checkedAt[0].X).Select(x => new CurvePoint(x, checkedAt[0].Y)));
        foreach (var point in checkedAt) dense.Add(point);
        dense.AddRange(declinedNear.Where(x => x > checkedAt[^1].X).Select(x => new CurvePoint(x, checkedAt[^1].Y)));
        return [.. dense];
    }

    /// <summary>
    /// A check counts as declined near the support only when it is marked not required and its
    /// caveat has exactly this text. Any other wording, or no disclosure, doesn't match.
    /// </summary>
    private static bool NotCheckedNearTheSupport(DesignCheckResult check) =>
        check.Status == DesignCheckStatus.NotRequired &&
            check.Disclosure?.Caveat == "Within 0.5h of the support's inner edge, which EN 1168 §4.3.3.2.2.3 does not check.";

    /// <summary>The limit of the most utilized demand–limit pair in <paramref name="unit"/> with a positive limit.</summary>
    private static double? ResistanceOf(IEnumerable<DesignCheckResult> checks, string unit) =>
        checks.SelectMany(check => DemandLimitProjection.EveryPair(check))
            .Where(figures => figures.Limit.Value > 0d
                && figures.Unit.Replace("\\mathrm{", "", StringComparison.Ordinal).Replace("}", "", StringComparison.Ordinal) == unit)
            .MaxBy(figures => Math.Abs(figures.Demand.Value) / figures.Limit.Value)
            ?.Limit.Value;

    /// <summary>At each section, each force of largest magnitude over the combinations.</summary>
    private static ImmutableArray<SectionForces> ForcesUnder(int sectionCount, ImmutableArray<ImmutableArray<SectionForces>> combinations, CombinationEquationKey shown)
    {
        // An equation with no combinations at the stage can't be drawn, so this throws rather than
        // returning an empty curve.
        if (combinations.IsEmpty)
            throw new ArgumentException($"The stage formed no {shown} combination to draw.", nameof(shown));
        var forces = ImmutableArray.CreateBuilder<SectionForces>(sectionCount);
        // The first combination seeds each section, and the rest are compared against it.
        var rest = combinations.AsSpan()[1..];
        for (var i = 0; i < sectionCount; i++)
        {
            var (m, vLeft, vRight, tLeft, tRight) = combinations[0][i];
            foreach (var combination in rest)
            {
                var at = combination[i];
                // LargerMagnitude keeps the signed value, so −30 against 20 stays −30. On equal
                // magnitude the earlier combination wins.
                m = LargerMagnitude(m, at.M_kNm);
                vLeft = LargerMagnitude(vLeft, at.VJustLeft_kN);
                vRight = LargerMagnitude(vRight, at.VJustRight_kN);
                tLeft = LargerMagnitude(tLeft, at.TJustLeft_kNm);
                tRight = LargerMagnitude(tRight, at.TJustRight_kNm);
            }
            // Torsion goes through the same reduction, although only moment and shear are drawn
            // here.
            forces.Add(new SectionForces(m, vLeft, vRight, tLeft, tRight));
        }
        // MoveToImmutable requires exactly sectionCount entries, and the loop adds one per
        // section.
        return forces.MoveToImmutable();
    }

    /// <summary>
    /// Returns the candidate only when its magnitude is strictly larger, so ties keep the held
    /// value.
    /// </summary>
    private static double LargerMagnitude(double held, double candidate) =>
        Math.Abs(candidate).CompareTo(Math.Abs(held)) > 0 ? candidate : held;

    /// <summary>The forces of every combination under the equation shown, or the sustained ones alone.</summary>
    private static ImmutableArray<ImmutableArray<SectionForces>> EachUnder(StageDiagramReading diagram, CombinationEquationKey shown)
    {
        // The sustained case is a single force array, so the interpolation treats it as one
        // combination.
        if (shown == CombinationEquationKey.Sls616) return [diagram.Sustained];
        // Combinations keep the reading's order, and that order decides ties in LargestBetween.
        return [.. diagram.Combinations
            .Where(combination => combination.Combination.Equation == shown)
            .Select(combination => combination.Forces)];
    }

    /// <summary>
    /// The moment curve with the largest moment between sections added wherever the shear changes
    /// sign between them, the moment interpolated by each combination's end moments and shears.
    /// </summary>
    private static ImmutableArray<CurvePoint> WithPeaksBetweenSections(ImmutableArray<double> sections, ImmutableArray<CurvePoint> moment, ImmutableArray<ImmutableArray<SectionForces>> each)
    {
        // The capacity is only a hint here, because inserted peaks can grow the curve; ToImmutable
        // accepts any count.
        var points = ImmutableArray.CreateBuilder<CurvePoint>(moment.Length);
        for (var i = 0; i < moment.Length; i++)
        {
            // Gaps no wider than NearestSection_m, such as a section repeated at a jump, get no
            // interpolation.
            if (i > 0 && sections[i] - sections[i - 1] > NearestSection_m)
            {
                var a_m = sections[i - 1];
                var b_m = sections[i];
                // Every combination may turn within the gap. Equal turning positions collapse, and
                // the rest are ordered so the inserted points stay sorted along x.
                var turnings = each
                    .Select(forces => TurningAt(a_m, b_m, forces[i - 1], forces[i]))
                    .OfType<double>()
                    .Distinct()
                    .Order()
                    .ToList();
                if (turnings.Count > 0)
                {
                    // Combinations are ordered by their reach, an upper bound on the moment any of
                    // them can reach in this gap.
                    var largestFirst = LargestReachFirst(each, i, b_m - a_m);
                    // Non-finite forces make the reach useless for cutting the search short, so
                    // LargestBetween then evaluates every combination.
                    var finiteReach = largestFirst.All(reach => double.IsFinite(reach.Reach));
                    // Each turning gets the moment of largest magnitude over all combinations at
                    // that x, not only from the combination that turns there, which matches how
                    // the section values were reduced.
                    points.AddRange(turnings.Select(x => new CurvePoint(x, LargestBetween(each, largestFirst, finiteReach, i, a_m, b_m, x))));
                }
            }
            // The section's own point follows the inserted ones, keeping the curve ordered by x.
            points.Add(moment[i]);
        }
        return points.ToImmutable();
    }

    /// <summary>The combinations ordered by how large a moment they can reach between two sections, largest first.</summary>
    private static ImmutableArray<(int Index, double Reach)> LargestReachFirst(ImmutableArray<ImmutableArray<SectionForces>> each, int i, double h_m) =>
        [.. each
            .Select((forces, index) => (Index: index, Reach: Math.Max(Math.Abs(forces[i - 1].M_kNm), Math.Abs(forces[i].M_kNm))
                + HermiteSlopeShapeReach * h_m * (Math.Abs(forces[i - 1].VJustRight_kN) + Math.Abs(forces[i].VJustLeft_kN))))
            .OrderByDescending(reach => reach.Reach)
            .ThenBy(reach => reach.Index)];

    /// <summary>The moment of largest magnitude any combination reaches at a point between two sections.</summary>
    private static double LargestBetween(
        ImmutableArray<ImmutableArray<SectionForces>> each,
        ImmutableArray<(int Index, double Reach)> largestFirst,
        bool finiteReach, int i, double a_m, double b_m, double x_m)
    {
        // Without finite reaches every combination is evaluated, and MaxBy keeps the first of
        // equal magnitudes.
        if (!finiteReach)
            return each.Select(forces => MomentBetween(a_m, b_m, forces[i - 1], forces[i], x_m)).MaxBy(moment => Math.Abs(moment));
        // largest starts below any magnitude, so the first combination evaluated is always taken.
        var largest = -1d;
        var moment = 0d;
        // by holds the index that gave largest, so equal magnitudes resolve to the lower index, as
        // in the MaxBy branch.
        var by = int.MaxValue;
        foreach (var (index, reach) in largestFirst)
        {
            // Reaches are sorted largest first, so once one falls below the magnitude already
            // found, no later combination can exceed it. The factor just above one keeps a reach
            // equal to it up to rounding in the search.
            if (reach * 1.000000001 < largest) break;
            var between = MomentBetween(a_m, b_m, each[index][i - 1], each[index][i], x_m);
            if (Math.Abs(between) > largest || Math.Abs(between) == largest && index < by)
            {
                moment = between;
                largest = Math.Abs(between);
                by = index;
            }
        }
        // The signed moment is returned, so a negative peak stays negative.
        return moment;
    }

    /// <summary>Where between two sections the interpolated shear crosses zero, if it does.</summary>
    private static double? TurningAt(double a_m, double b_m, SectionForces left, SectionForces right)
    {
        // Shear inside the gap is the value just right of the left section and just left of the
        // right one.
        var vLeft = left.VJustRight_kN;
        var vRight = right.VJustLeft_kN;
        // Only a strict change of sign counts; a zero shear at either end, or equal signs, gives
        // no turning.
        if (!(vLeft > 0d && vRight < 0d) && !(vLeft < 0d && vRight > 0d)) return null;
        var h = b_m - a_m;
        var mLeft = left.M_kNm;
        var mRight = right.M_kNm;
        // The three coefficients are those of the derivative in t of the Hermite moment in
        // MomentBetween, so its roots are where the interpolated moment is flat.
        var quadratic = 6d * mLeft + 3d * h * vLeft - 6d * mRight + 3d * h * vRight;
        var linear = -6d * mLeft - 4d * h * vLeft + 6d * mRight - 2d * h * vRight;
        var constant = h * vLeft;
        double[] roots;
        // A quadratic term negligible against the others leaves a linear equation. For Ma = Mb =
        // 0, Va = 10 and Vb = −10 over h = 2, the quadratic term is 0, the linear −40 and the
        // constant 20, giving t = 0.5, the midpoint.
        if (Math.Abs(quadratic) < 1e-12 * (Math.Abs(linear) + Math.Abs(constant)))
        {
            roots = [-constant / linear];
        }
        else
        {
            // A slightly negative discriminant from rounding is clamped to zero, which gives a
            // double root instead of NaN.
            var root = Math.Sqrt(Math.Max(0d, linear * linear - 4d * quadratic * constant));
            roots = [(-linear + root) / (2d * quadratic), (-linear - root) / (2d * quadratic)];
        }
        // Only roots strictly inside the gap count. The first one in the order computed is
        // returned, which is not necessarily the one nearer a.
        return roots
            .Where(t => t > 0d && t < 1d)
            .Select(t => (double?)(a_m + t * h))
            .FirstOrDefault();
    }

    /// <summary>The cubic Hermite moment between two sections from their moments and shears.</summary>
    private static double MomentBetween(double a_m, double b_m, SectionForces left, SectionForces right, double x_m)
    {
        // t runs from 0 at the left section to 1 at the right one. h is positive because every
        // caller interpolates only gaps wider than NearestSection_m.
        var h = b_m - a_m;
        var t = (x_m - a_m) / h;
        // The weights reproduce the end moments at t = 0 and t = 1. The end shears act as slopes
        // in x, hence their factor h.
        return (2d * t * t * t - 3d * t * t + 1d) * left.M_kNm
            + (t * t * t - 2d * t * t + t) * h * left.VJustRight_kN
            + (-2d * t * t * t + 3d * t * t) * right.M_kNm
            + (t * t * t - t * t) * h * right.VJustLeft_kN;
    }

    /// <summary>
    /// The cursor reading at a section, or <c>null</c> where there is no point there or a labelled
    /// peak nearby already reads the same.
    /// </summary>
    internal static CurveSeriesData? Cursor(ImmutableArray<CurvePoint> points, double x_m, string unit, string? symbol, ChartSpec chart)
    {
        // Points match x only within ReachRoundOff, so a cursor between sections reads nothing.
        var at = points.Where(point => Math.Abs(point.X - x_m) < ReachRoundOff).ToImmutableArray();
        if (at.IsEmpty) return null;
        // At a shear step both sides share the same x, and the side of larger magnitude is read.
        var read = at.MaxBy(point => Math.Abs(point.Y));
        // The nearest other positions on each side bound the stretch where a peak label would sit
        // beside the reading; where there is none, x itself is used.
        var before = points.Select(point => point.X).Where(x => x < x_m - NearestSection_m).DefaultIfEmpty(x_m).Max();
        var after = points.Select(point => point.X).Where(x => x > x_m + NearestSection_m).DefaultIfEmpty(x_m).Min();
        // A peak label in that stretch showing the same formatted value already says what the
        // cursor would, so the reading is suppressed.
        if (chart.Series
            .Where(series => series.Role is CurveRole.Peak or CurveRole.GoverningPeak)
            .SelectMany(series => series.Points)
            .Any(extreme => extreme.X >= before - NearestSection_m && extreme.X <= after + NearestSection_m
                && MemberDrawingCopy.Reading(extreme.Y) == MemberDrawingCopy.Reading(read.Y)))
            return null;
        return new CurveSeriesData(MemberDrawingCopy.Cursor(read.Y, unit, symbol), [read], CurveRole.Reading, CurveStyle.Solid, false, null);
    }

    /// <summary>The hover card for the section nearest to <paramref name="x_m"/>.</summary>
    internal static MemberHoverReading? CardNearest(ImmutableArray<CurvePoint> points, double x_m, string unit, string quantity, string shown, IReadOnlyList<string> events)
    {
        // An empty curve has no card.
        if (points.IsEmpty) return null;
        // The nearest point decides the section, and then every point sharing that x within
        // ReachRoundOff is gathered.
        var x = points.MinBy(point => Math.Abs(point.X - x_m)).X;
        // Points with the same formatted value collapse, so a shear step shows both sides while a
        // continuous value shows once.
        var at = points
            .Where(point => Math.Abs(point.X - x) < ReachRoundOff)
            .DistinctBy(point => MemberDrawingCopy.Reading(point.Y))
            .ToImmutableArray();
        return new MemberHoverReading(MemberDrawingCopy.Card(shown, x, [.. at.Select(point => point.Y)], unit, quantity, events), at);
    }

    /// <summary>The reading at a section, a jump where it holds two values, empty where there is none.</summary>
    internal static string ReadingAt(ImmutableArray<CurvePoint> points, double? x_m, string unit)
    {
        // No section, or no point at it, gives an empty string rather than null.
        if (x_m is not { } x) return "";
        var at = points.Where(point => Math.Abs(point.X - x) < ReachRoundOff).ToImmutableArray();
        if (at.IsEmpty) return "";
        // Readings are compared as formatted text with the unit, so values that are equal after
        // formatting show once.
        var readings = at.Select(point => MemberDrawingCopy.Reading(point.Y) + " " + unit).Distinct().ToImmutableArray();
        // Exactly two readings form a jump, as at a shear step. One reading is shown alone, and
        // more are joined with slashes.
        return MemberDrawingCopy.ReadingAt(x, readings.Length == 2
            ? MemberDrawingCopy.Jump(readings[0], readings[1])
            : string.Join(" / ", readings));
    }

    /// <summary>
    /// One curve serves as both upper and lower, giving its positive peaks and its negative
    /// troughs.
    /// </summary>
    private static ImmutableArray<CurvePoint> Extremes(ImmutableArray<CurvePoint> points) => Extremes(points, points);

    /// <summary>The positive peaks of the upper curve and negative troughs of the lower one large enough to label.</summary>
    private static ImmutableArray<CurvePoint> Extremes(ImmutableArray<CurvePoint> upper, ImmutableArray<CurvePoint> lower)
    {
        // The labelling threshold is relative to the largest magnitude on either curve, and is
        // zero when both are empty.
        var largest = upper.Concat(lower).Select(point => Math.Abs(point.Y)).DefaultIfEmpty(0d).Max();
        // Rounding to a tenth drops peaks that would read 0.0, and the 10 % share drops small
        // ripples: with a largest of 80, a peak of 7.9 is left unlabelled.
        return [.. LocalPeaks(upper, 1).Where(point => point.Y > 0d)
            .Concat(LocalPeaks(lower, -1).Where(point => point.Y < 0d))
            .Where(point => Math.Round(point.Y, 1) != 0d && Math.Abs(point.Y) >= SmallestLabelledShareOfTheLargerExtreme * largest)];
    }

    /// <summary>
    /// Yields local maxima of sign times the value rounded to a tenth, so a sign of −1 finds
    /// troughs. A flat top yields its last point, and only when the value falls after it.
    /// </summary>
    private static IEnumerable<CurvePoint> LocalPeaks(ImmutableArray<CurvePoint> points, int sign)
    {
        for (var i = 0; i < points.Length; i++)
        {
            // A point starts a candidate when the one before is strictly lower and the one after
            // is not higher. Positions past the ends read double.MinValue, so the first and last
            // points can qualify.
            if (!(MagnitudeAt(i - 1) < MagnitudeAt(i) && MagnitudeAt(i + 1) <= MagnitudeAt(i))) continue;
            var end = i;
            while (end + 1 < points.Length && MagnitudeAt(end + 1) == MagnitudeAt(i)) end++;
            // Values 0, 5, 5, 3 yield the second 5. Values 0, 5, 5, 7 yield nothing at the
            // plateau, since it rises again, and the 7 is found on a later pass.
            if (MagnitudeAt(end + 1) < MagnitudeAt(i)) yield return points[end];
            // Jumping to the end of the plateau keeps its other points from being tested again.
            i = end;
        }

        // The signed value at a point rounded to a tenth, lowest beyond the ends.
        double MagnitudeAt(int index) =>
            index < 0 || index >= points.Length ? double.MinValue : sign * Math.Round(points[index].Y, 1);
    }

    /// <summary>
    /// Builds one chart: the primary curve, an optional lower bound, resistance lines split above
    /// and below zero, peak labels, and an axis sized to fit them all. The points together with the
    /// lower bound must not be empty, since their minimum and maximum are taken.
    /// </summary>
    private static ChartSpec Chart(
        double length_m,
        string axis,
        string unit,
        string? symbol,
        ImmutableArray<CurvePoint> points,
        bool inverted,
        bool filled,
        Func<CurvePoint, string?>? governing,
        ImmutableArray<CurvePoint> resistance = default,
        string resistanceName = "",
        bool bothSides = false,
        Func<CurvePoint, string>? named = null,
        ImmutableArray<CurvePoint> lowerBound = default,
        bool closedToZeroAtTheEnds = true)
    {
        // A default resistance array is replaced by an empty one so that enumerating it later is
        // allowed.
        if (resistance.IsDefault) resistance = [];
        ImmutableArray<CurvePoint> bound = lowerBound.IsDefaultOrEmpty ? [] : lowerBound;
        var drawn = points;
        // drawn keeps the curve alone for drawing and labels, while points adds the lower bound
        // for the axis range and the above-or-below tests.
        points = points.AddRange(bound);
        // Zero is always kept in range, so an all-positive curve still spans down to the axis.
        var low = Math.Min(0d, points.Min(point => point.Y));
        var high = Math.Max(0d, points.Max(point => point.Y));
        var larger = Math.Max(high, -low);
        // A side counts as drawn only when its extreme reaches 10 % of the larger one. Only then
        // is its resistance area and edge drawn, and only then may its resistance stretch the
        // axis.
        var drawsUp = high >= SmallestLabelledShareOfTheLargerExtreme * larger;
        var drawsDown = -low >= SmallestLabelledShareOfTheLargerExtreme * larger;
        ImmutableArray<ImmutableArray<CurvePoint>> above, below;
        if (!bothSides)
        {
            // Single-sided charts split the resistance into runs by where the curve lies at each
            // section, positive above and negated below, so the resistance follows whichever side
            // the curve is on.
            above = Reached(Runs(resistance, limit => !Below(limit.X), 1d), points);
            below = Reached(Runs(resistance, limit => Below(limit.X), -1d), points);
        }
        else
        {
            // Two-sided charts use the whole resistance above and its mirror image below.
            above = Reached([resistance], points);
            below = Reached([[.. resistance.Select(point => new CurvePoint(point.X, -point.Y))]], points);
        }
        // A drawn side stretches to its tallest resistance, even beyond the curve, provided
        // Reached kept its runs. An undrawn side keeps its data extreme.
        var (lowAxis, highAxis, ticks) = TwoRoundTicksEachSideHoldingData(
            drawsDown ? Math.Min(low, -Tallest(below)) : low,
            drawsUp ? Math.Max(high, Tallest(above)) : high);
        // With a lower bound, peaks come from the upper curve and troughs from the lower one.
        var extremes = Extremes(drawn, bound.IsEmpty ? drawn : bound);
        // Series are listed in this order: resistance areas, the curve and any lower bound,
        // resistance edges, then peak labels.
        var series = new List<CurveSeriesData>();
        series.AddRange(above.SelectMany(run => ResistanceArea(run, drawsUp)));
        series.AddRange(below.SelectMany(run => ResistanceArea(run, drawsDown)));
        series.Add(new CurveSeriesData(axis, Closed(drawn), CurveRole.Primary, CurveStyle.Solid, filled, null));
        if (!bound.IsEmpty) series.Add(new CurveSeriesData(axis, Closed(bound), CurveRole.Primary, CurveStyle.Solid, filled, null));
        series.AddRange(above.SelectMany(run => ResistanceEdge(resistanceName, run, drawsUp)));
        series.AddRange(below.SelectMany(run => ResistanceEdge(resistanceName, run, drawsDown)));
        // A peak for which the governing callback returns text is marked as the governing peak;
        // otherwise, or with no callback, it is an ordinary peak.
        series.AddRange(extremes.Select(extreme => new CurveSeriesData(
            MemberDrawingCopy.Peak(extreme.Y, unit),
            [extreme],
            governing?.Invoke(extreme) is null ? CurveRole.Peak : CurveRole.GoverningPeak,
            CurveStyle.Solid, false, null)));
        // The horizontal axis spans 0 to the member length.
        return new ChartSpec(
            new AxisSpec("", "", 0d, length_m, false, default, false, true),
            new AxisSpec("", "", lowAxis, highAxis, false, ticks, inverted, false),
            [.. series]);

        // Whether the curve at a section is drawn below zero.
        bool Below(double x_m)
        {
            // With only one side drawn, every section falls to that side.
            if (!drawsDown) return false;
            if (!drawsUp) return true;
            // Otherwise a section's side is the sign of its largest-magnitude value within
            // NearestSection_m. A section with no value near it reads zero and counts as above.
            return points
                .Where(point => Math.Abs(point.X - x_m) < NearestSection_m)
                .Select(point => point.Y)
                .DefaultIfEmpty(0d)
                .MaxBy(y => Math.Abs(y)) < 0d;
        }

        // Filled curves that close get zero points at both member ends, so the fill meets the
        // axis.
        ImmutableArray<CurvePoint> Closed(ImmutableArray<CurvePoint> curve) =>
            filled && closedToZeroAtTheEnds ? [new CurvePoint(0d, 0d), .. curve, new CurvePoint(length_m, 0d)] : curve;
    }

    /// <summary>The stretches of the resistance <paramref name="keeps"/> holds, each signed by <paramref name="sign"/>.</summary>
    private static ImmutableArray<ImmutableArray<CurvePoint>> Runs(ImmutableArray<CurvePoint> resistance, Func<CurvePoint, bool> keeps, double sign)
    {
        // A run ends at the first resistance point on the other side, so alternating sides produce
        // separate runs, each later filled to zero on its own.
        var runs = ImmutableArray.CreateBuilder<ImmutableArray<CurvePoint>>();
        var run = new List<CurvePoint>();
        foreach (var limit in resistance)
        {
            if (keeps(limit))
            {
                run.Add(new CurvePoint(limit.X, sign * limit.Y));
                continue;
            }
            // A point that isn't kept closes the current run. Points of the other side are dropped
            // here and picked up by the opposite call.
            if (run.Count > 0) runs.Add([.. run]);
            run = [];
        }
        // The run still open at the end is kept.
        if (run.Count > 0) runs.Add([.. run]);
        return runs.ToImmutable();
    }

    /// <summary>
    /// All runs of a side are kept when any resistance point lies within reach of the curve, and
    /// none otherwise; Reach returns 0 when nothing qualifies.
    /// </summary>
    private static ImmutableArray<ImmutableArray<CurvePoint>> Reached(ImmutableArray<ImmutableArray<CurvePoint>> runs, ImmutableArray<CurvePoint> points) =>
        Reach(runs, points) > 0d ? runs : [];

    /// <summary>The tallest resistance within reach of the curve drawn at its section.</summary>
    private static double Reach(ImmutableArray<ImmutableArray<CurvePoint>> runs, ImmutableArray<CurvePoint> points) =>
        runs.SelectMany(run => run)
            .Where(limit => points.Any(point => Math.Abs(point.X - limit.X) < NearestSection_m
                && Math.Abs(point.Y) * MostResistanceTheAxisReachesFor >= Math.Abs(limit.Y)))
            .Select(limit => Math.Abs(limit.Y))
            .DefaultIfEmpty(0d)
            .Max();

    /// <summary>
    /// The tallest resistance magnitude over all runs, or 0 when there are none.
    /// </summary>
    private static double Tallest(ImmutableArray<ImmutableArray<CurvePoint>> runs) =>
        runs.SelectMany(run => run).Select(limit => Math.Abs(limit.Y)).DefaultIfEmpty(0d).Max();

    private static IEnumerable<CurveSeriesData> ResistanceArea(ImmutableArray<CurvePoint> resistance, bool drawn)
    {
        // A run needs at least two points to enclose an area, and it is closed down to zero at its
        // first and last x.
        if (drawn && resistance.Length > 1)
        {
            yield return new CurveSeriesData("",
                [new CurvePoint(resistance[0].X, 0d), .. resistance, new CurvePoint(resistance[^1].X, 0d)],
                CurveRole.ResistanceArea, CurveStyle.Solid, true, null);
        }
    }

    private static IEnumerable<CurveSeriesData> ResistanceEdge(string name, ImmutableArray<CurvePoint> resistance, bool drawn)
    {
        // The resistance edge is drawn only on a drawn side, only from two points up, and carries
        // the resistance name as its series name.
        if (drawn && resistance.Length >= 2)
            yield return new CurveSeriesData(name, resistance, CurveRole.Resistance, CurveStyle.Solid, false, null);
    }

    /// <summary>
    /// An axis holding the data with round ticks, at least two each side that holds a labelled share
    /// of the data, preferring the step that fills the axis best.
    /// </summary>
    private static (double Lower, double Upper, ImmutableArray<AxisTick> Ticks) TwoRoundTicksEachSideHoldingData(double low, double high)
    {
        var larger = Math.Max(high, -low);
        // Data lying entirely at zero gets a fixed axis from −1 to 1 with three ticks.
        if (larger <= 0d)
        {
            return (-1d, 1d, [
                new AxisTick(-1d, MemberDrawingCopy.Tick(-1d)),
                new AxisTick(0d, MemberDrawingCopy.Tick(0d)),
                new AxisTick(1d, MemberDrawingCopy.Tick(1d))]);
        }
        // A side holding less than 10 % of the larger extreme gets no ticks and counts as zero
        // when fitting.
        var up = high >= SmallestLabelledShareOfTheLargerExtreme * larger ? high : 0d;
        var down = -low >= SmallestLabelledShareOfTheLargerExtreme * larger ? -low : 0d;
        // Steps start at the decade above the data, 1000 for a largest of 130, and shrink tenfold
        // over four tries, each trying the full decade, a half and a fifth.
        var decade = Math.Pow(10d, Math.Floor(Math.Log10(larger)) + 1d);
        (double Step, int Up, int Down)? best = null;
        var bestFill = 0d;
        for (var tries = 0; tries < 4; tries++, decade /= 10d)
        {
            foreach (var share in new[] { 1d, 0.5, 0.2 })
            {
                var step = decade * share;
                var nUp = Steps(up, step);
                var nDown = Steps(down, step);
                // A step that needs more than MaxTickIntervals intervals in total is skipped.
                if (nUp + nDown > MaxTickIntervals) continue;
                // Fill compares the data span to the tick span. For data from −20 to 130, a step
                // of 100 gives 2 steps each side and a fill of 150 / 400 = 0.375. A step of 50
                // gives 3 up, 2 down and 0.6, and a step of 20 needs 9 intervals and is skipped.
                var fill = (up + down) / ((nUp + nDown) * step);
                // The first step that reaches LeastFill wins outright, so coarser steps are
                // preferred.
                if (fill >= LeastFill) return Recentred(step, nUp, nDown);
                // Otherwise the best fill seen is kept. In the example no step reaches 0.8, so 50
                // wins, giving an axis from −100 to 150 with six ticks.
                if (fill > bestFill)
                {
                    bestFill = fill;
                    best = (step, nUp, nDown);
                }
            }
        }
        // The fallback spans plus and minus the largest extreme, with ticks at both ends and at
        // zero.
        return best is { } chosen ? Recentred(chosen.Step, chosen.Up, chosen.Down) : Recentred(larger, 1, 1);

        // The axis at a step, a side with no ticks given a margin past its data.
        (double Lower, double Upper, ImmutableArray<AxisTick> Ticks) Recentred(double step, int nUp, int nDown)
        {
            // A side without ticks extends 8 % of the larger extreme past its own data: with low
            // −5 and high 100, fitted at step 50, the lower end is −5 − 8 = −13.
            var upper = nUp > 0 ? nUp * step : high + larger * Margin;
            var lower = nDown > 0 ? -nDown * step : low - larger * Margin;
            // Ticks run from −nDown to nUp steps and pass through zero.
            var ticks = Enumerable.Range(-nDown, nUp + nDown + 1)
                .Select(index => index * step)
                .Select(value => new AxisTick(value, MemberDrawingCopy.Tick(value)))
                .ToImmutableArray();
            return (lower, upper, ticks);
        }
    }

    /// <summary>
    /// A side with data takes at least two steps, and ReachRoundOff keeps an exact multiple from
    /// gaining one.
    /// </summary>
    private static int Steps(double side, double step) =>
        side > 0d ? Math.Max(2, (int)Math.Ceiling(side / step - ReachRoundOff)) : 0;

    /// <summary>
    /// What the page can show at the stage: the serviceability combinations and their envelope, the
    /// ultimate ones and theirs, then the rest — an envelope only where it spreads over more than one
    /// combination of an equation.
    /// </summary>
    public static ImmutableArray<ChartCombination> ChoicesIn(StageDiagramReading? diagram)
    {
        ArgumentNullException.ThrowIfNull(diagram);
        var equations = CombinationsIn(diagram);
        // Each envelope choice is built once, so the same instance is tested by Spreads and then
        // added to the list.
        ChartCombination[] serviceability = [new ChartCombination.ServiceabilityEnvelope()];
        ChartCombination[] ultimate = [new ChartCombination.UltimateEnvelope()];
        // Groups come in this order: serviceability equations, their envelope, ultimate equations,
        // their envelope, then every equation of another limit state, such as accidental ones.
        return
        [
            .. equations.Where(IsServiceability).Select(Picked),
            .. Spreads(diagram, serviceability[0]) ? serviceability : [],
            .. equations.Where(IsUltimate).Select(Picked),
            .. Spreads(diagram, ultimate[0]) ? ultimate : [],
            .. equations.Where(equation => !IsServiceability(equation) && !IsUltimate(equation)).Select(Picked),
        ];
    }

    /// <summary>How many combinations the choice shown draws from.</summary>
    public static int CountOf(StageDiagramReading? diagram, ChartCombination shown)
    {
        ArgumentNullException.ThrowIfNull(diagram);
        // An envelope counts every combination of its limit state, so two SLS equations with 2 and
        // 3 combinations count 5.
        return shown is ChartCombination.Equation equation
            ? CountOf(diagram, equation.Key)
            : diagram.Combinations.Count(combination => Envelopes(shown, combination.Combination.Equation));
    }

    /// <summary>
    /// The display name of a choice; an equation uses its combination text.
    /// </summary>
    public static string NameOf(ChartCombination shown) => shown switch
    {
        ChartCombination.Equation equation => ResultText.Combination(equation.Key),
        ChartCombination.UltimateEnvelope => "ULS envelope",
        ChartCombination.ServiceabilityEnvelope => "SLS envelope",
    };

    /// <summary>The charts the stage drew under a combination or an envelope.</summary>
    public static MemberDiagramCharts Of(
        MemberReading reading,
        Stage stage,
        ChartCombination shown,
        GoverningDemand.Shear? shearGoverning,
        double? governingX_m,
        IReadOnlyDictionary<Guid, string> loadNames) => shown switch
    {
        ChartCombination.Equation equation => Of(reading, stage, equation.Key, shearGoverning, governingX_m),
        ChartCombination.UltimateEnvelope or ChartCombination.ServiceabilityEnvelope =>
            EnvelopeOf(reading, stage, shown, shearGoverning, governingX_m, loadNames),
    };

    /// <summary>
    /// An envelope is offered only when some equation under it has more than one combination: 3
    /// combinations over 2 equations spread, while 2 over 2 don't.
    /// </summary>
    private static bool Spreads(StageDiagramReading diagram, ChartCombination envelope)
    {
        var under = diagram.Combinations
            .Where(combination => Envelopes(envelope, combination.Combination.Equation))
            .ToImmutableArray();
        return under.Length > under.Select(combination => combination.Combination.Equation).Distinct().Count();
    }

    private static ChartCombination Picked(CombinationEquationKey equation) => new ChartCombination.Equation(equation);

    /// <summary>
    /// Only the ULS limit state counts as ultimate here; accidental combinations fall outside both
    /// envelopes.
    /// </summary>
    private static bool IsUltimate(CombinationEquationKey equation) => equation.LimitState() == LimitState.ULS;

    /// <summary>
    /// Whether a combination of the given equation belongs to the choice: by its own equation for a
    /// single pick, or by its limit state for an envelope.
    /// </summary>
    private static bool Envelopes(ChartCombination shown, CombinationEquationKey equation) => shown switch
    {
        ChartCombination.Equation picked => picked.Key == equation,
        ChartCombination.UltimateEnvelope => IsUltimate(equation),
        ChartCombination.ServiceabilityEnvelope => IsServiceability(equation),
    };

    /// <summary>The charts of an envelope: each quantity's upper and lower bound over its combinations.</summary>
    private static MemberDiagramCharts EnvelopeOf(
        MemberReading reading,
        Stage stage,
        ChartCombination shown,
        GoverningDemand.Shear? shearGoverning,
        double? governingX_m,
        IReadOnlyDictionary<Guid, string> loadNames)
    {
        ArgumentNullException.ThrowIfNull(reading);
        ArgumentNullException.ThrowIfNull(loadNames);
        var diagram = reading.Diagrams[stage];
        var sections = diagram.Sections_m;
        var under = diagram.Combinations
            .Where(combination => Envelopes(shown, combination.Combination.Equation))
            .ToImmutableArray();
        // An envelope with no combinations at the stage throws rather than drawing empty charts.
        if (under.IsEmpty)
            throw new ArgumentException($"The stage formed no combination for the {NameOf(shown)}.", nameof(shown));
        var each = under.Select(combination => combination.Forces).ToImmutableArray();
        // Names for each combination are formed on first use by By and cached by index, since the
        // envelope builders ask for the same one at many sections.
        var names = new EnvelopeBy?[under.Length];
        var moment = MomentEnvelope(sections, each, By);
        var (shearUpper, shearLower, shear) = ShearEnvelope(sections, each, By);
        // Only the serviceability envelope draws deflection; the ultimate one leaves it null.
        var deflection = shown is ChartCombination.ServiceabilityEnvelope
            ? DeflectionEnvelope(diagram, shown, loadNames)
            : null;
        // Both bounds are tested in millimetres against the camber reach, and either one beyond
        // drops the whole envelope.
        var beyondReach = deflection?.Any(at =>
            CamberReach.IsBeyond(at.Upper, reading.Length_m) || CamberReach.IsBeyond(at.Lower, reading.Length_m)) == true;
        if (beyondReach) deflection = null;
        // Upper then lower shear points, used for peak labelling and for the hover.
        var shearCurves = shearUpper.AddRange(shearLower);
        var axial = AxialAlong(reading, stage);
        var ultimate = shown is ChartCombination.UltimateEnvelope;
        // Resistance lines and standings come only with the ultimate envelope, from the same
        // ambient check types as a single ultimate combination. The serviceability envelope has
        // none, and no fire selection applies.
        Func<DesignCheckResult, bool>? shears = ultimate
            ? check => check.CheckType is
                DesignCheckType.UlsShear or
                DesignCheckType.HollowCoreWebShear or
                DesignCheckType.HollowCoreToppingShearTension or
                DesignCheckType.HollowCoreFilledCores
            : null;
        Func<DesignCheckResult, bool>? moments = ultimate
            ? check => check.CheckType == DesignCheckType.UlsBending
            : null;
        var shearResistance = Resistance(reading, stage, shears, reading.Units.ForceLabel);
        var bending = Resistance(reading, stage, moments, reading.Units.MomentLabel);
        // Symbols follow the same rule: only the ultimate envelope shows them.
        var momentSymbol = ultimate ? "$M_{Ed}$" : null;
        var shearSymbol = ultimate ? "$V_{Ed}$" : null;
        // Labelling passes the whole envelope as the shown choice, so the governing demand decides
        // against the envelope rather than against one equation.
        var labelled = Extremes(shearCurves).Any(extreme => shearGoverning?.Labels(extreme, shown) ?? false);
        // The moment chart draws the upper bound as the curve and the lower bound as a second
        // filled curve, with one-sided resistance.
        var momentChart = Chart(reading.Length_m, "M, kNm", reading.Units.MomentLabel, momentSymbol, AtUpper(moment), inverted: true,
            filled: true, governing: null, resistance: bending, resistanceName: "Bending resistance", lowerBound: AtLower(moment)) with
        { MarkedX = governingX_m };
        // Shear draws its upper and lower curves with the resistance mirrored on both sides, and
        // the resistance always carries the ambient name.
        var shearChart = Chart(reading.Length_m, "V, kN", reading.Units.ForceLabel, shearSymbol, shearUpper, inverted: false,
            filled: true, governing: extreme => (shearGoverning?.Labels(extreme, shown) ?? false)
                ? MemberDrawingCopy.GoverningPeak(shearGoverning!.SymbolLatex, shearGoverning.AtPosition)
                : null, resistance: shearResistance, resistanceName: "Shear resistance", bothSides: true, lowerBound: shearLower) with
        { MarkedX = governingX_m };
        var axialChart = AxialChart(reading.Length_m, axial, reading.Units) with
        { MarkedX = governingX_m };
        ChartSpec? deflectionChart = deflection is { } bounds
            ? Chart(reading.Length_m, "δ, mm", "mm", null, AtUpper(bounds), inverted: false, filled: true, governing: null,
                named: extreme => extreme.Y > 0 ? "camber" : "δ", lowerBound: AtLower(bounds), closedToZeroAtTheEnds: false) with
            { MarkedX = governingX_m }
            : null;
        // The hover gets the upper then lower points of each quantity, plus the envelope itself,
        // so its cards can name the bounding combinations.
        var hover = new MemberDiagramHover(
            AtUpper(moment).AddRange(AtLower(moment)),
            shearCurves,
            axial,
            deflection is { } drawn ? AtUpper(drawn).AddRange(AtLower(drawn)) : [])
        {
            Envelope = new MemberEnvelopeHover(moment, shear, deflection ?? []),
            Units = reading.Units,
            Shown = NameOf(shown),
            AxialShown = MemberDrawingCopy.AxialIn(stage),
            MomentResistance = bending,
            ShearResistance = shearResistance,
        };
        // Standings show only for the ultimate envelope, and only when the worst check's governing
        // combination is ultimate.
        return new MemberDiagramCharts(momentChart, shearChart, axialChart, deflectionChart, labelled, hover)
        {
            DeflectionIsBeyondReach = beyondReach,
            MomentStanding = Standing(reading, stage, Ultimately, moments),
            ShearStanding = Standing(reading, stage, Ultimately, shears),
            MomentSymbol = momentSymbol, ShearSymbol = shearSymbol,
        };

        // Cached lookup of the name of the bounding combination at an index into under.
        EnvelopeBy By(int index) => names[index] ??= MemberDrawingCopy.By(under[index].Combination, loadNames);

        // True only for the ultimate envelope with a governing equation of the ULS limit state; a
        // null equation never matches.
        bool Ultimately(CombinationEquationKey? equation) => ultimate && equation is { } key && IsUltimate(key);
    }

    /// <summary>
    /// The moment envelope at each section, with the largest and least moments between sections
    /// added where a bounding combination's shear changes sign.
    /// </summary>
    private static ImmutableArray<EnvelopeAt> MomentEnvelope(ImmutableArray<double> sections, ImmutableArray<ImmutableArray<SectionForces>> each, Func<int, EnvelopeBy> by)
    {
        var envelope = ImmutableArray.CreateBuilder<EnvelopeAt>(sections.Length);
        var extremes = new (int Upper, int Lower)[sections.Length];
        // The combinations bounding the moment at every section are found first, because the
        // turning search in each gap needs both of its ends.
        for (var i = 0; i < sections.Length; i++) extremes[i] = ExtremesAt(each, i, forces => forces.M_kNm);
        for (var i = 0; i < sections.Length; i++)
        {
            if (i > 0 && sections[i] - sections[i - 1] > NearestSection_m)
            {
                var a_m = sections[i - 1];
                var b_m = sections[i];
                // Turning points are searched only in the combinations bounding either end, at
                // most four, but each turning is then bounded over all combinations.
                var turnings = new[] { extremes[i - 1].Upper, extremes[i - 1].Lower, extremes[i].Upper, extremes[i].Lower }
                    .Distinct()
                    .Select(index => TurningAt(a_m, b_m, each[index][i - 1], each[index][i]))
                    .OfType<double>()
                    .Distinct()
                    .Order();
                // Turnings are distinct and ordered, so the inserted points stay sorted and come
                // before the section point.
                foreach (var x in turnings)
                {
                    // Infinite starting bounds make the first combination set both bounds, so
                    // upperBy and lowerBy always point at a real combination.
                    var upper = double.NegativeInfinity;
                    var upperBy = 0;
                    var lower = double.PositiveInfinity;
                    var lowerBy = 0;
                    for (var index = 0; index < each.Length; index++)
                    {
                        var between = MomentBetween(a_m, b_m, each[index][i - 1], each[index][i], x);
                        // Strict comparisons keep the lowest index among equal moments.
                        if (between > upper)
                        {
                            upper = between;
                            upperBy = index;
                        }
                        if (between < lower)
                        {
                            lower = between;
                            lowerBy = index;
                        }
                    }
                    envelope.Add(new EnvelopeAt(x, upper, by(upperBy), lower, by(lowerBy)));
                }
            }
            var (upperAt, lowerAt) = extremes[i];
            // The section point takes its bounds, and the combinations giving them, from the
            // extremes found above.
            envelope.Add(new EnvelopeAt(sections[i], each[upperAt][i].M_kNm, by(upperAt), each[lowerAt][i].M_kNm, by(lowerAt)));
        }
        return envelope.ToImmutable();
    }

    /// <summary>The upper and lower shear curves, each just left and right of every section, and the envelope at each section.</summary>
    private static (ImmutableArray<CurvePoint> Upper, ImmutableArray<CurvePoint> Lower, ImmutableArray<EnvelopeAt> Envelope) ShearEnvelope(
        ImmutableArray<double> sections, ImmutableArray<ImmutableArray<SectionForces>> each, Func<int, EnvelopeBy> by)
    {
        var upper = ImmutableArray.CreateBuilder<CurvePoint>();
        var lower = ImmutableArray.CreateBuilder<CurvePoint>();
        var envelope = ImmutableArray.CreateBuilder<EnvelopeAt>(sections.Length);
        for (var i = 0; i < sections.Length; i++)
        {
            var x = sections[i];
            // Left and right shears are bounded separately, so the upper curve at one section can
            // come from two different combinations.
            var left = ExtremesAt(each, i, forces => forces.VJustLeft_kN);
            var right = ExtremesAt(each, i, forces => forces.VJustRight_kN);
            var upperLeft = each[left.Upper][i].VJustLeft_kN;
            var upperRight = each[right.Upper][i].VJustRight_kN;
            var lowerLeft = each[left.Lower][i].VJustLeft_kN;
            var lowerRight = each[right.Lower][i].VJustRight_kN;
            // Both curves take two points per section, just left then just right, matching the
            // single-combination shear.
            upper.Add(new CurvePoint(x, upperLeft));
            upper.Add(new CurvePoint(x, upperRight));
            lower.Add(new CurvePoint(x, lowerLeft));
            lower.Add(new CurvePoint(x, lowerRight));
            // The envelope at a section keeps the larger upper of the two sides and the smaller
            // lower, taking the left side on a tie in both cases.
            var (high, highBy) = upperLeft >= upperRight ? (upperLeft, left.Upper) : (upperRight, right.Upper);
            var (low, lowBy) = lowerLeft <= lowerRight ? (lowerLeft, left.Lower) : (lowerRight, right.Lower);
            envelope.Add(new EnvelopeAt(x, high, by(highBy), low, by(lowBy)));
        }
        return (upper.ToImmutable(), lower.ToImmutable(), envelope.ToImmutable());
    }

    /// <summary>
    /// The deflection envelope in millimetres, camber up, over the envelope's combinations and the
    /// quasi-permanent curve — <c>null</c> where the stage computed none, or a combination was left uncomputed.
    /// </summary>
    private static ImmutableArray<EnvelopeAt>? DeflectionEnvelope(StageDiagramReading diagram, ChartCombination shown, IReadOnlyDictionary<Guid, string> loadNames)
    {
        // A stage without computed deflection has no deflection envelope.
        if (diagram.Deflection is not StageDeflection.Computed computed) return null;
        var under = computed.Combinations
            .Where(combination => Envelopes(shown, combination.Combination.Equation))
            .ToImmutableArray();
        // Any uncomputed combination under the envelope drops the whole deflection. An envelope
        // with no deflection combinations still draws the quasi-permanent curve.
        if (under.Any(combination => combination is CombinationDeflection.NotComputed)) return null;
        // The stage's own quasi-permanent curve joins the combinations as a candidate bound under
        // the quasi-permanent name, and any curve whose length differs from the section count is
        // left out.
        var curves = under.OfType<CombinationDeflection.Computed>()
            .Select(combination => (Downward_m: combination.Downward_m, By: MemberDrawingCopy.By(combination.Combination, loadNames)))
            .Append((Downward_m: computed.Downward_m, By: new EnvelopeBy(ResultText.QuasiPermanent, false, ResultText.QuasiPermanent)))
            .Where(curve => curve.Downward_m.Length == diagram.Sections_m.Length)
            .ToImmutableArray();
        return diagram.Sections_m.Select((x_m, i) =>
        {
            // The least downward value gives the upper bound and the most downward the lower, both
            // negated into millimetres: sags of 0.004 m and 0.011 m give an upper of −4 and a
            // lower of −11.
            var least = curves.MinBy(curve => curve.Downward_m[i]);
            var most = curves.MaxBy(curve => curve.Downward_m[i]);
            return new EnvelopeAt(x_m, -least.Downward_m[i] * 1000d, least.By, -most.Downward_m[i] * 1000d, most.By);
        }).ToImmutableArray();
    }

    /// <summary>Which combinations give the largest and least force at a section, the first of equals.</summary>
    private static (int Upper, int Lower) ExtremesAt(ImmutableArray<ImmutableArray<SectionForces>> each, int i, Func<SectionForces, double> force)
    {
        var upper = 0;
        var lower = 0;
        // Index 0 seeds both bounds, so each must not be empty, which EnvelopeOf ensures by
        // throwing first.
        var high = force(each[0][i]);
        var low = force(each[0][i]);
        for (var index = 1; index < each.Length; index++)
        {
            var value = force(each[index][i]);
            // Strict comparisons keep the first combination among equals.
            if (value > high)
            {
                high = value;
                upper = index;
            }
            if (value < low)
            {
                low = value;
                lower = index;
            }
        }
        return (upper, lower);
    }

    /// <summary>The hover card for the envelope at the section nearest to <paramref name="x_m"/>.</summary>
    internal static MemberHoverReading? EnvelopeNearest(ImmutableArray<EnvelopeAt> bounds, double x_m, string unit, string shown, IReadOnlyList<string> events)
    {
        // MinBy returns null on an empty envelope, which gives no card.
        var nearest = bounds.MinBy(at => Math.Abs(at.X - x_m));
        if (nearest is null) return null;
        // Equal bounds collapse to one marker point.
        return new MemberHoverReading(
            MemberDrawingCopy.EnvelopeCard(shown, nearest, unit, events),
            [.. new[] { new CurvePoint(nearest.X, nearest.Upper), new CurvePoint(nearest.X, nearest.Lower) }.Distinct()]);
    }

    /// <summary>The envelope's reading at a section, empty where it has none.</summary>
    internal static string EnvelopeAtSection(ImmutableArray<EnvelopeAt> bounds, double x_m, string unit)
    {
        // Where more than one envelope point sits at the section, the last one listed is read.
        var at = bounds.LastOrDefault(bound => Math.Abs(bound.X - x_m) < ReachRoundOff);
        return at is null ? "" : MemberDrawingCopy.EnvelopeReading(at.X, at, unit);
    }

    /// <summary>The member's own loads and <paramref name="memberLoads"/> that act in any stage.</summary>
    public static ImmutableArray<DiagramLoad> LoadsIn(MemberReading reading, IEnumerable<DiagramLoad> memberLoads)
    {
        ArgumentNullException.ThrowIfNull(reading);
        ArgumentNullException.ThrowIfNull(memberLoads);
        // The built-in loads come first, then the given ones, and a load acting in no stage is
        // left out.
        return OwnLoads.Concat(memberLoads)
            .Where(load => Stages.InOrder.Any(stage => ActsIn(reading, stage, load.Id)))
            .ToImmutableArray();
    }

    /// <summary>
    /// Why a load draws nothing at the stage — the stages it acts until or from — or <c>null</c>
    /// where it acts in the stage.
    /// </summary>
    public static string? NotActing(MemberReading reading, Stage stage, DiagramLoad load)
    {
        ArgumentNullException.ThrowIfNull(reading);
        ArgumentNullException.ThrowIfNull(load);
        if (ActsIn(reading, stage, load.Id)) return null;
        // Stages are taken in their listed order, so acting holds the load's stages earliest
        // first.
        var acting = Stages.InOrder.Where(other => ActsIn(reading, other, load.Id)).ToArray();
        // A load acting in no stage has nothing to report, so this throws.
        if (acting.Length == 0)
            throw new ArgumentException($"{load.Name} acts in no stage of the run.", nameof(load));
        // When the load's last acting stage is at or before this one, the load is reported as
        // acting until that stage.
        if (acting[^1] <= stage) return MemberDrawingCopy.ActsUntil(load.Name, acting[^1], stage);
        // Otherwise it is reported as acting from the first later stage, so a load acting in
        // stages both before and after this one is described by the later stage.
        return MemberDrawingCopy.ActsFrom(load.Name, acting.First(other => other > stage), stage);
    }

    /// <summary>
    /// The moment and shear one load alone draws at the stage, or <see cref="MemberDiagramCharts.None"/>
    /// where it doesn't act there.
    /// </summary>
    public static MemberDiagramCharts OneLoadOf(MemberReading reading, Stage stage, DiagramLoad load)
    {
        ArgumentNullException.ThrowIfNull(reading);
        ArgumentNullException.ThrowIfNull(load);
        var diagram = reading.Diagrams[stage];
        var sections = diagram.Sections_m;
        // A load absent from the stage's diagram returns the empty charts.
        if (diagram.Loads.FirstOrDefault(acting => acting.LoadId == load.Id) is not { } loaded) return MemberDiagramCharts.None;
        var forces = loaded.Forces;
        var momentCurve = sections.Select((x, i) => new CurvePoint(x, forces[i].M_kNm)).ToImmutableArray();
        var shearCurve = sections.SelectMany((x, i) => new[] { new CurvePoint(x, forces[i].VJustLeft_kN), new CurvePoint(x, forces[i].VJustRight_kN) }).ToImmutableArray();
        // One load's charts carry no resistance, symbols, axial curve, deflection or governing
        // label.
        return new MemberDiagramCharts(
            Chart(reading.Length_m, "M, kNm", reading.Units.MomentLabel, null, WithPeaksBetweenSections(sections, momentCurve, [forces]), inverted: true,
                filled: true, governing: null),
            Chart(reading.Length_m, "V, kN", reading.Units.ForceLabel, null, shearCurve, inverted: false,
                filled: true, governing: null),
            ChartSpec.Empty, null, false,
            new MemberDiagramHover(momentCurve, shearCurve, [], [])
            {
                Shown = MemberDrawingCopy.OneLoadShown(load.Name),
                Units = reading.Units,
            });
    }

    /// <summary>Whether the load acts in the stage's diagram.</summary>
    private static bool ActsIn(MemberReading reading, Stage stage, Guid loadId) =>
        reading.Diagrams[stage].Loads.Any(acting => acting.LoadId == loadId);

    /// <summary>
    /// The four loads the member carries itself, which LoadsIn lists before any others.
    /// </summary>
    public static ImmutableArray<DiagramLoad> OwnLoads { get; } = ImmutableArray.Create(
        new DiagramLoad(MemberDefinition.SelfWeightId, "Self-weight"),
        new DiagramLoad(MemberDefinition.JointGroutId, "Joint grout"),
        new DiagramLoad(MemberDefinition.CoreFillId, "Filled cores"),
        new DiagramLoad(MemberDefinition.ToppingWeightId, "Structural topping"));

    /// <summary>The upper bound of each envelope point as a curve.</summary>
    internal static ImmutableArray<CurvePoint> AtUpper(ImmutableArray<EnvelopeAt> at) =>
        [.. at.Select(point => new CurvePoint(point.X, point.Upper))];

    /// <summary>The lower bound of each envelope point as a curve.</summary>
    internal static ImmutableArray<CurvePoint> AtLower(ImmutableArray<EnvelopeAt> at) =>
        [.. at.Select(point => new CurvePoint(point.X, point.Lower))];
}

using System.Collections.Immutable;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.StageSteps;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.Member;
using NetTopologySuite.Geometries;

namespace ZalroNo.Section.Core.MemberEngine;

/// <summary>
///     One cross-section of the member walked along its length, solved stage by stage.
/// </summary>
internal sealed partial class SectionStageStep : ISectionStep<SectionStageState>
{
    /// <summary>
    ///     Per-flow hook that observes the check input built for a section at a stage.
    /// </summary>
    internal static readonly AsyncLocal<Action<double, Stage, SectionCheckInput>?> CheckInputRead = new();

    /// <summary>
    ///     Per-flow hook that fires for a section and stage just before that stage is solved.
    /// </summary>
    internal static readonly AsyncLocal<Action<double, Stage>?> BeforeStageSolve = new();

    /// <summary>
    ///     Shared geometry factory.
    /// </summary>
    private static readonly GeometryFactory Polygons = new();

    /// <summary>
    ///     The ageing coefficient &#967;, initially 0.8.
    /// </summary>
    private static readonly CalcExpr AgeingCoefficient =
        new(Expr.Var(new SymbolDef("\\chi", "", true), 0.8, null) with { Label = "ageing coefficient" }, 1d);

    /// <summary>
    ///     The flange panels reading per design case for the section under check, built on the flange
    ///     station memoised for the section's stage and x.
    /// </summary>
    private Func<IDesignCase, FlangePanelsReading> FlangePanels(
        SectionInput<SectionStageState> input,
        SectionCheckInput run,
        PrestressedSection section,
        IReadOnlyList<FlangeJunction> junctions,
        CancellationToken ct)
    {
        var here_m = input.X_m;
        var parabola = run.DesignParabola!.Value;
        var prestress = run.Prestress;
        // The factory goes through PanelEndStation, so a key first added here is also queued by
        // age and counts toward the eviction limit.
        var here = _flangeStations.Stations.GetOrAdd((input.Stage, here_m),
                                                     _ => PanelEndStation(input, here_m, ct));

        // Each design case reads its panels between this station and the stations at its panel
        // ends. The station is solved when this delegate is first called, not when FlangePanels
        // returns, and the Lazy solves it only once per cached entry.
        var scope = new FlangeScope
        {
            section = section, prestress = prestress, owner = this, here_m = here_m, input = input,
            here = here, ct = ct, parabola = parabola, junctions = junctions,
        };
        return scope.PanelsFor;
    }

    /// <summary>
    ///     The flange station at a section's outer end, memoised keyed per (stage, x). Once more than
    ///     <c>KeptPanelEndStations</c> keys are held, the oldest one is released on each addition.
    /// </summary>
    private Lazy<FlangeStation?> PanelEndStation(SectionInput<SectionStageState> input, double x_m,
                                                 CancellationToken ct) =>
        _flangeStations.Stations.GetOrAdd((input.Stage, x_m), key =>
        {
            // The key is queued before the limit is checked. After each addition, at most one
            // oldest key is released, so the queue settles at KeptPanelEndStations keys. A Lazy
            // already handed out keeps working after its key is removed.
            _flangeStations.ByAge.Enqueue(key);
            if (_flangeStations.ByAge.Count > KeptPanelEndStations
                && _flangeStations.ByAge.TryDequeue(out var settled))
                _flangeStations.Stations.TryRemove(settled, out _);

            // FreshUncheckedAt is used when present, and UncheckedAt otherwise. Solving is
            // deferred until the Lazy is read.
            return new Lazy<FlangeStation?>(() => FlangeStationAt(input.FreshUncheckedAt ?? input.UncheckedAt,
                                                                  input.Stage, x_m, ct));
        });

    /// <summary>
    ///     The flange station at a section's outer end: the stage's solved state, bonded at the section's
    ///     cut variant, giving the checked section, its bond and anchorage readings and whether the section
    ///     is at a free end. Null when the stage is not solved there.
    /// </summary>
    private FlangeStation? FlangeStationAt(
        Func<double, SectionResult<SectionStageState>> uncheckedAt, Stage stage, double x_m,
        CancellationToken ct)
    {
        // Any stage outcome other than Solved gives no station.
        if (uncheckedAt(x_m).Stages[stage] is not StageOutcome<SectionStageState>.Solved
            {
                State: var state
            })
            return null;

        // The same cut variant drives both the bonded lengths and the bonded section, so the two
        // agree at this x.
        var variant = VariantAt(x_m);
        var bonded = BondedSectionOf(x_m, variant, stage, state.Carried, state.FullyBonded, state.Sustained_kNm,
                                     state.CrackSetIn, BondedLengthsAt(variant, x_m), ct);
        // The free-end test compares exactly, so only an x of exactly 0 or the member length
        // counts as an end.
        return new FlangeStation(bonded.Checked.Section, bonded.Reading.Bond, bonded.Reading.Anchorage,
                                 IsFreeEnd(x_m));
    }

    /// <summary>
    ///     Whether the section lies at either end of the member.
    /// </summary>
    private bool IsFreeEnd(double x_m) => x_m == 0d || x_m == _length_m;

    /// <summary>
    /// The cut variant in force at X_m and the one that follows it.
    /// </summary>
    private sealed record DebondingBoundary(double X_m, CutVariant At, CutVariant After);

    private sealed record ChainAt(double X_m,
                                  Stage Stage,
                                  bool Whole,
                                  double Start_days,
                                  double End_days,
                                  SustainedMoment Sustained,
                                  LinkTrialLevers.Same Inherited);

    private sealed record CheckedAt(double X_m,
                                    Stage Stage,
                                    LinkTrialLevers.Same Carried,
                                    LinkTrialLevers.Same Bonded,
                                    double Sustained_kNm,
                                    EarlierCrack Earlier);

    private sealed record BondedAt(CheckedAt Checked);

    private sealed partial record BondedSection(CheckedSection Checked,
                                                ImmutableArray<StrandLayer> Layers,
                                                BondedLengths Lengths,
                                                SectionBondBuilder Builder,
                                                BondReading Reading);
}

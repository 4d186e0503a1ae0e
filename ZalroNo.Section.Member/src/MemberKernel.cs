using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using ZalroNo.Section.DesignCodes.Combinations;
using ZalroNo.Section.DesignCodes.StageSteps;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.Member;

/// <summary>
/// Carries a <see cref="MemberDefinition"/> to a <see cref="MemberResult{TState}"/>.
/// </summary>
public static class MemberKernel
{
    /// <summary>Same calculation as <see cref="Run{TState}(MemberDefinition, ISectionStep{TState}, IProgress{SectionsSolved}, System.Threading.CancellationToken)"/>.</summary>
    public static MemberRun<TState> Run<TState>(MemberDefinition definition, ISectionStep<TState> step, CancellationToken cancellation) =>
        Run(definition, step, SectionsSolved.Ignored, cancellation);

    /// <summary>
    /// Solves a member from its definition: places the stations, solves each section from transfer through
    /// the final stages, and gathers the member's three checks, counting the sections as they are solved.
    /// </summary>
    /// <remarks>
    /// Every section stands on its own once the design's working values are settled, so the sections run one
    /// after another or alongside each other and the member comes out the same.
    /// </remarks>
    public static MemberRun<TState> Run<TState>(MemberDefinition definition, ISectionStep<TState> step,
        IProgress<SectionsSolved> counted, CancellationToken cancellation)
    {
        ArgumentNullException.ThrowIfNull(counted);
        cancellation.ThrowIfCancellationRequested();

        // A cut refusal stops the run before the ageing is resolved, and it is the only reason
        // given.
        var refusal = CutRefusal(definition, step.Facts);
        if (refusal is not null)
            return new MemberRun<TState>.NotRun([refusal]);

        var resolution = StageAgeingResolution.Of(definition, step.Facts);

        // Without the free edges, the reasons from the ageing are kept ahead of the free-edge
        // reason. Ageing is only carried when the ageing breaks the rule.
        return definition.FreeEdges switch
        {
            FreeEdges.Stated freeEdges => resolution switch
            {
                AgeingResolution.Resolved resolved => new MemberRun<TState>.Ran(
                    Run(definition, step, resolved.Stages, freeEdges, counted, cancellation)),
                AgeingResolution.Refused refused => new MemberRun<TState>.NotRun(refused.Reasons),
                AgeingResolution.BreaksRule simplified => new MemberRun<TState>.NotRun(simplified.Ageing.Reasons)
                    { Ageing = simplified.Ageing },
            },

            // Without the free edges the effective width is unknown, so the member is not run.
            FreeEdges.NotStated => new MemberRun<TState>.NotRun(resolution switch
            {
                AgeingResolution.Resolved => ["EN 1168 C.2's effective width needs the slab's free edges: none, left, right or both."],
                AgeingResolution.Refused refused => [.. refused.Reasons,
                    "EN 1168 C.2's effective width needs the slab's free edges: none, left, right or both."],
                AgeingResolution.BreaksRule simplified => [.. simplified.Ageing.Reasons,
                    "EN 1168 C.2's effective width needs the slab's free edges: none, left, right or both."],
            }) { Ageing = (resolution as AgeingResolution.BreaksRule)?.Ageing },
        };
    }

    /// <summary>
    /// Why a cut the definition's placements call for cannot be taken in this step's kind, or <see langword="null"/>
    /// when the step can take the ones the definition has.
    /// </summary>
    private static string? CutRefusal(MemberDefinition definition, SectionFacts facts) => facts.Cuts switch
    {
        SectionCuts.NotTaken => definition.Blocks.IsEmpty ? null
            : CutBlockCopy.TakesNoCutBlock(definition.Blocks.Length),
        SectionCuts.Taken taken => Aligned(definition, taken),
    };

    /// <summary>
    /// Checks the cuts the section step describes against the definition it is run under: as many cut blocks,
    /// and runs that end at the member's end.
    /// </summary>
    private static string? Aligned(MemberDefinition definition, SectionCuts.Taken taken)
    {
        // A mismatch between the step and the definition throws rather than becoming a refusal
        // reason.
        if (taken.Blocks.Length != definition.Blocks.Length)
        {
            throw new InvalidOperationException(
                $"The section step describes {taken.Blocks.Length} cut blocks for a member with {definition.Blocks.Length}.");
        }

        // Runs must hold at least one run. The end of the last run must match the member length to
        // within 1e-9 m.
        if (Math.Abs(taken.Runs[^1].To_m - definition.Length_m) > 1e-9)
        {
            throw new InvalidOperationException(
                $"The section step's runs end at {taken.Runs[^1].To_m} m on a {definition.Length_m} m member.");
        }

        return null;
    }

    /// <summary>The solved member, at every section it has to be checked at.</summary>
    /// <remarks>
    /// Every section stands on its own once the design's working values are settled, so the sections run one
    /// after another or alongside each other and the member comes out the same.
    /// </remarks>
    private static MemberResult<TState> Run<TState>(MemberDefinition definition, ISectionStep<TState> step,
        PerStage<StageAgeing> ageing, FreeEdges.Stated freeEdges, IProgress<SectionsSolved> counted,
        CancellationToken cancellation)
    {
        var loads = SlabLoads.Of(definition, step.Facts, freeEdges);
        var placed_m = SectionPlacement.Place(definition, step.Facts);

        // Each stage's loading, formed once here and read off at every station.
        var forming = PerStage.Of(stage => StageLoading.Forming.Of(definition, loads, step.Facts.Width_m, stage));

        // Each stage's loading at the placed stations.
        var placedLoading = PerStage.Of(stage => forming[stage].Along(placed_m));

        var sections = new SectionResult<TState>[placed_m.Length];
        var tally = new SectionTally(counted, placed_m.Length);
        // Progress starts with the placed stations; each SolveAt adds its own stations to the
        // total.
        tally.Begin();

        // A section's result at a place it is not checked at, computed once and shared between every section
        // that asks for it. GetOrAdd alone could compute one twice when two worker threads miss together.
        var probed = new ConcurrentDictionary<double, Lazy<SectionResult<TState>>>();

        InParallel(placed_m.Length, section =>
        {
            // solvedAt does not exist yet in this pass, so unchecked results come from the shared
            // probe cache rather than from solved stations.
            sections[section] = new SectionRun<TState>(definition, step, placedLoading, ageing,
                placed_m[section],
                section: section,
                isChecked: true,
                uncheckedAt: ProbedResultAt,
                freshUncheckedAt: UncheckedResultAt,
                neighbours: NeighboursOf(placed_m, section),
                cancellation: cancellation).Result();
            tally.SolvedOne();
        }, cancellation);

        // solvedAt is a plain Dictionary that worker threads read through ResultAt and
        // FreshResultAt. It is only written after each InParallel has returned, so reads and
        // writes never overlap. ToDictionary throws on a repeated key, so the placed stations must
        // be distinct.
        var solvedAt = placed_m.Zip(sections).ToDictionary(p => p.First, p => p.Second);

        // The stations the anchorage step asks for, merged into the placed ones.
        var sections_m = SectionPlacement.Merged(placed_m,
            step.AnchorageStations(x_m => ResultAt(x_m), cancellation), definition.Length_m);
        // The anchorage stations are gathered on this thread, so cancellation is checked again
        // before more solving.
        cancellation.ThrowIfCancellationRequested();

        // Every merged station not solved yet is solved now.
        var stationLoadings = new Dictionary<double, PerStage<StageLoading>>();
        SolveAt(sections_m.Where(x_m => !solvedAt.ContainsKey(x_m)).ToArray());

        // Where shear near a support is read at d from its face, those stations are added and solved; then the
        // stations the near-support spans cover are solved again with how shear is taken there.
        var spans = NearSupportShear.Of(definition, step, solvedAt);
        Func<double, Stage, ShearNearASupport>? shearTakenAt = null;
        if (!spans.IsEmpty)
        {
            if (!spans.ReadAtD.IsEmpty)
            {
                sections_m = SectionPlacement.Merged(sections_m,
                    [.. spans.ReadAtD.Select(span => span.At_m)], definition.Length_m);
                SolveAt(sections_m.Where(x_m => !solvedAt.ContainsKey(x_m)).ToArray());
            }

            // Each read-at-d span's actions are taken at its own station in its own stage, as a
            // single station at index 0.
            var takenAt = spans.ReadAtD.ToDictionary(span => span, span => new ShearNearASupport.TakenAtD(
                span.Face_m, span.D_m, span.FromTheLeft,
                forming[span.Stage].Along([span.At_m]).ActionsAt(0)));

            shearTakenAt = (x_m, stage) =>
            {
                // A read-at-d span covering the station in this stage wins over a read-here span.
                // When neither covers it, no near-support shear is given.
                var span = spans.ReadAtD.FirstOrDefault(span => span.Stage == stage && span.Covers(x_m));
                if (span is not null)
                    return takenAt[span];
                var held = spans.ReadHere.FirstOrDefault(held => held.Span.Stage == stage && held.Span.Covers(x_m));
                return held is null ? null : new ShearNearASupport.ReadHereForAPointLoad(held.PointLoad_m);
            };

            SolveAt(sections_m.Where(spans.Cover).ToArray(), shearTakenAt);
        }

        var unanchored = NearSupportShear.UnanchoredEnds(definition, step, solvedAt);
        if (!unanchored.IsEmpty)
        {
            // shearTakenAt is passed again so that re-solving for the unanchored ends keeps the
            // near-support shear. When there are no near-support spans it stays null.
            SolveAt(sections_m.Where(x_m => NearSupportShear.BetaReaches(definition, step.Facts, unanchored, x_m)).ToArray(),
                shearTakenAt, stage => unanchored.GetValueOrDefault(stage));
        }

        cancellation.ThrowIfCancellationRequested();

        // Equal lengths are taken to mean no station was added, and the placed loading serves as
        // is. Otherwise the added stations' loadings are merged in at their places.
        var loading = sections_m.Length == placed_m.Length
            ? placedLoading
            : PerStage.Of(stage => StageLoading.Merge(placedLoading[stage], sections_m,
                stationLoadings.ToDictionary(pair => pair.Key, pair => pair.Value[stage])));

        void SolveAt(double[] stations_m, Func<double, Stage, ShearNearASupport>? shearTakenAt = null,
            Func<Stage, UnanchoredEnds>? unanchored = null)
        {
            var stations = new SectionResult<TState>[stations_m.Length];
            var loadings = new PerStage<StageLoading>[stations_m.Length];
            // The total is raised before the stations run, so the progress count never exceeds it.
            tally.Add(stations_m.Length);

            InParallel(stations_m.Length, station =>
            {
                var x_m = stations_m[station];
                // Loading for this station alone, read off the forming built once per stage.
                var stationLoading = PerStage.Of(stage => forming[stage].Along([x_m]));
                loadings[station] = stationLoading;
                // The station loading was formed for this single station, so its index in that
                // loading is always 0. The placed pass instead passes the station's index into
                // placedLoading.
                stations[station] = new SectionRun<TState>(definition, step, stationLoading, ageing, x_m,
                    section: 0,
                    isChecked: true,
                    uncheckedAt: ResultAt,
                    freshUncheckedAt: FreshResultAt,
                    neighbours: NeighboursOf(sections_m, ImmutableArray.BinarySearch(sections_m, x_m)),
                    cancellation: cancellation)
                {
                    ShearNearASupport = shearTakenAt is null ? null : stage => shearTakenAt(x_m, stage),
                    UnanchoredEnds = unanchored,
                }.Result();
                tally.SolvedOne();
            }, cancellation);

            for (var i = 0; i < stations_m.Length; i++)
            {
                solvedAt[stations_m[i]] = stations[i];
                // placed_m must be sorted for the binary search. A station already among the
                // placed ones has its loading in placedLoading, so only added stations are kept
                // for the merge.
                if (ImmutableArray.BinarySearch(placed_m, stations_m[i]) < 0)
                    stationLoadings[stations_m[i]] = loadings[i];
            }
        }

        // A section's result at a place it is not checked at, computed afresh.
        SectionResult<TState> UncheckedResultAt(double at_m) => new SectionRun<TState>(definition, step,
            PerStage.Of(stage => forming[stage].SustainedAndSurplusesAt(at_m)), ageing, at_m,
            section: 0, isChecked: false, uncheckedAt: null, freshUncheckedAt: null, neighbours: default,
            cancellation: cancellation).Result();

        // When two threads miss the same x_m together, each may build a Lazy, but only the stored
        // one is ever evaluated. Every caller reads that one's Value, so the unchecked section at
        // x_m runs once.
        SectionResult<TState> ProbedResultAt(double x_m) =>
            probed.GetOrAdd(x_m, at_m => new Lazy<SectionResult<TState>>(() => UncheckedResultAt(at_m))).Value;

        SectionResult<TState> ResultAt(double x_m) =>
            solvedAt.TryGetValue(x_m, out var result) ? result : ProbedResultAt(x_m);

        SectionResult<TState> FreshResultAt(double x_m) =>
            solvedAt.TryGetValue(x_m, out var result) ? result : UncheckedResultAt(x_m);

        // The indexer throws if any merged station was never solved. The results follow the order
        // of sections_m.
        var solved = ImmutableArray.CreateRange(sections_m, x_m => solvedAt[x_m]);

        var deflection = PerStage.Of(stage => DeflectionIn(stage, DeflectionAgeIn(stage, definition),
            definition.StageChain[stage].Supports.Statics, loading[stage], sections_m, solved));
        return new MemberResult<TState>(sections_m, PerStage.Of(stage => new StageDiagrams(
            definition.StageChain[stage].Supports, loading[stage].Loads, loading[stage].Combinations,
            loading[stage].Sustained, deflection[stage])),
            SlabLoads.SelfWeightOf(step.Facts, definition.SelfWeight),
            SlabLoads.JointGroutOf(step.Facts, definition.SelfWeight),
            SlabLoads.ToppingWeightOf(definition, step.Facts),
            ageing,
            solved,
            AtNamedAges.Of(age => DeformationAt(age, definition, sections_m, solved)),
            new AtTheFinalStages<FrequentDeflection>
            {
                FinalShort = FrequentIn(deflection[Stage.FinalShort], definition.StageChain[Stage.FinalShort].Supports.Statics),
                FinalLong = FrequentIn(deflection[Stage.FinalLong], definition.StageChain[Stage.FinalLong].Supports.Statics),
            },
            FinalDeflection.Of(definition.StageChain[Stage.FinalLong].Supports.Statics, definition.Length_m,
                sections_m, solved));
    }

    /// <summary>
    /// Runs the body for every index on the leased member workers, starting at the ends. A run the caller
    /// cancels ends in an <see cref="OperationCanceledException"/>.
    /// </summary>
    private static void InParallel(int count, Action<int> body, CancellationToken cancellation)
    {
        try
        {
            using var memberWorkers = BackgroundWork.LeaseMemberWorkers(cancellation);
            // The two ends first, then one further from each end in turn toward the middle.
            Parallel.ForEach(Partitioner.Create(EndsInward(count), EnumerablePartitionerOptions.NoBuffering),
                memberWorkers.Options, body);
        }
        catch (AggregateException e) when (cancellation.IsCancellationRequested
                                           && e.Flatten().InnerExceptions.All(inner => inner is OperationCanceledException))
        {
            throw new OperationCanceledException(cancellation);
        }

        // A cancellation that arrives after the last index has been taken still ends the run here
        // rather than returning a partial array.
        cancellation.ThrowIfCancellationRequested();
    }

    /// <summary>Every index, starting at the ends and working toward the middle.</summary>
    private static IEnumerable<int> EndsInward(int count)
    {
        // For example, 5 gives 0, 4, 1, 3, 2 and 4 gives 0, 3, 1, 2. A count of 0 yields nothing,
        // and the middle index of an odd count is yielded once.
        for (int low = 0, high = count - 1; low <= high; low++, high--)
        {
            yield return low;
            if (high != low) yield return high;
        }
    }

    /// <summary>
    /// The decisive deflection of a final stage under its frequent combinations, at the mid-span of the
    /// stage's supports.
    /// </summary>
    private static FrequentDeflection FrequentIn(StageDeflection deflection, Statics.TwoSupports supports) => deflection switch
    {
        StageDeflection.NotComputed notComputed => new FrequentDeflection.NotComputed(notComputed.UnsolvedSections_m),
        StageDeflection.NotChecked => throw new InvalidOperationException("The final stages are always checked."),
        StageDeflection.Computed computed => FrequentIn(
            [.. computed.Combinations.Where(combination => combination.Combination.Equation == CombinationEquationKey.Sls615)],
            supports),
    };

    /// <param name="frequent">Every frequent combination of the stage, in the order the combinations were asked for.</param>
    private static FrequentDeflection FrequentIn(ImmutableArray<CombinationDeflection> frequent, Statics.TwoSupports supports)
    {
        if (frequent.IsEmpty)
            return new FrequentDeflection.NoFrequentCombination();

        // Each unsolved station is reported once, in ascending order, however many combinations
        // failed there.
        var unsolved_m = ImmutableCollectionsMarshal.AsImmutableArray(frequent.OfType<CombinationDeflection.NotComputed>()
            .SelectMany(combination => combination.UnsolvedSections_m).Distinct().Order().ToArray());
        if (!unsolved_m.IsEmpty)
            return new FrequentDeflection.NotComputed(unsolved_m);

        // Supports at 0.1 m and 7.9 m give a mid-span of 4.0 m.
        var midspan_m = (supports.Left_m + supports.Right_m) / 2;
        // Under only makes Computed or NotComputed, and any NotComputed has returned above, so the
        // cast holds.
        return frequent.Cast<CombinationDeflection.Computed>()
            .Select(combination => (combination.Combination.LeadingLoadId,
                Under: combination.At(midspan_m)))
            .Select(under => under.LeadingLoadId is { } leadingLoadId
                ? new FrequentDeflection.Computed(leadingLoadId, under.Under.Total, under.Under.Sustained, under.Under.Surplus)
                : throw new InvalidOperationException(
                    "A frequent combination with no variable load has no surplus."))
            .MinBy(under => under.Total.Value.Millimeters)!;
    }

    private static CalcValue<ReciprocalLength> Computed(SurplusCurvature curvature) => curvature switch
    {
        SurplusCurvature.Computed computed => computed.Curvature,
        SurplusCurvature.Failed => throw new InvalidOperationException("Only a computed surplus curvature is integrated."),
    };

    /// <summary>How the member is deformed in a named age the deflection is checked at.</summary>
    /// <remarks>
    /// The erection age after topping has nothing to report when no topping is cast and no load starts in
    /// the erection stage.
    /// </remarks>
    private static NamedAgeDeformation DeformationAt<TState>(NamedAge age, MemberDefinition definition,
        ImmutableArray<double> sections_m, ImmutableArray<SectionResult<TState>> sections) =>
        age switch
        {
            NamedAge.ErectionAfterTopping when !HasErectionLoad(definition) =>
                new NamedAgeDeformation.NoLoadStartsInErection(),

            NamedAge.Transfer or NamedAge.Dispatch or NamedAge.ErectionBeforeTopping or NamedAge.ErectionAfterTopping
                or NamedAge.Final =>
                IntegratedAt(age, definition.StageChain[NamedAges.Stage(age)].Supports.Statics, sections_m, sections),
        };

    private static NamedAgeDeformation IntegratedAt<TState>(NamedAge age, Statics.TwoSupports supports,
        ImmutableArray<double> sections_m, ImmutableArray<SectionResult<TState>> sections)
    {
        var stage = NamedAges.Stage(age);
        var unsolved_m = ImmutableCollectionsMarshal.AsImmutableArray(sections.Where(section =>
                section.Stages[stage] is not StageOutcome<TState>.Solved).Select(section => section.X_m).ToArray());
        if (!unsolved_m.IsEmpty)
            return new NamedAgeDeformation.NotComputed(unsolved_m);

        return Camber.At(sections_m, ImmutableCollectionsMarshal.AsImmutableArray(sections.Select(section =>
            NamedAges.Of(SolvedIn(stage, section).Deformation, age)).ToArray()), supports);
    }

    /// <summary>
    /// Only called where every section is already known to be solved in the stage.
    /// </summary>
    private static StageOutcome<TState>.Solved SolvedIn<TState>(Stage stage, SectionResult<TState> section) =>
        section.Stages[stage] switch
        {
            StageOutcome<TState>.Solved solved => solved,
            StageOutcome<TState>.Failed or StageOutcome<TState>.Skipped or StageOutcome<TState>.NotChecked =>
                throw new InvalidOperationException($"{Stages.Name(stage)} has an unsolved section at {section.X_m} m."),
        };

    /// <summary>Whether a topping is cast or a load starts in the erection stage.</summary>
    private static bool HasErectionLoad(MemberDefinition definition) =>
        definition.Topping is MemberTopping.Cast ||
        definition.Loads.Any(load => load.Window.Start == Stage.Erection);

    /// <summary>
    /// Transport and the short-term final stage are read at the end of the stage. Erection is read
    /// after topping when a topping is cast or a load starts then.
    /// </summary>
    private static DeflectionAge DeflectionAgeIn(Stage stage, MemberDefinition definition) => stage switch
    {
        Stage.Transfer => new DeflectionAge.Named(NamedAge.Transfer),
        Stage.Storage => new DeflectionAge.Named(NamedAge.Dispatch),
        Stage.Transport => new DeflectionAge.EndOfStage(),
        Stage.Erection => new DeflectionAge.Named(HasErectionLoad(definition)
            ? NamedAge.ErectionAfterTopping
            : NamedAge.ErectionBeforeTopping),
        Stage.FinalShort => new DeflectionAge.EndOfStage(),
        Stage.FinalLong => new DeflectionAge.Named(NamedAge.Final),
    };

    /// <summary>
    /// How one stage is deformed: its sustained deflection and one deflection per serviceability combination,
    /// or why it is not computed.
    /// </summary>
    private static StageDeflection DeflectionIn<TState>(Stage stage, DeflectionAge age,
        Statics.TwoSupports supports, StageLoading loading, ImmutableArray<double> sections_m,
        ImmutableArray<SectionResult<TState>> sections)
    {
        // A stage left unchecked at any section has no deflection.
        if (sections.Any(section => section.Stages[stage] is StageOutcome<TState>.NotChecked))
            return new StageDeflection.NotChecked();

        var unsolved_m = ImmutableCollectionsMarshal.AsImmutableArray(sections.Where(section =>
                section.Stages[stage] is not StageOutcome<TState>.Solved).Select(section => section.X_m)
            .ToArray());
        if (!unsolved_m.IsEmpty)
            return new StageDeflection.NotComputed(unsolved_m);

        // Every section is solved in this stage by now, so SolvedIn cannot throw here.
        var solved = ImmutableArray.CreateRange(sections, section => SolvedIn(stage, section));
        var sustained = ImmutableArray.CreateRange(solved, outcome => NamedAges.Of(outcome.Deformation, age));

        return new StageDeflection.Computed(age,
            Statics.VirtualWork.DownwardDeflection_m(
                sections_m,
                ImmutableArray.CreateRange(sustained, deformation => deformation.Curvature.SaggingTotal_perM),
                supports),
            ImmutableCollectionsMarshal.AsImmutableArray(loading.Surpluses.Select((surplus, j) =>
                Under(surplus, j, supports, sections_m, sustained, solved)).ToArray()));
    }

    /// <summary>
    /// One serviceability combination's deflection, or the sections where its surplus curvature failed.
    /// </summary>
    private static CombinationDeflection Under<TState>(SurplusLoading surplus, int j, Statics.TwoSupports supports,
        ImmutableArray<double> sections_m, ImmutableArray<SectionDeformation> sustained,
        ImmutableArray<StageOutcome<TState>.Solved> solved)
    {
        // j is the combination's index in both loading.Surpluses and each outcome's Surpluses.
        // StepIn enforces equal counts.
        var unsolved_m = ImmutableCollectionsMarshal.AsImmutableArray(solved
            .Zip(sections_m, (outcome, x_m) => (outcome, x_m))
            .Where(pair => pair.outcome.Surpluses[j] is SurplusCurvature.Failed)
            .Select(pair => pair.x_m).ToArray());
        if (!unsolved_m.IsEmpty)
            return new CombinationDeflection.NotComputed(surplus.Combination, unsolved_m);

        // Failures were returned above, so Computed never meets a failed curvature here.
        var curve = new SurplusCurve(surplus.Kind, sections_m, sustained,
            ImmutableCollectionsMarshal.AsImmutableArray(solved.Select(outcome => Computed(outcome.Surpluses[j])).ToArray()),
            supports);
        return new CombinationDeflection.Computed(surplus.Combination, curve);
    }

    /// <summary>
    /// The stations either side of the one at index <paramref name="at"/>, where there are any.
    /// </summary>
    private static (double? previous_m, double? next_m) NeighboursOf(ImmutableArray<double> stations, int at) =>
        (at is > 0 ? stations[at - 1] : null, at + 1 < stations.Length ? stations[at + 1] : null);

    /// <summary>One section, run stage by stage from transfer to the long-term final stage.</summary>
    private sealed class SectionRun<TState>(MemberDefinition definition, ISectionStep<TState> step,
        PerStage<StageLoading> loading, PerStage<StageAgeing> ageing, double x_m, int section, bool isChecked,
        Func<double, SectionResult<TState>>? uncheckedAt, Func<double, SectionResult<TState>>? freshUncheckedAt,
        (double? previous_m, double? next_m) neighbours, CancellationToken cancellation)
    {
        /// <summary>How shear near a support is taken in a stage; asked only when the section is checked.</summary>
        public Func<Stage, ShearNearASupport?>? ShearNearASupport { get; init; }

        /// <summary>The unanchored ends in a stage; asked only when the section is checked.</summary>
        public Func<Stage, UnanchoredEnds?>? UnanchoredEnds { get; init; }

        public SectionResult<TState> Result()
        {
            var transfer = StepIn(Stage.Transfer, new InheritedState<TState>.NoneAtTransfer());
            var storage = After(Stage.Transfer, transfer, Stage.Storage);
            // Transport is stepped only when the stage chain checks it; erection inherits storage
            // either way.
            var transport = definition.StageChain.Checks(Stage.Transport)
                ? After(Stage.Storage, storage, Stage.Transport)
                : new StageOutcome<TState>.NotChecked();
            // When transport is solved, storage was solved too, so ErectionAfter's cast of storage
            // holds.
            var erection = ErectionAfter(storage, transport);
            var finalShort = After(Stage.Erection, erection, Stage.FinalShort);
            var finalLong = After(Stage.FinalShort, finalShort, Stage.FinalLong);

            return new SectionResult<TState>(x_m, new PerStage<StageOutcome<TState>>
            {
                Transfer = transfer,
                Storage = storage,
                Transport = transport,
                Erection = erection,
                FinalShort = finalShort,
                FinalLong = finalLong,
            });
        }

        /// <summary>
        /// A failure makes the next stage Skipped with the failed stage's name. Later stages pass
        /// that Skipped on unchanged, so the first failed stage is the one named.
        /// </summary>
        private StageOutcome<TState> After(Stage previous, StageOutcome<TState> previousOutcome, Stage stage) =>
            previousOutcome switch
            {
                StageOutcome<TState>.Solved solved => StepIn(stage, new InheritedState<TState>.From(previous, solved.State)),
                StageOutcome<TState>.Failed => new StageOutcome<TState>.Skipped(previous),
                StageOutcome<TState>.Skipped skipped => skipped,
                StageOutcome<TState>.NotChecked => throw new InvalidOperationException(
                    $"{Stages.Name(stage)} inherits {Stages.Name(previous)}, which is a stage that is always checked."),
            };

        /// <summary>Erection inherits storage, with the cracking of transport when transport is checked.</summary>
        private StageOutcome<TState> ErectionAfter(StageOutcome<TState> storage, StageOutcome<TState> transport) =>
            transport switch
            {
                StageOutcome<TState>.NotChecked => After(Stage.Storage, storage, Stage.Erection),
                StageOutcome<TState>.Solved solved => StepIn(Stage.Erection, new InheritedState<TState>.From(Stage.Storage,
                    step.WithCrackOf(((StageOutcome<TState>.Solved)storage).State, solved.State))),
                StageOutcome<TState>.Failed => new StageOutcome<TState>.Skipped(Stage.Transport),
                StageOutcome<TState>.Skipped skipped => skipped,
            };

        private StageOutcome<TState> StepIn(Stage stage, InheritedState<TState> inherited)
        {
            // Checked before every stage, so a cancelled run stops between stages of a section.
            cancellation.ThrowIfCancellationRequested();

            var stageLoading = loading[stage];
            // An unchecked section gets no design actions, and no near-support shear or unanchored
            // ends either. Only its sustained and surplus moments are used.
            var input = new SectionInput<TState>(x_m, stage, definition.StageChain[stage],
                definition.StageChain.EndOf(stage), ageing[stage], inherited,
                isChecked ? stageLoading.ActionsAt(section) : ImmutableArray<DesignAction>.Empty,
                stageLoading.SustainedMoments[section],
                [.. stageLoading.Surpluses.Select(surplus => new ServiceSurplus(surplus.Kind, surplus.Surplus_kNm[section]))])
            {
                SustainedCompositeMoment_kNm = stageLoading.SustainedCompositeMoments_kNm[section],
                UncheckedAt = uncheckedAt,
                FreshUncheckedAt = freshUncheckedAt,
                NeighbouringSections = neighbours,
                ShearNearASupport = isChecked ? ShearNearASupport?.Invoke(stage) : null,
                UnanchoredEnds = isChecked ? UnanchoredEnds?.Invoke(stage) : null,
            };

            var result = isChecked ? step.Step(input, cancellation) : step.StepUnchecked(input, cancellation);
            return result switch
            {
                StepResult<TState>.Solved solved when solved.Surpluses.Length != input.Surpluses.Length =>
                    throw new InvalidOperationException(
                        $"The section step returned {solved.Surpluses.Length} surplus curvatures for {input.Surpluses.Length} serviceability combinations at {x_m} m in {Stages.Name(stage)}."),
                StepResult<TState>.Solved solved =>
                    new StageOutcome<TState>.Solved(solved.State, solved.Deformation, solved.Checks, solved.Surpluses),
                StepResult<TState>.Failed failed => new StageOutcome<TState>.Failed(failed.Failure),
            };
        }
    }
}

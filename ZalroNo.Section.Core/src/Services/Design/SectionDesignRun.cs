using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Runtime.InteropServices;
using ZalroNo.Section.Core.Models.Section;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// One design search start to finish: walk the ranked search space a round at a time until the
/// run converges, stalls, runs dry or is cancelled, then report what was found — or, when nothing
/// passes, why not and what can be rescued.
/// A static service because it is one run's procedure, not a resource with a lifecycle.
/// </summary>
public static class SectionDesignRun
{
    /// <summary>
    /// Fronts of patience granted on top of those the remaining section sizes add.
    /// </summary>
    private const int FrontsOnOneSection = 2;

    /// <summary>
    /// The search's degree of parallelism — the background pool's.
    /// </summary>
    internal static int Concurrency => BackgroundWork.MaxDegreeOfParallelism;

    /// <summary>
    /// Patience in fronts: <see cref="FrontsOnOneSection"/>, plus one for every round's worth of
    /// section sizes beyond the first.
    /// </summary>
    private static int FrontsOfPatience(SectionGenomeBounds bounds, RoundSize roundSize) =>
        FrontsOnOneSection + (int)Math.Ceiling((double)(bounds.SectionCount - 1) / roundSize.Designs);

    /// <summary>
    /// Run the search deterministically (<paramref name="seed"/>) over the live document and
    /// verify its candidates a round at a time until the run ends, then return the proposals
    /// found — tie-broken by the criteria's objective — or, when nothing passed, the rescue or
    /// the reason. The search's end is stamped by <paramref name="method"/> beside the outcome.
    /// </summary>
    /// <remarks>
    /// <list type="number">
    /// <item><description>Encode the live document once (<see cref="SectionGenomeEncoder"/>).</description></item>
    /// <item><description>With axial compression, put the mirrored uniform layouts ahead of the search's
    /// own stream.</description></item>
    /// <item><description>Verify the stream round by round (<see cref="VerifyUntilCleanAsync"/>); every
    /// passing design becomes a proposal and is offered through <paramref name="sinks"/>.</description></item>
    /// <item><description>If nothing passed: try the closest design and the heaviest layouts, each by a
    /// verification of their own, and explain what is left.</description></item>
    /// </list></remarks>
    public static async Task<DesignProposalSet> RunAsync(
        DesignCheckService checks,
        ISectionSearch search,
        GeneticAlgorithm method,
        int seed,
        ApplicationState state,
        DesignCriteria criteria,
        DesignVerificationMemory memory,
        DesignRunSinks sinks,
        CancellationToken ct)
    {
        // The memory is opened before any verification, so every verification in this run goes
        // through it.
        memory.OpenRun(state);
        var ctx = DesignContext.Resolve(state, criteria);
        var cover = SectionDecodeContext.For(state, ctx.BarCover);
        var space = SectionGenomeEncoder.Encode(state.Geometry, state.Reinforcement, state.Stirrups, criteria.Restrictions, cover);
        var fitness = new SectionSearchFitness(checks, state, criteria, space, cover);
        var ticks = new RunProgress(sinks);
        // For example, 5 section sizes with a round of 4 give 2 + ceil(4 / 4) = 3 fronts. A single
        // section size gives 2 + 0 = 2.
        var patience = new Patience(FrontsOfPatience(space.Bounds, criteria.RoundSize), criteria.RoundSize);

        var context = new SectionSearchContext
        {
            Space = space,
            Fitness = fitness,
            Cap = SlendernessCap.For(state.Geometry),
            RoundSize = criteria.RoundSize,
            Random = new Random(seed),
            Evaluated = ticks.Evaluated,
            GenerationEnded = ticks.GenerationEnded,
            BreedsOnAfterADryPhase = patience.BreedsOnAfterADryPhase,
            LeavesAFailingBasin = patience.LeavesAFailingBasin,
            Cancellation = ct,
        };

        // The serviceability cases are resolved once and shared by the search, the baseline and
        // the rescues.
        var slsCases = DesignVerification.SlsCases(state);

        // With axial compression, the mirrored uniform layouts are verified ahead of the search's own stream.
        var mirrored = ctx.NoAxialCompression ? ImmutableArray<SectionGenome>.Empty : UniformMirroredLayouts(space, fitness);

        // The mirrored round is lazy. Its candidates are evaluated, and counted in progress, only
        // when the first round starts reading.
        var rounds = await VerifyUntilCleanAsync(checks,
            MirroredRoundFirst(context, mirrored).Concat(search.Search(context)),
            patience, context, fitness, memory, slsCases, criteria, ctx.BarCover, ctx.Faces, ticks, ct);

        // The baseline ignores cancellation, so even a cancelled run returns a baseline for the
        // current document.
        var baseline = await DesignVerification.BaselineAsync(checks, state, ctx, criteria, slsCases, CancellationToken.None);

        var run = method.Ends(rounds.Ended, seed);
        var outcome = rounds.Proposals.Count > 0
            ? new DesignRunOutcome.Found(
                ImmutableList.Create(DesignProposalService.ApplyTieBreak(rounds.Proposals, criteria.Objective).ToArray()), run)
            : await NothingPassedAsync(checks, fitness, space.Bounds, slsCases, criteria, context.Cap, ticks.Closest, rounds, run, ctx.BarCover, ctx.Faces, ticks.EvaluatedCount, ticks.Generation);

        return new DesignProposalSet(state)
        {
            Outcome = outcome,
            CurrentBaseline = baseline,
            CandidatesGenerated = ticks.EvaluatedCount,
            CandidatesPruned = ticks.EvaluatedCount - rounds.Verified,
            CandidatesVerified = rounds.Verified,
            CandidatesFailedVerification = rounds.Failed,
            EstimatedChecks = fitness.EverScoredByEstimate,
            SourceCriteria = criteria,
        };
    }

    /// <summary>
    /// Verify the search's candidates a round at a time, in rank order, until the patience is
    /// spent (converged), the run stalls, the stream runs dry, or the run is cancelled.
    /// </summary>
    private static async Task<Rounds> VerifyUntilCleanAsync(
        DesignCheckService checks,
        IEnumerable<ScoredCandidate> candidates,
        Patience patience,
        SectionSearchContext context,
        SectionSearchFitness fitness,
        DesignVerificationMemory memory,
        ImmutableList<SlsStressCase> slsCases,
        DesignCriteria criteria,
        BarCoverRule cover,
        BarFaces faces,
        RunProgress ticks,
        CancellationToken ct)
    {
        var proposals = new List<DesignProposal>();
        var verified = 0;
        var failed = 0;

        // One enumerator is held across all rounds, so each round picks up where the last one
        // stopped, mirrored candidates first.
        using var front = candidates.GetEnumerator();
        while (true)
        {
            // A round is opened even when it ends up empty, so the round counter can skip numbers
            // in progress reports.
            ticks.RoundOpened();

            // Distinct layout keys in this round — rows sharing a layout key verify once.
            var round = NextRound(front, fitness, patience, context.RoundSize.Designs, ct);

            if (round.Finalists.Count == 0)
            {
                // A round of only settled or repeated layouts reads on; a dry stream or a
                // cancelled run ends the search.
                if (!round.SearchRanDry && !ct.IsCancellationRequested)
                {
                    continue;
                }

                // A dry stream ends the run as converged if a full front of passes is held, and as
                // exhausted otherwise. Cancellation takes precedence over both.
                return new Rounds(
                    proposals,
                    verified,
                    failed,
                    ct.IsCancellationRequested
                        ? new SearchEnded.Cancelled()
                        : patience.HoldsAFullFront ? new SearchEnded.Converged() : new SearchEnded.Exhausted());
            }

            foreach (var outcome in await VerifyRoundAsync(checks, fitness, memory, round.Finalists, slsCases, criteria, cover, faces, ticks, ct))
            {
                verified++;
                patience.Verified(IsFullyVerified(outcome), outcome.Score);
                fitness.Verified(outcome.Design, outcome.Keys, outcome.Violation);
                if (outcome.Proposal is { } proposal)
                {
                    proposals.Add(proposal);
                    ticks.Offered(proposal);
                }
                else
                {
                    failed++;
                }
            }

            // Checked before patience, so a cancelled run is reported as cancelled even when its
            // patience is also spent.
            if (ct.IsCancellationRequested)
            {
                return new Rounds(proposals, verified, failed, new SearchEnded.Cancelled());
            }

            // Convergence is checked before stalling. Both can hold only after at least one
            // round's worth of passes, and then the run counts as converged.
            if (patience.Spent)
            {
                return new Rounds(proposals, verified, failed, new SearchEnded.Converged());
            }

            if (patience.Stalled)
            {
                break;
            }
        }

        return new Rounds(proposals, verified, failed, new SearchEnded.Stalled());
    }

    /// <summary>
    /// The bounds' mirrored layouts that carry bars, the same bar count top and bottom and a
    /// single bar diameter — one per distinct layout key.
    /// </summary>
    private static ImmutableArray<SectionGenome> UniformMirroredLayouts(
        SectionSearchSpace space,
        SectionSearchFitness fitness)
    {
        var layouts = new HashSet<string>(StringComparer.Ordinal);
        // The key is added to the set last, so only layouts that pass the other filters are
        // recorded. The set depends on this sequence being enumerated once.
        return [.. space.Bounds.MirroredLayouts(space.Seed)
            .Select(fitness.Decode)
            .Where(decoded => decoded.Reinforcement.Bars.Count > 0
                && decoded.Bottom.Bars.Length == decoded.Top.Bars.Length
                && decoded.Reinforcement.Bars.Select(bar => bar.Diameter).Distinct().Count() == 1
                && layouts.Add(SectionSearchFitness.KeysOf(decoded).Layout))
            .Select(decoded => decoded.Genome)];
    }

    /// <summary>
    /// The admitted, feasible mirrored layouts, best first and at most one round's worth, ahead
    /// of the search's own stream.
    /// </summary>
    private static IEnumerable<ScoredCandidate> MirroredRoundFirst(SectionSearchContext context, ImmutableArray<SectionGenome> mirrored) =>
        mirrored.Where(context.Admits)
            .Select(context.Evaluate)
            .Where(candidate => candidate.IsFeasible)
            .BestFirst(context.Cancellation)
            .Take(context.RoundSize.Designs);

    /// <summary>
    /// When no design passed checks, say why and, where evidence allows, rescue — in a fixed
    /// order. An engineer-stopped run skips the rescues and says so. Otherwise the closest design
    /// is tried first, then — when no searched size range applies — the heaviest layouts; a run
    /// that stopped itself reports as stalled, any other as none found.
    /// </summary>
    private static async Task<DesignRunOutcome> NothingPassedAsync(
        DesignCheckService checks,
        SectionSearchFitness fitness,
        SectionGenomeBounds bounds,
        ImmutableList<SlsStressCase> slsCases,
        DesignCriteria criteria,
        SlendernessCap cap,
        ScoredCandidate? closest,
        Rounds rounds,
        SearchRun run,
        BarCoverRule cover,
        BarFaces faces,
        int evaluatedWhenVerified,
        int generationWhenVerified)
    {
        // An engineer-stopped run skips every rescue verification.
        if (rounds.Ended.StoppedByEngineer)
        {
            return new DesignRunOutcome.Infeasible(new InfeasibilityReason.Stopped { AnythingWasVerified = rounds.Verified > 0 }, run);
        }

        var range = SearchedSizeRange.From(criteria.Restrictions);

        // The closest design is tried before the heaviest layouts.
        var nearest = await NearestAsync(checks, fitness, slsCases, cap, closest, criteria, cover, faces, evaluatedWhenVerified, generationWhenVerified);
        if (nearest.Rescued is { } found)
        {
            return new DesignRunOutcome.Rescued(RescuedDesign.TheClosest.Instance, found, run);
        }

        // The heaviest pass runs only when no searched size range applies and the closest design
        // gave a measured binding check to judge the heaviest layouts by.
        var floor = range is not null || closest is null || nearest.Closest is null
            ? new HeaviestOutcome(null, null)
            : await HeaviestAsync(checks, fitness, bounds, slsCases, closest, nearest.Closest.BindingCheck, criteria, cover, faces, evaluatedWhenVerified, generationWhenVerified);
        if (floor.Rescued is { } floored)
        {
            return new DesignRunOutcome.Rescued(RescuedDesign.TheHeaviestLayout.Instance, floored, run);
        }

        if (rounds.Ended.StoppedItself)
        {
            return new DesignRunOutcome.Infeasible(new InfeasibilityReason.Stalled
            {
                Verified = rounds.Verified,
                Range = range,
                Closest = nearest.Closest,
                HeaviestLayoutFails = floor.Fails,
            }, run);
        }

        return new DesignRunOutcome.Infeasible(new InfeasibilityReason.NoneFound
        {
            Range = range,
            Closest = nearest.Closest,
            HeaviestLayoutFails = floor.Fails,
        }, run);
    }

    /// <summary>
    /// One heaviest-layout pass: walk the bounds' heaviest layouts from the closest design's
    /// genome, verifying each distinct layout once; the first that passes is the rescue. When
    /// every one fails and the closest design's binding check is one the reinforcement resists,
    /// report that check's mildest measured failure across the failed layouts.
    /// </summary>
    private static async Task<HeaviestOutcome> HeaviestAsync(
        DesignCheckService checks,
        SectionSearchFitness fitness,
        SectionGenomeBounds bounds,
        ImmutableList<SlsStressCase> slsCases,
        ScoredCandidate closest,
        ZalroNo.Section.DesignCodes.Checks.DesignCheckType bindingCheck,
        DesignCriteria criteria,
        BarCoverRule cover,
        BarFaces faces,
        int evaluatedWhenVerified,
        int generationWhenVerified)
    {
        var failed = new List<DesignCheckRun>();
        var probed = new HashSet<string>(StringComparer.Ordinal);
        // Several heaviest genomes can decode to the same layout, and each layout key is verified
        // only once.
        foreach (var genome in bounds.HeaviestLayouts(closest.Genome))
        {
            var decoded = fitness.Decode(genome);
            if (!probed.Add(SectionSearchFitness.KeysOf(decoded).Layout))
            {
                continue;
            }

            // Rescue verifications run without the run's token. They are only reached when the
            // engineer did not stop the run.
            var run = await DesignVerification.RunAsync(checks, fitness.DesignFor(decoded), slsCases, CancellationToken.None);
            // A layout that gives no verification run abandons the whole pass. No rescue and no
            // failure are reported, even if earlier layouts failed.
            if (run is null)
            {
                return new HeaviestOutcome(null, null);
            }

            var verdict = DesignVerdict.Read(run);
            if (verdict.Feasibility is ProposalFeasibility.Feasible)
            {
                return new HeaviestOutcome(null, DesignProposalBuilder.Build(decoded, run, verdict, cover, faces, criteria, evaluatedWhenVerified, generationWhenVerified));
            }

            failed.Add(run);
        }

        if (!ChecksTheReinforcementResists.Includes(bindingCheck))
        {
            return new HeaviestOutcome(null, null);
        }

        // The binding check's worst measured failure on each failed layout; a layout without one
        // leaves nothing to report.
        var binding = new List<DesignCheckResult>();
        foreach (var run in failed)
        {
            // This is the worst failing measured row of the binding check on this layout. A failed
            // layout without such a row makes the whole report empty, so the reported figure
            // always covers every failed layout.
            var worst = run.Results
                .Where(r => r.CheckType == bindingCheck && r.IsActivated && r.Status != DesignCheckStatus.Pass && r.Utilization is RowUtilization.Measured)
                .MaxBy(r => r.Utilization);
            if (worst is null)
            {
                return new HeaviestOutcome(null, null);
            }

            binding.Add(worst);
        }

        // The mildest of the per-layout worsts is reported. Worsts of 1.3, 1.1 and 1.6 report 1.1.
        // When no heaviest layout was verified, the list is empty and nothing is reported.
        var mildest = binding.MinBy(r => r.Utilization);
        return mildest is { Utilization: RowUtilization.Measured measured }
            ? new HeaviestOutcome(new HeaviestLayoutFailure { BindingCheckName = mildest.DisplayName, Utilization = measured.Ratio }, null)
            : new HeaviestOutcome(null, null);
    }

    /// <summary>
    /// The tested-nearest rescue: verify the closest design as-is and, when it passes, rescue
    /// with it. Otherwise describe it by its most-exceeded measured check, and whether the
    /// slenderness cap binds its geometry.
    /// </summary>
    private static async Task<NearestOutcome> NearestAsync(
        DesignCheckService checks,
        SectionSearchFitness fitness,
        ImmutableList<SlsStressCase> slsCases,
        SlendernessCap cap,
        ScoredCandidate? closest,
        DesignCriteria criteria,
        BarCoverRule cover,
        BarFaces faces,
        int evaluatedWhenVerified,
        int generationWhenVerified)
    {
        if (closest is null)
        {
            return new NearestOutcome(null, null);
        }

        var decoded = fitness.Decode(closest.Genome);
        var run = await DesignVerification.RunAsync(checks, fitness.DesignFor(decoded), slsCases, CancellationToken.None);
        if (run is null)
        {
            return new NearestOutcome(null, null);
        }

        var verdict = DesignVerdict.Read(run);
        if (verdict.Feasibility is ProposalFeasibility.Feasible)
        {
            var design = DesignProposalBuilder.Build(decoded, run, verdict, cover, faces, criteria, evaluatedWhenVerified, generationWhenVerified);
            return new NearestOutcome(null, design);
        }

        // The most-exceeded measured check becomes the closest design's binding check, which the
        // heaviest pass relies on.
        var weakest = ConstraintViolation.Measured(run.Results)
            .Where(r => r.Status != DesignCheckStatus.Pass && r.Utilization is RowUtilization.Measured)
            .MaxBy(r => r.Utilization);
        // A closest design with no measured failure is not described, and that also rules out the
        // heaviest pass.
        if (weakest is not { Utilization: RowUtilization.Measured measured })
        {
            return new NearestOutcome(null, null);
        }

        return new NearestOutcome(new ClosestCandidate
        {
            Width_mm = decoded.Geometry.OverallWidth,
            Height_mm = decoded.Geometry.OverallHeight,
            BindingCheck = weakest.CheckType,
            BindingCheckName = weakest.DisplayName,
            BindingClause = weakest.Ec2Paragraph,
            Utilization = measured.Ratio,
            OnTheCap = cap.Binds(decoded.Geometry) ? cap : null,
        }, null);
    }

    /// <summary>
    /// Read up to one round's worth of rows off the search's own order, keeping only rows whose
    /// layout the verification memory has not yet settled and one row per layout key.
    /// </summary>
    /// <remarks>
    /// Reading stops early when the run is cancelled or the stream runs dry; the latter is
    /// reported on the round. Every kept row awaits a verdict in the run's patience.
    /// </remarks>
    private static Round NextRound(
        IEnumerator<ScoredCandidate> front,
        SectionSearchFitness fitness,
        Patience patience,
        int roundSize,
        CancellationToken ct)
    {
        var finalists = new List<Finalist>(roundSize);
        var keysThisRound = new HashSet<string>(StringComparer.Ordinal);
        // The counter also advances on skipped rows, so a round reads at most roundSize rows. It
        // can hold fewer finalists, or none, when rows repeat a layout or the memory has already
        // settled it.
        for (var filled = 0; filled < roundSize && !ct.IsCancellationRequested; filled++)
        {
            if (!front.MoveNext())
            {
                return new Round(finalists, SearchRanDry: true);
            }

            var design = fitness.Decode(front.Current.Genome);
            var keys = SectionSearchFitness.KeysOf(design);
            // A layout the memory has already settled is skipped without claiming its key for this
            // round.
            if (fitness.IsVerified(keys) || !keysThisRound.Add(keys.Layout))
            {
                continue;
            }

            finalists.Add(new Finalist(design, keys, front.Current.Score));
            // Each kept row stays counted as awaiting until its verdict arrives through Verified.
            patience.AwaitsAVerdict();
        }

        return new Round(finalists, SearchRanDry: false);
    }

    /// <summary>
    /// Verify the round's finalists on the background pool and return their outcomes in round
    /// order, so the run's accounting does not depend on which design finishes first. A finalist
    /// not started before cancellation has no outcome.
    /// </summary>
    private static async Task<List<RoundOutcome>> VerifyRoundAsync(
        DesignCheckService checks,
        SectionSearchFitness fitness,
        DesignVerificationMemory memory,
        List<Finalist> round,
        ImmutableList<SlsStressCase> slsCases,
        DesignCriteria criteria,
        BarCoverRule cover,
        BarFaces faces,
        RunProgress ticks,
        CancellationToken ct)
    {
        // Each finalist writes to its own index, which keeps the outcomes in round order however
        // the tasks finish.
        var outcomes = new RoundOutcome?[round.Count];
        ticks.VerifyingOpened(round.Count);
        // These are read once, before the parallel loop, so every proposal from this round carries
        // the same evaluated count and generation.
        var evaluatedWhenVerified = ticks.EvaluatedCount;
        var generationWhenVerified = ticks.Generation;
        // The loop gets no token, so a verification that has started always finishes and keeps its
        // outcome. Cancellation only stops slots that have not begun, and those entries stay null.
        await Parallel.ForEachAsync(
            Enumerable.Range(0, round.Count),
            BackgroundWork.Options(CancellationToken.None),
            async (slot, _) =>
            {
                if (ct.IsCancellationRequested)
                {
                    return;
                }

                outcomes[slot] = await VerifyAsync(checks, fitness, memory, round[slot], slsCases, criteria, cover, faces, evaluatedWhenVerified, generationWhenVerified);
                ticks.Verified();
            });
        // The null slots of finalists skipped by cancellation are dropped here, so the list can be
        // shorter than the round.
        return [.. outcomes.Where(o => o is not null).Select(o => o!.Value)];
    }

    /// <summary>
    /// Verify one finalist through the verification memory.
    /// </summary>
    private static async Task<RoundOutcome> VerifyAsync(
        DesignCheckService checks,
        SectionSearchFitness fitness,
        DesignVerificationMemory memory,
        Finalist finalist,
        ImmutableList<SlsStressCase> slsCases,
        DesignCriteria criteria,
        BarCoverRule cover,
        BarFaces faces,
        int evaluatedWhenVerified,
        int generationWhenVerified)
    {
        var design = fitness.DesignFor(finalist.Design);
        // Inside the search, a missing verification run is an error and ends the run. The rescue
        // passes instead treat it as "nothing to report".
        var run = await memory.VerifyAsync(checks, design, finalist.Keys.Layout, slsCases)
            ?? throw new InvalidOperationException("A front member has no section to verify: " + finalist.Keys.Layout + ".");

        var verdict = DesignVerdict.Read(run);
        var passes = verdict.Feasibility is ProposalFeasibility.Feasible;
        return new RoundOutcome(
            finalist.Design,
            finalist.Keys,
            finalist.Score,
            ConstraintViolation.FromVerification(run),
            passes
                ? DesignProposalBuilder.Build(finalist.Design, run, verdict, cover, faces, criteria, evaluatedWhenVerified, generationWhenVerified)
                : null);
    }

    /// <summary>
    /// Whether a verified design produced a proposal that is fully verified.
    /// </summary>
    private static bool IsFullyVerified(RoundOutcome outcome) =>
        outcome.Proposal is { IsFullyVerified: true };

    /// <summary>
    /// The progress wire the run reports through: searching and verifying positions, offered
    /// proposals, and the closest candidate seen so far.
    /// </summary>
    private sealed class RunProgress(DesignRunSinks sinks)
    {
        /// <summary>
        /// One searching report about every tenth of a second is enough to watch a run move; the
        /// count is kept in full, so the number is never lost between reports.
        /// </summary>
        private static readonly long SearchTickInterval = Stopwatch.Frequency / 10;

        private readonly Lock _gate = new();
        /// <summary>
        /// A separate lock for the closest candidate keeps evaluations from contending with
        /// progress reporting.
        /// </summary>
        private readonly Lock _closestGate = new();
        private ScoredCandidate? _closest;
        /// <summary>
        /// Starts at infinity so the first candidate with a finite violation is taken.
        /// </summary>
        private double _closestViolation = double.PositiveInfinity;
        private int _evaluated;
        private long _nextSearchTick;
        private int _round;
        private int _generation;
        private bool _searching;
        private int _done;
        private int _total;

        /// <summary>
        /// Every candidate evaluated so far.
        /// </summary>
        public int EvaluatedCount => Volatile.Read(ref _evaluated);

        /// <summary>
        /// The working generation.
        /// </summary>
        public int Generation { get { using var _ = _gate.EnterScope(); return _generation; } }

        /// <summary>
        /// The evaluated candidate with the least violation.
        /// </summary>
        public ScoredCandidate? Closest => Volatile.Read(ref _closest);

        /// <summary>
        /// Counts an evaluated candidate, keeps it when it is the closest so far, and reports the
        /// searching position at most once per tick interval while searching.
        /// </summary>
        public void Evaluated(ScoredCandidate candidate)
        {
            Interlocked.Increment(ref _evaluated);

            TakeIfClosest(candidate);

            var now = Stopwatch.GetTimestamp();
            var next = Interlocked.Read(ref _nextSearchTick);
            // Only the thread whose compare-exchange moves the deadline forward gets to report.
            // Calls before the deadline, and calls that lose the exchange, return. The deadline
            // starts at zero, so the first evaluation can report. At 10,000,000 ticks per second
            // the interval is 1,000,000 ticks, which allows about ten reports a second.
            if (now < next || Interlocked.CompareExchange(ref _nextSearchTick, now + SearchTickInterval, next) != next)
            {
                return;
            }

            using var _ = _gate.EnterScope();
            // Search reports are held back between VerifyingOpened and the next RoundOpened.
            if (_searching)
            {
                ReportSearching();
            }
        }

        private void TakeIfClosest(ScoredCandidate candidate)
        {
            // Compare outside the lock first, then re-check under _closestGate before writing.
            var violation = candidate.Violation.Magnitude;
            // Written as a negated less-than so that a NaN magnitude, or one equal to the current
            // best, is never taken. On ties the earlier candidate stays.
            if (!(violation < Volatile.Read(ref _closestViolation)))
            {
                return;
            }

            // The first comparison ran without the lock. Another thread may have stored a closer
            // candidate since, so the test is repeated before writing.
            using var _ = _closestGate.EnterScope();
            if (!(violation < _closestViolation))
            {
                return;
            }

            Volatile.Write(ref _closest, candidate);
            Volatile.Write(ref _closestViolation, violation);
        }

        public void Offered(DesignProposal proposal) => sinks.Verified.Report(proposal);

        public void RoundOpened()
        {
            using var _ = _gate.EnterScope();
            _round++;

            _searching = true;
            ReportSearching();
        }

        /// <summary>
        /// Records the generation the search method has just ended.
        /// </summary>
        public void GenerationEnded(int ordinal)
        {
            using var _ = _gate.EnterScope();
            _generation = ordinal;
            ReportSearching();
        }

        public void VerifyingOpened(int total)
        {
            using var _ = _gate.EnterScope();
            _searching = false;
            // Progress counts restart at zero for each round.
            _done = 0;
            _total = total;
            ReportVerifying();
        }

        public void Verified()
        {
            using var _ = _gate.EnterScope();
            _done++;
            ReportVerifying();
        }

        /// <summary>
        /// The searching position: round, generation and candidates evaluated.
        /// </summary>
        private void ReportSearching() =>
            sinks.Progress.Report(new DesignProgress.Searching
            {
                Round = _round,
                Generation = _generation,
                Evaluated = EvaluatedCount,
            });

        /// <summary>
        /// The verifying position: round, and designs verified of the round's total.
        /// </summary>
        private void ReportVerifying() =>
            sinks.Progress.Report(new DesignProgress.Verifying
            {
                Round = _round,
                Done = _done,
                Total = _total,
            });
    }

    /// <summary>
    /// A round's finalists and whether the candidate stream ran dry filling them.
    /// </summary>
    private readonly record struct Round(List<Finalist> Finalists, bool SearchRanDry);

    /// <summary>
    /// The pick's design, its dedup keys, and the ranking score it was verified under.
    /// </summary>
    private readonly record struct Finalist(DecodedSection Design, LayoutKeys Keys, CandidateScore Score);

    /// <summary>
    /// Each construction sets at most one of the two fields: a rescue, a reported failure, or
    /// neither.
    /// </summary>
    private readonly record struct HeaviestOutcome(HeaviestLayoutFailure? Fails, DesignProposal? Rescued);

    /// <summary>
    /// Each construction sets at most one of the two fields: a description of the closest design, a
    /// rescue, or neither.
    /// </summary>
    private readonly record struct NearestOutcome(ClosestCandidate? Closest, DesignProposal? Rescued);

    /// <summary>
    /// The run's patience, in verifications: <c>fronts</c> times the round's design count. The
    /// run converges once it holds a full front of passing designs and that many verifications
    /// have not improved the best score, and stalls once that many verifications have passed
    /// nothing.
    /// </summary>
    private sealed class Patience
    {
        private readonly int _verifications;
        private double _unbeaten;
        private int _passes;
        private int _sinceAPass;
        private int _sinceTheFrontImproved;
        private int _awaitingAVerdict;

        private RoundSize _roundSize;
        private int _spentByDryPhasesSinceAPass;

        /// <summary>
        /// Failing basins the search has climbed out of since the last pass.
        /// </summary>
        private int _failingFrontsLeftSinceAPass;

        /// <param name="fronts">
        /// The run's patience in fronts — see <see cref="FrontsOfPatience"/>.
        /// </param>
        public Patience(int fronts, RoundSize roundSize)
        {
            _roundSize = roundSize;
            // For example, 3 fronts with a round of 4 designs give 12 verifications of patience,
            // for both converging and stalling.
            _verifications = fronts * _roundSize.Designs;
            // Starting at infinity means the first passing score always improves the front.
            _unbeaten = double.PositiveInfinity;
        }

        /// <summary>
        /// Whether at least one round's worth of designs has passed.
        /// </summary>
        public bool HoldsAFullFront => _passes >= _roundSize.Designs;

        /// <summary>
        /// Whether the full patience of verifications has passed since the last pass.
        /// </summary>
        public bool Stalled => _sinceAPass >= _verifications;

        /// <summary>
        /// Whether the run holds a full front and the full patience of verifications has not
        /// improved the best score.
        /// </summary>
        public bool Spent => HoldsAFullFront && _sinceTheFrontImproved >= _verifications;

        public void AwaitsAVerdict() => _awaitingAVerdict++;

        public void Verified(bool passed, CandidateScore score)
        {
            _awaitingAVerdict--;
            _passes += passed ? 1 : 0;
            _sinceAPass = passed ? 0 : _sinceAPass + 1;
            _spentByDryPhasesSinceAPass = passed ? 0 : _spentByDryPhasesSinceAPass;
            _failingFrontsLeftSinceAPass = passed ? 0 : _failingFrontsLeftSinceAPass;
            // A lower score is better. A pass that does not beat the best score still counts as a
            // verification without improvement.
            _sinceTheFrontImproved = passed && ImprovesTheFront(score) ? 0 : _sinceTheFrontImproved + 1;
        }

        /// <summary>
        /// Whether the run breeds another generation after a dry phase. Each dry phase is charged
        /// a round's worth of verifications against the patience, so dry phases alone cannot
        /// keep the run going.
        /// </summary>
        public bool BreedsOnAfterADryPhase()
        {
            if (_passes + _awaitingAVerdict == 0)
            {
                // Nothing passed yet and nothing awaited: no floor to beat.
                return false;
            }

            // Each dry phase is charged a full round. With 12 verifications of patience, a round
            // of 4, no full front and 3 failures since the last pass, the first phase gives 3 + 4
            // = 7 and breeds on. The second gives 3 + 8 = 11 and breeds on. The third gives 3 + 12
            // = 15 and stops.
            _sinceTheFrontImproved += _roundSize.Designs;
            _spentByDryPhasesSinceAPass += _roundSize.Designs;
            if (!HoldsAFullFront)
            {
                return _sinceAPass + _spentByDryPhasesSinceAPass < _verifications;
            }

            return _sinceTheFrontImproved < _verifications;
        }

        /// <summary>
        /// Whether the search climbs out of the failing basin it is in rather than ending the run
        /// on it: only once something has passed, the front is not yet full, and another round's
        /// worth of verifications has failed since the last such climb.
        /// </summary>
        public bool LeavesAFailingBasin()
        {
            if (HoldsAFullFront || _passes == 0)
            {
                return false;
            }

            // The threshold grows with each climb. With a round of 4, the first climb needs 4
            // failures since the last pass, the second 8, the third 12. A pass resets the count of
            // climbs.
            if (_sinceAPass < (_failingFrontsLeftSinceAPass + 1) * _roundSize.Designs)
            {
                return false;
            }

            _failingFrontsLeftSinceAPass++;
            return true;
        }

        private bool ImprovesTheFront(CandidateScore score)
        {
            // An equal score does not improve the front, so ties leave the counter running.
            if (_unbeaten <= score.Value)
            {
                return false;
            }

            _unbeaten = score.Value;

            return true;
        }
    }

    private readonly record struct RoundOutcome(
        DecodedSection Design,
        LayoutKeys Keys,
        CandidateScore Score,
        ConstraintViolation? Violation,
        DesignProposal? Proposal);

    private readonly record struct Rounds(List<DesignProposal> Proposals, int Verified, int Failed, SearchEnded Ended);

}

using ZalroNo.DesignCodes.Reinforcement;
using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.Member;
using System.Collections.Immutable;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// Proposes the link zones of a precast beam: the widest spacing each stretch of the member passes
/// its link checks at, grouped into bands and narrowed where the whole design still fails.
/// </summary>
internal static class BeamLinkDesign
{
    /// <summary>The closest spacing tried, in millimetres: rung 0, and the step between the wider rungs.</summary>
    internal const int Closest_mm = 50;

    /// <summary>Two positions along the member closer than this are one place.</summary>
    private const double Coincident_m = 1e-6;

    /// <summary>A metre: the shortest stretch a wider rung is given as its own band.</summary>
    private const double ExtraZoneLength_m = 1.0;

    /// <summary>
    /// Proposes link zones for the member: a fast search over the rows the links resist, verified on
    /// the trial run, and where that does not hold a full search over the member's own runs.
    /// </summary>
    public static BeamLinkProposal Propose(PrecastMember member, SectionMemberResult current, PrecastBasis basis, StrandDetailing detailing, IPrecastMemberRunner runner, CancellationToken ct)
    {
        var levers = new LinkTrialLevers();
        // Only a topping whose links cross the interface brings the interface shear row into the
        // link checks.
        var crossesTopping = member.Topping?.LinksCrossTheInterface is true;

        /// <summary>Runs only the rows the links resist, for the expedited search.</summary>
        SectionMemberRun runOf(ImmutableList<LinkZone> zones) => runner.RunTheRowsTheLinksResist(member.WithLinkZones(zones), basis, detailing, levers, ct);

        /// <summary>Runs one trial zone set; the member's own zones are the result already held.</summary>
        SectionMemberRun runTrial(ImmutableList<LinkZone> zones) => zones.SequenceEqual(member.LinkZones) ? new SectionMemberRun.Ran(current) : runner.RunOnTheTrials(member.WithLinkZones(zones), basis, detailing, levers, ct);

        /// <summary>Runs the member in full with the zones; the member's own zones are the result already held.</summary>
        SectionMemberRun runFull(ImmutableList<LinkZone> zones) => zones.SequenceEqual(member.LinkZones) ? new SectionMemberRun.Ran(current) : runner.Run(member.WithLinkZones(zones), basis, detailing, SectionsSolved.Ignored, ct);

        // The fast search runs only the rows the links resist, so its zones are checked on the
        // trial run before they are returned.
        var proposed = Search(member, current, crossesTopping, runOf, bisect: true, ct);

        if (proposed is BeamLinkProposal.Verified expedited)
        {
            ct.ThrowIfCancellationRequested();

            if (runTrial(expedited.Zones) is SectionMemberRun.Ran detailed && Failure(detailed, crossesTopping) is null)
            {
                // The zones come from the fast search, but the result given is the trial run's.
                return expedited with { Run = detailed.Result };
            }
        }
        else if (proposed is BeamLinkProposal.Refused refused)
        {
            // A refusal at no station comes from a run that did not solve; there is no station to
            // confirm it at, so it stands.
            if (refused.Failure is { Station_m: null })
            {
                return refused;
            }

            // A refusal at a station stands only where the closest spacing fails the same way on the trial run.
            ct.ThrowIfCancellationRequested();
            LinkDesignFailure? anchor = Failure(runTrial(AtTheClosest(member)), crossesTopping);

            // Only the same station, reason, check and status confirm the refusal, and the failure
            // returned is the one read from the trial run.
            if (anchor != null && SameFailure(anchor, refused.Failure))
            {
                return new BeamLinkProposal.Refused(anchor);
            }
        }

        // Where the fast result fails on the trial run or its refusal is not confirmed, the search
        // is repeated over full runs, descending rung by rung.
        return Search(member, current, crossesTopping, runFull, bisect: false, ct);
    }

    /// <summary>
    /// The same failure: the same station, the same reason, and a row of the same check with the same status.
    /// </summary>
    private static bool SameFailure(LinkDesignFailure failure, LinkDesignFailure other)
    => failure.Station_m == other.Station_m && failure.Reason == other.Reason
    && failure.Row?.CheckType == other.Row?.CheckType && failure.Row?.Status == other.Row?.Status;

    /// <summary>The cage the zones are given: the first zone's diameter and legs, otherwise the section's
    /// closed link, enabled where it is not.</summary>
    private static (double Diameter, int Legs) CageOf(PrecastMember member)
    {
        // The cast requires the section's stirrups to be a closed link; any other stirrup state
        // throws.
        var stirrups = (StirrupState.ClosedLink)member.Section.Stirrups;
        var enabled = stirrups.IsEnabled ? stirrups : stirrups.Enable();
        // The first zone's cage sets every proposed zone's diameter and legs.
        var zone = member.LinkZones.FirstOrDefault();
        return (zone?.Diameter_mm ?? enabled.Diameter, zone?.Legs ?? enabled.LegCount);
    }

    /// <summary>One zone over the whole member at the closest spacing, in the member's own cage.</summary>
    private static ImmutableList<LinkZone> AtTheClosest(PrecastMember member)
    {
        var (diameter, legs) = CageOf(member);
        return ImmutableList.Create(new LinkZone(0, member.Length_m, diameter, legs, Spacing(0)));
    }

    /// <summary>
    /// Searches the zones: every station is given the widest rung it passes at, the stations are
    /// grouped into bands, bands are narrowed where the design still fails, and each band is then
    /// widened as far as the design allows, by halving where <paramref name="bisect"/> is set.
    /// </summary>
    private static BeamLinkProposal Search(PrecastMember member, SectionMemberResult current, bool crossesTopping, Func<ImmutableList<LinkZone>, SectionMemberRun> runOf, bool bisect, CancellationToken ct)
    {
        var (diameter, legs) = CageOf(member);
        var length = member.Length_m;
        var symmetric = LoadsAreSymmetric(member, current);
        (ImmutableList<LinkZone> Zones, SectionMemberRun Run)? lastTrial = null;
        var areaOfCage = legs * ReinforcementBarCatalog.BarAreaMm2(diameter);

        LinkZone zone(double from_m, double to_m, int rung) => new(from_m, to_m, diameter, legs, Spacing(rung));

        ImmutableList<LinkZone> uniform(int rung) => ImmutableList.Create(zone(0, length, rung));

        /// <summary>Runs one trial zone set, reusing the member's own result and the last trial run.</summary>
        SectionMemberRun runTrial(ImmutableList<LinkZone> zones)
        {
            ct.ThrowIfCancellationRequested();

            if (zones.SequenceEqual(member.LinkZones))
            {
                return new SectionMemberRun.Ran(current);
            }

            // A zone set asked for twice in a row is not solved again; setting a band back to its
            // held rung can ask for the same set.
            if (lastTrial is (var held, var recorded) && zones.SequenceEqual(held))
            {
                return recorded;
            }

            var run = runOf(zones);
            lastTrial = (zones, run);
            return run;
        }

        /// <summary>The widest spacing a detailing row allows: its maximum spacing, or the spacing the minimum link area needs.</summary>
        double widestSpacing(StirrupsProvidedResult row) => Math.Min(row.Requirements.MaxLongitudinalSpacing.Millimeters, 1000 * areaOfCage / row.Requirements.A_sw_min_per_metre.SquareMillimeters);

        var stations = Read(current, crossesTopping);
        var detailings = stations.Select(station => station.Detailing).OfType<StirrupsProvidedResult>().ToArray();

        if (detailings.Length == 0)
        {
            detailings = current.OncePerMember.Select(row => row.Popup).OfType<StirrupsProvidedResult>().ToArray();
        }

        SectionMemberRun? atClosest = null;

        // A run at the closest spacing is needed to read detailing where none was found, or where
        // the member has zones and some station gives none. It is kept and reused at rung 0 and
        // where the narrowing reaches the closest rung.
        if (detailings.Length == 0 || member.LinkZones.Count != 0 && stations.Any(station => station.Detailing is null))
        {
            atClosest = runTrial(uniform(0));

            if (atClosest is SectionMemberRun.Ran ran)
            {
                detailings = Read(ran.Result, crossesTopping).Select(station => station.Detailing).OfType<StirrupsProvidedResult>().ToArray();
            }
        }

        // Rungs step 25 mm up to rung 6 at 200 mm, then 50 mm, so 314 mm falls to rung 8, 300 mm.
        // With no detailing row the search starts at rung 0, 50 mm.
        var widest = RungAtMost(detailings.Select(widestSpacing).DefaultIfEmpty(Closest_mm).Max());
        var passing = new SortedDictionary<double, int>();

        /// <summary>Reads the member closed at one rung; at rung 0 a failing station or a run that did not solve refuses the design.</summary>
        BeamLinkProposal.Refused? tryRung(int rung, out Station[]? read)
        {
            // Rung 0 reuses the closest-spacing run already made, rather than solving it again.
            var run = rung == 0 && atClosest != null ? atClosest : runTrial(uniform(rung));
            read = run is SectionMemberRun.Ran ran ? Read(ran.Result, crossesTopping) : null;

            if (read == null)
            {
                return rung == 0 ? new BeamLinkProposal.Refused(NotRun(run)) : null;
            }

            if (rung == 0 && read.FirstOrDefault(station => station.Failure != null) is { } failing)
            {
                return new BeamLinkProposal.Refused(failing.Failure!);
            }

            return null;
        }

        /// <summary>Tries every rung from the given one down, recording the widest each station passes at, until every station has one.</summary>
        BeamLinkProposal.Refused? descend(int from)
        {
            for (var rung = from; rung >= 0; rung--)
            {
                var refused = tryRung(rung, out var read);

                if (refused != null)
                {
                    return refused;
                }

                if (read != null)
                {
                    foreach (var station in read)
                    {
                        if (station.Failure == null)
                        {
                            // Rungs are tried widest first and TryAdd keeps the first rung
                            // recorded, so each station keeps the widest rung it passed at.
                            passing.TryAdd(station.X_m, rung);
                        }
                    }

                    if (read.All(station => passing.ContainsKey(station.X_m)))
                    {
                        break;
                    }
                }
            }

            return null;
        }

        /// <summary>Finds by halving the widest rung between the bounds each open station passes at.</summary>
        BeamLinkProposal.Refused? split(int lowest, int highest, double[] open)
        {
            if (open.Length == 0)
            {
                return null;
            }

            if (lowest == highest)
            {
                foreach (var x_m in open)
                {
                    passing.TryAdd(x_m, lowest);
                }

                return null;
            }

            // Rounding up keeps the middle above the lowest bound, so each call narrows the range:
            // with bounds 2 and 3 the middle is 3.
            var middle = (lowest + highest + 1) / 2;
            var refused = tryRung(middle, out var read);

            if (refused != null)
            {
                return refused;
            }

            var passes = read?.Where(station => station.Failure == null).Select(station => station.X_m).ToHashSet() ?? new HashSet<double>();
            // Stations passing at the middle rung are searched from there up, the rest strictly
            // below it. The halving takes a pass at one rung to mean every closer rung passes too.
            return split(middle, highest, open.Where(passes.Contains).ToArray()) ?? split(lowest, middle - 1, open.Where(x_m => !passes.Contains(x_m)).ToArray());
        }

        /// <summary>Gives every station the widest rung it passes at: the two widest rungs first, then by halving or by descending.</summary>
        BeamLinkProposal.Refused? sweep()
        {
            if (!bisect)
            {
                return descend(widest);
            }

            double[] open = [];
            var rung = widest;

            // Only the two widest rungs are tried in turn; stations still open after them are
            // found by halving. A run that does not solve at a wider rung falls back to trying
            // every rung downward.
            for (; rung >= Math.Max(0, widest - 1); rung--)
            {
                var refused = tryRung(rung, out var read);

                if (refused != null)
                {
                    return refused;
                }

                if (read == null)
                {
                    return descend(rung - 1);
                }

                foreach (var station in read)
                {
                    if (station.Failure == null)
                    {
                        // As in the descent, TryAdd keeps the wider rung already recorded for a
                        // station.
                        passing.TryAdd(station.X_m, rung);
                    }
                }

                open = read.Where(station => !passing.ContainsKey(station.X_m)).Select(station => station.X_m).ToArray();

                if (open.Length == 0)
                {
                    return null;
                }
            }

            // After the loop the rung is two below the widest, so the rungs already tried are left
            // out. The lowest bound of -1 is never given to a station, since reaching it means
            // trying rung 0, which refuses on any failing station.
            return split(-1, rung, open);
        }

        var refusal = sweep();

        if (refusal != null)
        {
            return refusal;
        }

        var layout = Layout(Bands(passing, length, symmetric), length, symmetric);

        ImmutableList<LinkZone> zonesOf() => [.. layout.Select(band => zone(band.From_m, band.To_m, band.Rung))];

        var zones = zonesOf();
        var run = runTrial(zones);

        while (Failure(run, crossesTopping) is { } failure)
        {
            // A failure with no station is a run that did not solve, and it refuses the design at
            // once.
            if (failure.Station_m is not { } x_m)
            {
                return new BeamLinkProposal.Refused(failure);
            }

            // Band ends are inclusive within a micrometre, so a station on a boundary narrows both
            // bands beside it.
            var affected = layout.Select((band, index) => (band, index)).Where(item => item.band.From_m - Coincident_m <= x_m && x_m <= item.band.To_m + Coincident_m).Select(item => item.index).ToArray();

            // Bands already at the closest rung cannot be narrowed. If the closest uniform spacing
            // fails too the design is refused; otherwise the closest bands are lengthened, and
            // where no boundary can move the whole member takes the closest rung.
            if (affected.Length == 0 || affected.All(index => layout[index].Rung == 0))
            {
                var closest = atClosest ?? runTrial(uniform(0));

                if (Failure(closest, crossesTopping) is { } closestFailure)
                {
                    return new BeamLinkProposal.Refused(closestFailure);
                }

                var grown = Lengthened(layout, affected, passing.Keys, length, symmetric);

                if (grown != null)
                {
                    layout = grown;
                    zones = zonesOf();
                    run = runTrial(zones);
                    continue;
                }

                // The closest uniform spacing passed above, so its run ends the narrowing.
                layout = [new Band(0, length, 0)];
                zones = uniform(0);
                run = closest;
                break;
            }

            foreach (var index in affected)
            {
                // Each affected band, and its mirror, drops one rung per pass and stays at rung 0
                // once there.
                SetRung(layout, index, Math.Max(0, layout[index].Rung - 1), symmetric);
            }

            zones = zonesOf();
            run = runTrial(zones);
        }

        // In a symmetric layout only the first half and the middle band are visited, since setting
        // a rung also sets its mirror. Bands are widened in order, each against the rungs the
        // earlier ones already took.
        for (var index = 0; index < (symmetric ? (layout.Length + 1) / 2 : layout.Length); index++)
        {
            var held = layout[index].Rung;

            if (bisect)
            {
                // Halves between the rung the narrowing left and the widest; zones and run change
                // only on a pass, so they always hold the last passing set.
                var lowest = held;
                var highest = widest;

                while (lowest < highest)
                {
                    var rung = (lowest + highest + 1) / 2;
                    SetRung(layout, index, rung, symmetric);
                    var trial = zonesOf();
                    var trialRun = runTrial(trial);

                    if (Failure(trialRun, crossesTopping) is null)
                    {
                        lowest = rung;
                        zones = trial;
                        run = trialRun;
                    }
                    else
                    {
                        highest = rung - 1;
                    }
                }

                SetRung(layout, index, lowest, symmetric);
            }
            else
            {
                // Keeps the first rung from the widest down that passes; a failing rung is set
                // back before the next try.
                for (var rung = widest; rung > held; rung--)
                {
                    SetRung(layout, index, rung, symmetric);
                    var trial = zonesOf();
                    var trialRun = runTrial(trial);

                    if (Failure(trialRun, crossesTopping) is null)
                    {
                        zones = trial;
                        run = trialRun;
                        break;
                    }

                    SetRung(layout, index, held, symmetric);
                }
            }
        }

        // The run held here has always passed its check, and a run that did not solve always
        // reports a failure, so the cast to a solved run holds.
        return new BeamLinkProposal.Verified(zones, ((SectionMemberRun.Ran)run).Result);
    }

    /// <summary>The judged rows that the links resist, and the interface row where the links cross the topping.</summary>
    internal static IEnumerable<DesignCheckResult> LinkRows(IEnumerable<DesignCheckResult> rows, bool crossesTopping)
    => rows.Where(row => row.Standing is RowStanding.Judged
        && (row.CheckType is DesignCheckType.UlsShear
            or DesignCheckType.UlsTorsion
            or DesignCheckType.UlsShearTorsionInteraction
            or DesignCheckType.UlsWebFlangeShear
            or DesignCheckType.DetailingLinkMandrel
            or DesignCheckType.UlsTorsionLinks
            or DesignCheckType.LinksNearASupport
            or DesignCheckType.DetailingStirrups
            || crossesTopping && row.CheckType == DesignCheckType.UlsInterfaceShear));

    /// <summary>True where a row neither passes nor is left out of the design.</summary>
    private static bool BlocksDesign(DesignCheckResult row)
    => row.Status is not (DesignCheckStatus.Pass or DesignCheckStatus.NotApplicable) && row.NotRun != NotRunKind.SwitchedOff;

    /// <summary>The first failing station of a run, or why it did not run.</summary>
    internal static LinkDesignFailure? Failure(SectionMemberRun run, bool crossesTopping)
    => run is SectionMemberRun.Ran ran
        ? Read(ran.Result, crossesTopping).Select(station => station.Failure).FirstOrDefault(failure => failure != null)
        : NotRun(run);

    /// <summary>A failure at no station, giving the reasons the run did not solve.</summary>
    private static LinkDesignFailure NotRun(SectionMemberRun run)
    => new(null, null, string.Join(" ", ((SectionMemberRun.NotRun)run).Reasons));

    /// <summary>Each section of a run: the first link row that blocks the design, else the first stage that failed, and the links' detailing.</summary>
    private static Station[] Read(SectionMemberResult run, bool crossesTopping)
    => run.Member.Sections.Select(section =>
    {
        var outcomes = Stages.InOrder.Select(stage => section.Stages[stage]).ToArray();
        var rows = LinkRows(outcomes.OfType<StageOutcome<SectionStageState>.Solved>().SelectMany(stage => stage.Checks), crossesTopping).ToArray();
        // A blocking link row is reported before a failed stage; the stages are read in order, so
        // the earliest stage's row comes first.
        var failure = rows.FirstOrDefault(BlocksDesign) is { } blocking
            ? new LinkDesignFailure(section.X_m, blocking, null)
            : outcomes.OfType<StageOutcome<SectionStageState>.Failed>().FirstOrDefault() is { } failed
                ? new LinkDesignFailure(section.X_m, null, failed.Reason)
                : null;
        var detailing = rows.Select(row => row.Popup).OfType<StirrupsProvidedResult>().FirstOrDefault();
        return new Station(section.X_m, failure, detailing);
    }).ToArray();

    /// <summary>The spacing of a rung in millimetres: 25 mm steps from the closest up to 200, 50 mm steps beyond.</summary>
    private static int Spacing(int rung) => rung > 6 ? 200 + Closest_mm * (rung - 6) : Closest_mm + 25 * rung;

    /// <summary>The widest rung whose spacing does not exceed the given one.</summary>
    private static int RungAtMost(double spacing_mm)
    => spacing_mm < 200 ? Math.Max(0, (int)Math.Floor((spacing_mm - Closest_mm) / 25)) : 6 + (int)Math.Floor((spacing_mm - 200) / Closest_mm);

    /// <summary>
    /// The bands between the stations, split at the middle, each at the closest rung a station in it
    /// passes at; where the layout is symmetric the first half's stations are mirrored and each band
    /// takes the closer of its rung and its mirror's.
    /// </summary>
    private static Band[] Bands(SortedDictionary<double, int> stations, double length, bool symmetric)
    {
        var half = length / 2;

        int rungOver(double from_m, double to_m) => stations.Where(station => from_m - Coincident_m <= station.Key && station.Key <= to_m + Coincident_m).Min(station => station.Value);

        // The ends and the middle are left out, as they are always boundaries. In a symmetric
        // layout only stations with a mirror station count, so the boundaries mirror exactly:
        // length 10 m with stations at 0, 2, 5, 8 and 10 gives boundaries 0, 2, 5, 8, 10.
        var inner = stations.Keys.Where(x_m => Coincident_m < x_m && x_m < half - Coincident_m && (!symmetric || stations.Keys.Any(opposite_m => Math.Abs(x_m + opposite_m - length) <= Coincident_m))).ToArray();

        double[] boundaries = symmetric
            ? [0, .. inner, half, .. inner.Reverse().Select(x_m => length - x_m), length]
            : [0, .. inner, half, .. stations.Keys.Where(x_m => half + Coincident_m < x_m && x_m < length - Coincident_m), length];

        // A band takes the closest rung among the stations on its ends and inside it; a symmetric
        // band also takes its mirror's, so mirrored bands share a rung.
        return boundaries.Zip(boundaries.Skip(1), (from, to) => new Band(from, to, symmetric ? Math.Min(rungOver(from, to), rungOver(length - to, length - from)) : rungOver(from, to))).ToArray();
    }

    /// <summary>
    /// The bands merged into zones: the run about the middle whose rungs are no closer than the
    /// middle's, and the runs either side of it. A symmetric layout is built on its first half and mirrored.
    /// </summary>
    private static Band[] Layout(Band[] bands, double length, bool symmetric)
    {
        if (bands.Length <= 1)
        {
            return bands;
        }

        double half = length / 2;
        // The boundary at the middle is always present, so the bands either side of it are the
        // last one ending there and the next.
        int middle = Array.FindLastIndex(bands, band => band.To_m <= half + Coincident_m);

        var end = middle;
        var start = middle + 1;
        // The middle run grows outward over bands whose rung is no closer than the closer of the
        // two middle bands.
        var dense = Math.Min(bands[end].Rung, bands[start].Rung);

        while (end > 0 && bands[end - 1].Rung >= dense)
        {
            end--;
        }

        while (start < bands.Length - 1 && bands[start + 1].Rung >= dense)
        {
            start++;
        }

        var lengthened = ExtraBands(bands[..end]).ToArray();

        if (symmetric)
        {
            var rungs = new List<Band>();
            rungs.AddRange(lengthened);
            rungs.AddRange(ExtraBands(bands[end..(middle + 1)], true));

            var run = rungs.ToArray();
            var inner = run[..^1];
            var near = run[^1];
            // The last band of the first half reaches the middle, so it is stretched across to its
            // own mirror, and the rest of the first half is mirrored after it.
            return [.. inner, near with { To_m = length - near.From_m }, .. inner.Reverse().Select(band => new Band(length - band.To_m, length - band.From_m, band.Rung))];
        }

        return [.. lengthened, .. ExtraBands(bands[end..(start + 1)]), .. ExtraBands(bands[(start + 1)..])];
    }

    /// <summary>
    /// Merges a run of bands: a stretch at a wider rung at least a metre long (counted twice where it
    /// meets the middle of a mirrored layout) becomes its own band at that rung, the bands either side
    /// are merged the same way, and what is left is one band at the closest rung among them.
    /// </summary>
    private static IEnumerable<Band> ExtraBands(Band[] bands, bool mirrorAtEnd = false)
    {
        if (bands.Length == 0)
        {
        }
        else
        {
            // Here widest holds the lowest rung in the run, the closest spacing; everything not
            // split out falls to it.
            var widest = bands.Min(band => band.Rung);
            var rung = bands.Max(band => band.Rung);

            // Only rungs two or more above the lowest are split out, so a run just one rung wider
            // stays merged at the lowest.
            while (rung >= widest + 2)
            {
                for (var start = 0; start < bands.Length;)
                {
                    if (bands[start].Rung < rung)
                    {
                        start++;
                        continue;
                    }

                    var end = start + 1;

                    while (end < bands.Length && bands[end].Rung >= rung)
                    {
                        end++;
                    }

                    // A stretch may hold bands wider than the rung being tried; it takes that
                    // rung, as no stretch of the wider ones was long enough. Rungs 0, 4, 4, 0 at
                    // 0.6 m each give a 1.2 m band at rung 4 between two at rung 0.
                    var capacity = bands[end - 1].To_m - bands[start].From_m;

                    // A stretch at the end of a mirrored half continues across the middle into its
                    // mirror, so 0.6 m counts as 1.2 m.
                    if (mirrorAtEnd && end == bands.Length)
                    {
                        capacity *= 2;
                    }

                    // Just under a metre, so a metre summed from rounded positions still counts.
                    if (capacity >= 0.999999)
                    {
                        foreach (var wider in ExtraBands(bands[..start]))
                        {
                            yield return wider;
                        }

                        yield return new Band(bands[start].From_m, bands[end - 1].To_m, rung);

                        // Only the part to the right can reach the middle, so only it keeps
                        // mirrorAtEnd.
                        foreach (var wider in ExtraBands(bands[end..],mirrorAtEnd))
                        {
                            yield return wider;
                        }

                        yield break;
                    }

                    start = end;
                }

                rung--;
            }

            yield return new Band(bands[0].From_m, bands[^1].To_m, widest);
        }
    }

    /// <summary>
    /// The bands with the boundaries beside the affected bands moved out to the nearest passing
    /// station inside the wider neighbouring band, with the mirrored boundary moved too where the
    /// layout is symmetric; null where no boundary moved.
    /// </summary>
    private static Band[]? Lengthened(Band[] layout, int[] affected, IEnumerable<double> stations, double length, bool symmetric)
    {
        var grown = layout.ToArray();
        var moved = false;

        void Move(int boundary, double x_m)
        {
            grown[boundary - 1] = grown[boundary - 1] with { To_m = x_m };
            grown[boundary] = grown[boundary] with { From_m = x_m };
            moved = true;
        }

        foreach (var index in affected)
        {
            var band = layout[index];

            if (index + 1 < layout.Length && layout[index + 1] is { Rung: > 0 } right)
            {
                // The stations come sorted ascending, so this is the nearest one past the band's
                // end, strictly inside the right neighbour.
                var nearest = stations.FirstOrDefault(x_m => band.To_m + Coincident_m < x_m && x_m < right.To_m - Coincident_m);

                // 0 means no station was found; a found one lies strictly past a band end, so it
                // is never 0.
                if (nearest > 0)
                {
                    Move(index + 1, nearest);

                    if (symmetric)
                    {
                        // The mirrored boundary moves the same distance the other way, keeping the
                        // layout symmetric.
                        Move(layout.Length - 1 - index, length - nearest);
                    }
                }
            }

            if (index > 0 && layout[index - 1] is { Rung: > 0 } left)
            {
                // The nearest station before the band's start, strictly inside the left neighbour.
                var nearest = stations.LastOrDefault(x_m => left.From_m + Coincident_m < x_m && x_m < band.From_m - Coincident_m);

                if (nearest > 0)
                {
                    Move(index, nearest);

                    if (symmetric)
                    {
                        Move(layout.Length - index, length - nearest);
                    }
                }
            }
        }

        return moved ? grown : null;
    }

    /// <summary>Sets one band's rung — and its reflection, where the layout is symmetric.</summary>
    private static void SetRung(Band[] layout, int index, int rung, bool symmetric)
    {
        layout[index] = layout[index] with { Rung = rung };

        if (symmetric)
        {
            layout[layout.Length - 1 - index] = layout[layout.Length - 1 - index] with { Rung = rung };
        }
    }

    /// <summary>True only where the loads on the member are symmetric about its middle — each matched by
    /// a load of the same category and window whose extent mirrors its own and whose shape is its own
    /// with the ends exchanged — and so are the self weight and, where there is one, the topping's wet
    /// and hardened weights.</summary>
    private static bool LoadsAreSymmetric(PrecastMember member, SectionMemberResult run)
    {
        var length = member.Length_m;
        bool reflectedEnds(double x_m, double opposite_m) => Math.Abs(x_m + opposite_m - length) <= Coincident_m;
        var loads = member.Loads.Select(load => (Load: load, Span: ExtentOf(load.Shape, length))).ToList();

        while (loads.Count > 0)
        {
            var (load, (from, to)) = loads[0];

            // A load can match itself, as a point at the middle or a load over the whole member
            // does.
            var index = loads.FindIndex(item => item.Load.Category == load.Category && item.Load.Window == load.Window && reflectedEnds(from, item.Span.To_m) && reflectedEnds(to, item.Span.From_m) && SameLoadWhenReflected(load.Shape, item.Load.Shape));

            if (index < 0)
            {
                return false;
            }

            // The match is removed first, so index 0 still names the first load when it is removed
            // after.
            loads.RemoveAt(index);

            if (index != 0)
            {
                loads.RemoveAt(0);
            }
        }

        bool mirrored(SelfWeightAlong weight) => weight switch
        {
            SelfWeightAlong.Uniform => true,
            SelfWeightAlong.Varying varying => varying.Runs.Zip(varying.Runs.Reverse()).All(pair => reflectedEnds(pair.First.From_m, pair.Second.To_m) && reflectedEnds(pair.First.To_m, pair.Second.From_m) && pair.First.Downward_kNPerM == pair.Second.Downward_kNPerM)
        };

        return mirrored(run.Member.SelfWeight) && (run.Member.Topping is not { } topping || mirrored(topping.Wet) && mirrored(topping.Hardened));
    }

    /// <summary>Where a load lies along the member: a point at its place, a load over a stated stretch over it, and over all of the member otherwise.</summary>
    private static (double From_m, double To_m) ExtentOf(PrecastLoadShape shape, double length)
    {
        if (shape is PrecastLoadShape.Point point)
        {
            return (point.X_m, point.X_m);
        }

        return (shape switch
        {
            PrecastLoadShape.Uniform u => u.Along,
            PrecastLoadShape.Trapezoid t => t.Along,
            PrecastLoadShape.Line l => l.Along,
            PrecastLoadShape.LedgeLine l => l.Along
        }) switch
        {
            PrecastExtent.Between between => (between.Start_m, between.End_m),
            _ => (0, length)
        };
    }

    /// <summary>True where a load is the other's shape with its ends exchanged and its values unchanged, so a load matched with its mirror is their mirror image.</summary>
    private static bool SameLoadWhenReflected(PrecastLoadShape shape, PrecastLoadShape other) => (shape, other) switch
    {
        (PrecastLoadShape.Uniform a, PrecastLoadShape.Uniform b) => a.Across == b.Across && a.Downward_kNPerM2 == b.Downward_kNPerM2,
        (PrecastLoadShape.Trapezoid a, PrecastLoadShape.Trapezoid b) => a.Across == b.Across && a.StartDownward_kNPerM2 == b.EndDownward_kNPerM2 && a.EndDownward_kNPerM2 == b.StartDownward_kNPerM2,
        (PrecastLoadShape.Line a, PrecastLoadShape.Line b) => a.Across == b.Across && a.Downward_kNPerM == b.Downward_kNPerM,
        (PrecastLoadShape.Point a, PrecastLoadShape.Point b) => a.Across == b.Across && a.Downward_kN == b.Downward_kN,
        (PrecastLoadShape.LedgeLine a, PrecastLoadShape.LedgeLine b) => a.LeftDownward_kNPerM == b.LeftDownward_kNPerM && a.RightDownward_kNPerM == b.RightDownward_kNPerM && a.LeftSlabSpan_m == b.LeftSlabSpan_m && a.RightSlabSpan_m == b.RightSlabSpan_m,
        _ => false
    };

    /// <summary>A station as read from a run: the failure there, if any, and the links' detailing where a row gives one.</summary>
    private sealed record Station(double X_m, LinkDesignFailure? Failure, StirrupsProvidedResult? Detailing);

    /// <summary>A stretch of the member at one rung.</summary>
    private sealed record Band(double From_m, double To_m, int Rung);
}

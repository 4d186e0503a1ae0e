/*
 * Seeds the top bars and stirrup links for a newly placed parametric beam. Seed places base top
 * bars inside the stirrup cage (BaseBarsOn → On → Place), then, if the beam has tendons, opens a
 * beam end-release oracle on a copy of the member carrying the trial steel. When longitudinal
 * spalling fails, it walks TopBarCandidates until one both places and passes. It then picks a
 * middle link that passes detailing over the whole length and, if vertical spalling or bursting
 * still fails, tries symmetric end zones drawn from LinkCandidates. Every trial goes through
 * WithSteel, a record copy, so the supplied member is never changed.
 */
using System.Collections.Immutable;

using ZalroNo.DesignCodes.Reinforcement;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Design;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;
using static ZalroNo.Section.DesignCodes.Checks.StrandDetailing;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// The longitudinal steel and links seeded for a newly placed parametric beam.
/// </summary>
internal static class BeamTopBarSeed
{
    /// <summary>
    /// Diameter of the base top bars; TopBarCandidates skips only the exact base pair of count and
    /// this diameter.
    /// </summary>
    private const double BaseDiameter_mm = 12d;
    /// <summary>
    /// Floor on the end-zone length, applied before the half-length cap in EndZoneLength_m.
    /// </summary>
    private const double MinEndZone_m = 0.5d;

    /// <summary>
    /// True only when both layouts are explicit, neither has laps, both use the same default grade
    /// and the bars match one for one after sorting by X and blanking their ids.
    /// </summary>
    public static bool Matches(ReinforcementState actual, ReinforcementState seed)
    {
        if (actual.Layout is ReinforcementLayout.Explicit &&
            seed.Layout is ReinforcementLayout.Explicit &&
            actual.Laps.IsEmpty &&
            seed.Laps.IsEmpty &&
            actual.DefaultSteelGrade == seed.DefaultSteelGrade)
            return
                WithoutIds(actual).SequenceEqual(
                    WithoutIds(seed));

        // Any other layout, any laps or a grade mismatch never counts as a match, even when the
        // bars are equal.
        return false;
    }

    /// <summary>
    /// Stirrups are compared with Equals, and the zones are compared in order, so the same zones in
    /// a different order do not match.
    /// </summary>
    public static bool LinksMatch(PrecastMember actual, BeamStarterSteel seed) =>
        Equals(
            actual.Section.Stirrups,
            seed.Stirrups) &&
        actual.LinkZones
            .SequenceEqual(
                seed.LinkZones);

    /// <summary>
    /// OrderBy is stable, so bars sharing an X keep their original relative order in the
    /// comparison.
    /// </summary>
    private static IEnumerable<ReinforcementBarState> WithoutIds(ReinforcementState reinforcement) =>
        reinforcement.Bars
            .OrderBy(bar => bar.X)
            .Select(bar => bar with
            {
                Id = Guid.Empty
            });

    /// <summary>
    /// Places the base top bars inside a placed cage no wider than 650mm.
    /// </summary>
    /// <remarks>
    /// Keeps the supplied layout when nothing places.
    /// </remarks>
    public static ReinforcementState On(
        GeometryState geometry,
        ReinforcementState reinforcement,
        IEnumerable<OccupancyDisk> obstacles,
        StirrupCage cage,
        double bendDiameter_mm,
        Func<double, double> specifiedCover_mm)
    {
        // A cage that is not placed, or whose region is wider than 650 mm, leaves the layout
        // unchanged.
        if (cage is not StirrupCage.Placed placed ||
            placed.Region.Width > 650d)
            return reinforcement;

        // Place returns null when the cage has no bend, a bar is screened out or a bar hits a cage
        // leg, and the supplied layout is then kept.
        return
            Place(
                geometry,
                reinforcement,
                obstacles,
                placed,
                bendDiameter_mm,
                specifiedCover_mm,
                BaseCountFor(placed.Region.Width),
                BaseDiameter_mm)
            ?? reinforcement;
    }

    /// <summary>
    /// For example, a 300 mm web gets 2 bars and a 400 mm web gets 4.
    /// </summary>
    private static int BaseCountFor(double webWidth_mm) => webWidth_mm <= 350d ? 2 : 4;

    /// <summary>
    /// Ordered from coarsest to tightest, so each candidate loop tries wider spacings first.
    /// </summary>
    private static readonly int[] StandardLinkSpacings_mm = [200, 175, 150, 125, 100, 75, 50];

    /// <summary>
    /// A base of 2 tries counts 2 then 4, and a base of 4 tries 4 then 6. Within each count,
    /// diameters of at least 12 mm run in ascending order, and only the base count at 12 mm is left
    /// out.
    /// </summary>
    private static IEnumerable<(int Count, double Diameter)> TopBarCandidates(int baseCount)
    {
        foreach (var count in baseCount is 2 ? (int[])[2, 4] : (int[])[4, 6])
            foreach (var diameter in
                ReinforcementBarCatalog.LongitudinalDiametersMm
                    .Where(d => d >= BaseDiameter_mm && (count != baseCount || d != BaseDiameter_mm))
                    .OrderBy(d => d))
                yield return (count, diameter);
    }

    /// <summary>
    /// Yields link candidates with no diameter below the base. Diameters of 12 mm or less come
    /// before larger ones, then the leg choices, then the catalog's diameter order, then spacings
    /// from 200 down to 50. The base diameter with the base legs is yielded only at spacings
    /// tighter than the base. Other diameters or leg counts are yielded at every spacing, wider
    /// ones included.
    /// </summary>
    private static IEnumerable<(double Diameter, int Legs, double Spacing)> LinkCandidates(
        double baseDiameter_mm,
        int baseLegs,
        double baseSpacing_mm,
        double webWidth_mm)
    {
        var atOrBelowTwelve =
            ReinforcementBarCatalog.StirrupDiametersMm
                .Where(d => d >= baseDiameter_mm && d <= 12)
                .ToArray();

        var past =
            ReinforcementBarCatalog.StirrupDiametersMm
                .Where(d => d >= baseDiameter_mm && d > 12)
                .ToArray();

        // Four legs are offered only when the base has 2 legs and the web is at least 300 mm wide;
        // otherwise the base leg count is kept.
        int[] legChoices =
            baseLegs is 2 && webWidth_mm >= 300d
                ? [2, 4]
                : [baseLegs];

        foreach (var diameters in (int[][])[atOrBelowTwelve, past])
            foreach (var legs in legChoices)
                foreach (var diameter in diameters)
                    foreach (var spacing in StandardLinkSpacings_mm)
                        if (legs != baseLegs ||
                            diameter != baseDiameter_mm ||
                            spacing < baseSpacing_mm)
                            yield return (diameter, legs, spacing);
    }

    /// <summary>
    /// Takes the larger of twice the spalling centroid limit and the bursting prism, converts mm to
    /// m and rounds up to 0.1 m. The result is at least 0.5 m and at most half the length. For
    /// example, 180 and 300 give 0.36 m, round to 0.4 m and rise to 0.5 m, while a 700 mm prism
    /// gives 0.7 m.
    /// </summary>
    private static double EndZoneLength_m(
        double length_m,
        SectionStageStep.BeamEndReleaseRead read) =>
        Math.Min(
            length_m / 2d,
            Math.Max(
                MinEndZone_m,
                Math.Ceiling(
                    Math.Max(2d * read.MaxSpallingCentroidLimit_mm, read.MaxBurstingPrism_mm) / 1000d * 10d) / 10d));

    private static ImmutableList<LinkZone> SymmetricZones(
        double length_m,
        double endZone_m,
        double endDiameter_mm,
        int endLegs,
        double endSpacing_mm,
        double midDiameter_mm,
        int midLegs,
        double midSpacing_mm)
    {
        // When two end zones would cover the whole member (within 1e-6 m), one zone with the end
        // link spans it. For example, a 1.0 m member with 0.5 m end zones gets a single zone.
        if (2d * endZone_m >= length_m - 1e-6)
        {
            var single = new LinkZone(0d, length_m, endDiameter_mm, endLegs, endSpacing_mm);

            return
                [
                    single
                ];
        }

        // End, middle and end zones are laid out contiguously from 0 to the member length.
        var zones = new LinkZone[]
        {
            new(0d, endZone_m, endDiameter_mm, endLegs, endSpacing_mm),
            new(endZone_m, length_m - endZone_m, midDiameter_mm, midLegs, midSpacing_mm),
            new(length_m - endZone_m, length_m, endDiameter_mm, endLegs, endSpacing_mm)
        };

        return [..zones];
    }

    /// <summary>
    /// A record copy of the member, so oracle trials can carry trial steel without changing the
    /// caller's member.
    /// </summary>
    private static PrecastMember WithSteel(
        PrecastMember member,
        ReinforcementState reinforcement,
        StirrupState stirrups,
        ImmutableList<LinkZone> zones) =>
        member with
        {
            Section =
            member.Section with
            {
                Reinforcement = reinforcement,
                Stirrups = stirrups
            },
            LinkZones = zones
        };

    /// <returns>
    /// <see langword="null"/> when the member is not a parametric beam, has no tendons yet, or its
    /// stage step cannot be built.
    /// </returns>
    private static SectionStageStep.BeamEndReleaseOracle? OpenOracle(
        PrecastMember member,
        PrecastBasis basis,
        CancellationToken ct)
    {
        // Checks the same conditions as the early return in Seed, so the oracle is only built for
        // a parametric beam that has tendons.
        if (!member.Section.IsParametricBeam || member.Section.Prestressing.Layout.IsEmpty)
            return null;

        // Only the three listed exception types become null; any other exception, cancellation
        // included, propagates to the caller.
        try
        {
            var built =
                SectionStageStep.Build(
                    member.Profile(basis),
                    member.Definition(basis),
                    new PatternScreen.ThatCanGovern(),
                    new SuppliersPositions(),
                    ct);

            // Any build result other than Built gives no oracle.
            return
                built is SectionStepBuild.Built built2
                    ? built2.Step.OpenBeamEndReleaseOracle()
                    : null;
        }
        catch (Exception ex) when (ex is SectionConstructionException or InvalidOperationException or ArgumentException)
        {
            return null;
        }
    }

    /// <summary>
    /// The base top-bar layout for the member's profile, placed inside its cage with stirrups
    /// enabled and clear of the tendons.
    /// </summary>
    private static ReinforcementState BaseBarsOn(
        PrecastMember member,
        PrecastBasis basis,
        ReinforcementState reinforcement,
        PrestressingState tendons)
    {
        var profile = member.Profile(basis);

        // Stirrups are enabled on a copy so a cage exists for placement even when the profile has
        // them switched off.
        var caged =
            profile.Stirrups.IsEnabled
                ? profile
                : profile.WithStirrups(
                    profile.Stirrups.Enable());

        var annex =
            profile.DesignCode.CreateDesignCode()
                .NationalAnnex;

        // The tendons become occupancy disks, so bars that land on a tendon are screened out.
        return
            On(
                profile.Geometry,
                reinforcement,
                ReinforcementOccupancy.PrestressDisks(tendons),
                StirrupCage.For(caged),
                caged.Stirrups.BendDiameter,
                diameter => CoverAdequacyService.GetSpecifiedLongitudinalBarCover_mm(caged, annex, diameter));
    }

    /// <summary>
    /// Applies the simple beam pattern layout: <see langword="null"/> when the cage has no bend, or
    /// not every bar both passes screening and stays off the cage's own legs.
    /// </summary>
    private static ReinforcementState? Place(
        GeometryState geometry,
        ReinforcementState reinforcement,
        IEnumerable<OccupancyDisk> obstacles,
        StirrupCage.Placed placed,
        double bendDiameter_mm,
        Func<double, double> specifiedCover_mm,
        int count,
        double diameter_mm)
    {
        // A cage without a bend cannot seat bars, so the layout is rejected.
        var bend = BarSeat.BendOf(placed, bendDiameter_mm);

        if (bend is null)
            return null;

        var request =
            new ReinforcementLayoutRequest
            {
                Pattern = "SimpleBeam",
                TopBars = count,
                Diameter = diameter_mm,
                TopDiameter = diameter_mm,
                Cover = specifiedCover_mm(diameter_mm),
                Bend = bend
            };

        var bars =
            ReinforcementLayoutGenerator.Generate(
                geometry,
                request);

        var screening =
            PatternLayoutProjection.Screen(
                geometry,
                bars,
                obstacles);

        // A partial layout is rejected; every requested bar must survive screening.
        if (screening.Accepted.Count != count)
            return null;

        var steelBars =
            screening.Accepted
                .Select(bar => ReinforcementBarState.Create(
                    bar.X,
                    bar.Y,
                    bar.Diameter))
                .ToImmutableList();

        // Bars that collide with the cage's own legs reject the whole layout.
        if (LinkFit.CollisionsIn(placed, bendDiameter_mm, steelBars).Count > 0)
            return null;

        // The placed bars replace any existing bars, and the grade is reset to the standard
        // default.
        return
            reinforcement with
            {
                Bars = steelBars,
                DefaultSteelGrade = StandardMaterials.Reinforcement.Default.Name
            };
    }

    /// <summary>
    /// The middle zone's link: the starter's own ring when it passes detailing over the whole member,
    /// otherwise the first candidate that does, otherwise the starter's own ring as a last resort.
    /// </summary>
    private static (double Diameter, int Legs, double Spacing) PickMiddleCage(
        SectionStageStep.BeamEndReleaseOracle oracle,
        double length_m,
        StirrupState.ClosedLink fallback,
        double webWidth_mm)
    {
        // The starter's own link is tried first as one zone over the full length.
        var whole =
            new LinkZone(0d, length_m,
                fallback.Diameter,
                fallback.LegCount,
                fallback.Spacing);

        if (oracle.StirrupDetailingPasses(whole))
            return (fallback.Diameter, fallback.LegCount, fallback.Spacing);

        // Returns the first candidate, in LinkCandidates order, that passes detailing over the
        // full length.
        foreach (var candidate in LinkCandidates(fallback.Diameter, fallback.LegCount, fallback.Spacing, webWidth_mm))
            if (oracle.StirrupDetailingPasses(
                        new LinkZone(0d, length_m, candidate.Diameter, candidate.Legs, candidate.Spacing)))
                return candidate;

        return (fallback.Diameter, fallback.LegCount, fallback.Spacing);
    }

    /// <summary>
    /// sizeBars false keeps the member's own bars, and sizeLinks false keeps its own stirrups and
    /// returns no zones.
    /// </summary>
    public static BeamStarterSteel Seed(
        PrecastMember member,
        PrecastBasis basis,
        bool sizeBars = true,
        bool sizeLinks = true,
        CancellationToken ct = default)
    {
        var profile = member.Profile(basis);

        var starter = StirrupState.ClosedLink.Empty;

        // Existing bars are cleared before the base layout is placed, so old bars never survive a
        // resize.
        var steel =
            sizeBars
                ? BaseBarsOn(
                    member,
                    basis,
                    member.Section.Reinforcement.ClearBars(),
                    member.Section.Prestressing)
                : member.Section.Reinforcement;

        // Without a parametric beam or tendons there is no oracle to consult, so the seeded bars
        // and links are returned unzoned.
        if (!member.Section.IsParametricBeam ||
            member.Section.Prestressing.Layout.IsEmpty)
            return new BeamStarterSteel(
                steel,
                sizeLinks
                    ? starter
                    : member.Section.Stirrups,
                ImmutableList.Create<LinkZone>());

        var zonedSteel = steel;

        var seedlink =
            sizeLinks
                ? starter
                : member.Section.Stirrups;

        var oracle =
            OpenOracle(
                WithSteel(
                    member,
                    zonedSteel,
                    seedlink,
                    ImmutableList.Create<LinkZone>()),
                basis,
                ct);

        // When the oracle cannot be built, the base bars and the seed link are returned as they
        // stand.
        if (oracle is null)
            return new BeamStarterSteel(
                zonedSteel,
                seedlink,
                ImmutableList.Create<LinkZone>());

        var starting =
            oracle.Evaluate();

        // Larger top bars are searched only when bar sizing is on and the base bars fail
        // longitudinal spalling.
        if (sizeBars &&
            !starting.LongitudinalSpallingPasses)
        {
            var annex =
                profile.DesignCode.CreateDesignCode()
                    .NationalAnnex;

            var caged =
                profile.Stirrups.IsEnabled
                    ? profile
                    : profile.WithStirrups(
                        profile.Stirrups.Enable());

            var cage = StirrupCage.For(caged);

            // The same 650 mm limit as On: wider cages get no bar search.
            if (cage is StirrupCage.Placed placedCage &&
                placedCage.Region.Width <= 650d)
            {
                // Materialized once so every candidate is screened against the same tendon disks.
                var occupied =
                    ReinforcementOccupancy.PrestressDisks(
                            member.Section.Prestressing)
                        .ToList();

                foreach (var (count, diameter) in TopBarCandidates(BaseCountFor(placedCage.Region.Width)))
                {
                    // Each candidate starts from the member's original reinforcement with its bars
                    // cleared, not from the previous trial.
                    var candidate =
                        Place(
                            profile.Geometry,
                            member.Section.Reinforcement.ClearBars(),
                            occupied,
                            placedCage,
                            caged.Stirrups.BendDiameter,
                            d => CoverAdequacyService.GetSpecifiedLongitudinalBarCover_mm(caged, annex, d),
                            count,
                            diameter);

                    if (candidate is null)
                        continue;

                    var looked =
                        OpenOracle(
                            WithSteel(
                                member,
                                candidate,
                                seedlink,
                                ImmutableList.Create<LinkZone>()),
                            basis,
                            ct);

                    if (looked is null)
                        continue;

                    var outcome =
                        looked.Evaluate();

                    // The first passing candidate is kept. If none passes, the base bars stay.
                    if (outcome.LongitudinalSpallingPasses)
                    {
                        zonedSteel = candidate;
                        oracle = looked;
                        starting = outcome;
                        break;
                    }
                }
            }
        }

        if (!sizeLinks)
            return new BeamStarterSteel(
                zonedSteel,
                seedlink,
                ImmutableList.Create<LinkZone>());

        // The starter is enabled so the sizing oracle evaluates with links switched on.
        var enabledStarter = starter.Enable();

        // If the oracle cannot be rebuilt with the enabled starter, the earlier oracle is reused.
        var sizingOracle =
            OpenOracle(
                WithSteel(
                    member,
                    zonedSteel,
                    enabledStarter,
                    ImmutableList.Create<LinkZone>()),
                basis,
                ct)
            ?? oracle;

        // The width of the geometry's stirrup region decides whether 4-leg links are offered.
        var widthHere =
            StirrupGeometry
                .GetStirrupRegion(profile.Geometry)
                .Width;

        var (middleDiameter, middleLegs, middleSpacing) =
            PickMiddleCage(
                sizingOracle,
                member.Length_m,
                enabledStarter,
                widthHere);

        // The chosen diameter goes through the mandrel-tracking setter, and the result is cast
        // back to ClosedLink before the legs and spacing are applied.
        var middle = ((StirrupState.ClosedLink)enabledStarter.WithDiameterTrackingTheMinimumMandrel(middleDiameter)) with
        {
            LegCount = middleLegs,
            Spacing = middleSpacing
        };

        var whole = new LinkZone(0d, member.Length_m, middleDiameter, middleLegs, middleSpacing);
        var wholeLinks = new MemberLinks.Zoned([whole]);
        var wholeOutcome = sizingOracle.EvaluateWith(wholeLinks);

        // When one uniform link over the whole member passes vertical spalling and bursting, no
        // zones are needed.
        if (wholeOutcome.VerticalSpallingPasses && wholeOutcome.BurstingPasses)
            return new BeamStarterSteel(
                zonedSteel,
                middle,
                ImmutableList.Create<LinkZone>());

        // The first end-zone length comes from the whole-member outcome.
        var length =
            EndZoneLength_m(
                member.Length_m,
                wholeOutcome);

        // End candidates are derived from the middle link, so they are tighter, heavier or have
        // more legs than the middle.
        foreach (var (endDiameter, endLegs, endSpacing) in LinkCandidates(
                     middleDiameter, middleLegs, middleSpacing, widthHere))
        {
            var zones =
                SymmetricZones(
                    member.Length_m,
                    length,
                    endDiameter,
                    endLegs,
                    endSpacing,
                    middleDiameter,
                    middleLegs,
                    middleSpacing);

            // Only the first zone is checked for detailing; it holds the end link, or the single
            // whole-length zone.
            if (!sizingOracle.StirrupDetailingPasses(zones[0]))
                continue;

            var candidate =
                sizingOracle.EvaluateWith(
                    new MemberLinks.Zoned([..zones]));

            if (candidate.VerticalSpallingPasses && candidate.BurstingPasses)
                return new BeamStarterSteel(
                    zonedSteel,
                    middle,
                    zones);

            var needed =
                EndZoneLength_m(
                    member.Length_m,
                    candidate);

            // A retry is made only when the candidate calls for a longer end zone than the one
            // just tried.
            if (needed <= length + 1e-6)
                continue;

            // Repeats the same end link over the longer end zones, with one evaluation and no
            // further growth.
            var zones2 =
                SymmetricZones(
                    member.Length_m,
                    needed,
                    endDiameter,
                    endLegs,
                    endSpacing,
                    middleDiameter,
                    middleLegs,
                    middleSpacing);

            var final =
                sizingOracle.EvaluateWith(
                    new MemberLinks.Zoned([..zones2]));

            if (final.VerticalSpallingPasses && final.BurstingPasses)
                return new BeamStarterSteel(
                    zonedSteel,
                    middle,
                    zones2);
        }

        // If no end candidate passes, the middle link is returned without zones.
        return new BeamStarterSteel(
            zonedSteel,
            middle,
            ImmutableList.Create<LinkZone>());
    }
}

/// <summary>
/// Flags a camber whose size exceeds the span over 50. For example, a 12 m member allows 240 mm,
/// and the check is strictly greater and uses the absolute value, so negative camber counts too.
/// </summary>
public static class CamberReach
{
    public const double SpanDivisor = 50d;

    public static bool IsBeyond(double camber_mm, double length_m) =>
        Math.Abs(camber_mm) > length_m * 1000d / SpanDivisor;
}

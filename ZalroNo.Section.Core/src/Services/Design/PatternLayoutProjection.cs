using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Reinforcement;
using ZalroNo.Section.Core.Validation;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// Static screening, derivation and naming of quick-pattern bars; nothing here mutates the states
/// it is given.
/// </summary>
public static class PatternLayoutProjection
{
    /// <summary>
    /// Screens a generated pattern's bars against the section and the given obstacles: the ones
    /// that can be placed, the ones that are blocked, and the cause shared by every blocked bar
    /// (null when the blocked bars disagree or none are blocked).
    /// </summary>
    public static Screening Screen(
        GeometryState geometry,
        IReadOnlyList<BarDisplayData> candidates,
        IEnumerable<OccupancyDisk> obstacles
    )
    {
        var accepted = new List<BarDisplayData>();
        var blocked = new List<BarDisplayData>();
        GeometryProblem.Cause? commonCause = null;
        // A copy of the obstacles, so the caller's sequence is untouched and each accepted bar
        // becomes an obstacle for later candidates. The outcome therefore depends on the
        // candidates' order.
        var placed = new List<OccupancyDisk>(obstacles);
        var environment = PlacementEnvironment.ForOutline(
            SectionGeometryBuilder.BuildRenderOutline(geometry)?.Polygon
        );
        foreach (var bar in candidates)
        {
            // A fresh id each time; the candidate is not yet a bar in the state.
            var disk = new OccupancyDisk(Guid.NewGuid(), bar.X, bar.Y, bar.Diameter, ElementKind.Rebar);
            var problems = ReinforcementPlacementValidator.ValidateCandidate(disk, placed, environment);
            if (problems.Count == 0)
            {
                accepted.Add(bar);
                placed.Add(disk);
                continue;
            }
            blocked.Add(bar);
            // The first blocked bar sets the shared cause. Any later disagreement clears it, and
            // it stays null from then on.
            var cause = GeometryProblem.Governing(problems);
            if (blocked.Count == 1)
                commonCause = cause;
            else if (commonCause != cause)
                commonCause = null;
        }
        return new Screening(accepted, blocked, commonCause);
    }

    /// <summary>
    /// How many of the pattern's bars the extra bars displace: the bars accepted against the
    /// outline alone, less those accepted with the extras in the way.
    /// </summary>
    public static int DisplacedByExtras(
        GeometryState geometry,
        ReinforcementLayoutRequest request,
        IReadOnlyCollection<ReinforcementBarState> extras
    )
    {
        // No extras means nothing can be displaced, so the generator and both screenings are
        // skipped.
        if (extras.Count == 0)
            return 0;
        var candidates = ReinforcementLayoutGenerator.Generate(geometry, request);
        var base_ = Screen(geometry, candidates, []).Accepted.Count;
        var full = Screen(geometry, candidates, ReinforcementOccupancy.BarDisks(extras)).Accepted.Count;
        // For example, 8 bars accepted alone and 6 with extras gives 2. Because screening is
        // greedy, the second count may come out higher, so the result is clamped at zero.
        return Math.Max(0, base_ - full);
    }

    /// <summary>
    /// The pattern's bars derived afresh for the current geometry.
    /// Explicit bars are the document and are never derived.
    /// </summary>
    public static ReinforcementState Relaid(ReinforcementState reinforcement, GeometryState geometry) =>
        reinforcement.Layout.Match(
            explicitBars: _ => reinforcement,
            pattern: p => reinforcement with
            {
                Layout = p with { DerivedBars = DerivedBars(geometry, p.Request, p.Extras) },
            }
        );

    /// <summary>
    /// Whether a quick-pattern request names bars this section still holds: the pattern is still
    /// offered here, it generates at least one bar, and none of what it generates is blocked.
    /// </summary>
    public static bool Holds(GeometryState geometry, ReinforcementLayoutRequest request)
    {
        if (!QuickPatternAvailability.For(geometry).Offers(request.Pattern))
            return false;
        var candidates = ReinforcementLayoutGenerator.Generate(geometry, request);
        // An empty pattern does not hold, even though it has nothing blocked.
        return candidates.Count > 0 && Screen(geometry, candidates, []).Blocked.Count == 0;
    }

    /// <summary>
    /// When the section changed, the pattern's bars are refollowed against the new geometry;
    /// then a pattern that follows the link is reseated if the link moved.
    /// </summary>
    public static ApplicationState FollowingGeometry(ApplicationState before, ApplicationState after)
    {
        // Bars are refollowed only when geometry changed. The link check runs afterwards on the
        // refollowed state, so it sees the new bars.
        var withBars = after.Geometry == before.Geometry
            ? after
            : after with { Reinforcement = Refollowing(after.Reinforcement, after.Geometry) };
        return FollowingTheLink(before, withBars);
    }

    /// <summary>
    /// A pattern whose request names the link's bend keeps following it: when the stirrups are
    /// unchanged, the link cover is required, the request's bend was the link's bend before and
    /// the link now sits elsewhere, the request is reseated on the new bend. Applied only when the
    /// section still holds the reseated pattern; otherwise the state passes through untouched.
    /// </summary>
    private static ApplicationState FollowingTheLink(ApplicationState before, ApplicationState after)
    {
        // Every condition must pass to reseat. Any change to the stirrups, a bend-less request, or
        // a bend the link never had leaves the state alone.
        if (
            after.Reinforcement.Layout is not ReinforcementLayout.Pattern { Request: { Bend: { } bend } } pattern
            || after.Stirrups != before.Stirrups
            || after.Stirrups.Cover is not LinkCoverSetting.Required
            || BarSeat.BendOf(before) != bend
            || BarSeat.BendOf(after) is not { } moved
            || moved == bend
        )
            return after;
        var reseated = Reseated(after, pattern.Request, moved);
        // The reseated request goes through the full Holds check, including whether the pattern is
        // still offered, before anything is relaid.
        if (!Holds(after.Geometry, reseated))
            return after;
        return after with
        {
            Reinforcement = Relaid(
                after.Reinforcement with { Layout = pattern with { Request = reseated } },
                after.Geometry
            ),
        };
    }

    /// <summary>
    /// The request set on a new bend, with the cover the design code specifies for its bars.
    /// </summary>
    private static ReinforcementLayoutRequest Reseated(
        ApplicationState state,
        ReinforcementLayoutRequest request,
        LinkBend bend
    ) =>
        request with
        {
            Cover = CoverAdequacyService.GetSpecifiedLongitudinalBarCover_mm(
                state,
                state.DesignCode.CreateDesignCode().NationalAnnex,
                request.Diameter
            ),
            Bend = bend,
        };

    /// <summary>
    /// A quick pattern whose bars the section can no longer hold keeps its request and its
    /// remembered bars; otherwise the bars are derived again.
    /// </summary>
    private static ReinforcementState Refollowing(ReinforcementState reinforcement, GeometryState geometry)
    {
        if (reinforcement.Layout is not ReinforcementLayout.Pattern p || Holds(geometry, p.Request))
            return Relaid(reinforcement, geometry);
        // The request and remembered bars are kept as they are; nothing is derived.
        return reinforcement with { Bars = reinforcement.Bars };
    }

    /// <summary>
    /// A pattern reopened from a command or a swatch: relaid for the section as it is now; where
    /// the section does not hold the pattern, the bars are taken from that relaid state.
    /// </summary>
    public static ReinforcementState Reopened(ReinforcementState reinforcement, GeometryState geometry)
    {
        if (reinforcement.Layout is not ReinforcementLayout.Pattern p || Holds(geometry, p.Request))
            return Relaid(reinforcement, geometry);
        return reinforcement with { Bars = Relaid(reinforcement, geometry).Bars };
    }

    /// <summary>
    /// Names an edit in which a pattern's bars followed the link to a new bend with the stirrups
    /// unchanged, or in which a pattern gave way to explicit bars on the same section.
    /// </summary>
    public static EditDescriptor NamingADetach(EditDescriptor edit,
        ApplicationState before,
        ApplicationState after)
    {
        return (before.Reinforcement.Layout, after.Reinforcement.Layout) switch
        {
            (
                ReinforcementLayout.Pattern { Request: { Bend: { } wasBend } },
                ReinforcementLayout.Pattern { Request: { Bend: { } isBend } }
            )
                when before.Stirrups == after.Stirrups
                    && Math.Abs(wasBend.InnerFaceCover_mm - isBend.InnerFaceCover_mm) > LinkCoverSetting.SameCover_mm =>
                EditDescriptors.BarsFollowedTheLink(
                    edit,
                    wasBend.InnerFaceCover_mm - before.Stirrups.Diameter,
                    isBend.InnerFaceCover_mm - after.Stirrups.Diameter
                ),
            (ReinforcementLayout.Pattern, ReinforcementLayout.Explicit)
                when SectionIdentity.Of(before.Geometry) == SectionIdentity.Of(after.Geometry) =>
                EditDescriptors.NoLongerFollowingTheSection(edit),
            _ => edit,
        };
    }

    /// <summary>
    /// The bars a pattern lays in the section at this instant: the generator's candidates that
    /// pass screening against the outline and the given extra bars.
    /// </summary>
    public static ImmutableList<ReinforcementBarState> DerivedBars(
        GeometryState geometry,
        ReinforcementLayoutRequest request,
        IEnumerable<ReinforcementBarState>? extras = null
    )
    {
        var candidates = ReinforcementLayoutGenerator.Generate(geometry, request);
        var screened = Screen(geometry, candidates, ReinforcementOccupancy.BarDisks(extras ?? []));
        // Only X, Y and diameter carry over; every call creates new bar states.
        return [.. screened.Accepted.Select(b => ReinforcementBarState.Create(b.X, b.Y, b.Diameter))];
    }

    /// <summary>Acceptance of a pattern's generated bars against the section, against the bars
    /// already drawn, and — when all blocked bars agree — what stops them.</summary>
    public sealed record Screening(
        IReadOnlyList<BarDisplayData> Accepted,
        IReadOnlyList<BarDisplayData> Blocked,
        GeometryProblem.Cause? SharedCause
    );
}

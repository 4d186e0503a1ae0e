using System.Collections.Immutable;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Validation;

/// <summary>
/// Decides, for a whole set of bars about to be placed together, which ones
/// clear the exclusion geometry in the given state — and says as much, so a
/// multi-bar placement validates as a set.
/// </summary>
public static class BarSetPlacement
{
    /// <param name="Accepted">The proposed bars that cleared the geometry, in proposal order.</param>
    /// <param name="Rejected">The proposed bars an exclusion disc overlaps.</param>
    /// <param name="SharedCause">
    /// The cause every rejected bar shares, or null when there is none or when
    /// the rejected bars do not all share one. Lets a caller that says something
    /// about a rejection name what each rejection was made of without claiming a
    /// blanket cause for bars that happened to fail for different reasons.
    /// </param>
    public readonly record struct Screening(
        IReadOnlyList<ReinforcementBarState> Accepted,
        IReadOnlyList<ReinforcementBarState> Rejected,
        GeometryProblem.Cause? SharedCause)
    {
        /// <summary>True when every proposed bar was rejected.</summary>
        public bool AllRejected => Accepted.Count == 0 && Rejected.Count > 0;
    }

    /// <summary>
    /// Screen <paramref name="proposed"/> against everything already in the
    /// section: the existing bars and stirrup legs, the prestressing members,
    /// the concrete cover, and the section outline. Each accepted bar is checked
    /// not only against what was in the VM but also against the bars in the set
    /// ahead of it, so bars that clear the geometry but collide with one another
    /// never both land — no two bars share a spot.
    /// </summary>
    public static Screening Screen(
        IReadOnlyList<ReinforcementBarState> proposed,
        IReadOnlyList<ReinforcementBarState> existing,
        ApplicationState state)
        => Screen(proposed, existing, state, keepClearOfTheLink: false);

    /// <inheritdoc cref="Screen(IReadOnlyList{ReinforcementBarState},IReadOnlyList{ReinforcementBarState},ApplicationState)"/>
    /// <remarks>
    /// <paramref name="keepClearOfTheLink"/> makes the placement environment hold
    /// every bar of the proposed set off the link.
    /// </remarks>
    private static BarSetPlacement.Screening Screen(
        IReadOnlyList<ReinforcementBarState> proposed,
        IReadOnlyList<ReinforcementBarState> existing,
        ApplicationState state,
        bool keepClearOfTheLink)
    {
        // Empty proposal: both lists are empty and SharedCause is null, so AllRejected is false.
        if (proposed.Count == 0)
            return new BarSetPlacement.Screening(Array.Empty<ReinforcementBarState>(),
                                      Array.Empty<ReinforcementBarState>(), null);

        // Starts from existing bars and prestressing discs; accepted bars are appended below, so
        // later bars in the set collide with earlier accepted ones.
        var occupants = new List<OccupancyDisk>(ReinforcementOccupancy.BarDisks(existing));
        occupants.AddRange(ReinforcementOccupancy.PrestressDisks(state.Prestressing));

        var nominalCover_mm = ReinforcementOccupancy.NominalCover_mm(state);
        // The outline is null when the builder returns no render outline.
        var outline = Services.SectionGeometryBuilder.BuildRenderOutline(state)?.Polygon;

        var accepted = new List<ReinforcementBarState>(proposed.Count);
        var rejected = new List<ReinforcementBarState>();
        GeometryProblem.Cause? sharedCause = null;
        foreach (var bar in proposed)
        {
            var disk = new OccupancyDisk(bar.Id, bar.X, bar.Y, bar.Diameter, ElementKind.Rebar);

            // Each bar is screened against the existing bars, the proposed bars
            // accepted ahead of it, and itself, so the environment it is checked
            // in is the one it would actually land in.
            var bars = new List<ReinforcementBarState>(existing.Count + accepted.Count + 1);
            bars.AddRange(existing);
            bars.AddRange(accepted);
            bars.Add(bar);

            // Rebuilt per bar because the environment depends on which bars would be present.
            var screenedState = state.Reinforcement with { Bars = bars.ToImmutableList() };
            var environment = ReinforcementOccupancy.Environment(
                outline, state.Stirrups, state.Geometry, screenedState, nominalCover_mm);
            // Only AllFit sets this; the public Screen never holds the link off.
            if (keepClearOfTheLink)
                environment = environment with { LinkHoldsOffBars = true };

            var problems = ReinforcementPlacementValidator.ValidateCandidate(disk, occupants, environment);
            if (problems.Count == 0)
            {
                accepted.Add(bar);
                // Only accepted discs join the occupants, so a rejected bar never blocks later
                // bars in the set.
                occupants.Add(disk);
            }
            else
            {
                rejected.Add(bar);
                // Keep the governing cause only while every rejected bar shares it.
                var problem = GeometryProblem.Governing(problems);
                // Causes A, A give A; A, B give null; A, B, A stay null, because once cleared
                // nothing equals null again.
                if (rejected.Count == 1) sharedCause = problem;
                else if (sharedCause != problem) sharedCause = null;
            }
        }

        // Accepted keeps proposal order because bars are appended as they pass.
        return new BarSetPlacement.Screening(accepted, rejected, sharedCause);
    }

    /// <summary>
    /// True when <i>every</i> bar of the proposed set screens clear, evaluated
    /// against the section and the set together — the same questions
    /// <see cref="Screen"/> asks, taken with the link kept off the whole set.
    /// </summary>
    public static bool AllFit(
        IReadOnlyList<ReinforcementBarState> proposed,
        IReadOnlyList<ReinforcementBarState> existing,
        ApplicationState state)
        => Screen(proposed, existing, state, keepClearOfTheLink: true).Rejected.Count == 0;
}

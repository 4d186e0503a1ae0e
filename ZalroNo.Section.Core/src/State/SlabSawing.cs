namespace ZalroNo.Section.Core.State;

using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.PrefabCatalog;

using System.Collections.Immutable;

/// <summary>
/// Cuts a prefabricated hollow-core slab down to a narrower plank: one definition of "cut this slab", shared by 
/// every caller that has to decide what the cut leaves.
/// </summary>
public static class SlabSawing
{
    /// <summary>
    /// Whether <paramref name="geometry"/> is something the saw can cut at all: a hollow-core unit whose origin 
    /// standing is a citation or an uploaded citation and that cites a profile.
    /// </summary>
    /// <param name="geometry">The geometry the caller is about to edit.</param>
    public static bool TakesACut(GeometryState geometry) => geometry is HollowCoreGeometryState hollowCore && 
        GeometryOriginStandings.For(hollowCore) is CatalogOriginStanding.AsPublished or CatalogOriginStanding.Cut && 
        GeometryOriginStandings.CitedProfile(hollowCore) is not null;

    /// <summary>
    /// Cuts <paramref name="state"/> down to the plank <paramref name="cut"/> keeps of it, returning the re-sawn 
    /// state with the elements that were taken off, or <see langword="null"/> when the geometry takes no cut 
    /// (<see cref="TakesACut"/>), <paramref name="cut"/> is the cut the citation already names, or either cut 
    /// fits no slab of the cited profile.
    /// </summary>
    /// <remarks>
    /// Every bar and every strand of a <see cref="DiscreteStrands"/> layout is shifted back onto the profile's own 
    /// frame (<see cref="FittingSlab.BackToProfile"/>) and judged against the new cut 
    /// (<see cref="FittingSlab.FateOf"/>): a kept one is moved onto the surviving plank (<see cref="FittingSlab.Moved"/>), 
    /// any other is dropped and named on the result's <see cref="SawnSection.Removed"/>. A strand pattern published 
    /// against the cited profile is carried onto the new cut; when its standing is a citation or an uploaded citation 
    /// and it names the cut being left, the strands are redrawn onto the new cut's grid, otherwise they keep their 
    /// moved positions. The geometry is resolved onto the new cut with its topping carried over 
    /// (<see cref="StructuralToppingOf.CarriedOnto"/>).
    /// </remarks>
    /// <param name="state">The prefabricated slab's current state — the write input.</param>
    /// <param name="cut">The cut the slab is cut down to.</param>
    public static SawnSection? Saw(ApplicationState state, SlabCut cut)
    {
        ArgumentNullException.ThrowIfNull(state);
        // TakesACut already requires a cited profile; the pattern is repeated only to bind it as
        // profile.
        if (!TakesACut(state.Geometry) || GeometryOriginStandings.CitedProfile(state.Geometry) is not { } profile)
        {
            return null;
        }

        // A null cut means the citation names the whole, uncut profile.
        var from = GeometryOriginStandings.CitationOf(state.Geometry)?.Cut;
        // Static Equals makes two null cuts count as the same cut too, so nothing is sawn.
        if (Equals(from, cut))
        {
            return null;
        }

        var fromSlab = from is null ? null : FittingSlab.Of(profile, from).SlabOrNull;
        var toSlab = cut is null ? null : FittingSlab.Of(profile, cut).SlabOrNull;
        // A null cut stands for the whole profile and needs no slab. A non-null cut that fits no
        // slab of the profile fails the whole saw rather than cutting part of it.
        if ((from is not null && fromSlab is null) || (cut is not null && toSlab is null))
        {
            return null;
        }

        var removed = ImmutableArray.CreateBuilder<SawnPiece>();

        // Captures fromSlab, toSlab and removed. A removed entry keeps the coordinates the element
        // had on the state, not the back-shifted ones.
        StrandPosition? Resawn(ElementKind kind, double x_mm, double y_mm, double diameter_mm)
        {
            // With no original slab, the coordinates are already in the profile's own frame.
            var backToProfile = fromSlab?.BackToProfile(x_mm, y_mm) ?? new StrandPosition(x_mm, y_mm);
            // With no new slab the plank is the whole profile, so nothing is cut off.
            var fate = toSlab?.FateOf(backToProfile.X_mm, diameter_mm) ?? SawnStrandFate.Kept;
            if (fate is SawnStrandFate.Kept)
            {
                return toSlab?.Moved(backToProfile) ?? backToProfile;
            }

            removed.Add(new(kind, x_mm, y_mm, fate));
            return null;
        }

        // A bar gets the same back-shift and the same fate as a strand: moved onto the surviving plank, or taken off and named.
        var reinforcement = state.Reinforcement.Bars.IsEmpty ? state.Reinforcement
            : state.Reinforcement with { Bars = [.. state.Reinforcement.Bars
                .Select(bar => Resawn(ElementKind.Rebar, bar.X, bar.Y, bar.Diameter) is { } resawnBar ? bar with { X = resawnBar.X_mm, Y = resawnBar.Y_mm } : null)
                .OfType<ReinforcementBarState>()] };
        // Runs after the bars, so Removed lists bars first, then strands. A null from or cut still
        // reaches Resaw and there means the whole profile.
        var prestressing = Resaw(state.Prestressing, profile, from!, cut!, Resawn);
        // Resolve without a slab gives the whole profile's geometry. The topping is read from the
        // old geometry before it is replaced.
        return new(state.WithGeometry(StructuralToppingOf.CarriedOnto(state.Geometry, toSlab is null
            ? HollowCoreProfileResolver.Resolve(profile) : HollowCoreProfileResolver.Resolve(profile, toSlab))) with
        {
            Reinforcement = reinforcement,
            Prestressing = prestressing,
        }, removed.ToImmutable());
    }

    private static PrestressingState Resaw(PrestressingState prestressing, HollowCoreProfile profile, SlabCut from, SlabCut to,
        Func<ElementKind, double, double, double, StrandPosition?> resawn)
    {
        // Anything but a non-empty discrete layout comes back unchanged, strand pattern included.
        // The non-empty check is also what makes strands[0] valid in RedrawnFromThePattern.
        if (prestressing.Layout is not DiscreteStrands { Strands.IsEmpty: false } discrete)
        {
            return prestressing;
        }

        // Fate is judged on the strand's footprint for this system, which is passed in the
        // diameter slot.
        var (footprint_mm, kind) = Validation.ReinforcementOccupancy.StrandFootprint(prestressing.System, discrete.IndividualStrandDiameter_mm);
        // Every strand is judged here, so Removed names the dropped ones even when the redraw
        // below replaces the positions, working from the original list.
        var strands = discrete.Strands
            .Select(strand => resawn(kind, strand.X, strand.Y, footprint_mm) is { } strand_resawn ? strand with { X = strand_resawn.X_mm, Y = strand_resawn.Y_mm } : null)
            .OfType<StrandState>().ToImmutableList();

        // A pattern published against another profile id is treated as if nothing were published.
        if (prestressing.StrandPattern is not StrandPatternOrigin.Published { ProfileId: var publishedId } published || publishedId != profile.Id)
        {
            // Nothing published against this profile describes the layout: no grid to restate, so the strands keep their moved positions.
            return prestressing with { Layout = discrete with { Strands = strands } };
        }

        var carried = published with { Cut = to };
        // Redraw only when the pattern is cited, names the cut being left, and resolves on both
        // cuts. In either branch the pattern now names the new cut.
        return StrandPatternStandings.PublishedStanding(prestressing) is CatalogOriginStanding.AsPublished or CatalogOriginStanding.Cut
            && Equals(published.Cut, from)
            && StrandPatternPick.Resolve(profile, published) is { } before && StrandPatternPick.Resolve(profile, carried) is { } after
            ? prestressing with { Layout = discrete with { Strands = RedrawnFromThePattern(discrete.Strands, before, after) }, StrandPattern = carried }
            : prestressing with { Layout = discrete with { Strands = strands }, StrandPattern = carried };
    }

    /// <summary>
    /// Redraws the strands onto the grid of <paramref name="after"/>: a strand whose drawn index <paramref name="before"/> 
    /// kept moves onto the position <paramref name="after"/> gives that index, an index only <paramref name="after"/> 
    /// keeps gets a copy of the first strand with a new identity and a strand count of one, and a strand whose index 
    /// <paramref name="after"/> no longer keeps falls away.
    /// </summary>
    /// <param name="strands">The strand list, in the same drawn order the indices of <paramref name="before"/> name.</param>
    /// <param name="before">The original cut's grid.</param>
    /// <param name="after">The new cut's grid.</param>
    private static ImmutableList<StrandState> RedrawnFromThePattern(ImmutableList<StrandState> strands, StrandPatternPick before, StrandPatternPick after)
    {
        // Pairs kept indices with strands by position, so whichever list is longer loses its tail.
        // A repeated index makes ToDictionary throw.
        var byDrawnIndex = before.KeptIndices.Zip(strands).ToDictionary(pair => pair.First, pair => pair.Second);
        var template = strands[0];
        // The result follows after's order, as long as the shorter of KeptIndices and Positions.
        // Example: before keeps 0,1,2,3 and after keeps 1,2,4. Strands 1 and 2 move, index 4 gets
        // a new copy of the first strand, and 0 and 3 fall away.
        return [.. after.KeptIndices.Zip(after.Positions, (drawnIndex, at) => byDrawnIndex.TryGetValue(drawnIndex, out var kept)
            ? kept with { X = at.X_mm, Y = at.Y_mm }
            : template with { Id = Guid.NewGuid(), X = at.X_mm, Y = at.Y_mm, StrandCount = 1 })];
    }
}

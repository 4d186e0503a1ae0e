using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using ZalroNo.DesignCodes;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Localization;
using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.Core.ViewModels.Strands;
using ZalroNo.Section.DesignCodes;
using static ZalroNo.Section.DesignCodes.Checks.StrandDetailing;
using ZalroNo.Section.Materials;
using ZalroNo.Section.Member;

using DynamicData;
using DynamicData.Binding;

using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

public sealed partial class MemberTabViewModel : PrecastTabViewModel, IDisposable, IStrandRowEdits, IStrandPatternHost, IBuildsAhead
{
    /// <summary>
    /// Show the member's own layout through the direct grid (<see cref="StrandRowViewModel"/>):
    /// every placed strand, in the member's order. The reconcile never rebuilds a row whose strand
    /// it is already showing, so an edit to a member's strands never disturbs the row the engineer
    /// is typing into.
    /// </summary>
    private void ShowOwnStrandRows(PrecastMember member)
    {
        ImmutableArray<StrandState> placed = PlacedOnTheSection(member);
        var own = member.Section.OwnStrands;
        List<int> unplaced = Enumerable.Range(0, placed.Length).ToList();

        // Each row's claim is an index into placed, or null when it claims none of them.
        List<int?> claimed = OwnStrandRows.Select(row => Claim(row.Id)).ToList();

        // a row no placed strand claimed takes the next strand nothing else claimed
        for (int row = 0; row < claimed.Count; row++)
        {
            if (claimed[row] == null && unplaced.Count > 0)
            {
                claimed[row] = unplaced[0];
                unplaced.RemoveAt(0);
            }
        }

        // a row with a strand is refreshed in place; a row left without one is removed
        for (int row = claimed.Count - 1; row >= 0; row--)
        {
            int? slot = claimed[row];

            if (slot != null)
            {
                StrandRowViewModel existing = OwnStrandRows[row];

                // The row keeps its own Id rather than the strand's, so edits routed by Id keep
                // reaching the row the engineer is typing into.
                existing.UpdateFrom(placed[slot.Value] with { Id = existing.Id });
                existing.UpdateDebonding(Debonding(placed[slot.Value]));
            }
            else
            {
                OwnStrandRows.RemoveAt(row);
            }
        }

        // and a strand the reconcile has no row for is appended at the back, in the member's order
        foreach (int slot in unplaced)
        {
            StrandRowViewModel row = new StrandRowViewModel(placed[slot], this);
            row.UpdateDebonding(Debonding(placed[slot]));

            OwnStrandRows.Add(row);
        }

        HasOwnStrandRows = OwnStrandRows.Count > 0;

        // A row claims the placed strand it was made for, which carries its id; that strand is
        // then no longer free for another row.
        int? Claim(Guid rowId)
        {
            var index = placed.IndexOf(placed.FirstOrDefault(strand => strand.Id == rowId)!);
            if (index < 0 || !unplaced.Remove(index)) return null;
            return index;
        }

        // The debonded lengths the member's own layout gives the strand at its position.
        DebondedLengths Debonding(StrandState strand) =>
            own?.DebondingAt(member.Section.Geometry, strand.X, strand.Y) ?? default;
    }

    /// <summary>
    /// Every strand placed on the member, ordered as the member keeps them, read from its discrete
    /// layout; empty when the section has no strand frame or no discrete strands.
    /// </summary>
    private static ImmutableArray<StrandState> PlacedOnTheSection(PrecastMember member)
    {
        if (OwnStrandLayout.FrameOf(member.Section.Geometry).HasValue
            && member.Section.Prestressing.Layout is DiscreteStrands { IsEmpty: false } discrete)
        {
            return discrete.Strands.ToArray().ToImmutableArray();
        }

        return ImmutableArray<StrandState>.Empty;
    }

    public void EditStrandX(Guid id, double value) =>
        MoveOwnStrand(id, nameof(StrandRowViewModel.X), row => (value, row.Y));

    public void EditStrandY(Guid id, double value) =>
        MoveOwnStrand(id, nameof(StrandRowViewModel.Y), row => (row.X, value));

    /// A member keeps no number and no size of its own per strand: these edits are refused.
    public void EditStrandCount(Guid id, int value) => Refuse(id, "StrandCount");

    public void EditStrandArea(Guid id, double value) => Refuse(id, "StrandArea");

    public void EditStrandInitialStress(Guid id, double value) => Refuse(id, "InitialStress");

    public void EditStrandDesiredCover(Guid id, double targetCover_mm) => Refuse(id, "DesiredCover");

    public void EditStrandDebondedLeft(Guid id, double value) => EditOwnStrandDebonding(id, value, left: true);

    public void EditStrandDebondedRight(Guid id, double value) => EditOwnStrandDebonding(id, value, left: false);

    private void EditOwnStrandDebonding(Guid id, double value, bool left)
    {
        StrandRowViewModel? edited = OwnStrandRows.FirstOrDefault(row => row.Id == id);
        // An Id that no row carries is ignored without a message.
        if (edited == null) return;

        string field = left ? nameof(StrandRowViewModel.DebondedLeft_m) : nameof(StrandRowViewModel.DebondedRight_m);
        // When the member shows no debonding, every debonding edit is refused, even a valid
        // length, and the message says which rule applied.
        if (!ShowsOwnStrandDebonding || !double.IsFinite(value) || value < 0.0)
        {
            OwnStrandsRefusal = ShowsOwnStrandDebonding
                ? "Enter a debonded length of zero or more."
                : "Set both debonded lengths to zero for a hollow core strand.";
            edited.NotifyEditRejected(field);
            return;
        }

        DebondedLengths ends = left
            ? new DebondedLengths(value, edited.DebondedRight_m)
            : new DebondedLengths(edited.DebondedLeft_m, value);
        // An unchanged pair of ends clears any earlier refusal and writes nothing.
        if (ends == edited.Debonded)
        {
            OwnStrandsRefusal = null;
            return;
        }

        // Only the edited row's ends change; every other row is written back as it stands.
        ImmutableArray<OwnStrandEdit> positions = OwnStrandRows
            .Select(row => row == edited ? new OwnStrandEdit(row.X, row.Y, ends) : new OwnStrandEdit(row.X, row.Y, row.Debonded))
            .ToArray()
            .ToImmutableArray();
        PlaceOwnStrands(positions, refused: () => edited.NotifyEditRejected(field));
    }

    /// Restore a displayed value the host owns and write nothing.
    private void Refuse(Guid id, string field)
    {
        StrandRowViewModel? row = OwnStrandRows.FirstOrDefault(r => r.Id == id);
        // An Id that no row carries is ignored.
        row?.NotifyEditRejected(field);
    }

    /// <summary>
    /// Move one strand, carried through the one own-strand placement path every move takes. The
    /// move is checked first against everything else on the section, the moved strand set aside;
    /// a move that would fail is named in the refusal and the row reverts. A move that changed
    /// nothing is left alone.
    /// </summary>
    private void MoveOwnStrand(Guid id, string field, Func<StrandRowViewModel, (double X, double Y)> move)
    {
        StrandRowViewModel? moved = OwnStrandRows.FirstOrDefault(r => r.Id == id);
        if (moved == null) return;

        (double x, double y) = move(moved);
        // A move within 1e-9 of the present position writes nothing and leaves any refusal message
        // as it stands.
        if (Math.Abs(x - moved.X) < 1e-9 && Math.Abs(y - moved.Y) < 1e-9) return;

        PrecastMember? member = Member;
        OwnStrandSizeOption? size = OwnStrandSize;
        // Without a member or a strand size the pre-check is skipped; the placement path then
        // refuses when no size is chosen.
        if (member != null && size != null)
        {
            string? why = WhyNotPlaced(member, moved, x, y, size);
            if (why != null)
            {
                OwnStrandsRefusal = PrecastElementCopy.OwnStrandNotMoved(why);
                moved.NotifyEditRejected(field);
                return;
            }
        }

        ImmutableArray<OwnStrandEdit> positions = OwnStrandRows
            .Select(row => row == moved ? new OwnStrandEdit(x, y, row.Debonded) : PositionOf(row))
            .ToImmutableArray();
        PlaceOwnStrands(positions, refused: () => moved.NotifyEditRejected(field));
    }

    /// <summary>
    /// Why the element cannot keep this strand at (<paramref name="x"/>, <paramref name="y"/>):
    /// the disk of the strand being moved is taken out of the occupancy, the candidate checked
    /// against what remains, and what it breaks is put in words; null when nothing is broken.
    /// </summary>
    private string? WhyNotPlaced(PrecastMember member, StrandRowViewModel moved, double x, double y, OwnStrandSizeOption size)
    {
        var basis = _store.Current.Basis;
        ApplicationState cleared = member.Profile(basis);
        (double diameter, ElementKind kind) = ReinforcementOccupancy.StrandFootprint(cleared.Prestressing.System, size.Diameter_mm);
        // Every disk of the strand's kind within 0.05 mm of the row's present position is set
        // aside, not only the moved one, so the candidate is never checked against its own old
        // place.
        List<OccupancyDisk> everythingElse = ReinforcementOccupancy.FromState(cleared)
            .Where(disk => disk.Kind != kind
                || Math.Abs(disk.X_mm - moved.X) >= 0.05
                || Math.Abs(disk.Y_mm - moved.Y) >= 0.05)
            .ToList();

        IReadOnlyList<GeometryProblem> problems = ReinforcementPlacementValidator.ValidateCandidate(
            new OccupancyDisk(moved.Id, x, y, diameter, kind),
            everythingElse,
            ReinforcementOccupancy.EnvironmentFor(cleared, requiredClearance_mm: 0.0, reinforcementOverride: null));

        return problems.Count == 0 ? null : ReinforcementValidationStrings.ForPlacement(problems);
    }

    /// <summary>The member's strand, written where the engineer typed it.</summary>
    private static OwnStrandEdit PositionOf(StrandRowViewModel row) => new OwnStrandEdit(row.X, row.Y, row.Debonded);

    /// <summary>Every row's position, read from the surface in its present order.</summary>
    private ImmutableArray<OwnStrandEdit> Positions() => OwnStrandRows.Select(PositionOf).ToArray().ToImmutableArray();

    /// <summary>
    /// Place the element's own strands exactly where the positions read, through one
    /// whole-element edit. A layout the element cannot take changes nothing: the refusal is
    /// named in the message strip and the caller's <paramref name="refused"/> hook runs.
    /// </summary>
    private bool PlaceOwnStrands(ImmutableArray<OwnStrandEdit> positions, Action refused)
    {
        // The member is read from the store, not from the tab's Member, so the layout is checked
        // against the state the edit applies to.
        PrecastMember? member = _store.Current.Find(MemberId);
        // With no member the refused hook is not run and the message strip is left as it was.
        if (member == null) return false;

        OwnStrandLayout? layout = OwnStrandLayoutOf(member, positions, out string? why);
        if (layout == null)
        {
            OwnStrandsRefusal = why;
            refused?.Invoke();
            return false;
        }

        OwnStrandsRefusal = null;
        // The whole layout goes in as one member change, described by the member's name and its
        // new strand count.
        EditMember(EditDescriptors.SetPrecastMemberOwnStrands(member.Name, layout.StrandCount), current => current.WithOwnStrands(layout, _store.Current.Basis));
        // show the rows of the member the store now holds
        PrecastMember? placed = _store.Current.Find(MemberId);
        if (placed != null)
        {
            ShowOwnStrandRows(placed);
        }
        return true;
    }

    /// <summary>
    /// The element's own layout, read from positions relative to the cross-section frame's
    /// bottom-left corner; <c>null</c> with the wording when no strand size is chosen, a position
    /// lies outside the section, or the element refuses the layout, and <c>null</c> when the
    /// section has no strand frame.
    /// </summary>
    private OwnStrandLayout? OwnStrandLayoutOf(PrecastMember member, ImmutableArray<OwnStrandEdit> positions, out string? why)
    {
        why = null;
        OwnStrandSizeOption? size = OwnStrandSize;
        if (size == null)
        {
            why = "Choose the strand the layout uses.";
            return null;
        }

        // Without a strand frame the result is null with no wording, so the caller clears the
        // message strip and still runs its refused hook.
        if (OwnStrandLayout.FrameOf(member.Section.Geometry) is not { } frame)
        {
            return null;
        }

        // one origin for x and y from here: the section's bottom-left corner
        (double left_mm, double soffit_mm, _) = frame;

        // Positions become offsets from the frame's bottom-left corner: with the left edge at 100
        // and the soffit at 50, a strand at (160, 100) becomes (60, 50).
        ImmutableArray<(double X_mm, double Y_mm, DebondedLengths Debonded)> relative = positions
            .Select(position => (X_mm: position.X - left_mm, Y_mm: position.Y - soffit_mm, position.Debonded))
            .ToImmutableArray();

        // A height on the soffit itself is refused while an x on the left edge is accepted. A
        // non-finite value is refused on either axis.
        if (relative.Any(position => !double.IsFinite(position.Y_mm) || position.Y_mm <= 0.0
                                     || !double.IsFinite(position.X_mm) || position.X_mm < 0.0))
        {
            why = PrecastElementCopy.OwnStrandNotMoved("Would be outside the section");
            return null;
        }

        OwnStrandLayout layout = OwnStrandLayout.Of(size.Diameter_mm, relative);

        if (member.OwnStrandsRefusal(layout, _store.Current.Basis) is { } refusal)
        {
            why = PrecastElementCopy.OwnStrandsNotApplied(refusal);
            return null;
        }

        return layout;
    }

    /// <summary>
    /// A strand added by hand. On a parametric beam the next free position of the symmetric
    /// grid is offered (<see cref="NextBeamGridPosition"/>); elsewhere the freed producer
    /// positions are tried first, then the places at the lowest strand's height (or, on an empty
    /// layout, the specified cover above the soffit), and the first candidate whose layout,
    /// cover and spacing hold is placed.
    /// </summary>
    [ReactiveCommand]
    private void AddOwnStrand()
    {
        PrecastMember? member = Member;
        if (member == null || OwnStrandLayout.FrameOf(member.Section.Geometry) is not { } frame)
        {
            return;
        }

        (double left_mm, double soffit_mm, double right_mm) = frame;

        if (OwnStrandSize is not { } size)
        {
            OwnStrandsRefusal = "Choose the strand the layout uses.";
            return;
        }

        ImmutableArray<OwnStrandEdit> positions = Positions();

        if (member.Section.IsParametricBeam)
        {
            if (NextBeamGridPosition(member, positions, left_mm, soffit_mm, right_mm) is { } grid)
            {
                PlaceOwnStrands(positions.Add(new OwnStrandEdit(grid.X_mm, grid.Y_mm)), refused: null);
            }
            else
            {
                OwnStrandsRefusal = "The strand was not added: there is no room for one more at the heights in the table. Move a strand to make room, then add it again.";
            }

            return;
        }

        // On an empty layout the first height is the soffit plus the specified cover plus half a
        // diameter: a soffit at 0, a cover of 40 and a 12.7 strand give 46.35.
        double lowest_mm = positions.Length == 0
            ? soffit_mm + SpecifiedCover_mm(member, size) + size.Diameter_mm / 2.0
            : positions.Min(position => position.Y);

        // the webs of a voided outline, or the whole width of a solid one
        ImmutableArray<(double Left_mm, double Right_mm)> webs = member.Section.Geometry is VoidedOutlineGeometryState voided
            ? WebsOf(voided, left_mm, right_mm)
            : ImmutableArray.Create((left_mm, right_mm));
        ImmutableArray<(double X, double Y)> occupied = positions.Select(position => (X: position.X, Y: position.Y)).ToArray().ToImmutableArray();

        // Freed producer positions are tried before new places at the lowest height, and the first
        // candidate that passes is taken.
        foreach ((double x, double y) in FreedProducerPositions(member, occupied, size)
                     .Concat(PlacesToTryAt(occupied, lowest_mm, webs, size.Diameter_mm).Select(x => (x, lowest_mm))))
        {
            ImmutableArray<OwnStrandEdit> candidate = positions.Add(new OwnStrandEdit(x, y));
            if (OwnStrandLayoutOf(member, candidate, out _) is { } layout && CoverHolds(member, layout) && SpacingHolds(member, layout))
            {
                // The candidate has already passed the same layout check, so no refusal hook is
                // passed.
                PlaceOwnStrands(candidate, refused: null);
                return;
            }
        }

        OwnStrandsRefusal = "The strand was not added: there is no room for one more at the heights in the table. Move a strand to make room, then add it again.";
    }

    /// <summary>
    /// On a beam, the next grid position to try. Rows run up from the soffit at the grid step.
    /// On each row, on a symmetric outline, the mirror of an unmatched strand is offered first,
    /// then the next symmetric pair, outermost first. When the grid puts a position on the
    /// centreline, the centreline is tried last, row by row. Null when nothing passes.
    /// </summary>
    private (double X_mm, double Y_mm)? NextBeamGridPosition(
        PrecastMember member,
        ImmutableArray<OwnStrandEdit> existing,
        double left_mm, double soffit_mm, double right_mm)
    {
        double width_mm = right_mm - left_mm;
        double height_mm = member.Section.Geometry.OverallHeight;
        double centerX_mm = (left_mm + right_mm) / 2.0;

        // An inverted tee counts as symmetric when no left ledge width is set, or when the left
        // ledge matches the right one within 0.05, the right ledge taken as flange minus web minus
        // left ledge. A flange of 1000 and a web of 400 with a left ledge of 300 leave 300 on the
        // right.
        bool symmetricOutline = member.Section.Geometry switch
        {
            RectangularGeometryState => true,
            InvertedTGeometryState tee => !tee.LeftLedgeWidth.HasValue
                || Math.Abs(tee.LeftLedge - (tee.FlangeWidth - tee.WebWidth - tee.LeftLedge)) < 0.05,
            _ => false,
        };

        List<double> heights = new List<double>();
        // Rows sit whole steps above the soffit and stop short of the overall height, so no row
        // lies on the soffit or the top.
        for (double step = BeamStrandGridStep_mm; step < height_mm - 1e-6; step += BeamStrandGridStep_mm)
        {
            heights.Add(soffit_mm + step);
        }

        List<(double Left_mm, double Right_mm)> pairs = SymmetricBeamGridPairs(left_mm, right_mm, centerX_mm, width_mm);
        // The centreline is a grid position only when the width rounds to an even number of steps,
        // the same rule that starts the pair offsets at a whole step.
        bool centreLinePair = (int)Math.Round(width_mm / BeamStrandGridStep_mm) % 2 == 0;

        Func<double, double, bool> isOccupied = (x, y) => IsOccupied(existing, x, y);
        Func<ImmutableArray<OwnStrandEdit>, bool> candidatePasses = candidate => BeamCandidatePasses(member, candidate);

        foreach (double y in heights)
        {
            if (symmetricOutline
                && MirrorOfUnmatchedStrandOnRow(existing, y, centerX_mm, left_mm, right_mm, isOccupied, candidatePasses) is { } mirror)
            {
                return mirror;
            }

            if (NextSymmetricPairOnRow(existing, y, pairs, symmetricOutline, isOccupied, candidatePasses) is { } pair)
            {
                return pair;
            }
        }

        // The centreline is tried only after every row's mirrors and pairs have failed, lowest row
        // first.
        if (centreLinePair)
        {
            foreach (double y in heights)
            {
                if (!isOccupied(centerX_mm, y) && candidatePasses(existing.Add(new OwnStrandEdit(centerX_mm, y))))
                {
                    return (centerX_mm, y);
                }
            }
        }

        return null;
    }

    // whether a strand already stands at the position
    private static bool IsOccupied(ImmutableArray<OwnStrandEdit> existing, double x, double y) =>
        existing.Any(strand => OwnStrandLayout.SamePosition(strand.X, strand.Y, x, y));

    // whether the strands with the candidate added make a layout whose cover and spacing hold
    private bool BeamCandidatePasses(PrecastMember member, ImmutableArray<OwnStrandEdit> candidate) =>
        OwnStrandLayoutOf(member, candidate, out _) is { } layout && CoverHolds(member, layout) && SpacingHolds(member, layout);

    // the mirror about the centreline of a strand on this row that is off the centreline: the
    // first one inside the outline, free and passing the candidate check, or null
    private static (double X_mm, double Y_mm)? MirrorOfUnmatchedStrandOnRow(ImmutableArray<OwnStrandEdit> existing, double y, double centerX_mm, double left_mm, double right_mm, Func<double, double, bool> isOccupied, Func<ImmutableArray<OwnStrandEdit>, bool> candidatePasses)
    {
        // A strand counts as on this row within 1 mm of its height, and as off the centreline when
        // 1 mm or more from it.
        foreach (OwnStrandEdit strand in existing.Where(position => Math.Abs(position.Y - y) < 1.0 && Math.Abs(position.X - centerX_mm) >= 1.0))
        {
            // With the centre at 300, a strand at 200 is mirrored to 400.
            double mirrorX = 2.0 * centerX_mm - strand.X;
            if (mirrorX > left_mm && mirrorX < right_mm && !isOccupied(mirrorX, y) && candidatePasses(existing.Add(new OwnStrandEdit(mirrorX, y))))
                return (mirrorX, y);
        }
        return null;
    }

    /// <summary>
    /// The first position of a symmetric pair on one height the surface may add, outermost first:
    /// both sides free -> the left one, committed only when it passes and, on a symmetric outline,
    /// its partner would pass too; exactly one side free -> that one alone, so a row's remaining
    /// positions are still offered instead of ending the walk at the row's first shortfall.
    /// </summary>
    private static (double X_mm, double Y_mm)? NextSymmetricPairOnRow(ImmutableArray<OwnStrandEdit> existing, double y, List<(double Left_mm, double Right_mm)> pairsOutermostFirst, bool symmetricOutline, Func<double, double, bool> isOccupied, Func<ImmutableArray<OwnStrandEdit>, bool> candidatePasses)
    {
        foreach ((double leftX, double rightX) in pairsOutermostFirst)
        {
            bool leftFree = !isOccupied(leftX, y);
            bool rightFree = !isOccupied(rightX, y);
            // With one side taken, the free side is tried alone. With both taken, neither is
            // tried, and the walk moves on to the next pair inward.
            if (!(leftFree && rightFree))
            {
                if (leftFree && candidatePasses(existing.Add(new OwnStrandEdit(leftX, y))))
                {
                    return (leftX, y);
                }
                if (rightFree && candidatePasses(existing.Add(new OwnStrandEdit(rightX, y))))
                {
                    return (rightX, y);
                }
            }
            else
            {
                ImmutableArray<OwnStrandEdit> withLeft = existing.Add(new OwnStrandEdit(leftX, y));
                if (candidatePasses(withLeft))
                {
                    // On a symmetric outline the left position is offered only if its mirror could
                    // still be added after it, so a left strand is never placed where its partner
                    // cannot follow. Only the left one is returned; the partner is reached on a
                    // later add.
                    if (!symmetricOutline || candidatePasses(withLeft.Add(new OwnStrandEdit(rightX, y))))
                    {
                        return (leftX, y);
                    }
                }
            }
        }
        return null;
    }

    // the grid's symmetric pairs about the centre, outermost first: offsets of one grid step and
    // up when the width holds an even number of steps, of half a step and up otherwise, each
    // strictly inside the outline
    private static List<(double Left_mm, double Right_mm)> SymmetricBeamGridPairs(double left_mm, double right_mm, double centerX_mm, double width_mm)
    {
        List<(double Left_mm, double Right_mm)> list = new List<(double Left_mm, double Right_mm)>();
        // The first offset is one grid step when the width rounds to an even number of steps and
        // 25 mm otherwise. It grows by a step while both sides stay more than 1e-6 mm inside the
        // outline. With the left edge at 0, the right at 600 and the centre at 300, an offset of
        // 100 gives the pair (200, 400).
        for (double offset = ((int)Math.Round(width_mm / BeamStrandGridStep_mm) % 2 == 0) ? BeamStrandGridStep_mm : 25.0; centerX_mm - offset > left_mm + 1E-06 && centerX_mm + offset < right_mm - 1E-06; offset += BeamStrandGridStep_mm)
        {
            list.Add((centerX_mm - offset, centerX_mm + offset));
        }
        // The loop builds pairs innermost first, so this reversal is what makes the walk offer the
        // outermost pair first.
        list.Reverse();
        return list;
    }

    /// <summary>
    /// Whether the member with this layout builds a section step whose beam-end release check
    /// passes its splitting verdict. A layout that cannot be built, does not build, or has no beam
    /// ends fails the check.
    /// </summary>
    private bool SplittingPasses(PrecastMember member, OwnStrandLayout layout)
    {
        try
        {
            PrecastMember outline = member.WithOwnStrands(layout);
            return SectionStageStep.Build(outline.Profile(_store.Current.Basis), outline.Definition(_store.Current.Basis), new PatternScreen.ThatCanGovern(), new SuppliersPositions(), CancellationToken.None, null)
                    is SectionStepBuild.Built built
                   && built.Step.OpenBeamEndReleaseOracle() is { } oracle
                   && oracle.SplittingPasses();
        }
        catch (Exception ex) when (ex is SectionConstructionException or InvalidOperationException or ArgumentException)
        {
            return false;
        }
    }

    /// <summary>
    /// The cover a strand of <paramref name="size"/> is placed at on the member's section: the
    /// placement figure of the strand demand the cover service derives.
    /// </summary>
    private double SpecifiedCover_mm(PrecastMember member, OwnStrandSizeOption size) =>
        CoverAdequacyService.StrandDemandOf(member.Profile(_store.Current.Basis), size.Diameter_mm).PlacementMm;
}

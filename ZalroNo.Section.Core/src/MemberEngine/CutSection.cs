/*
 * Represents the section a member is checked as at a cut, pairing the application state with a
 * resolved outline, a horizontal shift, a concrete body and the sawn-core value. Whole and
 * InPieces differ only in how the body is built from the outline. The constructor accepts a strip
 * only with smeared strand layers, and any other outline only with strands placed one by one.
 * KeepingStrands derives a section with fewer strands while keeping the body unchanged.
 */
using System.Collections.Immutable;

using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Core.MemberEngine;

/// <summary>
/// The section a member is checked as where it is cut: its outline, its concrete body, and the
/// strands it still holds.
/// </summary>
internal sealed record CutSection
{
    private CutSection(ApplicationState state, double shiftX_mm, System.Func<MemberOutline, ConcreteBody> body,
        SawnThroughACore sawn)
    {
        MemberOutline? whole = MemberOutline.Of(state.Geometry, state.MemberType);
        PrestressLayout layout = state.Prestressing.Layout;
        // A strip with discrete strands falls to the second arm and is kept; a null outline or any
        // other layout throws.
        MemberOutline outline = whole is MemberOutline.Strip strip && layout is SmearedSlabStrands
            ? strip
            : whole is not null && layout is DiscreteStrands
                ? whole
                : throw new InvalidOperationException(
                    "A cut section is a member outline with its strands placed one by one, or a slab strip with its "
                    + "strand layers, and CutPlan.Of refuses anything else.");

        State = state;
        Outline = outline;
        ShiftX_mm = shiftX_mm;
        // This runs after Outline is set, because the delegate receives Outline.
        Body = body(Outline);
        Sawn = sawn;
    }

    public ApplicationState State { get; }
    public MemberOutline Outline { get; }

    public HollowCoreGeometryState Plank => Outline is MemberOutline.Plank plank
        ? plank.Profile
        : throw new InvalidOperationException(
            "Only a hollow core plank is cut, and CutPlan.Of refuses cut blocks on anything else.");

    /// <remarks>
    /// Throws rather than quietly answering empty: a strip's layout is strand layers, and an empty
    /// read would leave its beam-splitting check reporting that no strand transfers prestress.
    /// </remarks>
    public DiscreteStrands Strands => State.Prestressing.Layout as DiscreteStrands
        ?? throw new InvalidOperationException(
            "A slab strip's strands are layers by spacing; only a beam's and a plank's are placed one by one.");

    public double ShiftX_mm { get; }
    public ConcreteBody Body { get; }
    public SawnThroughACore Sawn { get; }

    public CutSection KeepingStrands(System.Func<StrandState, bool> keep)
    {
        ImmutableList<StrandState> kept = [.. Strands.Strands.Where(keep)];
        // When the filter drops nothing, the same instance is returned. Otherwise the new state
        // gets the filtered list, and the existing body is reused through the constant delegate
        // rather than rebuilt from the outline.
        return kept.Count == Strands.Strands.Count
            ? this
            : new CutSection(
                State with
                {
                    Prestressing = State.Prestressing with { Layout = Strands with { Strands = kept } }
                },
                ShiftX_mm, _ => Body, Sawn);
    }

    public static CutSection Whole(ApplicationState state, double shiftX_mm, SawnThroughACore sawn)
        => new(state, shiftX_mm, outline => new ConcreteBody.Whole(outline.Whole()), sawn);

    public static CutSection InPieces(ApplicationState state, double shiftX_mm,
        ImmutableArray<VoidedOutline> pieces, SawnThroughACore sawn)
        => new(state, shiftX_mm, _ => new ConcreteBody.Pieces(pieces), sawn);
}

using System.Collections.Immutable;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.MemberEngine;

/// <summary>Why a cut could not reach the cells a block wanted, attached to those cells' blocks.</summary>
/// <param name="Blocks">The blocks this refusal entered; done to the layout afterwards.
/// Nucleus-indexed when the layout restates north-west-first, query-indexed before.</param>
/// <param name="Reason">What was asked and what re-maps reject, named for the block.</param>
public sealed record CutRefusal(ImmutableArray<int> Blocks, string Reason);

/// <summary>What one cut is allowed to do.</summary>
/// <remarks>Per cell <b>and</b> per block, and each block that wanted a split still gets one, possibly at
/// different cells. Planning <b>rejects</b> a requested layout the artefacts cannot reach rather than
/// preserving it: the capacity identity earned its place by changing no member, and a silent floor on
/// every cell would change what the proof carries.</remarks>
internal abstract record CutPlanning
{
    /// <summary>
    /// The private constructor closes the hierarchy: only the nested Planned and Refused can derive
    /// from CutPlanning, so a caller matching on them covers every outcome. A third kind of result
    /// has to be added here, and every match over these two then needs a new arm, because no
    /// derived type can be declared outside this record.
    /// </summary>
    private CutPlanning()
    {
    }

    /// <summary>Carrying on: <see cref="Plan"/>, each cell at its own width and each block split per cells.
    /// A cut that needs nothing from the proof still carries its reduction, so lightening still applies.</summary>
    /// <param name="Plan">The built cuts, one piece per block unless a split was requested.</param>
    public sealed record Planned(CutPlan Plan) : CutPlanning;

    /// <summary>Refused: nothing is cut, and each refusal points at the member that asked for the impossible
    /// layout — the reason is the consultant's finding, and an empty list would hide it. Its
    /// <see cref="Reasons"/> projection is the plain text for a test or a log, so the two stay one fact.</summary>
    /// <param name="Refusals">Why each cell's block could not be given that split.</param>
    public sealed record Refused(ImmutableArray<CutRefusal> Refusals) : CutPlanning
    {
        /// <summary>Why each block could not be given that split, without where it happened.</summary>
        public ImmutableArray<string> Reasons =>
            [.. Refusals.Select(refusal => refusal.Reason)];
    }
}

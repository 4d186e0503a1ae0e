using ZalroNo.Section.Core.Services.Design;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The solver's claim once more, under the page's table: the same
/// <see cref="DesignRunClaim"/> sentence the header headline reads, its
/// provenance closing it (every sentence ends as the page means it), its
/// not-assessed lines beneath — the blind spots exist once, on the claim.
/// </summary>
/// <remarks>
/// The local status is never this line's lead: it qualifies only
/// its own surface's sentence, and a claim here also ships where no local
/// results exist at all.
/// </remarks>
public sealed record DesignClaimLine
{
    /// <summary>
    /// The claim's sentence with its method-and-seed provenance closing it.
    /// </summary>
    public required string Text { get; init; }

    /// <summary>
    /// What is needed to run the claim's posture again.
    /// </summary>
    public required DesignRunReproduction Reproduction { get; init; }

    /// <summary>
    /// The headline's standing label for the re-run card, or <c>null</c>
    /// where the headline shows none — the card beside the measurement
    /// reads the same words.
    /// </summary>
    public string? ReRunLabel => Reproduction is not null ? "Re-run with this seed" : null;

    /// <summary>
    /// The claim's not-assessed lines.
    /// </summary>
    public required IReadOnlyList<string> BlindSpots { get; init; }

    /// <summary>
    /// The claim's projected line for this surface, or <c>null</c> when no
    /// set ran or the leading geometry has none — the projection the
    /// headline and the page's performance line share.
    /// </summary>
    public static DesignClaimLine? For(ProposalRanking ranking, Core.Models.Design.DesignProposalSet? set)
    {
        // Without a set or a ranking there is no claim to restate.
        if (set is null || ranking is null) return null;
        var claim = DesignRunClaim.For(ranking, set);
        // The claim can still be absent when the leading geometry has none, and then so is the
        // line.
        if (claim is null) return null;
        // The same method and seed feed both the closing provenance and the reproduction, so the
        // text names exactly what a re-run would use. Reproduction is never null here, so a line
        // built this way always has a re-run label.
        return new DesignClaimLine
        {
            Text = DesignRunClaimCopy.ClaimAndProvenance(
                claim.Sentence,
                DesignRunClaimCopy.MethodAndSeed(claim.Run.Method.Name, claim.Run.Seed)),
            Reproduction = new DesignRunReproduction(claim.Run.Method, claim.Run.Seed),
            BlindSpots = claim.BlindSpots,
        };
    }
}

namespace ZalroNo.Section.Core.Services.Design;

using System.Reactive.Linq;

using ZalroNo.Desktop.Reactive;
using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.Projections;

/// <summary>Combinators for reading the ranking of a <see cref="DesignProposalProvider"/> — the
/// proposal whose design is <see cref="AdequacyClass.WellPlaced">well placed</see> and of lowest
/// steel mass. The <see cref="ProposalRanking"/> is pure (<c>QuantityTakeoff.SteelMassPerMetre</c> only), so
/// this needs no timing store or concrete class whatsoever.</summary>
public static class ProposalRankings
{
    /// <summary>The provider's <see cref="ProposalRanking"/> on the settled ghost, or <c>null</c> where
    /// there is none, so the ranking does not flicker on every keystroke. Shared among subscribers,
    /// replaying the latest ranking.</summary>
    public static IObservable<ProposalRanking?> Of(IDesignProposalProvider provider)
    {
        // Ghosts are compared with Equals, so a ghost equal to the last one does not rebuild the
        // ranking, and a run of null ghosts yields a single null.
        return provider.Proposals
            .Select(computed => computed.Ghost)
            .DistinctUntilChanged()
            .Select(set => set is null ? null : ProposalRanking.For(set))
            .Replay(1)
            .RefCount();
    }
}

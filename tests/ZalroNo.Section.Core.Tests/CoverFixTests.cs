using Microsoft.Extensions.DependencyInjection;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.CoverFix;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Tests;

public sealed class CoverFixTests
{
    [Fact]
    public void TheCoverFixMovesABarShortOfItsCoverOutToTheCoverItNeeds()
    {
        using var services = SectionCore.Compose();
        var store = services.GetRequiredService<StateStore>();
        var cover = services.GetRequiredService<ICoverAdequacyService>();
        var state = ApplicationState.CreateDefault();
        // A 16 mm bar whose centre stands 20 mm from the left face: 12 mm of clear cover.
        var bar = ReinforcementBarState.Create(20, 100, 16);
        store.LoadState(state with { Reinforcement = state.Reinforcement with { Bars = [bar] } }, new SessionOrigin.NewProject());

        var demand = cover.BarCoverDemand(store.CurrentState, 16);
        Assert.True(demand.MinimumMm > 12);

        var outcome = CoverFixCommand.Apply(store, cover);

        var move = Assert.Single(outcome.Moves);
        Assert.Equal(bar.Id, move.BarId);
        var moved = Assert.Single(store.CurrentState.Reinforcement.Bars);
        // Moved square off the left face only, to the placement cover: x = c + φ/2.
        Assert.Equal(demand.PlacementMm + 8, moved.X, 1e-6);
        Assert.Equal(100, moved.Y, 1e-6);
        Assert.Empty(outcome.Refusals);

        // One undo puts the bar back.
        store.Undo();
        Assert.Equal(20, Assert.Single(store.CurrentState.Reinforcement.Bars).X, 1e-6);
    }
}

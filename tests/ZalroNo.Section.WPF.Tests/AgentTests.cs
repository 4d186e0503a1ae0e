using ReactiveUI;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Results;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.WPF.Services;

namespace ZalroNo.Section.WPF.Tests;

public class AgentTests
{
    /// <summary>
    /// Agent mode's view of the program: inputs are addressed from the page the shell shows ("page") and
    /// the shell; the readings are the design checks of the last run, which follow the section.
    /// </summary>
    [Fact]
    public void TheAgentAddressesThePageShownAndReadsTheDesignChecks()
    {
        using var app = new SectionApp();
        var screen = new PageTests.Screen();
        var runs = app.Get<IDesignCheckRunProvider>();
        var agent = new SectionAgentApp(() => screen, () => null, runs);
        Assert.Equal(["shell"], agent.Roots().Select(r => r.Key));

        var results = app.Get<Func<IScreen, ResultsViewModel>>()(screen);
        screen.Router.Navigate.Execute(results).Subscribe();
        Assert.Equal([new("page", results), new("shell", screen)], agent.Roots());
        // Nothing is run before the section has an ultimate combination.
        Assert.Empty(agent.Readings());

        // 300 × 500 mm, three 16 mm bars 50 mm above the bottom face, no links; M = 80 kNm, V = 50 kN.
        var state = ApplicationState.CreateDefault();
        app.Get<StateStore>().LoadState(state with
        {
            Reinforcement = state.Reinforcement with
            {
                Bars = [ReinforcementBarState.Create(60, 50, 16), ReinforcementBarState.Create(150, 50, 16), ReinforcementBarState.Create(240, 50, 16)],
            },
            LoadCombinations = state.LoadCombinations with
            {
                Items = [LoadCombinationState.Create("ULS", LimitState.ULS) with { Mx_kNm = 80, Vy_kN = 50 }],
            },
        }, new SessionOrigin.NewProject());
        Assert.True(SpinWait.SpinUntil(() => runs.Current is { InFlight: false, Ghost: not null }, TimeSpan.FromMinutes(2)));

        var readings = agent.Readings();
        // M_Rd ≈ 603·435·(450 − 0.4·55) ≈ 112 kNm, so M_Ed/M_Rd ≈ 0.71.
        Assert.Matches(@"^Pass, utilisation 0\.7\d\d$", readings["Bending"]);
        Assert.Equal("Fail, utilisation unbounded", readings["Stirrup detailing"]);
    }
}

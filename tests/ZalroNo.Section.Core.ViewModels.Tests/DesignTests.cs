/*
 * Drives the design page view model through its commands: it runs the search, waits until
 * proposals exist and no run is in flight, accepts the first proposal, then undoes the apply. The
 * store is checked after the accept and after the undo.
 */
using System.Reactive;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Design;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Tests;
using ZalroNo.Section.Core.ViewModels.Design;
using ZalroNo.Telemetry;

namespace ZalroNo.Section.Core.ViewModels.Tests;

public sealed class DesignTests
{
    [Fact]
    public void AProposalIsFoundAcceptedAndItsApplyUndone()
    {
        using var pages = new Pages();
        var drawn = SectionCore.RectangularReinforced();
        pages.Store.LoadState(drawn, new SessionOrigin.NewProject());
        var page = new DesignViewModel(pages.Screen, pages.Store, pages.Get<IDesignProposalProvider>(),
            pages.Get<IDesignCheckRunProvider>(), pages.Get<IDesignCriteriaDefaults>(), pages.Get<IToastService>(),
            pages.Get<ITelemetryService>(), pages.Get<IChart3DSettingsService>(), pages.Get<IDesignCheckService>());
        pages.Settle();

        pages.Run(page.RunCommand, Unit.Default);
        pages.Until(() => page.Proposals.Count > 0 && !page.IsInFlight);
        var proposal = page.Proposals[0];
        pages.Run(page.AcceptCommand, proposal);
        // The proposal's section becomes the drawn one, as one edit that can be undone.
        Assert.Equal(proposal.Proposal.Candidate.AppliedTo(drawn).Reinforcement.Bars.Count,
            pages.Store.CurrentState.Reinforcement.Bars.Count);
        Assert.True(page.CanUndoApply);

        pages.Run(page.UndoApplyCommand, Unit.Default);
        // After the undo, both geometry and bars match the drawn state again.
        Assert.Equal(drawn.Geometry, pages.Store.CurrentState.Geometry);
        Assert.Equal(drawn.Reinforcement.Bars, pages.Store.CurrentState.Reinforcement.Bars);
    }
}

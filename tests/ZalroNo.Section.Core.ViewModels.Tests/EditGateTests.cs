/*
 * Checks that the store refuses an edit while the edit permission gives a refusal reason,
 * publishing the refusal with that reason, and lets the same edit through once the reason is
 * cleared. The permission is a stub backed by a BehaviorSubject, so the reason can change
 * mid-test.
 */
using System.Reactive;
using System.Reactive.Subjects;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.ViewModels.Tests;

public sealed class EditGateTests
{
    [Fact]
    public void AnEditIsRefusedWhileTheLicenceSaysSoAndGoesThroughOnceItAllows()
    {
        var licence = new LicenceState { RefusalReason = "The trial has ended: the project can be read, not edited." };
        using var pages = new Pages(licence);
        var page = ReinforcementTests.Page(pages);
        pages.Settle();
        var refused = new List<RefusedEdit>();
        // Every refusal is collected; the subscription ends with the test.
        using var _ = pages.Store.Refusals.Subscribe(refused.Add);

        pages.Run(page.BarsGrid.AddBarCommand, Unit.Default);
        Assert.Empty(pages.Store.CurrentState.Reinforcement.Bars);
        // Exactly one refusal, carrying the permission's reason word for word.
        Assert.Equal(licence.RefusalReason, Assert.Single(refused).Reason);

        licence.RefusalReason = null;
        pages.Run(page.BarsGrid.AddBarCommand, Unit.Default);
        Assert.Single(pages.Store.CurrentState.Reinforcement.Bars);
    }

    /// <summary>What the shell's licence reads as, for the edit gate.</summary>
    private sealed class LicenceState : IEditPermission
    {
        /// <summary>
        /// Starts at null, meaning edits are allowed; a BehaviorSubject hands its current value to
        /// each new subscriber.
        /// </summary>
        private readonly BehaviorSubject<string?> _changes = new(null);

        public string? RefusalReason
        {
            get => _changes.Value;
            // Setting the reason pushes it to every RefusalReasonChanges subscriber at once.
            set => _changes.OnNext(value);
        }

        public IObservable<string?> RefusalReasonChanges => _changes;
    }
}

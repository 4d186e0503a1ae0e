using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services.Navigation;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.ViewModels.Results;

/// <summary>The switches the "not checked" rows can turn on from the results page.</summary>
public sealed record NotCheckedOptIns(Action TurnOnChordAdequacy, Action TurnOnRestraintCrackWidth);

/// <summary>
/// The "not checked" card of the results page: the latest run's results that reached no finding, grouped
/// (see <see cref="NotCheckedPanelProjection"/>), with its fold and the rows the engineer set aside.
/// </summary>
public sealed partial class NotCheckedPanelViewModel : ReactiveObject, IDisposable
{
    private readonly CompositeDisposable _subscriptions = new();
    private readonly INavigationService _navigation;
    private readonly NotCheckedOptIns _optIns;
    private readonly HashSet<NotCheckedRowId> _hidden = [];
    private DesignCheckRun? _run;

    [Reactive] private string _heading = NotCheckedPanelProjection.PanelHeading;
    [Reactive] private string _totalCountLabel = "";
    [Reactive] private ImmutableList<NotCheckedGroup> _groups = ImmutableList<NotCheckedGroup>.Empty;
    [Reactive] private string _collapsedSummary = "";
    [Reactive] private bool _isVisible;
    [Reactive] private bool _isCollapsed;
    [Reactive] private bool _hiddenRowsRevealed;
    [Reactive] private string? _restoreLine;

    public NotCheckedPanelViewModel(
        IObservable<DesignCheckRun?> runs,
        StateStore stateStore,
        INavigationService navigation,
        NotCheckedOptIns optIns)
    {
        _navigation = navigation;
        _optIns = optIns;

        ToggleCollapsedCommand = ReactiveCommand.Create(() => { IsCollapsed = !IsCollapsed; });
        ToggleRevealHiddenRowsCommand = ReactiveCommand.Create(() =>
        {
            HiddenRowsRevealed = !HiddenRowsRevealed;
            Show();
        });

        runs.Subscribe(run =>
            {
                _run = run;
                Show();
            })
            .DisposeWith(_subscriptions);
    }

    public ReactiveCommand<Unit, Unit> ToggleCollapsedCommand { get; }

    public ReactiveCommand<Unit, Unit> ToggleRevealHiddenRowsCommand { get; }

    /// <summary>Carries out what a row offers: steps to its page, or turns on the check it names.</summary>
    public void Perform(NotCheckedRow row)
    {
        switch (row.Action)
        {
            case NotCheckedAction.GoToPage goTo:
                _navigation.RequestPage(goTo.Page);
                break;
            case NotCheckedAction.TurnOnChordAdequacy:
                _optIns.TurnOnChordAdequacy();
                break;
            case NotCheckedAction.TurnOnRestraintCrackWidth:
                _optIns.TurnOnRestraintCrackWidth();
                break;
        }
    }

    private void Show()
    {
        // A failed run, or none yet, leaves nothing to list.
        if (_run is not { } run)
        {
            Groups = ImmutableList<NotCheckedGroup>.Empty;
            TotalCountLabel = "";
            CollapsedSummary = "";
            RestoreLine = null;
            IsVisible = false;
            return;
        }

        var panel = NotCheckedPanelProjection.Compute(run, _hidden);
        Heading = panel.Heading;
        TotalCountLabel = panel.TotalCountLabel;
        CollapsedSummary = panel.CollapsedSummary;
        // Set-aside rows stay counted; they are listed only while revealed.
        Groups = HiddenRowsRevealed
            ? panel.Groups
            : panel.Groups.Select(group => group with { Rows = group.Rows.RemoveAll(row => row.IsHidden) }).ToImmutableList();
        RestoreLine = NotCheckedPanelProjection.RestoreLine(panel.HiddenRowCount, HiddenRowsRevealed);
        IsVisible = !panel.IsEmpty;
    }

    public void Dispose() => _subscriptions.Dispose();
}

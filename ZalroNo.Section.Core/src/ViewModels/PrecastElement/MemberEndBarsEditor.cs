using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.PrecastElement;
using ZalroNo.Section.Core.ViewModels.Reinforcement;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.Materials.Models;
using ZalroNo.Section.Member;
using ReactiveUI;
using ZalroNo.Section.DesignCodes.Eurocode2.Anchorage;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// Edits one end's reinforcing bars off the ambient state, putting the member's end bars into it and
/// reading them back at <see cref="Edited"/>.
/// </summary>
public sealed class MemberEndBarsEditor : ReactiveObject, IDisposable
{
    private readonly MemberSectionPages _pages;
    private readonly bool _left;
    private ZalroNo.Section.DesignCodes.Eurocode2.Anchorage.EndBarAnchorage _anchorage;
    private readonly Subject<ZalroNo.Section.DesignCodes.Eurocode2.Anchorage.EndBarAnchorage> _anchorageEdits = new();
    private ReinforcementGrade _grade = StandardMaterials.Reinforcement.Default;

    /// <summary>
    /// The anchorage choices, the straight development first.
    /// </summary>
    public IReadOnlyList<EndBarAnchorageOption> Anchorages { get; } =
    [
        new(ZalroNo.Section.DesignCodes.Eurocode2.Anchorage.EndBarAnchorage.Straight, "Straight"),
        new(ZalroNo.Section.DesignCodes.Eurocode2.Anchorage.EndBarAnchorage.LoopOrWelded, "Loop or welded")
    ];

    internal MemberEndBarsEditor(MemberSectionPages pages, bool left)
    {
        _pages = pages;
        _left = left;
        _pages.Bars.BarsGrid.FillsBeamBottomLayers = true;
        _pages.Bars.Display.StartWithRowsIndependently();
    }

    /// <summary>The grid the end's bars are edited in.</summary>
    public ReinforcementViewModel Bars => _pages.Bars;

    /// <summary>
    /// The library's grades, with the end's own grade added when the library does not list it.
    /// </summary>
    public IReadOnlyList<ReinforcementGrade> Grades =>
        [.. _pages.SteelGrades.AllGrades().Select(option => _pages.SteelGrades.Definition(option.Id)?.Grade).OfType<ReinforcementGrade>().Append(Grade).Distinct()];

    /// <summary>The end's grade; setting a different one dispatches an edit of the page state.</summary>
    public ReinforcementGrade Grade
    {
        get => _grade;
        set
        {
            // A null or unchanged grade dispatches nothing.
            if (value is null || value == _grade)
            {
                return;
            }

            // The grade travels through the page state and reaches Edited through the store's
            // state changes; this setter does not update _grade itself.
            _pages.Store.Dispatch(new EditDescriptor("PrecastEndBars", "Edit end bars"), state =>
                state with { Steel = state.Steel with { Grade = value } });
        }
    }

    /// <summary>The chosen anchorage option, pushed to the edits when it differs.</summary>
    public EndBarAnchorageOption Anchorage
    {
        // _anchorage must always match one of the listed options, or Single throws.
        get => Anchorages.Single(option => option.Anchorage == _anchorage);
        set
        {
            if (value is null || value.Anchorage == _anchorage)
            {
                return;
            }

            // Set the field before pushing the edit: EndBarsOf reads _anchorage, so the emitted
            // bars would otherwise still carry the old anchorage.
            this.RaiseAndSetIfChanged(ref _anchorage, value.Anchorage);
            _anchorageEdits.OnNext(value.Anchorage);
        }
    }

    /// <summary>
    /// The end's bars after each edit of the page state or each anchorage change, each distinct from
    /// its predecessor.
    /// </summary>
    /// <remarks>
    /// The distinctness keeps a change that maps onto the current end's bars from rewriting the member.
    /// </remarks>
    internal IObservable<PrecastEndBars> Edited => _pages.Store.StateChanges
        .Where(change => change.Cause is EditCause.UserEdit)
        .Select(change => EndBarsOf(change.State.Reinforcement, change.State.Steel))
        .Merge(_anchorageEdits.Select(_ => EndBarsOf(_pages.Store.CurrentState.Reinforcement, _pages.Store.CurrentState.Steel)))
        .DistinctUntilChanged();

    private PrecastEndBars EndBarsOf(ReinforcementState reinforcement, SteelState steel)
    {
        // The anchorage is not part of the page state, so it comes from this editor rather than
        // from the state.
        return new PrecastEndBars(reinforcement, steel) { Anchorage = _anchorage };
    }

    /// <summary>
    /// Loads the member's bars at this end into the page state, unless the state already matches them.
    /// </summary>
    internal void Show(PrecastMember member, PrecastBasis basis)
    {
        // An end without bars loads empty reinforcement and steel.
        PrecastEndBars bars = (_left ? member.Section.LeftEndBars : member.Section.RightEndBars) ?? new(ReinforcementState.Empty, SteelState.Empty);
        // The member's profile supplies the rest of the state; only the reinforcement and steel
        // are replaced by the end's bars.
        ApplicationState state = member.Profile(basis) with { Reinforcement = bars.Reinforcement, Steel = bars.Steel };

        // Both fields are updated even when the state below is already loaded.
        this.RaiseAndSetIfChanged(ref _grade, bars.Steel.Grade);
        this.RaiseAndSetIfChanged(ref _anchorage, bars.Anchorage);
        // Skipping the load when the state already matches avoids replacing the page state with an
        // equal one.
        if (!Equals(_pages.Store.CurrentState, state))
        {
            _pages.Store.LoadState(state, new SessionOrigin.NewProject());
        }
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        // This editor owns the pages and disposes them along with its anchorage subject.
        _anchorageEdits.Dispose();
        _pages.Dispose();
    }
}

/// <summary>
/// One choice of how an end's bars are anchored.
/// </summary>
/// <param name="Anchorage">The choice itself.</param>
/// <param name="Name">The choice as presented.</param>
public sealed record EndBarAnchorageOption(EndBarAnchorage Anchorage, string Name);

/*
 * Turns a member run's state into what the tab shows. It keeps or clears the last result and
 * reading, and checks whether the reading fits the member's current length so it can be drawn.
 * That outcome goes to the table, whose staleness is then copied to the drawing and panel. On each
 * new completed reading, the table's pick moves to its lead unless the engineer's view is kept.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using ZalroNo.Desktop.Services;
using ZalroNo.Section.Cad;
using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.ViewModels.Strands;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Serilog;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// A precast member of the Member tab, as the tab authors it.
/// </summary>
public sealed partial class MemberTabViewModel : PrecastTabViewModel, IDisposable, IStrandRowEdits, IStrandPatternHost, IBuildsAhead
{
    // The chips and flags ShowReading sets are declared in MemberTabViewModel.cs and MemberTabViewModel.Constructor.cs.

    private void ShowReading(MemberRunState run, PrecastBasis basis, MemberVerdict verdict)
    {
        // A running or cancelled run keeps the previous result; a refused member or a not-run or
        // faulted run clears it.
        _result = IsRefused ? null : run switch
        {
            MemberRunState.Ran ran => ran.Result,
            MemberRunState.Running or MemberRunState.Cancelled => _result,
            MemberRunState.NotRun or MemberRunState.Faulted => null,
        };

        Reading = IsRefused ? null : run switch
        {
            MemberRunState.Ran ran => MemberReading.Of(ran.Result),
            MemberRunState.Running or MemberRunState.Cancelled => Reading,
            MemberRunState.NotRun or MemberRunState.Faulted => null,
        };

        // The reading is drawable only within 1e-06 m of the member's length; a 12.0 m reading for
        // a member now 12.5 m is not drawn.
        var drawable = Reading is { } reading
            && Member is { } member
            && Math.Abs(reading.Length_m - member.Length_m) <= 1e-06;
        _drawable = drawable;

        ShowsCard = !drawable || EditsInputsCard && NeedsInputs;
        IsRunning = !IsRefused && run is MemberRunState.Running;

        Table.Show(
            drawable ? Reading : null,
            basis,
            run is MemberRunState.Running or MemberRunState.Cancelled,
            verdict);
        StagesLead = ViewModels.PrecastElement.StagesLead.Of(verdict, Table);

        if (Table.IsStale && _settled is { } settled && Standing is { } standing)
        {
            Standing = standing.Keeping(settled);
        }

        Drawing.IsStale = Table.IsStale;
        Panel.IsStale = Table.IsStale;

        if (drawable
            && run is MemberRunState.Ran
            && !ReferenceEquals(Reading, _openedAtTheGoverning)
            && Table.Lead is { } lead)
        {
            // Recording the reading limits the move to the lead to once per reading.
            _openedAtTheGoverning = Reading;
            if (!KeepsTheEngineersView(Reading))
            {
                _choseStage = false;
                // The flag is raised only around the pick, so code reacting to it can tell the app
                // made that pick.
                _followingTheGoverning = true;
                Table.Pick(lead);
                _appPlacedX = Drawing.PickedSection?.X_m;
                _followingTheGoverning = false;
            }
        }
    }
}

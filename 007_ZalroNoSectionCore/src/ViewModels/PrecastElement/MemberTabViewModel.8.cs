using System;
using System.Collections.Generic;
using System.Reactive;
using ZalroNo.Desktop.Services;
using ZalroNo.Persistence.Session;
using ZalroNo.Section.Cad;
using ZalroNo.Section.Core.ActiveComposition;
using ZalroNo.Section.Core.Catalogs;
using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.Units;
using ZalroNo.Section.Core.ViewModels.Strands;
using ZalroNo.UI.ReinforcingBars.Catalogs;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Serilog;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// A precast member of the Member tab, as the tab authors it.
/// </summary>
public sealed partial class MemberTabViewModel : PrecastTabViewModel, IDisposable, IStrandRowEdits, IStrandPatternHost, IBuildsAhead
{
    [Reactive] private MemberSectionPages? _sectionPages;

    [Reactive] private string _barsChip = "Main bars — off";
    [Reactive] private string _leftEndBarsChip = "Left end bars — off";
    [Reactive] private string _rightEndBarsChip = "Right end bars — off";
    [Reactive] private string _linksChip = "Web links — off";

    [Reactive] private bool _hasNoBars;
    [Reactive] private bool _hasNoLeftEndBars;
    [Reactive] private bool _hasNoRightEndBars;
    [Reactive] private bool _hasNoEndBars;
    [Reactive] private bool _hasNoLinks;
    [Reactive] private bool _isBeam;
    [Reactive] private bool _takesBars;
    [Reactive] private bool _isSlabStrip;

    [Reactive] private PrecastKind _kind;

    /// <summary>
    /// The fire menu's current choice, as it reads inline.
    /// </summary>
    [Reactive] private string _fireMenuClause = "AS 3600:2018 Table 5.6.1 (none of 120/180/240 min)";
    [Reactive] private string _fireMenuExplained = string.Empty;

    /// <summary>The topping's name, as the section menu lists it.</summary>
    [Reactive] private string _topping = string.Empty;

    /// <summary>The section once its topping is added, or the base section
    /// where there is none.</summary>
    [Reactive] private SectionDrawing? _toppedSection;

    /// <summary><see cref="ToppedSection"/>'s bars.</summary>
    [Reactive] private IReadOnlyList<BarDisplayData> _toppedSectionBars = Array.Empty<BarDisplayData>();

    /// <summary>The topping's composite timeline.</summary>
    [Reactive]
    private string _toppingTimeline = "Composite action: the topping is taken as unpropped. The superimposed load carries the topping once it has cured and met the strands' release age.";

    [Reactive] private bool _hasNoTopping;

    private void ShowReading(MemberRunState run, PrecastBasis basis, MemberVerdict verdict)
    {
        // While a run is running or cancelled, the previous result is held, and a refused member
        // always clears it.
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

        // A reading is drawn only when its length matches the member's within 1e-06 m, so a result
        // for a member since lengthened or shortened is never drawn against the new geometry.
        var drawable = Reading is { } reading
            && Member is { } member
            && Math.Abs(reading.Length_m - member.Length_m) <= 1e-06;
        _drawable = drawable;

        // The && binds tighter than ||, so the card shows whenever the reading isn't drawable, or
        // when inputs are edited and still needed.
        ShowsCard = !drawable || EditsInputsCard && NeedsInputs;
        IsRunning = !IsRefused && run is MemberRunState.Running;

        Table.Show(
            drawable ? Reading : null,
            basis,
            run is MemberRunState.Running or MemberRunState.Cancelled,
            verdict);
        // This must follow Table.Show, since the lead is read from the table just updated.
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
            // This is recorded before the engineer's-view check, so a reading that keeps the
            // engineer's view is still counted as opened and is not re-examined on later calls.
            _openedAtTheGoverning = Reading;
            if (!KeepsTheEngineersView(Reading))
            {
                _choseStage = false;
                // The flag is raised only while Table.Pick runs and is lowered straight after, and
                // the picked section's X is kept as the app-placed position.
                _followingTheGoverning = true;
                Table.Pick(lead);
                _appPlacedX = Drawing.PickedSection?.X_m;
                _followingTheGoverning = false;
            }
        }
    }
}

using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using ZalroNo.Section.Member;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using ProjectionCrackBadge = ZalroNo.Section.Core.PrecastElement.CrackBadge;
using ProjectionCrackZone = ZalroNo.Section.Core.PrecastElement.CrackZone;
using ProjectionStageChain = ZalroNo.Section.Core.PrecastElement.PrecastStageChain;
using ProjectionResultText = ZalroNo.Section.Core.Projections.ResultText;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>The cell that names a stage.</summary>
/// <remarks>
/// <see cref="DrawCommand"/> picks this cell's stage on the grid.
/// </remarks>
public sealed partial class StageHeaderCellViewModel : StageGridCellViewModel
{
    /// <summary>
    /// Name, DrawName and Hover depend only on the stage, so they are set once here. Ages and
    /// cracks arrive later through Show and ShowCracks.
    /// </summary>
    internal StageHeaderCellViewModel(Stage stage, StageGridViewModel grid) : base(stage, grid)
    {
        Name = ProjectionResultText.Stage(stage);
        DrawName = StageGridCopy.Draw(stage);
        Hover = StageGridCopy.StageHover(stage);
    }

    /// <summary>The stage's name.</summary>
    public string Name { get; }

    /// <summary>The draw button's label.</summary>
    public string DrawName { get; }

    public string Hover { get; }

    /// <summary>The stage's result cell, or <see langword="null"/> when it has none.</summary>
    public ResultCellViewModel? Result { get; internal set; }

    /// <summary>The stage's ages, as the grid copy writes them.</summary>
    [Reactive]
    private string _ages = "";

    /// <summary>The age the stage is measured from, as the grid copy writes it.</summary>
    [Reactive]
    private string _agesFrom = "";

    /// <summary>The next stage starts at the same age as this one, so this stage has no
    /// duration.</summary>
    [Reactive]
    private bool _isZeroDuration;

    /// <summary>The cell that sets where this stage ends, if any.</summary>
    public StageStartCellViewModel? EditableEnd { get; internal set; }

    public TransportCheckCellViewModel? TransportCheck { get; internal set; }

    /// <summary>
    /// This getter and EndsInPlace raise no change notice. Set TransportCheck and EditableEnd
    /// before a view binds to them.
    /// </summary>
    public bool HoldsTransportCheck => TransportCheck is not null;

    public bool EndsInPlace => EditableEnd is not null;

    [ReactiveCommand]
    private void Draw() => Grid.PickStage(Stage);

    internal void Show(ProjectionStageChain stages)
    {
        Ages = StageGridCopy.Ages(stages, Stage);
        AgesFrom = StageGridCopy.AgesFrom(stages, Stage);
        // True only when a next stage exists and starts on the same day, e.g. both start at 28
        // days. A stage with no next stage is never zero-duration.
        IsZeroDuration = Stages.Next(Stage) is { } end && stages.StartAge_days(end) == stages.StartAge_days(Stage);
    }

    [Reactive]
    private bool _isDrawn;

    /// <summary>Whether this stage shows a crack badge.</summary>
    [Reactive]
    private bool _hasCrackBadge;

    /// <summary>The badge says a crack opens in this stage.</summary>
    [Reactive]
    private bool _crackOpens;

    /// <summary>None until cracks are shown.</summary>
    [Reactive]
    private ProjectionCrackBadge _crackBadge = new ProjectionCrackBadge.None();

    /// <summary>The badge's tooltip.</summary>
    [Reactive]
    private string _crackTooltip = "";

    /// <summary>How many crack zones the element holds, shown on the badge.</summary>
    [Reactive]
    private string _crackCount = "";

    [Reactive]
    private string? _cardHover;

    [Reactive]
    private ImmutableArray<CrackZoneRowViewModel> _crackZones = ImmutableArray<CrackZoneRowViewModel>.Empty;

    [Reactive]
    private bool _showsCrackZones;

    /// <summary>
    /// Opens only while a badge is shown. With no badge, the toggle always leaves the list shut.
    /// </summary>
    [ReactiveCommand]
    private void ToggleCrackZones() => ShowsCrackZones = HasCrackBadge && !ShowsCrackZones;

    /// <summary>Closes the zone list, then picks the zone on the grid.</summary>
    internal void DrawZone(ProjectionCrackZone zone)
    {
        // The list is shut before the grid is told, so picking a zone always closes it.
        ShowsCrackZones = false;
        Grid.PickZone(zone);
    }

    /// <param name="zones">Every crack zone this element holds.</param>
    internal void ShowCracks(ImmutableArray<ProjectionCrackZone> zones)
    {
        // The badge depends on this cell's stage. CrackCount counts every zone the element holds,
        // so each header shows the same count, e.g. "0" when there are none.
        CrackBadge = ProjectionCrackBadge.Of(zones, Stage);
        HasCrackBadge = CrackBadge is not ProjectionCrackBadge.None;
        CrackOpens = CrackBadge is ProjectionCrackBadge.Opens;
        CrackTooltip = CrackZoneCopy.Badge(CrackBadge);
        CrackCount = zones.Length.ToString(CultureInfo.InvariantCulture);
        // Rows are rebuilt on each call, each pointing back to this header. The array from ToArray
        // is reached by nothing else, so wrapping it without a copy leaves it unchanged.
        CrackZones = ImmutableCollectionsMarshal.AsImmutableArray(zones.Select(zone => new CrackZoneRowViewModel(zone, this)).ToArray());
        // Without a badge the list is closed, matching what the toggle allows.
        if (!HasCrackBadge)
        {
            ShowsCrackZones = false;
        }
    }
}

/// <summary>One zone in the stage header's crack zone list.</summary>
public sealed partial class CrackZoneRowViewModel : ReactiveObject
{
    private readonly StageHeaderCellViewModel _header;
    /// <summary>
    /// The row keeps its header so that Draw closes that header's list before picking the zone.
    /// </summary>
    internal CrackZoneRowViewModel(ProjectionCrackZone zone, StageHeaderCellViewModel header)
    {
        Zone = zone;
        _header = header;
        Face = MemberDrawingCopy.Face(zone.Face);
        Span = CrackZoneCopy.Span(zone);
        CracksIn = ProjectionResultText.Stage(zone.FirstIn);
        AutomationName = CrackZoneCopy.Row(zone);
    }

    public ProjectionCrackZone Zone { get; }
    public string Face { get; }
    public string Span { get; }
    public string CracksIn { get; }
    public string AutomationName { get; }

    [ReactiveCommand]
    private void Draw() => _header.DrawZone(Zone);
}

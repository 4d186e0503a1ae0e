using System;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.Member;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>One link zone as the designer edits it: the zone's span and its link cage (bar diameter, leg count,
/// spacing). Each cell is committed through the section. A diameter that is not a known bar size leaves the
/// section untouched. A value the section refuses is shown back as the zone stood.</summary>
public sealed partial class LinkZoneRow : ReactiveObject
{
    private readonly Func<int, LinkZone, bool> _edit;
    private LinkZone? _zone;
    private double? _from;
    private double? _to;
    private int? _legs;
    private double? _spacing;

    internal LinkZoneRow(int index, Func<int, LinkZone, bool> edit)
    {
        Index = index;
        _edit = edit;
    }

    public int Index { get; }
    public int Number => Index + 1;
    public string Name => LinkZonesCopy.Name(Number);

    /// <summary>Shows the row by its zone's name.</summary>
    public override string ToString() => Name;

    public double? From
    {
        get => _from;
        set => Set(ref _from, value, nameof(From), (zone, typed) =>
            new LinkZone(typed, zone.To_m, zone.Diameter_mm, zone.Legs, zone.Spacing_mm));
    }

    public double? To
    {
        get => _to;
        set => Set(ref _to, value, nameof(To), (zone, typed) =>
            new LinkZone(zone.From_m, typed, zone.Diameter_mm, zone.Legs, zone.Spacing_mm));
    }

    public string DiameterText
    {
        get => _zone?.Diameter_mm is { } diameter ? DisplayFormat.AsBarDiameter(diameter) : "";
        set
        {
            if (_zone is { } zone
                && BarDiameterChoices.TryParse(value, out var millimetres)
                && millimetres != zone.Diameter_mm)
            {
                _edit(Index, new LinkZone(zone.From_m, zone.To_m, millimetres, zone.Legs, zone.Spacing_mm));
            }
            // Raised on every write, so text that does not parse redraws as the zone's diameter.
            this.RaisePropertyChanged(nameof(DiameterText));
        }
    }

    public int? Legs
    {
        get => _legs;
        set
        {
            if (value == _legs || _zone is not { } zone)
            {
                return;
            }
            this.RaiseAndSetIfChanged(ref _legs, value, nameof(Legs));
            // Fewer than two legs never reaches the section, and the zone's count is shown back.
            if (value is not { } legs || legs < 2
                || !_edit(Index, new LinkZone(zone.From_m, zone.To_m, zone.Diameter_mm, legs, zone.Spacing_mm)))
            {
                this.RaiseAndSetIfChanged(ref _legs, zone.Legs, nameof(Legs));
            }
        }
    }

    public double? Spacing
    {
        get => _spacing;
        set => Set(ref _spacing, value, nameof(Spacing), (zone, typed) =>
            new LinkZone(zone.From_m, zone.To_m, zone.Diameter_mm, zone.Legs, typed));
    }

    internal void Show(LinkZone zone)
    {
        // The zone is stored before raising, so any handler sees the new zone.
        _zone = zone;
        this.RaiseAndSetIfChanged(ref _from, zone.From_m, nameof(From));
        this.RaiseAndSetIfChanged(ref _to, zone.To_m, nameof(To));
        this.RaiseAndSetIfChanged(ref _legs, zone.Legs, nameof(Legs));
        this.RaiseAndSetIfChanged(ref _spacing, zone.Spacing_mm, nameof(Spacing));
        this.RaisePropertyChanged(nameof(DiameterText));
        Summary = LinkZonesCopy.Cage(zone);
    }

    /// <summary>Commits a typed span or spacing through the section, then any value the section refused is shown
    /// back the zone as it stood rather than as it was typed: the document has the last word on a link.</summary>
    private void Set(ref double? field, double? value, string name, Func<LinkZone, double, LinkZone?> moved)
    {
        // Before the first Show there is no zone, so edits are dropped. A value equal to the field
        // is not committed again.
        if (value == field || _zone is not { } zone)
        {
            return;
        }
        // The typed value is shown first, so the later revert raises a change the view can see.
        this.RaiseAndSetIfChanged(ref field, value, name);
        LinkZone? edited = null;
        try
        {
            // Null, NaN and infinities never build a zone. They fall through to the revert below.
            if (value is { } typed && double.IsFinite(typed))
            {
                edited = moved(zone, typed);
            }
        }
        catch (ArgumentException)
        {
            edited = null;
        }
        if (edited is null || edited == zone || !_edit(Index, edited))
        {
            // Shows the zone's own value back. The edit was empty, unchanged or refused.
            this.RaiseAndSetIfChanged(ref field, Read(zone, name), name);
        }
    }

    /// <summary>
    /// The last arm covers only Spacing, because Set is called only for From, To and Spacing.
    /// </summary>
    private static double Read(LinkZone zone, string name) => name switch
    {
        nameof(From) => zone.From_m,
        nameof(To) => zone.To_m,
        _ => zone.Spacing_mm,
    };

    [Reactive] private string _summary = "";
}

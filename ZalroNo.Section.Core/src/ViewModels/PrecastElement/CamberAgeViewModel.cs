using System.Collections.Immutable;

using ZalroNo.Section.Member;
using ZalroNo.UI.Models;

using ReactiveUI;

using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// One age's open worked-camber pane: the bars, the rows that sum to the
/// final camber, and the worked derivation of the open component.
/// </summary>
public sealed partial class CamberAgeViewModel : ReactiveObject
{
    private readonly Func<CamberDerivation> _derive;
    internal CamberAgeViewModel(NamedAge age, string label, Func<CamberDerivation> derive)
    {
        Age = age;
        Label = label;
        _derive = derive;
    }

    public NamedAge Age { get; }
    public string Label { get; }

    public string When { get; init; } = "";
    public string Days { get; init; } = "";
    public string Figure { get; init; } = "";
    public string PartsHeading { get; init; } = "";
    [Reactive]
    private CamberTotalRow? _totalRow;
    [Reactive]
    private bool _isShown;
    [Reactive]
    private PopupContent? _total;
    [Reactive]
    private ImmutableArray<CamberPartViewModel> _parts = ImmutableArray<CamberPartViewModel>.Empty;
    [Reactive]
    private CamberPartViewModel? _openPart;

    /// <summary>
    /// The age's worked arithmetic, derived once, on first load.
    /// </summary>
    internal void Load()
    {
        // Total doubles as the loaded flag, so a derivation with a null Total is derived again on
        // every Load.
        if (Total is not null)
        {
            return;
        }

        var derivation = _derive();

        // The bars share one scale — the largest part camber — so the
        // comparison between the components reads across the whole stage.
        var largest = derivation.Parts.Max(part => Math.Abs(part.Value_mm));
        Parts = [.. derivation.Parts.Select(part => new CamberPartViewModel(part, largest, this))];

        // The total row shades against that same scale: up for a positive
        // sum, down for a negative one.
        var camber = derivation.Parts.Sum(part => part.Value_mm);
        // Parts 12, -4 and -3 give largest 12, camber 5 and share 0.42, all up. Parts 10 and 8 sum
        // past the scale and clamp to 1. All-zero parts give 0 instead of dividing by zero.
        var share = largest > 0 ? Math.Clamp(camber / largest, -1, 1) : 0;
        TotalRow = new CamberTotalRow("Camber", Figure, Math.Max(share, 0), Math.Max(-share, 0));

        Total = derivation.Total;

        // The largest part opens first; the reader may open another.
        var largestPart = Parts.MaxBy(part => Math.Abs(part.Value_mm));
        if (largestPart is not null)
        {
            Open(largestPart);
        }
    }

    /// <summary>
    /// Opens one part; every other part is marked closed.
    /// </summary>
    internal void Open(CamberPartViewModel part)
    {
        foreach (var c in Parts)
        {
            c.IsOpen = ReferenceEquals(c, part);
        }

        OpenPart = part;
    }
}

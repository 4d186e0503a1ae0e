using System.Collections.Immutable;
using ZalroNo.Section.Core.Services.Import;
using ReactiveUI;

namespace ZalroNo.Section.Core.ViewModels.Geometry.Import;

// THE STRAND SIZE DECISION
//
// NominalDiameter_mm and A_p_mm2 start at the seed and may be restated by
// the engineer. The heading reads only the measured size, so it depends on
// neither answer.

/// <summary>
/// One strand size decision the step puts before the engineer, for the
/// strands on one layer. The row is answered once both the diameter and the
/// area are positive, or when it shows no strands at all.
/// </summary>
public sealed class StrandSizeRow : ReactiveObject
{
    private readonly ImmutableArray<RingRow> _rows;
    private readonly int _marks;
    private readonly StrandSeed _seed;
    private readonly Action _restated;

    private double? _nominalDiameter_mm;
    private double? _a_p_mm2;
    private bool _isHeaded;

    internal StrandSizeRow(string layer, double? measured_mm,
        ImmutableArray<RingRow> rows, int marks, StrandSeed seed,
        Action restated)
    {
        _layer = layer;
        Measured_mm = measured_mm;
        _rows = rows;
        _marks = marks;
        _seed = seed;
        _restated = restated;

        // The default is the seed's own diameter and area. Setting them here
        // does not mark the row restated: restating is the engineer's act.
        _nominalDiameter_mm = seed.Diameter_mm;
        _a_p_mm2 = seed.A_p_mm2;
    }

    /// <summary>The size the drawing states, or null where it states
    /// nothing.</summary>
    public double? Measured_mm { get; }

    /// <summary>
    /// With no ring rows the count falls back to the marks; once any ring row exists, marks are
    /// ignored and only rows declared as strands count, so a layer of rings none of which are
    /// strands shows nothing.
    /// </summary>
    public int Strands => _rows.IsEmpty
        ? _marks
        : _rows.Count(r => r.Declaration is RingDeclaration.Strands);

    public bool IsShown => Strands > 0;

    public bool IsHeaded
    {
        get => _isHeaded;
        private set => this.RaiseAndSetIfChanged(ref _isHeaded, value);
    }

    public string Heading => Measured_mm is { } mm
        ? RingDeclarationCopy.Size(Strands, mm, mm)
        : "";

    public double? NominalDiameter_mm
    {
        get => _nominalDiameter_mm;
        // Restated runs on every assignment, even one that leaves the value unchanged, so the
        // owner hears each set.
        set { this.RaiseAndSetIfChanged(ref _nominalDiameter_mm, value); Restated(); }
    }

    public double? A_p_mm2
    {
        get => _a_p_mm2;
        set { this.RaiseAndSetIfChanged(ref _a_p_mm2, value); Restated(); }
    }

    /// <summary>Where the diameter came from, as the seed words it. Null once
    /// the engineer has diverged from the seed.</summary>
    public string? NominalDiameterSource => HoldsTheSeed ? _seed.Source : null;

    /// <summary>True while the row is shown, the seed is an unstated size
    /// and the engineer still holds the seed's values.</summary>
    public bool TakesAnUnstatedSize => _seed.IsUnstated && HoldsTheSeed && IsShown;

    /// <summary>Has this row been decided? Both the diameter and the area
    /// must be positive. True when nothing here is shown - a section with no
    /// strands has no size to get wrong.</summary>
    public bool IsAnswered => !IsShown
        || (NominalDiameter_mm is > 0 and var _ && A_p_mm2 is > 0 and var _);

    /// <summary>Still on the seed: the engineer has changed neither the
    /// diameter nor the area it gave.</summary>
    bool HoldsTheSeed =>
        NominalDiameter_mm == _seed.Diameter_mm
        && A_p_mm2 == _seed.A_p_mm2;

    internal bool Holds(RingRow row) => _rows.Contains(row);

    private void Restated()
    {
        // Setting a value back to the seed's exact number brings the source wording back: 12.7
        // changed to 13 and then to 12.7 again counts as holding the seed.
        this.RaisePropertyChanged(nameof(NominalDiameterSource));
        this.RaisePropertyChanged(nameof(TakesAnUnstatedSize));
        this.RaisePropertyChanged(nameof(IsAnswered));
        _restated();
    }

    /// <summary>Called by the owner when the layer redeclares its rings:
    /// heading and count follow, and the engineer's size is kept.</summary>
    internal void RingsRedeclared(bool headed)
    {
        IsHeaded = headed;

        // These are computed from the ring rows rather than stored, so they are raised by hand;
        // the diameter and area stay as the engineer left them.
        this.RaisePropertyChanged(nameof(Strands));
        this.RaisePropertyChanged(nameof(IsShown));
        this.RaisePropertyChanged(nameof(Heading));
        this.RaisePropertyChanged(nameof(Where));
        this.RaisePropertyChanged(nameof(IsAnswered));
        this.RaisePropertyChanged(nameof(TakesAnUnstatedSize));
    }

    /// <summary>
    /// Without a measured size the heading is empty, so only the layer is shown.
    /// </summary>
    public string Where => Measured_mm.HasValue
        ? $"{RingDeclarationCopy.OnLayer(_layer)}, {Heading}"
        : RingDeclarationCopy.OnLayer(_layer);

    readonly string _layer;
}

/// <summary>
/// The default strand size a row starts from: the diameter, its area, the
/// wording of where it came from, and <c>IsUnstated</c> when the size was
/// not stated.
/// </summary>
internal sealed record StrandSeed(double Diameter_mm, double A_p_mm2,
    string Source, bool IsUnstated);

using System.Collections.Immutable;

using ZalroNo.DesignCodes.Reinforcement;
using ZalroNo.Section.Core.Models;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>The edge steel a detailing catalogue yielded for a vertical profile: the rung asked
/// for, the rung built, and the bars at that rung.</summary>
public sealed record EdgeSteel
{
    /// <summary>The rung the caller asked for.</summary>
    public required int RequestedRung { get; init; }

    /// <summary>The rung the catalogue let the edge rows reach. When this is below
    /// <see cref="RequestedRung"/> the catalogue ran out of bars before the ask was met, and
    /// <see cref="IsClamped"/> is <see langword="true"/>.</summary>
    public required int BuiltRung { get; init; }

    /// <summary>The main bars the catalogue yielded at <see cref="BuiltRung"/>; empty when it
    /// yielded none.</summary>
    public required ImmutableArray<BarDisplayData> Bars { get; init; }

    /// <summary><see langword="true"/> when the catalogue stopped short of the request.</summary>
    public bool IsClamped => BuiltRung < RequestedRung;

    /// <summary>Total section area of the detailed bars in square millimetres, from the sizing
    /// catalogue at each bar's own diameter.</summary>
    public double Area_mm2 =>
        Bars.Sum(b => ReinforcementBarCatalog.BarAreaMm2(b.Diameter));
    /// <summary>The diameter of the first detailed edge bar, or <see langword="null"/> when the
    /// catalogue yielded none.</summary>
    public double? Diameter_mm => Bars.IsEmpty ? null : Bars[0].Diameter;
}

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;

namespace ZalroNo.Section.Core.Services.CoverFix;

/// <summary>
/// The editor view of the members being repositioned — <b>built from the state</b>.
/// </summary>
public sealed record CoverFixPieces
{
    public required ReinforcementState Reinforcement { get; init; }

    /// <summary>
    /// The effective demand for a bar (ordinary cover to a fib stirrup, the stirrup-loop arm rule to
    /// the stirrup leg itself).
    /// </summary>
    public required CoverDemand BarDemand { get; init; }

    /// <summary>The demand of one piece, by kind.</summary>
    public required System.Func<OccupancyDisk, CoverDemand> DemandOf { get; init; }

    public required PrestressingState Prestressing { get; init; }
    public required CoverDemand StrandDemand { get; init; }

    /// <summary>Prestressing faces the cover must not cross, or null outside a hollow core.</summary>
    public required HollowCoreStrandCover? StrandFaces { get; init; }

    /// <summary>A bar-only editor pass: every piece shares one demand and there are no prestressing faces to respect.</summary>
    public static CoverFixPieces Bars(ReinforcementState reinforcement, CoverDemand demand) => new()
    {
        Reinforcement = reinforcement,
        BarDemand = demand,
        DemandOf = _ => demand,
        Prestressing = PrestressingState.Empty,
        StrandDemand = demand,
        StrandFaces = null,
    };

    /// <summary>
    /// The <see cref="DemandOf"/> view of a per-kind pair: bars get <paramref name="bar"/>, every other piece <paramref name="strand"/>.
    /// </summary>
    public static System.Func<OccupancyDisk, CoverDemand> ByKind(CoverDemand bar, CoverDemand strand) =>
        piece => piece.Kind is ElementKind.Rebar ? bar : strand;

    /// <summary>Every movable piece, bars then strands.</summary>
    public ImmutableArray<CoverFixPiece> All()
    {
        var pieces = ImmutableArray.CreateBuilder<CoverFixPiece>();

        foreach (var b in Reinforcement.Bars)
            pieces.Add(Piece(new OccupancyDisk(b.Id, b.X, b.Y, b.Diameter, ElementKind.Rebar)));

        foreach (var d in ReinforcementOccupancy.PrestressDisks(Prestressing))
            pieces.Add(Piece(d));

        return pieces.ToImmutable();
    }

    /// <summary>
    /// The demand is resolved once per piece, at collection time, through DemandOf.
    /// </summary>
    private CoverFixPiece Piece(OccupancyDisk disk) =>
        new(disk.Id, disk.X_mm, disk.Y_mm, disk.Diameter_mm, disk.Kind, DemandOf(disk));

    /// <summary>
    /// The reinforcement state and the prestressing layout carrying a service's committed repositioning.
    /// </summary>
    public (ReinforcementState Reinforcement, PrestressingState Prestressing) With(
        System.Collections.Generic.IReadOnlyDictionary<System.Guid, (double X, double Y)> placed)
    {
        // Only bars named in placed are handed to EditBars; when none are, the existing
        // reinforcement state is returned as it is instead of being edited.
        var bars = Reinforcement.Bars.Where(b => placed.ContainsKey(b.Id)).Select(b => b.Id).ToList();

        var reinforcement = bars.Count == 0
            ? Reinforcement
            : Reinforcement.EditBars(bars, items =>
            {
                // A bar is replaced only when its position actually changes, so a bar placed at
                // its current spot keeps its existing item.
                for (var i = 0; i < items.Count; i++)
                    if (placed.TryGetValue(items[i].Id, out var p) &&
                        (items[i].X != p.X || items[i].Y != p.Y))
                        items = items.SetItem(i, items[i] with { X = p.X, Y = p.Y });

                return items;
            });

        var prestressing = Prestressing;
        // Strand positions are written back only for a discrete-strand layout; with any other
        // layout, ids in placed that are not bars change nothing.
        if (Prestressing.Layout is DiscreteStrands discrete)
        {
            var strands = discrete.Strands;
            for (var i = 0; i < strands.Count; i++)
                if (placed.TryGetValue(strands[i].Id, out var p))
                    strands = strands.SetItem(i, strands[i] with { X = p.X, Y = p.Y });

            // SetItem yields a new list, so an unchanged reference means no strand id was in
            // placed and the prestressing state is returned as it was. A matched strand gives a
            // new layout even when its position is the same.
            if (!ReferenceEquals(strands, discrete.Strands))
                prestressing = Prestressing with { Layout = discrete with { Strands = strands } };
        }

        return (reinforcement, prestressing);
    }
}

/// <summary>One movable piece — a bar or a strand, presented uniformly — at a given in-place demand.</summary>
public readonly record struct CoverFixPiece(
    Guid Id, double X_mm, double Y_mm, double Diameter_mm, ElementKind Kind, CoverDemand Demand)
{
    /// <summary>
    /// The disk view leaves out the demand and carries only identity, position, size and kind.
    /// </summary>
    public OccupancyDisk Disk => new(Id, X_mm, Y_mm, Diameter_mm, Kind);

    /// <summary>This piece moved to its new position.</summary>
    public CoverFixPiece At(double x_mm, double y_mm) => this with { X_mm = x_mm, Y_mm = y_mm };
}

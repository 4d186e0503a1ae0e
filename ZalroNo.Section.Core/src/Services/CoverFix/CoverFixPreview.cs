using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.Core.Validation;

namespace ZalroNo.Section.Core.Services.CoverFix;

/// <summary>
/// Previews of the fixes — what <see cref="CoverFixService.FixViolations"/> and
/// <see cref="CoverFixService.RelaxToCMin"/> would move, <b>without writing anything</b>.
/// </summary>
public static class CoverFixPreview
{
    public static CoverFixSummary PreviewFix(CoverFixPieces pieces, CoverFixDomain domain) =>
        Summarize(CoverFixService.FixViolations(pieces, domain));

    public static CoverFixSummary PreviewRelax(
        CoverFixPieces pieces, double previousCMinMm, double newCMinMm, CoverFixDomain domain) =>
        Summarize(CoverFixService.RelaxToCMin(pieces, previousCMinMm, newCMinMm, domain));

    private static CoverFixSummary Summarize(CoverFixResult result)
    {
        // With no moves both stay zero, which gives the same values as CoverFixSummary.Empty.
        var max = 0d;
        var total = 0d;

        foreach (var m in result.Moves)
        {
            // Straight-line shift in millimetres: a move from (10, 20) to (13, 24) counts 5 mm.
            var distance = System.Math.Sqrt(
                (m.NewX - m.OldX) * (m.NewX - m.OldX) + (m.NewY - m.OldY) * (m.NewY - m.OldY));

            total += distance;
            if (distance > max) max = distance;
        }

        var kinds = new List<ElementKind>();
        // One kind per move, in move order, with repeats kept; two moved bars give two Rebar
        // entries.
        kinds.AddRange(result.Moves.Select(m => m.Kind));

        return new CoverFixSummary(result.Moves.Length, kinds.AsReadOnly(), max, total);
    }
}

/// <summary>
/// What a fix would change: how many members move, of which kinds, and how far.
/// </summary>
public sealed record CoverFixSummary(
    int AffectedPieceCount,
    IReadOnlyCollection<ElementKind> Kinds,
    double MaxShiftMm,
    double TotalShiftMm)
{
    public static readonly CoverFixSummary Empty = new(0, System.Array.Empty<ElementKind>(), 0, 0);

    public bool HasAnyShift => AffectedPieceCount > 0;
}

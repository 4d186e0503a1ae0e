using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Durability;

public static partial class CoverAdequacyCalculator
{
    /// <summary>
    /// The governing result with every cover piece's worst element judged again beside the others: the pieces share
    /// the tolerance and durability steps, and each piece's symbols carry its subscript.
    /// </summary>
    private static CoverAdequacyResult EveryPiece(
        CoverAdequacyResult governing,
        CoverElement governingElement,
        IReadOnlyList<(CoverElement Element, CoverAdequacyResult Result)> perPiece,
        BesideOtherPieces beside,
        Func<CoverElement, BesideOtherPieces?, CoverAdequacyResult> judge)
        => judge(governingElement, beside) with
        {
            GoverningElementLabel = governing.GoverningElementLabel,
            Pieces = [.. perPiece.Select(piece => judge(piece.Element, beside))],
            SharedTerms = beside.Terms,
        };
}

using System;
using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Durability;

public static partial class CoverAdequacyCalculator
{
    /// <summary>
    /// The governing result with every cover piece's worst element judged again beside the others: the pieces share
    /// the tolerance and durability steps, and each piece's symbols carry its subscript. The headline ratio is the
    /// largest of the pieces' own ratios, so it reaches every piece's steps.
    /// </summary>
    private static CoverAdequacyResult EveryPiece(
        CoverAdequacyResult governing,
        CoverElement governingElement,
        IReadOnlyList<(CoverElement Element, CoverAdequacyResult Result)> perPiece,
        BesideOtherPieces beside,
        Func<CoverElement, BesideOtherPieces?, CoverAdequacyResult> judge)
    {
        List<CoverAdequacyResult> pieces = [.. perPiece.Select(piece => judge(piece.Element, beside))];
        return judge(governingElement, beside) with
        {
            UtilizationExpr = Expr.Named("η", pieces.Select(piece => piece.UtilizationExpr).Aggregate(Expr.Max), 2, 1),
            GoverningElementLabel = governing.GoverningElementLabel,
            Pieces = pieces,
            SharedTerms = beside.Terms,
        };
    }
}

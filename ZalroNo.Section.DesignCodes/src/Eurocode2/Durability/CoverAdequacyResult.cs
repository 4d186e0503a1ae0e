using ZalroNo.Section.DomainObjects.Expressions;

using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Durability;

/// <summary>
/// Record of the cover-adequacy evaluation that produced the headline verdict.
/// <para>
/// The scalar fields are the governing (most-adverse) piece's evaluation - the figures paired with the
/// headline ratio. <see cref="Pieces"/> lists every piece's own evaluation.
/// </para>
/// <para>
/// <see cref="SawnFaceShortfalls"/>, <see cref="ShortOnlyAtASawnFace"/> and
/// <see cref="LinkShortAtItsEnteredCover"/> are advice that clarifies an inadequacy.
/// </para>
/// </summary>
public sealed record CoverAdequacyResult(CalcValue<Length>? C_min_b, CalcValue<Length> C_min, CalcValue<Length> DeltaC_dev, CalcValue<Length> C_nom_required, CalcValue<Length> C_nom_provided, Expr UtilizationExpr, double UtilizationRatio, CoverVerdict Verdict) : IPopupDesignResult
{
    /// <summary>
    /// Reasons the prestressing-tendon cover could not be verified, as plain text. Like the other
    /// lists on this record, it defaults to an empty list rather than null, so a result built
    /// without it can still be enumerated without a null check.
    /// </summary>
    public IReadOnlyList<string> UnverifiedPrestressCoverReasons { get; init; } = [];

    /// <summary>
    /// The element's own display label, or `null` when the element has none.
    /// </summary>
    public string? GoverningElementLabel { get; init; }

    /// <summary>
    /// The governing piece whose evaluation the scalar fields above describe.
    /// </summary>
    public required CoverPiece Piece { get; init; }

    /// <summary>
    /// Every piece's own evaluation.
    /// </summary>
    public IReadOnlyList<CoverAdequacyResult> Pieces { get; init; } = [];

    /// <summary>The structurally shared symbolic terms.</summary>
    public IReadOnlyList<Expr> SharedTerms { get; init; } = [];

    /// <summary>The under-test proof for a prestressing tendon, or `null` when there is none.</summary>
    public ProducersTestEvidence? UnderTestEvidence { get; init; }

    /// <summary>
    /// The provided and required cover of the pieces found short at a sawn face.
    /// </summary>
    public IReadOnlyList<CoverShortfall> SawnFaceShortfalls { get; init; } = [];

    /// <summary>
    /// Whether a piece is short only at a sawn face.
    /// </summary>
    public bool ShortOnlyAtASawnFace { get; init; }

    /// <summary>
    /// The link found short at its entered cover, or `null` when there is none.
    /// </summary>
    public CoverShortfall? LinkShortAtItsEnteredCover { get; init; }
}

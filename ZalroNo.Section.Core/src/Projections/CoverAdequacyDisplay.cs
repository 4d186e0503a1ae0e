using System.Collections.Immutable;
using ZalroNo.Section.Core.Localization;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Services.Popups;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Eurocode2.Durability;
using ZalroNo.UI.Models;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The per-row shaping of the cover check's three verdicts. Pure; the panel's result
/// region draws it. The cover check is unique in the reinforcement panel: a provision failing is answered
/// by editing the layout, whereas the other checks fail against a demand, so this row carries
/// the one command on the panel and is where that cause and its cure sit together.
/// </summary>
public sealed record CoverAdequacyDisplay
{
    /// <summary>
    /// One name and one clause serve all three verdict rows and the derivation popup, so the row
    /// and its detail panel are titled alike.
    /// </summary>
    private const string RowName = "Cover adequacy";
    private const string RowClause = "EC2 §4.4.1";

    /// <summary>Every verdict reason carries its clause, so the table column holds one.</summary>
    public required CoverVerdict Verdict { get; init; }

    /// <summary>The fixed three-line row for this verdict.</summary>
    public required DetailingCheckDisplay Row { get; init; }

    public static CoverAdequacyDisplay Compute(CoverAdequacyResult cover) => new()
    {
        Verdict = cover.Verdict,
        Row     = BuildRow(cover),
    };

    /// <summary>The row for each of the three verdicts: a comparison of the provided and required cover when
    /// the check ran, and a plain statement when it was not verified.</summary>
    private static DetailingCheckDisplay BuildRow(CoverAdequacyResult cover) => cover.Verdict.Match(
        adequate: () => Comparison(cover, "≥", passing: true) with
        {
            Note = DetailingCopy.SplittingShortfalls(cover) is { } defeated
                ? ReinforcementCoverStrings.SplittingCoverUnderTestEvidence(defeated)
                : "",
        },
        inadequate: () => Comparison(cover, "<", passing: false) with
        {
            Note = string.Join(" ", new[]
                {
                    DetailingCopy.PublishedLayoutShortOfExposedCover(cover),
                    ShortAtTheSawnFace(cover),
                }.OfType<string>()),
            ShortOnlyAtASawnFace = cover.ShortOnlyAtASawnFace,
        },
        notVerified: () => new DetailingCheckDisplay(
            RowName,
            RowClause,
            new CheckDetailSegment[] { CheckDetailSegment.Text("Tendon durability cover is not checked under this national annex.") },
            Verdict: DetailingCheckVerdict.NotVerified)
        {
            // The unverified row is still flagged as the cover check. Its note is the reasons
            // joined by spaces, and an empty list leaves the note empty.
            IsCoverCheck = true,
            Note = string.Join(" ", cover.UnverifiedPrestressCoverReasons),
        });

    /// <summary>
    /// Values use the invariant culture with at most one decimal. For example, 25.0 renders as "25
    /// mm" and 27.5 as "27.5 mm", with the comparison sign between the two covers.
    /// </summary>
    private static DetailingCheckDisplay Comparison(CoverAdequacyResult cover, string comparison, bool passing) => new(
        RowName,
        RowClause,
        new CheckDetailSegment[]
        {
            CheckDetailSegment.Latex(cover.C_nom_provided.Symbol),
            CheckDetailSegment.Text(FormattableString.Invariant($" = {cover.C_nom_provided.Value.Millimeters:0.#} mm {comparison} ")),
            CheckDetailSegment.Latex(cover.C_nom_required.Symbol),
            CheckDetailSegment.Text(FormattableString.Invariant($" = {cover.C_nom_required.Value.Millimeters:0.#} mm")),
        },
        DetailingCheckVerdicts.Of(passing))
    {
        // Tooltip precedence: a pattern under test evidence wins, then a link short at its entered
        // cover, and otherwise the plain command text.
        Derivation = Derivation(cover),
        IsCoverCheck = true,
        FixCoverTooltip = cover.UnderTestEvidence is not null
            ? "Moving a strand makes the pattern Modified: the producer's tests then no longer cover its spacing " +
              "(EC2 8.10.1.2(1)) or splitting cover (EN 1168 §4.3.1.2.2)."
            : cover.LinkShortAtItsEnteredCover is { } linkShort
                ? ReinforcementCoverStrings.FixCoverSetsTheLinkToItsRequirement(linkShort.Required_mm)
                : "Fix cover",
    };

    /// <summary>
    /// The row's steps, on their own, for the caption verdict's "Show full calculation": the companion-section
    /// route names the check's row on the metric, never its derivation — the derivation lives only in this
    /// row's detail panel.
    /// </summary>
    public static System.Collections.Generic.IEnumerable<CalculationStep> DerivationSteps(CoverAdequacyResult cover)
    {
        // With pieces, each piece contributes three terms in the order provided, required,
        // utilisation, so two pieces give six terms. Without pieces, only the section's two covers
        // appear and there is no utilisation term.
        IReadOnlyList<DomainObjects.Expressions.Expr> terms = cover.Pieces.Count != 0
            // Every piece's two covers and its quotient: each piece is its own cover step
            ? new List<DomainObjects.Expressions.Expr>(
                cover.Pieces.SelectMany(piece => new[] { piece.C_nom_provided.Expr, piece.C_nom_required.Expr, piece.UtilizationExpr }))
            : new DomainObjects.Expressions.Expr[] { cover.C_nom_provided.Expr, cover.C_nom_required.Expr };

        return PopupBuilder.Build(cover, "Utilisation", includeInputs: false, null, terms, null, cover.SharedTerms);
    }

    /// <summary>
    /// <see cref="DerivationSteps"/> under the row's own name: the detail panel's Cover adequacy row shows
    /// this.
    /// </summary>
    private static PopupContent Derivation(CoverAdequacyResult cover)
    {
        // The steps are materialised so the first one can be replaced. An empty result is passed
        // through as is, since there is no first step to mark.
        ImmutableArray<CalculationStep> steps = DerivationSteps(cover).ToImmutableArray();

        // The first step is marked as the first section
        return new PopupContent(
            Title: RowName,
            Symbol: "",
            Reference: RowClause,
            Description: "",
            Inputs: ImmutableArray<InputParameter>.Empty,
            Steps: steps.IsEmpty ? steps : steps.SetItem(0, steps[0] with { IsFirstSection = true }));
    }

    /// <summary>The note for strands whose cover to a sawn face falls short of EN 1168 §4.3.1.2.2, or null when
    /// there is none.</summary>
    public static string? ShortAtTheSawnFace(CoverAdequacyResult cover) =>
        cover.SawnFaceShortfalls.Count == 0
            ? null
            : ReinforcementCoverStrings.ShortAtTheSawnFace(
                string.Join(", ", cover.SawnFaceShortfalls.Select(s => FormattableString.Invariant($"{s.Provided_mm:F1} < {s.Required_mm:0.##} mm")))
                    + " - EN 1168 §4.3.1.2.2",
                cover.SawnFaceShortfalls.Count);
}

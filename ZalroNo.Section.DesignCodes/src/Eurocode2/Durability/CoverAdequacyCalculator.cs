using ZalroNo.DesignCodes.Eurocode2.Durability;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DomainObjects.Expressions;
using System;
using System.Collections.Generic;
using System.Linq;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Durability;

/// <summary>
/// EN 1992-1-1 cl. 4.4.1.2 / 5.2(4) nominal cover and demand/capacity ratio, with a single home
/// for acceptance and governing selection.
/// </summary>
public static partial class CoverAdequacyCalculator
{
    /// <summary>The absolute 10 mm floor of <c>c_min</c>, cl. 4.4.1.2(2).</summary>
    private const double AbsoluteMinimumCover_mm = 10.0;

    /// <summary>
    /// Tolerance below <c>c_nom</c> still counted as a pass, mm. It absorbs rounding only; a genuine
    /// shortfall — e.g. entering 18 mm against a 20 mm requirement — is 20× the tolerance and stays
    /// failed.
    /// </summary>
    private const double PassTolerance_mm = 0.1;

    /// <summary>
    /// Judges a provided cover against its required value: Pass when it has reached the required
    /// value to within <see cref="PassTolerance_mm"/>, and Fail otherwise, the same
    /// <see cref="AdequacyStatus.Pass"/> / <see cref="AdequacyStatus.Fail"/> vocabulary as every
    /// other check. Used by <see cref="Compute"/>, so the acceptance rule has one home.
    /// </summary>
    /// <param name="provided_mm">The provided nominal cover, mm.</param>
    /// <param name="required_mm">The required nominal cover, mm.</param>
    /// <returns>The verdict the provided-versus-required pair establishes.</returns>
    public static CoverVerdict Judge(double provided_mm, double required_mm) =>
        CoverVerdict.From(provided_mm >= required_mm - PassTolerance_mm);

    /// <summary>
    /// Computes cl. 4.4.1.2 / 5.2(4) adequacy for every element and reports the worst — the
    /// largest demand/capacity ratio <c>η = c_nom,required / c_nom,provided</c> — with the
    /// governing element's label carried in the result, or <see langword="null"/> when more than
    /// one element ties at that worst case.
    /// </summary>
    /// <param name="elements">The reinforcement elements to check.</param>
    /// <param name="exposureClass">The governing exposure class for every element.</param>
    /// <param name="durability">The durability inputs of the national annex's cover lookup.</param>
    /// <param name="na">The national annex parameter set.</param>
    /// <param name="cNomRequiredOverride">The user-entered required nominal cover, or <c>null</c> to size it from eq. 4.1; not applied to an element with its own splitting cover.</param>
    /// <returns>The governing element's adequacy result.</returns>
    public static CoverAdequacyResult ComputeGoverning(
        IReadOnlyList<CoverElement> elements,
        ExposureClass exposureClass,
        DurabilityInputParameters durability,
        IEurocode2NationalAnnex na,
        Length? cNomRequiredOverride = null)
    {
        if (elements.Count == 0)
        {
            // An empty section has no cover to check, so it is Not Applicable at the consumer
            // level — computing one here would be a misuse, not a result.
            throw new ArgumentException("Cover adequacy needs at least one reinforcement element; an empty section is Not Applicable at the consumer level, never computed here.", nameof(elements));
        }

        (CoverElement Element, CoverAdequacyResult Result)? governing = null;
        // This collects the reasons of skipped elements for the result.
        var notModelledReasons = new List<string>();

        // Each element's ratio keyed by its label, for the governing label's tie check below.
        var pieceUtilization = new List<(string Label, double Utilization)>();

        // The worst element of each cover piece.
        var perPiece = new List<(CoverElement Element, CoverAdequacyResult Result)>();

        foreach (CoverElement element in elements)
        {
            SteelType steel = element.Bond.ToSteelType();

            // A steel type whose durability cover the national annex does not model is left out of
            // the governing set; its reason rides the result.
            if (na.GetMinimumCoverDurability(exposureClass, durability, steel) is CoverDurability.NotModelled notModelled)
            {
                // The same reason raised by several elements is listed once, in first-seen order.
                if (!notModelledReasons.Contains(notModelled.Reason))
                {
                    notModelledReasons.Add(notModelled.Reason);
                }

                // A skipped element adds nothing to the ratios, pieces or governing choice. Its
                // reason is the only trace it leaves.
                continue;
            }

            // The first pass judges without shared steps, so symbols carry no piece subscript.
            CoverAdequacyResult result = JudgeElement(element, null);

            pieceUtilization.Add((element.Label, result.UtilizationRatio));

            // Pieces are matched by Piece equality. The first element of a piece seeds its entry,
            // and a later one replaces it only on a strictly larger ratio, so ties keep the
            // earlier element.
            int existing = perPiece.FindIndex(p => p.Result.Piece == result.Piece);
            if (existing < 0)
            {
                perPiece.Add((element, result));
            }
            else if (Displaces(result, perPiece[existing].Result))
            {
                perPiece[existing] = (element, result);
            }

            // The comparison is strict, so on equal ratios the earliest element keeps the
            // governing slot. The tie is reported through the null label below, not through this
            // choice.
            if (governing is null || Displaces(result, governing.Value.Result))
            {
                governing = (element, result);
            }
        }

        // This branch is reached only once at least one element was judged.
        if (governing is { Result: { } governingResult } && governingResult is not null)
        {
            // Label the governing element when exactly one element sits at the worst
            // demand/capacity ratio; null when more than one ties.
            var atWorst = pieceUtilization.Where(c => c.Utilization == governingResult.UtilizationRatio).ToList();
            // Exact double equality is used here. Elements with the same required and provided
            // covers reach identical ratios by the same division, e.g. 35 / 40 = 0.875 for two
            // bars, and then no label is given.
            string? governingElementLabel = atWorst.Count == 1 ? atWorst[0].Label : null;
            governingResult = governingResult with { GoverningElementLabel = governingElementLabel };

            // With a single piece, the result is returned as judged, without subscripts. Otherwise
            // the steel of each piece's worst element feeds the shared steps, and the same
            // JudgeElement rule for overrides and splitting covers is handed over.
            if (perPiece.Count > 1)
            {
                governingResult = EveryPiece(
                    governingResult,
                    governing.Value.Element,
                    perPiece,
                    BesideOtherPieces.Of([.. perPiece.Select(p => p.Element.Bond.ToSteelType())], exposureClass, durability, na),
                    JudgeElement);
            }

            // The reasons are attached even when an element governs, so skipped prestressing
            // elements still surface beside a verdict.
            if (notModelledReasons.Count != 0)
            {
                return governingResult with { UnverifiedPrestressCoverReasons = notModelledReasons };
            }

            return governingResult;
        }

        // Nothing judgeable: every element was left out, so the result is NotVerified with the
        // skipped elements' reasons.
        return Compute(elements[0].ProvidedCover, exposureClass, durability,
                       new CoverBond.Reinforcing(elements[0].BarDiameter), na, cNomRequiredOverride) with
        {
            Verdict = CoverVerdict.NotVerified.Instance,
            UnverifiedPrestressCoverReasons = notModelledReasons,
            Piece = CoverPiece.None.Instance,
        };

        // The override is withheld from an element with its own splitting cover, so that element
        // is always sized from its splitting cover.
        CoverAdequacyResult JudgeElement(CoverElement element, BesideOtherPieces? beside) =>
            Compute(
                element.ProvidedCover,
                exposureClass,
                durability,
                element.Bond,
                na,
                element.SplittingCover is null ? cNomRequiredOverride : null,
                element.Piece,
                element.SplittingCover,
                element.LinkCoverDerivation,
                beside);

        // Only a strictly larger ratio displaces, so equal ratios never reorder.
        static bool Displaces(CoverAdequacyResult candidate, CoverAdequacyResult incumbent) =>
            candidate.UtilizationRatio > incumbent.UtilizationRatio;
    }

    /// <summary>The required symbol, suffixed with the piece's subscript when it sits beside other pieces.</summary>
    private static SymbolDef Symbol([NaturalNotation] string symbol, CoverPiece piece, BesideOtherPieces? beside) =>
        beside is not null && piece.Subscript is { } subscript
            ? SymbolDef.Natural(symbol).WithSubscriptSuffix(subscript)
            : SymbolDef.Natural(symbol);

    /// <summary>The durability cover <c>c_min,dur</c> the national annex models.</summary>
    private static StepExpr DurabilityCoverStep(CoverDurability.Modelled modelled, SymbolDef symbol) =>
        Expr.Step(symbol, new Const(modelled.CMinDur.Millimeters), "Durability cover",
            UnitConversion.Millimeters) with
            {
                EurocodeRef = modelled.Reference,
            };

    /// <summary>The execution tolerance <c>Δc_dev</c> of the national annex.</summary>
    private static StepExpr ExecutionToleranceStep(IEurocode2NationalAnnex na) =>
        Expr.Step("Δ c_dev", new Const(na.CoverTolerance.Millimeters), "Execution tolerance",
            UnitConversion.Millimeters) with
            {
                EurocodeRef = "EC2 4.4.1.3",
            };

    /// <summary>
    /// The bond cover <c>c_min,b</c> (cl. 4.4.1.2(3)): the bar or link diameter of a reinforcing
    /// element, a prestressing element's own bond cover, and none without a bar.
    /// </summary>
    private static StepExpr? BondCoverStep(CoverBond bond, CoverPiece piece, SymbolDef symbol)
    {
        // A link piece labels the diameter as the link's own. The fallback arm yields no bond
        // cover.
        Expr? bondCover = bond.Match<Expr?>(
            reinforcing => piece is CoverPiece.Link
                ? new Var(@"\phi_{\mathrm{link}}", reinforcing.BarDiameter.Millimeters, "mm") with { Label = "link diameter" }
                : new Var(@"\phi_{\mathrm{bar}}", reinforcing.BarDiameter.Millimeters, "mm") with { Label = "bar diameter" },
            prestressing => prestressing.BondCover.Expr,
            _ => null);

        // Without a bond term, c_min comes from the durability cover and the 10 mm floor alone.
        if (bondCover is null)
        {
            return null;
        }

        return Expr.Step(symbol, bondCover, "Bond cover", UnitConversion.Millimeters) with
        {
            EurocodeRef = "EC2 4.4.1.2(3)",
        };
    }

    /// <summary>
    /// The provided-cover derivation of a link, by how its cover was set: under the bars, at its
    /// required cover, or entered.
    /// </summary>
    internal static Expr LinkCoverDerivation(LinkCover cover) => cover.Match<Expr>(
        bars => Expr.Var("c_bar", bars.BarCover, LengthUnit.Millimeter) with { Label = "cover to the bar" } - Expr.Var(@"\phi_link", bars.LinkDiameter, LengthUnit.Millimeter) with { Label = "link diameter" },
        required => Expr.Var("c_nom,link", required.RequiredCover, LengthUnit.Millimeter) with { Label = "placed at its required cover" },
        entered => Expr.Var("c_link,set", entered.EnteredCover, LengthUnit.Millimeter) with { Label = "entered link cover" });

    /// <summary>
    /// Computes cl. 4.4.1.2 / 5.2(4) adequacy for one reinforcement element.
    /// </summary>
    /// <param name="c_provided">The cover actually placed, edge of rebar to nearest concrete face.</param>
    /// <param name="exposureClass">The governing exposure class.</param>
    /// <param name="durability">The durability inputs of the national annex's cover lookup.</param>
    /// <param name="bond">The element's bond; <see cref="CoverBond.NoBar"/> adds no bond-cover term.</param>
    /// <param name="na">The national annex parameter set.</param>
    /// <param name="cNomRequiredOverride">A user-entered required nominal cover; <c>null</c> means compute it from eq. 4.1.</param>
    public static CoverAdequacyResult Compute(
        Length c_provided,
        ExposureClass exposureClass,
        DurabilityInputParameters durability,
        CoverBond bond,
        IEurocode2NationalAnnex na,
        Length? cNomRequiredOverride = null) =>
        Compute(c_provided, exposureClass, durability, bond, na, cNomRequiredOverride,
                CoverPiece.NotTheLinkCage(bond), splittingCover: null, providedCoverDerivation: null, beside: null);

    /// <summary>
    /// Eq. 4.1's required nominal cover down the same chain <see cref="Compute"/> sizes with, or the
    /// user-entered <c>c_nom,required</c> when one is given.
    /// </summary>
    /// <returns>
    /// The required nominal-cover value (eq. 4.1), or <c>null</c> when the national annex does not
    /// model the durability cover for the bond's steel type.
    /// </returns>
    public static CalcValue<Length>? RequiredNominalCover(
        ExposureClass exposureClass,
        DurabilityInputParameters durability,
        CoverBond bond,
        IEurocode2NationalAnnex na,
        Length? cNomRequiredOverride) =>
        NominalCoverChain(exposureClass, durability, bond, na, cNomRequiredOverride, CoverPiece.NotTheLinkCage(bond), splittingCover: null, beside: null) is { } chain
            ? chain.C_nom_required_expr.AsCalcValue<Length>()
            : null;

    /// <summary>
    /// The shared cl. 4.4.1.2 chain behind <see cref="Compute"/> and
    /// <see cref="RequiredNominalCover"/>: bond cover, minimum cover, execution tolerance and the
    /// required nominal cover of eq. 4.1 — or, with <paramref name="cNomRequiredOverride"/>, the
    /// user-entered required cover. <c>null</c> when the durability cover is not modelled.
    /// </summary>
    private static NominalCover? NominalCoverChain(
        ExposureClass exposureClass,
        DurabilityInputParameters durability,
        CoverBond bond,
        IEurocode2NationalAnnex na,
        Length? cNomRequiredOverride,
        CoverPiece piece,
        CalcValue<Length>? splittingCover,
        BesideOtherPieces? beside)
    {
        // Compute throws on this null. ComputeGoverning avoids that by dropping unmodelled steel
        // before it calls Compute.
        if (na.GetMinimumCoverDurability(exposureClass, durability, bond.ToSteelType())
                is not CoverDurability.Modelled modelled)
        {
            return null;
        }

        // A piece with its own splitting cover takes it as c_min directly, so it gets no bond-cover step.
        StepExpr? bondCover_mm = splittingCover is null ? BondCoverStep(bond, piece, Symbol("c_min,b", piece, beside)) : null;
        // This stays null when there is no bar, or when a splitting cover stands in for c_min.
        CalcValue<Length>? c_min_b_mm = bondCover_mm?.AsCalcValue<Length>();

        // Cl. 4.4.1.2(2): c_min = max(...) over the requirements that apply.
        StepExpr c_min_dur_mm = beside?.DurabilityCover(bond.ToSteelType()) ?? DurabilityCoverStep(modelled, SymbolDef.Natural("c_min,dur"));
        Var absoluteMinimum_mm =
            Expr.Var("10", AbsoluteMinimumCover_mm, "mm") with { Label = "absolute minimum cover" };
        // For example, a 16 mm bar, 25 mm durability cover and the 10 mm floor give max(16,
        // max(25, 10)) = 25 mm.
        Expr minInner = bondCover_mm is null
            ? Expr.Max(c_min_dur_mm, absoluteMinimum_mm)
            : Expr.Max(bondCover_mm, Expr.Max(c_min_dur_mm, absoluteMinimum_mm));

        // A splitting cover replaces c_min outright, so neither the durability cover nor the 10 mm
        // floor applies to it. For example, a 30 mm splitting cover with Δc_dev = 10 mm requires
        // 40 mm.
        CalcValue<Length> c_min_mm = splittingCover ?? ExprExtensions.AsCalcValue<Length>(Expr.Step(
            Symbol("c_min", piece, beside), minInner, "Minimum cover",
            UnitConversion.Millimeters) with
            {
                EurocodeRef = "EC2 4.4.1.2(2)",
            });
        Expr translatedInner = c_min_mm.Expr;

        // Beside other pieces, every piece reuses one shared tolerance step instead of its own.
        StepExpr deltaC_dev_mm = beside?.ExecutionTolerance ?? CoverAdequacyCalculator.ExecutionToleranceStep(na);

        // Eq. 4.1, with a user-entered override in place of the computed sum.
        CalcValue<Length> deltaC_dev_mm_cv = deltaC_dev_mm.AsCalcValue<Length>();
        // The override replaces the whole sum, and Δc_dev is not added on top of it. Without an
        // override, c_min = 25 mm and Δc_dev = 10 mm give 35 mm.
        Expr cNomRequiredInner = cNomRequiredOverride is { } entered
            ? Expr.Var("c_nom,manual", entered, LengthUnit.Millimeter) with
            {
                Label = "entered required cover",
            }
            : translatedInner + deltaC_dev_mm;
        // An entered value is not eq. 4.1, so it carries no clause reference.
        StepExpr c_nom_required_expr = Expr.Step(
            Symbol("c_nom", piece, beside), cNomRequiredInner, piece.RequiredCoverTitle,
            UnitConversion.Millimeters) with
            {
                EurocodeRef = cNomRequiredOverride is null ? "EC2 Eq. 4.1" : null,
            };

        return new NominalCover(c_min_b_mm, c_min_mm, deltaC_dev_mm_cv, c_nom_required_expr);
    }

    /// <summary>Eq. 4.1 over the provided cover — a verdict is the inequality against the required value.</summary>
    private static CoverAdequacyResult Compute(
        Length c_provided,
        ExposureClass exposureClass,
        DurabilityInputParameters durability,
        CoverBond bond,
        IEurocode2NationalAnnex na,
        Length? cNomRequiredOverride,
        CoverPiece piece,
        CalcValue<Length>? splittingCover,
        Expr? providedCoverDerivation,
        BesideOtherPieces? beside)
    {
        // Reaching here with an unmodelled steel type is a misuse, so it throws rather than
        // returning a result.
        NominalCover nominalCover =
            NominalCoverChain(exposureClass, durability, bond, na, cNomRequiredOverride, piece,
                              splittingCover, beside)
            ?? throw new InvalidOperationException(
                   $"CoverAdequacyCalculator.Compute requires a Modelled durability cover for {bond.ToSteelType()} steel " +
                   $"under '{na.Name}'; a NotModelled (unverified prestressing) element must be filtered out by " +
                   "ComputeGoverning, never computed here.");
        StepExpr c_nom_required_expr = nominalCover.C_nom_required_expr;
        CalcValue<Length> c_nom_required_mm = c_nom_required_expr.AsCalcValue<Length>();

        // A link's derivation shows how the value arose. For example, a 40 mm bar cover less an 8
        // mm link gives 32 mm.
        StepExpr c_nom_provided_expr = Expr.Step(
            piece.ProvidedCoverSymbol, providedCoverDerivation ?? new Const(c_provided.Millimeters),
            piece.ProvidedCoverTitle, UnitConversion.Millimeters) with
            {
                EurocodeRef = "EC2 4.4.1",
            };
        CalcValue<Length> c_nom_provided_mm = c_nom_provided_expr.AsCalcValue<Length>();

        // The ratio's own witness — `η = c_nom,required / c_nom,provided` (dimensionless), beside other pieces η with
        // the piece's subscript.
        NamedExpr utilizationNamed = Expr.Named(
            Symbol("η", piece, beside),
            c_nom_required_expr / c_nom_provided_expr,
            2,
            1);

        // A zero or negative provided cover gives an infinite ratio, so that element displaces
        // every finite ratio. Two such elements tie, because infinity equals infinity.
        double utilization_ratio = c_nom_provided_mm.Value.Millimeters > 0.0
            ? c_nom_required_mm.Value.Millimeters / c_nom_provided_mm.Value.Millimeters
            : double.PositiveInfinity;

        // Judge compares raw millimetres with the 0.1 mm tolerance, so a pass can carry η just
        // above 1. For example, 34.95 mm provided against 35 mm required passes, yet η = 35 /
        // 34.95 ≈ 1.0014.
        CoverVerdict verdict = Judge(c_nom_provided_mm.Value.Millimeters, c_nom_required_mm.Value.Millimeters);

        return new CoverAdequacyResult(
            nominalCover.C_min_b,
            nominalCover.C_min,
            nominalCover.DeltaC_dev,
            c_nom_required_mm,
            c_nom_provided_mm,
            utilizationNamed,
            utilization_ratio,
            verdict)
        {
            Piece = piece,
        };
    }

    /// <summary>
    /// These are the steps shared by every piece when more than one piece is judged, so each
    /// piece's chain refers to the same tolerance and durability terms.
    /// </summary>
    private sealed record BesideOtherPieces(
        StepExpr ExecutionTolerance, IReadOnlyList<(SteelType Steel, StepExpr DurabilityCover)> DurabilityCovers)
    {
        /// <summary>The steps beside the piece, in the order their terms read in eq. 4.1.</summary>
        public IReadOnlyList<Expr> Terms =>
            [.. DurabilityCovers.Select(d => d.DurabilityCover), ExecutionTolerance];

        /// <summary>
        /// Single throws when the steel type was not passed to Of, or appears more than once. Of
        /// removes duplicates and is given the steel of every piece's worst element.
        /// </summary>
        public StepExpr DurabilityCover(SteelType steel) => DurabilityCovers.Single(d => d.Steel == steel).Item2;

        /// <summary>The shared steps over the distinct steel types judged.</summary>
        public static BesideOtherPieces Of(
            IReadOnlyList<SteelType> steels,
            ExposureClass exposureClass,
            DurabilityInputParameters durability,
            IEurocode2NationalAnnex na)
        {
            // Distinct runs before the sort. Ordering by the boolean puts false first, so
            // non-prestressing steel comes before prestressing, and the stable sort keeps
            // first-seen order within each group.
            var distinct = steels.Distinct().OrderBy(steel => steel == SteelType.Prestressing).ToList();
            // The prestressing durability step takes the "p" suffix only when another steel type
            // sits beside it. A lone prestressing type keeps the plain symbol.
            return new BesideOtherPieces(
                CoverAdequacyCalculator.ExecutionToleranceStep(na),
                [.. distinct.Select(steel => (
                    steel,
                    CoverAdequacyCalculator.DurabilityCoverStep(
                        na.GetMinimumCoverDurability(exposureClass, durability, steel) as CoverDurability.Modelled
                            ?? throw new InvalidOperationException(
                                   $"A judged piece of {steel} steel has no modelled durability cover under '{na.Name}'."),
                        distinct.Count > 1 && steel == SteelType.Prestressing ? SymbolDef.Natural("c_min,dur").WithSubscriptSuffix("p") : SymbolDef.Natural("c_min,dur"))))]);
        }
    }

    /// <summary>
    /// C_min_b is null whenever the chain has no bond-cover step.
    /// </summary>
    private sealed record NominalCover(
        CalcValue<Length>? C_min_b,
        CalcValue<Length> C_min,
        CalcValue<Length> DeltaC_dev,
        StepExpr C_nom_required_expr);
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>
/// Orchestrates all <see cref="DesignCheckType"/>s over the load cases of a section check.
/// </summary>
public static partial class SectionCheckEngine
{
    /// <summary>
    /// The lines ahead of the value: which fire combinations this rule does not read as a
    /// column alone, and which row reads them.
    /// </summary>
    private static IEnumerable<string> FlexuralRegime(
        SectionCheckInput basis, IReadOnlyList<IDesignCase> fireCases, FireRow flexuralRow)
    {
        // Fire cases fall into three groups: not a compression member, compression with bending,
        // and pure compression. The last group gets no line.
        var excluded = fireCases
            .Where(lc => !IsCompressionMember(basis, lc))
            .Select(lc => lc.Name).ToList();

        // An empty group adds no line.
        if (excluded.Count > 0)
            yield return FireCheckCopy.NotCompressionMemberReadByRow(excluded, flexuralRow.Name,
                flexuralRow.HasTable);

        var beside = fireCases.Where(lc => IsCompressionMember(basis, lc) && !IsPureCompressionMember(basis, lc))
            .Select(lc => lc.Name).ToList();

        if (beside.Count > 0)
            yield return FireCheckCopy.BendingAlsoReadByRow(beside,
                flexuralRow.Name, flexuralRow.HasTable);
    }

    private static DesignCheckResult? BracingDoor(
        CheckContext<SectionCheckInput, IDesignCase> ctx, FireSectionReading fire)
    {
        if (fire.Bracing is not { } bracing)
            return ctx.MissingInput(NoBracingReason);

        // The switch has no default arm, so a Bracing value not listed here throws
        // SwitchExpressionException.
        return bracing switch
        {
            Bracing.Braced => null,
            Bracing.Unbraced => ctx.NotImplemented(
                "Not verified: EN 1992-1-2 tabulates columns and walls in braced structures, and the Swedish " +
                "annex adds no tables for unbraced ones (§5.3.1 Note).")
        };
    }

    /// <summary>
    /// The ULS case with the largest axial compression, or null when no ULS case compresses
    /// the section.
    /// </summary>
    private static IDesignCase? LargestUlsCompression(CheckContext<SectionCheckInput, IDesignCase> ctx) =>
        LargestUlsCompression(RegimeBasis(ctx.Basis), ctx.ResistanceCases());

    /// <summary>
    /// MaxBy returns null on an empty sequence because TCase is a reference type. On ties it keeps
    /// the first case found.
    /// </summary>
    internal static TCase? LargestUlsCompression<TCase>(ForceRegimeBasis regime, IEnumerable<TCase> ulsCases)
        where TCase : class, IDesignCase =>
        ulsCases.Where(lc => regime.Of(lc).IsCompressed)
            .MaxBy(lc => Math.Abs(lc.Forces.N_kN));

    /// <summary>
    /// Names the smaller-eccentricity ULS case when its eccentricity is smaller than the
    /// fire case's — the case the method does not answer with — and null otherwise.
    /// </summary>
    private static string? SmallerUlsEccentricity(IDesignCase uls, IDesignCase fire, bool aboutY, double e_fi_mm)
    {
        var ulsM = aboutY ? uls.Forces.My_kNm : uls.Forces.Mx_kNm;
        // Only the magnitudes are compared. A difference within the tolerance returns null, the
        // same as a larger ULS eccentricity.
        var ulsEccentricity_mm = Math.Abs(ulsM) / Math.Abs(uls.Forces.N_kN) * NibStrip_mm;
        return ulsEccentricity_mm < e_fi_mm - PureTensionMomentToleranceKNm
            ? FireCheckCopy.LoadLevelAtSmallerEccentricity(ulsEccentricity_mm, uls.Name, e_fi_mm, fire.Name)
            : null;
    }

    /// <summary>
    /// The load level in fire μ_fi (EN 1992-1-2 §5.3.2(3)), as a composed line.
    /// </summary>
    private static StepExpr LoadLevelInFire(double n_Ed_fi, double n_Ed, string forceUnit)
    {
        const string Symbol = "μ_fi";

        var ratio = Expr.Var("N_Ed,fi", n_Ed_fi, forceUnit) with { Label = "design axial force in fire" }
                    / (Expr.Var("N_Ed", n_Ed, forceUnit) with { Label = "design axial force" });

        return Expr.Step(Symbol, ratio, "Load level in fire", UnitConversion.Dimensionless, 2)
                   with { EurocodeRef = "EN 1992-1-2 §5.3.2(3)", Explanation =
                          "$N_{Ed}$ is the largest ULS compression (EN 1992-1-2 §5.3.2(3) Note), which " +
                          "holds where the section resists it with its second-order moment." };
    }

    /// <summary>
    /// Eq (5.8b)'s first-order eccentricity in fire, as a composed line. No minimum
    /// eccentricity is added.
    /// </summary>
    private static StepExpr FireEccentricity(double m_kNm, double n_kN, PerMetreUnits units)
    {
        const string Symbol = "e";

        var ratio = Expr.Var("M_0Ed,fi", Math.Abs(m_kNm), units.MomentLabel)
                        with { Label = "first-order moment in fire" }
                    / (Expr.Var("N_0Ed,fi", Math.Abs(n_kN), units.ForceLabel)
                        with { Label = "first-order axial force in fire" });

        return Expr.Step(Symbol, ratio, "First-order eccentricity in fire", UnitConversion.Metres_to_mm, 1)
                   with { EurocodeRef = "EN 1992-1-2 Eq. (5.8b)", Explanation =
                          "$M_{0Ed,fi}$ as combined, with no minimum eccentricity added." };
    }

    /// <summary>
    /// One condition of the method as the checker sees it: the line that states it, the two
    /// sides of the comparison, and the provision that owns it. <paramref name="strict"/>
    /// makes the comparison strict.
    /// </summary>
    private static LimitCheck Holds(string line, Expr subject, Expr limit, string reference, bool strict = false)
    {
        // The operator records the outcome, so a failed strict test shows as AtOrAbove and a
        // failed non-strict one as StrictlyAbove. With A_c = 160000 mm², an A_s of exactly 6400
        // mm² fails the strict 4 % condition.
        var holds = strict ? subject.Evaluate() < limit.Evaluate() : subject.Evaluate() <= limit.Evaluate();

        var op = strict
            ? (holds ? LimitOperator.LessThan : LimitOperator.GreaterOrEqual)
            : (holds ? LimitOperator.LessOrEqual : LimitOperator.GreaterThan);

        return new LimitCheck(line, subject, op, limit, reference);
    }

    /// <summary>
    /// A line counts as met only through the two operators Holds gives a passing comparison, so Met
    /// depends on that mapping.
    /// </summary>
    private static bool Met(LimitCheck line) =>
        line.Op is LimitOperator.LessOrEqual or LimitOperator.LessThan;

    /// <summary>
    /// The fire resistance of a column by EN 1992-1-2 §5.3.2: Method A where its conditions
    /// hold, otherwise Method B.
    /// </summary>
    private static DesignCheckResult CalculateColumnFireCheck(
        SectionCheckInput basis, RichResultsBuilder rich, ColumnFireOutline outline, FireRow flexuralRow,
        FireClass fireClass, CancellationToken ct)
    {
        var ctx = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.FireColumn);

        var fire = basis.Project.FireSection.Value;

        var fireCases = FireCases(ctx);

        // With no fire combination at all, the check reports missing input rather than "not
        // required".
        if (fireCases.Count == 0)
            return ctx.MissingInput(NoFireCombinationReason);

        // ν_d > 0.1 at the persistent f_cd (EN 1998-1 §5.1.2) is what keeps the section in the
        // fire scan.
        var qualifying = fireCases.Where(lc => IsSeismic(basis, lc) && ExceedsLowSeismicLimit(basis, lc)).ToList();

        if (qualifying.Count == 0)
            return ctx.NotRequired(
                "No fire combination compresses the section to $\\nu_d$ > 0.1 at the persistent $f_{cd}$ " +
                "(EN 1998-1 §5.1.2).");

        // Bracing is checked only after the seismic filter, so a section that needs no check is
        // never reported as missing bracing.
        if (BracingDoor(ctx, fire) is { } bracing)
            return bracing;

        if (fire.BucklingLengthInFire_m is not { } sectionDepth)
            return ctx.MissingInput(NoBucklingLengthReason);

        var bars = fire.Bars.Select(b => b.ToSteelLevel(outline)).ToList();
        var tendons = fire.Tendons.Select(t => t.ToSteelLevel(outline)).ToList();

        // At least one bar or tendon is needed. The areas and notations below read both.
        if (bars.Count + tendons.Count == 0)
            return ctx.MissingInput(NoReinforcementReason);

        if (tendons.Count > 0 && PostTensioned(fire.Tensioning) is { } forbidden)
            return ctx.NotImplemented(forbidden);

        // The first combination that bends about both axes ends the check, before any case is
        // read.
        if (qualifying.FirstOrDefault(lc => Bends(lc.Forces.Mx_kNm) && Bends(lc.Forces.My_kNm)) is { } biaxial)
            return ctx.NotImplemented(FireCheckCopy.BiaxialColumn(biaxial.Name));

        var units = PerMetreUnits.For(basis.Project.IsSlab);

        // First-order, as found — the engine applies no second-order amplification of its own.
        if (LargestUlsCompression(ctx) is not { } u)
            return ctx.MissingInput(NoUlsCompressionReason);

        var code = basis.DesignCode;
        var nationalAnnex = code.NationalAnnex;

        var barArea_mm2 = bars.Sum(b => b.Area.SquareMillimeters);
        var tendonArea_mm2 = tendons.Sum(t => t.Area.SquareMillimeters);

        var width = Expr.Var("b", outline.B, "mm") with { Label = "smallest column dimension" };

        var section = new ColumnFireSection(
            outline,
            B: width,
            A_c: Expr.Var("A_c", outline.A_c, "mm²") with { Label = "concrete area" },
            A_s: Expr.Var("A_s", barArea_mm2, "mm²") with { Label = "longitudinal reinforcement area" },
            F_cd: MaterialExprs.Fcd(code.Version,
                    UnitsNet.Pressure.FromMegapascals(basis.ConcreteGrade
                        .Fck_MPa), nationalAnnex,
                    nationalAnnex.GammaConcrete)
                .Expr,
            F_yd: MaterialExprs.Fyd(basis.Project.ReinforcementFyk,
                code.GetSteelSafetyFactor()).Expr,
            Lambda_fi: Expr.Step("λ_fi", Expr.Var("l_0,fi", sectionDepth * NibStrip_mm, "mm")
                                               with { Label = "effective length in fire" }
                                           / outline.I(width),
                "Slenderness in fire", UnitConversion.Dimensionless, 1) with
            { EurocodeRef = "EN 1992-1-2 Eq. (5.8c)" },
            Bars: bars,
            BarNotation: FireSteelNotation.Bars(tendons.Count > 0 && bars.Count > 0 ? "s" : null));

        // The reinforcement ratio reads bars and tendons together.
        var reinforcementArea = bars.Count == 0
            ? Expr.Var("A_p", tendonArea_mm2, "mm²") with { Label = "tendon area" }
            : tendons.Count == 0
                ? section.A_s
                : section.A_s + (Expr.Var("A_p", tendonArea_mm2, "mm²") with { Label = "tendon area" });

        // Kept in metres so the 3 m limit compares like units. The slenderness line reads the same
        // value scaled to mm.
        var effectiveLength = Expr.Var("l_0,fi", sectionDepth, "m") with { Label = "effective length in fire" };

        // Steel notation for the tendons where the column has both bars and tendons.
        var tendonNotation = FireSteelNotation.Strands(tendons.Count > 0 && bars.Count > 0 ? "p" : null);

        var prestressing = FireSteel.For(EC2PrestressingSteel.GradeByName(fire.StrandGrade));

        var results = new Dictionary<Guid, FireAxisDistanceResult>();
        var walked = new List<string>();
        // Set once any combination is read by Method B. It gates the §5.3.3(4) note below.
        var method = false;

        // Overwritten by each combination read, so the value stored at the end comes from the last
        // one. A table cell without an axis distance leaves it null.
        var barAxisDistance_mm = (double?)null;

        foreach (var uls in qualifying)
        {
            // Cancellation is checked once per combination, before any reading starts.
            ct.ThrowIfCancellationRequested();

            var n_Ed_fi = Math.Abs(uls.Forces.N_kN);

            // Bending about y alone is read about y; otherwise the combination is read about x.
            var aboutY = !Bends(uls.Forces.Mx_kNm) && Bends(uls.Forces.My_kNm);
            // Despite its name, this holds the moment about the chosen axis, not a force.
            var axial = aboutY ? uls.Forces.My_kNm : uls.Forces.Mx_kNm;

            var eccentricity = FireEccentricity(axial, uls.Forces.N_kN, units);

            // Where the largest ULS compression acts at a smaller eccentricity than the fire
            // combination, the load level of Table 5.2a is not verified.
            if (SmallerUlsEccentricity(u, uls, aboutY, eccentricity.Evaluate()) is {} reason)
            {
                return ctx.NotImplemented(reason);
            }

            // μ_fi = N_Ed,fi / N_Ed, for example 600 kN / 1000 kN = 0.60.
            var loadLevel = LoadLevelInFire(n_Ed_fi, Math.Abs(u.Forces.N_kN), units.ForceLabel);

            walked.Add(FireCheckCopy.ReadAsColumn(n_Ed_fi, units.ForceLabel, uls.Name,
                eccentricity.Evaluate(), section.Lambda_fi.Evaluate(),
                loadLevel.Evaluate()));

            // Method A's conditions (EN 1992-1-2 §5.3.2(2) and Table 5.2a).
            var method_A = new[]
            {
                Holds("Method A: buckling length in fire", effectiveLength, new Const(FireColumnTable.MethodAMaxBucklingLength_m, "m"),
                    "EN 1992-1-2 §5.3.2(2)"),
                Holds("Method A: first-order eccentricity", eccentricity,
                    FireColumnTable.MethodAMaxEccentricityRatio * (Expr.Var("h", outline.Depth(aboutY), "mm") with { Label = "section depth" }),
                    "EN 1992-1-2 §5.3.2(2)"),
                Holds("Method A: reinforcement ratio", reinforcementArea, FireColumnTable.MethodAMaxSteelRatio * section.A_c,
                    "EN 1992-1-2 §5.3.2(2)", strict: true),
                Holds("Method A: load level in fire", loadLevel, new Const(TableLoadLevel, null),
                    "EN 1992-1-2 Table 5.2a")
            };

            var missedMethodA = method_A.Where(l => !Met(l)).ToList();

            // All four conditions can hold and the table can still give no cell. That case falls
            // through to Method B with the eight-bar line recorded as the reason.
            if (missedMethodA.Count == 0)
            {
                var tab = FireColumnTable.MethodA(fireClass.Duration, loadLevel, width, bars.Count);

                if (tab is not null)
                {
                    var tableLines = method_A.ToList();

                    // Where the table read the eight-bar cell, the bar count that allowed it is
                    // shown with the verdict.
                    if (tab.ReadsEightBarCell)
                    {
                        tableLines.Add(new LimitCheck("Bars for the combination",
                            Expr.Var("n_bars", bars.Count, null) with { Label = "number of longitudinal bars" },
                            LimitOperator.GreaterOrEqual, new Const(8, null), "EN 1992-1-2 Table 5.2a"));
                    }

                    results[uls.Id] = ColumnVerdict(tab, width, axis => FireAxisDistance.Check(axis, new FireAxisAdjustment.None(), [.. bars, .. tendons], section.BarNotation), tableLines);

                    barAxisDistance_mm = tab.A_tab?.Evaluate();
                    // A table read settles the combination, so Method B is skipped.
                    continue;
                }

                // The table has no cell for fewer than eight bars.
                missedMethodA.Add(new LimitCheck("Bars for the combination",
                    Expr.Var("n_bars", bars.Count, null) with { Label = "number of longitudinal bars" },
                    LimitOperator.LessThan, new Const(8, null), "EN 1992-1-2 Table 5.2a"));
            }

            // Method B is not read for prestressed columns.
            if (tendons.Count > 0)
            {
                // missedMethodA is never empty here: either a Method A condition failed, or the
                // table had no cell and the eight-bar line was added.
                return ctx.NotImplemented(FireCheckCopy.PrestressedOutsideMethodA(missedMethodA[0].Description));
            }

            switch (MethodBRead(section, fireClass, uls, eccentricity, missedMethodA, units))
            {
                case ColumnFireRead.Read(var verdict, var axisDistance_mm):
                    results[uls.Id] = verdict;
                    barAxisDistance_mm = axisDistance_mm;
                    method = true;
                    continue;
                case ColumnFireRead.NotVerified(var notVerified):
                    return ctx.NotImplemented(notVerified);
            }
        }

        var notation = FireSteelNotation.Bars(tendons.Count > 0 ? "s" : null);

        var notes = new List<string>(walked);
        notes.AddRange(FlexuralRegime(basis, fireCases, flexuralRow));
        // Notes keep this order: one line per combination read, then the flexural lines, then the
        // fixed lines.
        notes.Add("Read as exposed on more than one side.");

        if (IsSeparating(fireClass))
        {
            notes.Add("REI is read as R: a column has no separating function.");
        }

        // Spread along the sides above R 90 with $A_s \geq 0.02A_c$ (EN 1992-1-2 §5.3.3(4))
        // — a provision on the bars' placement, which a centroid read cannot see.
        if (method && (int)fireClass.Duration > 90 && barArea_mm2 >= 0.02 * outline.A_c)
        {
            notes.Add(
                "With $A_s \\geq 0.02 A_c$ above R 90 the bars are to be spread evenly along the sides " +
                "(EN 1992-1-2 §5.3.3(4)); their placement is not verified.");
        }

        // Stored even when null, so no value from an earlier run is left behind.
        rich.FireColumnBarAxisDistance_mm = barAxisDistance_mm;

        return CheckRunner<SectionCheckInput, IDesignCase>.RankToRowRequired(
            ctx, qualifying, c => results[c.Id], string.Join(" ", notes), ct);
    }

    /// <summary>
    /// The headline verdict the column method's table reads carry: the built axis distance
    /// against the one this column needs, and the column width against the table's minimum.
    /// </summary>
    private static FireAxisDistanceResult ColumnVerdict(
        FireColumnTableRead read, Expr b, Func<StepExpr, FireAxisDistanceResult> axis, IEnumerable<LimitCheck> lines) =>
        FireAxisDistanceResult.Front([
            .. read.A_tab is {} tab ? new[] { axis(tab) } : [],
            FireAxisDistanceResult.Of(read.B_min, b, "Column width")
        ], lines);
}

/*
 * Checks reinforced concrete columns and walls for fire resistance against EN 1992-1-2 tables.
 * MethodBRead turns a column's section values into expressions for ω, N_Rd,0 and the load level.
 * It rejects values outside the ranges the tables cover, picks an eccentricity band, reads the
 * table, and gathers the limit checks that explain the verdict. CalculateWallFireCheck stops at
 * the first missing or unsupported input in a fixed order. It then reads Table 5.4 for each
 * compressing fire combination and ranks the results. The rectangular-wall and slab-strip entry
 * points turn their steel into distances to the nearer face and pass them, with a thickness and a
 * bending axis, to CalculateWallFireCheck.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.LoadCases;
using MathNet.Numerics.LinearAlgebra.Double;
using UnitsNet;
using UnitsNet.Units;
namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    /// <summary>
    /// Reads a column in fire from Table 5.2b (Method B) or from Annex C of EN 1992-1-2, after
    /// checking ω, the load level, the slenderness, the width and the first-order eccentricity
    /// against the ranges the tables cover.
    /// </summary>
    private static SectionCheckEngine.ColumnFireRead MethodBRead(
        SectionCheckEngine.ColumnFireSection s,
        FireClass fireClass,
        IDesignCase lc,
        StepExpr e,
        IReadOnlyList<LimitCheck> gates,
        PerMetreUnits units)
    {
        // ω = A_s·f_yd / (A_c·f_cd), shown to two decimals; for example, 400 kN of steel over 2000
        // kN of concrete gives ω = 0.20.
        var omega = Expr.Step("ω", (s.A_s * s.F_yd / (s.A_c * s.F_cd)),
                "Mechanical reinforcement ratio", UnitConversion.Dimensionless, 2) with
            { EurocodeRef = "EN 1992-1-2 §5.3.3(2)" };
        var nRd0 = Expr.Step("N_Rd,0",
                        (s.A_c * s.F_cd + s.A_s * s.F_yd),
                        "Axial resistance at normal temperature", UnitConversion.Newtons_to_kN, 1);
        // Only the magnitude of N is used, so the sign of the axial force does not change the load
        // level.
        var n0Ed = (Expr.Var("N_0Ed,fi", Math.Abs(lc.Forces.N_kN), units.ForceLabel) with
            { Label = "first-order axial force in fire" });
        // The denominator scales N_Rd,0 by TableLoadLevel; for example, if TableLoadLevel × N_Rd,0
        // = 2000 kN and N_0Ed,fi = 1000 kN, then n = 0.50.
        var xi = Expr.Step("n", n0Ed / (new Const(TableLoadLevel) * nRd0),
                "Load level at normal temperature", UnitConversion.Dimensionless, 2) with
            { EurocodeRef = "EN 1992-1-2 Eq. (5.8a)" };
        double w = omega.Evaluate();
        double lam = s.Lambda_fi.Evaluate();
        double width = s.Outline.B;
        double load = xi.Evaluate();
        // The gates run in this order and only the first failure is reported, so a column failing
        // several ranges shows just the ω message.
        if (w < FireColumnTable.Omegas[0] || w > FireColumnTable.Omegas[^1])
            return new SectionCheckEngine.ColumnFireRead.NotVerified(FireCheckCopy.OmegaOutsideAnnexC(w));
        if (load > TableLoadLevel)
            return new SectionCheckEngine.ColumnFireRead.NotVerified(
                FireCheckCopy.LoadLevelAboveAnnexC(load, lc.Name));
        if (s.Lambda_fi.Evaluate() > FireColumnTable.AnnexCMaxSlenderness)
            return new SectionCheckEngine.ColumnFireRead.NotVerified(
                FireCheckCopy.SlendernessBeyondAnnexC(s.Lambda_fi.Evaluate()));
        if (width > FireColumnTable.AnnexCMaxWidth_mm)
            return new SectionCheckEngine.ColumnFireRead.NotVerified(FireCheckCopy.WidthBeyondAnnexC(width));
        var b = s.B;
        // eMax takes the smaller of the ratio times b and the absolute cap, eHigh does the same,
        // and eLow takes the larger of its two.
        var eMax = Expr.Min(FireColumnTable.MethodBMaxEccentricityRatio * b, Expr.Var("e_max", FireColumnTable.MethodBMaxEccentricity_mm, "mm") with
            { Label = "Method B eccentricity cap" });
        var eLow = Expr.Max(FireColumnTable.LowEccentricityRatio * b, Expr.Var("e_low", FireColumnTable.LowEccentricity_mm, "mm") with
            { Label = "low band minimum eccentricity" });
        var eHigh = Expr.Min(FireColumnTable.HighEccentricityRatio * b, Expr.Var("e_high", FireColumnTable.HighEccentricity_mm, "mm") with
            { Label = "high band eccentricity cap" });
        double e1 = e.Evaluate();
        // Method B (Table 5.2b) applies only when both the slenderness and the eccentricity sit
        // inside its limits, and it then reads the Moderate band. Otherwise the eccentricity picks
        // the first Annex C band whose bound it meets, checked in the order Low, Moderate, High.
        bool upperBand = lam <= FireColumnTable.MethodBMaxSlenderness && e1 <= eMax.Evaluate();
        ColumnEccentricity? band = upperBand ? ColumnEccentricity.Moderate
                                 : e1 <= eLow.Evaluate() ? ColumnEccentricity.Low
                                 : e1 <= eMax.Evaluate() ? ColumnEccentricity.Moderate
                                 : e1 <= eHigh.Evaluate() ? ColumnEccentricity.High
                                 : null;
        // An eccentricity above eHigh leaves no band, and the column is not verified for this
        // case.
        if (band is not { } gotBand) return new SectionCheckEngine.ColumnFireRead.NotVerified(
            FireCheckCopy.EccentricityBeyondAnnexC(e1, lc.Name));
        // eCap is the bound of the chosen band, so the eccentricity check below tests e against
        // the same limit that selected the band.
        var eCap = band is ColumnEccentricity.Low ? eLow : band is ColumnEccentricity.High ? eHigh : eMax;
        FireColumnTableRead read = FireColumnTable.MethodB(fireClass.Duration, gotBand, omega,
            xi, s.Lambda_fi, b);
        // A null read means the table asks for a width above 600 mm.
        if (read is null)
            return new SectionCheckEngine.ColumnFireRead.NotVerified(
                "Not verified: the table asks a width above 600 mm, which needs a special assessment of buckling (EN 1992-1-2 Table 5.2b, footnote (1)).");
        string annexC = upperBand ? "EN 1992-1-2 Table 5.2b" : "EN 1992-1-2 Annex C";

        // On the Annex C path the two Method B limits are built here. Only those for which Met
        // returns false are kept, which records why Method B was left.
        List<LimitCheck> elsewhere = upperBand
        ? []
        :
        [
            Holds("Method B: slenderness in fire", s.Lambda_fi, new Const(FireColumnTable.MethodBMaxSlenderness), "EN 1992-1-2 §5.3.3(2)"),
            Holds("Method B: first-order eccentricity", e, eMax, "EN 1992-1-2 §5.3.3(2)")
        ];
        // The gates are copied into a new list, so adding checks never changes the caller's list.
        var ruled = new List<LimitCheck>(gates);
        ruled.AddRange(elsewhere.Where(l => !Met(l)));
        // The slenderness check uses whichever limit admitted the path: the Method B limit on
        // Table 5.2b, or the Annex C maximum otherwise.
        ruled.Add(upperBand
            ?new LimitCheck("Method B: slenderness in fire", s.Lambda_fi,
                LimitOperator.LessOrEqual, new Const(FireColumnTable.MethodBMaxSlenderness), "EN 1992-1-2 §5.3.3(2)")
            :new LimitCheck(
                "Slenderness in fire", s.Lambda_fi,
                LimitOperator.LessOrEqual, new Const(FireColumnTable.AnnexCMaxSlenderness), "EN 1992-1-2 Annex C(1)"));
        ruled.Add(new LimitCheck(upperBand ? "Method B: first-order eccentricity" : "First-order eccentricity", e,
            LimitOperator.LessOrEqual, eCap, upperBand ? "EN 1992-1-2 §5.3.3(2)" : annexC));
        ruled.Add(new LimitCheck("Load level", xi, LimitOperator.LessOrEqual,
            new Const(TableLoadLevel), annexC));
        ruled.Add(new LimitCheck("Mechanical reinforcement ratio", omega, LimitOperator.GreaterOrEqual,
            new Const(FireColumnTable.Omegas[0]), annexC));
        ruled.Add(new LimitCheck("Mechanical reinforcement ratio", omega,
            LimitOperator.LessOrEqual, new Const(FireColumnTable.Omegas[^1]), annexC));
        ruled.Add(new LimitCheck("Width", b, LimitOperator.LessOrEqual,
            new Const(FireColumnTable.AnnexCMaxWidth_mm, "mm"), "EN 1992-1-2 Annex C(1)"));
        // The axis-distance check takes no adjustment and measures the section's own bars;
        // ColumnVerdict decides when to call it.
        Func<StepExpr, FireAxisDistanceResult> axisCheck = a_tab => FireAxisDistance.Check(a_tab,
                new FireAxisAdjustment.None(), s.Bars, s.BarNotation);
        // The tabulated axis distance is passed as a number, or null when the read carries none.
        return new SectionCheckEngine.ColumnFireRead.Read(
            ColumnVerdict(read, b, axisCheck, ruled), read.A_tab?.Evaluate());
    }

    /// <summary>
    /// EN 1992-1-2 §5.4.2(1) / Table 5.4 for a reinforced wall: every compressing fire combination
    /// is read for the axis distance and the minimum wall thickness at its load level in fire.
    /// </summary>
    private static DesignCheckResult CalculateWallFireCheck(
        SectionCheckInput basis,
        RichResultsBuilder rich,
        double t,
        IReadOnlyList<FireSteelLevel> bars,
        bool hasTendons,
        bool aboutY,
        FireRow flexuralRow,
        FireClass fireClass,
        CancellationToken ct)
    {
        // The gates below run in a fixed order and each returns at once. Missing fire combinations
        // come first, then no compression, bracing, clear height, exposure, tendons, bars,
        // in-plane moment and ULS compression.
        var ctx = CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.FireWall);
        FireSectionReading fire = basis.Project.FireSection.Value;
        List<IDesignCase> fireCases = FireCases<SectionCheckInput, IDesignCase>(ctx);
        if (fireCases.Count == 0)
            return ctx.MissingInput(NoFireCombinationReason);
        // Combinations that do not compress the wall are dropped here and get no reading.
        List<IDesignCase> compressed = fireCases.Where(c => CompressesWall(basis, c)).ToList();
        if (compressed.Count == 0)
            return ctx.NotRequired(
                "No fire combination compresses the section to $\\nu_d$ > 0.1 at the persistent $f_{cd}$ (EN 1998-1 §5.1.2).");
        DesignCheckResult? door = BracingDoor(ctx, fire);
        if (door is not null)
            return door;
        if (fire.BucklingLengthInFire_m is not { } clearHeight_m)
            return ctx.MissingInput(NoClearHeightReason);
        if (fire.WallExposure is not { } exposure)
            return ctx.MissingInput(NoWallExposureReason);
        if (hasTendons)
            return ctx.NotImplemented(
                "Not verified: Table 5.4 covers reinforced walls, and the section holds prestressing steel (EN 1992-1-2 §5.4.2(1)).");
        if (bars.Count == 0)
            return ctx.MissingInput(basis.Project.IsSlab ? NoSlabLayersReason : NoReinforcementReason);
        var units = PerMetreUnits.For(basis.Project.IsSlab);
        // A single compressing combination with an in-plane moment stops the whole wall check.
        IDesignCase? inPlane = compressed.FirstOrDefault(c => CarriesInPlaneMoment(c, aboutY));
        if (inPlane is not null)
            return ctx.NotImplemented(FireCheckCopy.WallInPlaneMoment(aboutY ? "x" : "y",
                InPlaneMoment(inPlane, aboutY), units.MomentLabel, inPlane.Name));
        // The largest ULS compression is the reference for every combination's load level in fire.
        IDesignCase? uls = LargestUlsCompression(ctx);
        if (uls is null)
            return ctx.MissingInput(NoUlsCompressionReason);
        var thickness = Expr.Var("t", t, "mm") with { Label = "wall thickness" };
        // NibStrip_mm turns the clear height into the millimetre length l_0,fi; for example, 3000
        // mm over a 200 mm wall gives 15.
        Expr slenderness = (Expr.Var("l_0,fi", clearHeight_m * NibStrip_mm, "mm") with
            { Label = "effective length in fire" }) / thickness;
        // Above 40 the check stops before any reading, so the limit check built next is only shown
        // for walls within it.
        if (slenderness.Evaluate() > 40)
            return ctx.NotImplemented(FireCheckCopy.WallTooSlender(slenderness.Evaluate()));
        var slendernessCheck = new LimitCheck("Clear height over thickness", slenderness,
            LimitOperator.LessOrEqual, new Const(40), "EN 1992-1-2 §5.4.1(3)");
        FireSteelNotation notation = FireSteelNotation.Bars(null);
        var results = new Dictionary<Guid, FireAxisDistanceResult>();
        var readings = new List<string>();
        // Cancellation is checked once per combination, and any unsupported case ends the whole
        // check rather than skipping that combination.
        foreach (IDesignCase fc in compressed)
        {
            ct.ThrowIfCancellationRequested();
            double n = Math.Abs(fc.Forces.N_kN);
            // The moment is taken about the axis chosen by aboutY, which the callers set from the
            // wall's orientation.
            double eccentricity = FireEccentricity(aboutY ? fc.Forces.My_kNm : fc.Forces.Mx_kNm,
                fc.Forces.N_kN, units).Evaluate();
            string? eccentricityReason = SmallerUlsEccentricity(uls, fc, aboutY, eccentricity);
            if (eccentricityReason is not null)
                return ctx.NotImplemented(eccentricityReason);
            // The load level is this combination's |N| against the ULS |N|, and it must not exceed
            // TableLoadLevel.
            StepExpr loadLevel = LoadLevelInFire(n, Math.Abs(uls.Forces.N_kN), units.ForceLabel);
            if (loadLevel.Evaluate() > TableLoadLevel)
                return ctx.NotImplemented(FireCheckCopy.LoadLevelAboveWallTable(loadLevel.Evaluate(), fc.Name));
            readings.Add(FireCheckCopy.ReadAsWall(n, units.ForceLabel, fc.Name, eccentricity, loadLevel.Evaluate()));
            // Each combination stores two readings under its Id: the tabulated axis distance and
            // the wall thickness against T_min. The load-level and slenderness checks are stored
            // with them.
            results[fc.Id] = FireAxisDistanceResult.Front(
            [
                FireAxisDistance.Check(FireWallTable.A_tab(fireClass.Duration, exposure, loadLevel),
                    new FireAxisAdjustment.None(), bars, notation),
                FireAxisDistanceResult.Of(FireWallTable.T_min(fireClass.Duration, exposure, loadLevel),
                    thickness, "Wall thickness")
            ],
            [
                new LimitCheck("Load level in fire", loadLevel, LimitOperator.LessOrEqual,
                    new Const(TableLoadLevel), "EN 1992-1-2 Table 5.4"),
                slendernessCheck
            ]);
        }
        // The notes keep this order: the per-combination readings, then the flexural regime, then
        // the fixed remarks.
        var notes = new List<string>();
        notes.AddRange(readings);
        notes.AddRange(FlexuralRegime(basis, fireCases, flexuralRow));
        notes.Add("The clear height is read from the Fire page.");
        notes.Add("Each bar's axis distance is measured to the nearer face.");
        if (!IsSeparating(fireClass))
            notes.Add("Table 5.4 prints REI classes; R reads the same row.");
        // Each compressed combination reaches the lookup with an entry, because any failure inside
        // the loop returns before ranking.
        return CheckRunner<SectionCheckInput, IDesignCase>.RankToRowRequired<FireAxisDistanceResult>(
            ctx, compressed, c => results[c.Id], string.Join(" ", notes), ct);
    }

    /// <summary>
    /// A rectangular wall's bars as fire readings, each axis distance measured to the nearer face
    /// across the wall's thickness.
    /// </summary>
    private static DesignCheckResult CalculateRectangularWallFireCheck(
        SectionCheckInput basis,
        RichResultsBuilder rich,
        FireOutline.RectangularWall r,
        FireClass fireClass,
        CancellationToken ct)
    {
        FireSectionReading fire = basis.Project.FireSection.Value;
        // The longer side is taken as the wall's length, so the thickness is the smaller side and
        // the bending axis follows from it.
        bool horizontal = r.Width >= r.Height;
        // Each bar's distance runs across the thickness to the nearer face; for example, Height
        // 200 and Y = 40 give min(40, 160) = 40 mm.
        List<FireSteelLevel> bars = fire.Bars
            .Select(b => new FireSteelLevel(
                Length.FromMillimeters(horizontal ? Math.Min(b.Y, r.Height - b.Y) : Math.Min(b.X, r.Width - b.X)),
                Area.FromSquareMillimeters(b.Area)))
            .ToList();
        // Any tendon at all sends the wall to the not-implemented result.
        bool hasTendons = fire.Tendons.Any();
        return CalculateWallFireCheck(basis, rich, Math.Min(r.Width, r.Height), bars, hasTendons, !horizontal,
            new FireRow("Fire resistance, beam", true), fireClass, ct);
    }

    /// <summary>
    /// A slab strip read as a wall: the layers that carry steel, each measured to the nearer face
    /// of the strip.
    /// </summary>
    private static DesignCheckResult CalculateSlabStripWallFireCheck(
        SectionCheckInput basis,
        RichResultsBuilder rich,
        FireOutline.SlabStrip strip,
        FireClass fireClass,
        CancellationToken ct)
    {
        // Layers with no steel are skipped, and depth is measured to the nearer face; for example,
        // a 250 mm strip with a layer at 210 mm gives min(210, 40) = 40 mm.
        List<FireSteelLevel> bars = basis.Project.SlabLayers
            .Where(l => l.AsPerMetre_mm2 > 0)
            .Select(l => new FireSteelLevel(
                Length.FromMillimeters(Math.Min(l.Depth_Y_mm, strip.Height - l.Depth_Y_mm)),
                Area.FromSquareMillimeters(l.AsPerMetre_mm2)))
            .ToList();
        // Only slab tendons with positive area count as prestressing here.
        bool hasTendons = basis.Project.FireSection.Value.SlabTendons.Any(l => l.ApPerMetre_mm2 > 0);
        // A slab strip is always read with bending about x and with the strip's height as its
        // thickness.
        return CalculateWallFireCheck(basis, rich, strip.Height, bars, hasTendons, false,
            new FireRow("Fire resistance, slab", true), fireClass, ct);
    }
}

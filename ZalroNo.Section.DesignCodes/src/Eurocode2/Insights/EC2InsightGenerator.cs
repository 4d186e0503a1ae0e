namespace ZalroNo.Section.DesignCodes.Eurocode2.Insights;

using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Insights;
using UnitsNet;

/// <summary>
/// Generates Eurocode-2 design insights. Headlines are built by
/// <see cref="InsightHeadline.Formula(ZalroNo.Section.DomainObjects.Expressions.Expr)"/>.
/// </summary>
public static class EC2InsightGenerator
{
    /// <summary>
    /// Ductility ratios at or above this value read as a large reserve for redistribution. Below it
    /// they are CloseToLimit.
    /// </summary>
    private const double LargeReserveThreshold = 3.0;

    private static string FormulaHeadline(Expr root) => InsightHeadline.Formula(root);

    /// <summary>
    /// Reinforcement-ratio insight: <c>rho = A_s / A_c</c> against the EC2 detailing envelope.
    /// Returns <c>null</c> when <see cref="ReinforcementRatioExpr.Rho"/> gives no ratio to show.
    /// </summary>
    /// <param name="asProvided">The steel the envelope is checked against: the tension steel for
    /// the flexural minimum, or the whole reinforcement (tension plus compression).</param>
    /// <param name="ratioArea">The ratio's denominator: gross <c>A_c</c>, or the core area.</param>
    /// <param name="asMin">The minimum, supplied as a <see cref="MinimumArea"/> — a known
    /// area or a fragment the code reserves for the national annex — so "no minimum defined" cannot
    /// be written as a zero and judged a breach.</param>
    /// <param name="basis">What this is a minimum and maximum of — the provided steel expressed as a
    /// percentage of gross concrete area, tension or longitudinal, is still this ratio — judged to the
    /// same numbers but read with that sentence shape.</param>
    public static DesignInsight? ReinforcementRatio(
        CalcValue<Area> asProvided,
        Expr ratioArea,
        MinimumArea asMin,
        CalcValue<Area>? asMax,
        CalcValue<Area>? asTot,
        ReinforcementRatioBasis basis)
    {
        // The noun and the two readings of the steel the envelope is checked against: the tension
        // steel the flexural minimum measures, or the whole reinforcement (tension plus compression)
        // the column minimum measures. The comparison is decided once, and only how it is read varies.
        if (ReinforcementRatioExpr.Rho(basis.Symbol, asProvided.Expr, ratioArea,
                basis.Title, basis.Ec2Reference) is not { } rho)
        {
            // When Rho gives no ratio, the whole insight is dropped rather than shown with an
            // empty formula.
            return null;
        }

        // Stated is the ready substitution line that the status sentences quote, for example
        // "$A_s$ = 1 314 mm²".
        var tension = new SteelArea(
            asProvided.Symbol, asProvided.SquareMillimeters, $"${asProvided.Symbol}$ = {asProvided.ResultPlainText}");

        // With no total supplied this is the tension record itself, so the maximum is then checked
        // against the tension steel.
        var total = asTot is { } tot
            ? new SteelArea(
                tot.Symbol, tot.SquareMillimeters, $"${tot.Symbol}$ = {tot.ResultPlainText}")
            : tension;

        // The maximum measures the whole reinforcement when a total was supplied, otherwise the
        // tension steel; if the caller passed no maximum at all, it just isn't evaluated.
        var againstMax = total;
        // When the basis reads the total, the minimum and maximum test the same SteelArea.
        // Envelope then finds equal Latex and writes the single "sits within the envelope"
        // sentence.
        var againstMin = basis.ReadsTotal ? againstMax : tension;

        var (severity, title, reading) = asMin.Match(
            // An annex number, or a formula the code defined from the section's own dimensions — the
            // badge, title and copy are identical either way; only how the number came to be differs.
            known: a => Envelope(againstMin, a, againstMax, asMax),
            unknown: u =>
            {
                // With no known minimum the maximum is still checked. A breach takes precedence
                // and carries the unknown-minimum copy as its closing sentence.
                if (asMax is { } max && againstMax.Mm2 > max.SquareMillimeters)
                {
                    return AboveMaximum(againstMax, max, InsightCopy.MinimumReinforcementUnknown(u.Fragment));
                }

                // Without a known minimum the ratio is never reported Acceptable, even when no
                // maximum is breached.
                return (InsightSeverity.Fail, "The EC2 minimum reinforcement is unknown.",
                    InsightCopy.MinimumReinforcementUnknown(u.Fragment));
            });

        // The ratio does not depend on a load case, so the load-case id is Guid.Empty and its name
        // "-".
        return new DesignInsight(
            InsightKind.ReinforcementRatio, severity, basis.Title, title, reading,
            rho.Expr, InsightHeadline.FormulaWithDefinition(rho),
            HeadlineIsFormula: true,
            Ec2Reference: basis.Ec2Reference, Guid.Empty, "-");
    }

    /// <summary>
    /// The gross concrete area <c>A_c</c> as a labelled variable, in the same unit the ratio
    /// checks present it in. Every ratio insight reads this area the same way, so the denominator
    /// is built once here.
    /// </summary>
    public static Expr GrossConcreteArea(double Ac_mm2, PerMetreUnits units) =>
        Expr.Var("A_c", Ac_mm2, AreaLabel(units)) with { Label = "concrete area" };

    /// <summary>
    /// A null units argument falls through to plain "mm^2", the same as non-per-metre units.
    /// </summary>
    private static string AreaLabel(PerMetreUnits units) =>
        units?.IsPerMetre == true ? "mm²/m" : "mm^2";

    /// <summary>
    /// Below the minimum is out-of-spec, above the maximum is out-of-spec, fitting both is in spec
    /// — so the envelope is one severity computed two ways, with the same copy either way
    /// ("meets the EC2 minimum As,min = …, and … is within the EC2 maximum As,max = …").
    /// </summary>
    private static (InsightSeverity, string, string) Envelope(
        SteelArea againstMin, CalcValue<Area> As_min, SteelArea againstMax, CalcValue<Area>? As_max)
    {
        // The minimum is tested first. If the steel is below it, that is the only verdict, even
        // when the steel checked against the maximum is also over it. Exactly meeting the minimum
        // passes.
        if (againstMin.Mm2 < As_min.SquareMillimeters)
        {
            return (InsightSeverity.Fail, "Below the EC2 minimum reinforcement.",
                $"Lightly reinforced: {againstMin.Stated} is below the EC2 minimum " +
                $"$A_{{s,min}}$ = {As_min.ResultPlainText}.");
        }

        // With no maximum given, meeting the minimum is enough for Acceptable, and the copy says
        // the annex sets none.
        if (As_max is not { } max)
        {
            return (InsightSeverity.Healthy, "Meets the EC2 minimum reinforcement.",
                $"Healthy reinforcement ratio: {againstMin.Stated} meets the EC2 minimum " +
                $"$A_{{s,min}}$ = {As_min.ResultPlainText}; the national annex sets no maximum.");
        }

        // Strictly greater, so steel exactly at the maximum is within it.
        if (againstMax.Mm2 > max.SquareMillimeters)
        {
            return AboveMaximum(againstMax, max, also: null);
        }

        // Different symbols mean the minimum and maximum measured different steel, so each gets
        // its own clause.
        return (InsightSeverity.Healthy, "Within the EC2 reinforcement envelope.",
            againstMin.Latex == againstMax.Latex
                ? $"Healthy reinforcement ratio: {againstMin.Stated} sits within the EC2 " +
                  $"envelope ($A_{{s,min}}$ = {As_min.ResultPlainText}, $A_{{s,max}}$ = {max.ResultPlainText})."
                : $"Healthy reinforcement ratio: {againstMin.Stated} meets the EC2 minimum " +
                  $"$A_{{s,min}}$ = {As_min.ResultPlainText}, and {againstMax.Stated} is within the " +
                  $"EC2 maximum $A_{{s,max}}$ = {max.ResultPlainText}.");
    }

    /// <summary>
    /// The extra sentence, when present, follows after a single space.
    /// </summary>
    private static (InsightSeverity, string, string) AboveMaximum(
        SteelArea againstMax, CalcValue<Area> As_max, string? also)
    {
        return (InsightSeverity.Fail, "Above the EC2 maximum reinforcement.",
            $"Heavily reinforced: {againstMax.Stated} exceeds the EC2 maximum " +
            $"$A_{{s,max}}$ = {As_max.ResultPlainText}." +
            (also == null ? "" : " " + also));
    }

    /// <summary>
    /// The steel a ratio is checked against: its symbol, its area in mm² to compare against the
    /// envelope, and the ready substitution line ("<c>$A_s$ = 1 314 mm²</c>") that status sentences
    /// name.
    /// </summary>
    private sealed record SteelArea(string Latex, double Mm2, string Stated);

    /// <summary>
    /// First-crack behaviour, read off the design moment capacity <c>MRd</c> against the first-crack
    /// moment <c>M_cr</c> about the same axis: if the member can reach its bending capacity before it
    /// cracks, it is brittle; if it cracks first, it stays ductile and keeps carrying load.
    ///
    /// Returns <c>null</c> when either moment is zero or negative, or when the axial force
    /// compresses the member under the load case. There is no tension margin then and the insight
    /// is dropped silently rather than reporting a degenerate figure.
    /// </summary>
    public static DesignInsight? FailsAtFirstCrack(
        Expr mCrExpr, double mCr_kNm,
        Expr mRdExpr, double mRd_kNm,
        Force N_Ed,
        Guid governingLoadCaseId, string? governingLoadCaseName)
    {
        // A zero or negative moment would make the ratio degenerate, and under compression there
        // is no tension margin. In either case no insight is produced.
        if (mCr_kNm <= 0.0 || mRd_kNm <= 0.0 || ForceRegime.Compresses(N_Ed.Kilonewtons))
        {
            return null;
        }

        // The headline is the ratio itself, as a Display StepExpr, so the Details card defines what it
        // is made of - the first-crack moment, the bending capacity, the demand they are about - instead
        // of restating both from the design capacity row. The formula reads the same about the verdict's
        // axis, and its own rounding agrees with the sentence below. The ratio sits right beside the two
        // toggles for the same reason the failure-mode ratio does: this axis's test is about the demand,
        // not about capacity alone, so which axis it is about has to read up against the formula.
        var verdict = Expr.Step(
                @"\frac{M_{\mathrm{cr}}}{M_{\mathrm{Rd}}}", mCrExpr / mRdExpr,
                "First-crack to bending-capacity ratio", UnitConversion.Dimensionless)
            with { EurocodeRef = "EC2 9.2.1.1", Display = RatioDisplay.None };
        // Under an axial tension the governing M brings its own axial, so the sentence names the
        // load axis; with no axial demand the plain wording is used.
        var associated = !ForceRegime.IsNoDemand(N_Ed.Kilonewtons);

        // Evaluate once up front, so the instance samples this exact verdict: Expr.Step hands back
        // the same record, which keeps its last evaluation.
        verdict.Evaluate();

        // The test is strict, so equal moments read as ductile. For example, M_cr = 30 kNm with
        // M_Rd = 25 kNm is brittle.
        var (severity, title, valueText) = mRd_kNm < mCr_kNm
            ? (InsightSeverity.Fail, "Reaches capacity before cracking: brittle.",
                associated
                    ? $"Reaches bending capacity before cracking: $M_{{Rd}}$ = {mRd_kNm:F1} kNm is below " +
                      $"$M_{{cr}}$ = {mCr_kNm:F1} kNm about this load axis."
                    : $"Fails at first crack: $M_{{Rd}}$ = {mRd_kNm:F1} kNm is below " +
                      $"$M_{{cr}}$ = {mCr_kNm:F1} kNm.")
            : (InsightSeverity.Healthy, "Keeps carrying load after cracking.",
                associated
                    ? $"Ductile cracking margin: $M_{{Rd}}$ = {mRd_kNm:F1} kNm exceeds " +
                      $"$M_{{cr}}$ = {mCr_kNm:F1} kNm about this load axis."
                    : $"Ductile cracking margin: $M_{{Rd}}$ = {mRd_kNm:F1} kNm exceeds " +
                      $"$M_{{cr}}$ = {mCr_kNm:F1} kNm.");

        // The reference matches the verdict step's EurocodeRef, so the card and the formula cite
        // the same clause.
        return new DesignInsight(
            InsightKind.FirstCrack, severity, "First-crack behaviour", title, valueText,
            verdict, FormulaHeadline(verdict),
            HeadlineIsFormula: true,
            Ec2Reference: "EC2 9.2.1.1",
            governingLoadCaseId, governingLoadCaseName);
    }

    /// <summary>
    /// The failure narrative: at ultimate the concrete reaches <c>εcu</c>, and the extreme tension
    /// reinforcement either yields first (ductile) or has not yet reached yield (brittle).
    /// Returns <c>null</c> when there is no neutral axis depth or no depth to the tension steel
    /// to describe (an axial-only surface).
    /// </summary>
    /// <remarks>
    /// Which narrative fits is the failure mode the solver resolved at the failure point, read from
    /// its pivot and governing steel.
    /// </remarks>
    public static DesignInsight? FailureMode(
        BendingFailureMode mode, UltimateStrainState state, bool isUniaxial,
        Guid governingLoadCaseId, string? governingLoadCaseName)
    {
        // A missing or non-finite neutral axis, or no tension depth, means an axial-only surface
        // with no failure narrative to tell.
        var x = state.DepthNA.Millimeters;
        var d = state.EffectiveDepthToExtremeTensionReinforcement.Millimeters;
        if (!double.IsFinite(x) || x <= 0.0 || d <= 0.0)
        {
            return null;
        }

        // The strains are quoted in per mille. For example, 0.0035 × 1000 = 3.5 ‰. The steel
        // strain is taken as an absolute value, so its sign does not change the wording.
        var reinforcement = mode.ExtremeTensionReinforcement;
        var concreteUltimatePermille = state.ConcreteUltimateStrain * 1000.0;
        var steelStrainPermille = Math.Abs(reinforcement.Strain) * 1000.0;
        var yieldPermille = reinforcement.YieldStrain * 1000.0;

        // Who we are talking about is not the universal reader's problem - they do not know what an
        // extreme tension element is - so the verdict speaks of the bars that track it in plain words,
        // and only the formula they can follow carries the symbol.
        var (noun, sing, strainSymbol, yieldSymbol) = reinforcement.Element switch
        {
            ReinforcementElement.Bar => ("bars", "bar", @"$\varepsilon_s$", @"$\varepsilon_{yd}$"),
            ReinforcementElement.Strand => ("strands", "strand", @"$\Delta\varepsilon_p$",
                @"$f_{pd}/E_p - \varepsilon_{p(0)}$"),
        };
        // Capitalises the plural noun so it can open a title, for example "bars" becomes "Bars".
        var bars = char.ToUpperInvariant(noun[0]) + noun[1..];

        // The ratio that every sentence quotes (x/d), shown as its own Display substitution card:
        // the neutral-axis depth over the effective depth to the extreme tension reinforcement.
        var xRatio = Expr.Var("x", x, "mm") with { Label = "neutral axis depth" }
                   / Expr.Var("d", d, "mm") with { Label = "effective depth" };
        // For example, x = 120 mm and d = 400 mm give x/d = 0.30, quoted as "30 %".
        var ratio = Expr.Step(@"\frac{x}{d}", xRatio, "Neutral-axis depth ratio",
                UnitConversion.Dimensionless)
            with { EurocodeRef = "EC2 5.5(4)", Display = RatioDisplay.None };
        var ratioValue = ratio.Evaluate();

        // The Ductile and SteelStrainLimit arms end with the rotation-capacity note instead of a
        // bare x/d sentence, because that note already quotes x/d. Any other mode throws, so a new
        // failure mode needs its own arm here.
        var (severity, title, body) = mode switch
        {
            BendingFailureMode.OverReinforced =>
                (InsightSeverity.Fail, $"Concrete crushes before the {noun} yield: sudden failure.",
                $"Over-reinforced (brittle): at ultimate the concrete crushes ($\\varepsilon_{{cu}}$ = {concreteUltimatePermille:F1}\u202f‰) " +
                $"before the extreme tension {sing} reaches yield ({strainSymbol} = {steelStrainPermille:F2}\u202f‰ is below {yieldSymbol} = {yieldPermille:F2}\u202f‰). " +
                $"Failure would be sudden, with little warning. " +
                $"$x/d$ = {ratioValue * 100:F0}\u202f%."),
            BendingFailureMode.Balanced =>
                (InsightSeverity.Warning, $"{bars} yield as the concrete crushes: on the boundary.",
                $"Balanced: the extreme tension {sing} reaches yield just as the concrete crushes " +
                $"({strainSymbol} = {steelStrainPermille:F2}\u202f‰, {yieldSymbol} = {yieldPermille:F2}\u202f‰). " +
                $"The section sits on the boundary between ductile and brittle. " +
                $"$x/d$ = {ratioValue * 100:F0}\u202f%."),
            BendingFailureMode.Ductile =>
                (InsightSeverity.Healthy, $"{bars} yield well before the concrete crushes: gradual failure.",
                $"Ductile: the extreme tension {sing} yields well before the concrete crushes " +
                $"({strainSymbol} = {steelStrainPermille:F2}\u202f‰ exceeds {yieldSymbol} = {yieldPermille:F2}\u202f‰), so failure " +
                $"is gradual with visible warning." +
                RotationCapacityNote(ratioValue, isUniaxial)),
            BendingFailureMode.SteelStrainLimit =>
                (InsightSeverity.Healthy, $"{bars} reach their strain limit before the concrete crushes: gradual failure.",
                $"Steel strain limit: at ultimate the extreme tension {sing} reaches its strain limit " +
                $"$\\varepsilon_{{ud}}$ = {steelStrainPermille:F1}\u202f‰ while the concrete is at " +
                $"$\\varepsilon_c$ = {state.ExtremeFibreStrain * 1000:F2}\u202f‰, short of " +
                $"$\\varepsilon_{{cu}}$ = {concreteUltimatePermille:F1}\u202f‰, so failure " +
                $"is gradual with visible warning." +
                RotationCapacityNote(ratioValue, isUniaxial)),
            BendingFailureMode.StrandAnchorage =>
                (InsightSeverity.Fail, "A strand is held at its anchorage before the concrete crushes.",
                $"Strand anchorage (EC2 §8.10.2.3): at ultimate a strand sits at the stress its anchorage " +
                $"develops at this section, so it cannot take more force as the section rotates. " +
                $"$x/d$ = {ratioValue * 100:F0}\u202f%."),
            _ => throw new InvalidOperationException($"Unhandled bending failure mode '{mode.GetType().Name}'; add its narrative arm here.")
        };

        return new DesignInsight(
            InsightKind.FailureMode, severity, "Failure mode", title, body,
            Root: ratio, HeadlineDisplay: FormulaHeadline(ratio),
            HeadlineIsFormula: true,
            Ec2Reference: "EC2 5.5(4)",
            governingLoadCaseId, governingLoadCaseName);
    }

    /// <summary>
    /// The 45 % test uses the unrounded ratio while the text prints it with no decimals, so 0.452
    /// reads "45 %" yet takes the "exceeds" wording. Exactly 0.45 is within. A biaxial case always
    /// gets the caveat, whatever the ratio.
    /// </summary>
    private static string RotationCapacityNote(double ratio, bool isUniaxial) =>
        isUniaxial
            ? ratio <= 0.45
                ? $" $x/d$ = {ratio * 100:F0}\u202f% is within the EC2 guidance " +
                  $"of 45\u202f% for rotation capacity."
                : $" $x/d$ = {ratio * 100:F0}\u202f% exceeds the EC2 guidance of 45\u202f%, " +
                  $"so capacity for moment redistribution is limited."
            : $" $x/d$ = {ratio * 100:F0}\u202f%. The EC2 45\u202f% rotation-capacity guidance " +
              $"is a uniaxial-bending rule and does not directly apply to this biaxial case.";

    /// <summary>
    /// The curvature ratio <c>mu = kappa_u / kappa_y</c>. Both curvatures are the section's, taken
    /// about the bending axis at the failure point and at the first-yield instant. A large
    /// <c>mu</c> marks a reserve of deformation, and with it redistribution scope, running past
    /// first yield.
    ///
    /// Every factor is written symbolic so the verdict names what it divides: the ultimate
    /// curvature from the failure point's strains - the extreme fibre's over the neutral axis depth
    /// at crushing, or the extreme bar's over its depth less the neutral axis depth at steel yield -
    /// projected onto the first-yield curvature, then divided by it. Returns <c>null</c> when the
    /// failure point has no well-defined neutral axis, ultimate strain or reinforcement, or when
    /// there is no first-yield curvature to divide by.
    /// </summary>
    public static DesignInsight? DuctilityRatio(
        UltimateStrainState strain,
        double yieldCurvature,
        Angle yieldCurvatureAxis,
        Guid governingLoadCaseId, string? governingLoadCaseName)
    {
        var x_u = strain.DepthNA.Millimeters;
        var eps_cu = strain.ConcreteUltimateStrain;
        // Every branch of UltimateCurvature divides by x_u or depends on ε_cu and the
        // reinforcement, so any of these missing yields no insight.
        if (!double.IsFinite(x_u) || x_u <= 0.0 || eps_cu <= 0.0 || strain.Reinforcement.Count == 0)
        {
            return null;
        }

        // κy is the divisor, so a zero, negative or non-finite first-yield curvature returns null
        // rather than an infinite μ.
        if (!double.IsFinite(yieldCurvature) || yieldCurvature <= 0.0)
        {
            return null;
        }

        var ultimateCurvature =
            Expr.Var("x_u", x_u, "mm") with { Label = "neutral axis depth at failure" };
        // The strain over a depth in mm is presented per metre. For example, ε_cu = 3.5 ‰ over x_u
        // = 100 mm gives 0.035 ‰/mm, shown as 35 ‰/m.
        var kappaU = Expr.Step(SymbolDef.Greek("kappa", "u"),
            AboutTheYieldCurvatureAxis(
                UltimateCurvature(strain, ultimateCurvature), strain.Theta, yieldCurvatureAxis),
            "Ultimate curvature", UnitConversion.PermillePerMillimetre_to_PermillePerMetre);
        // yieldCurvature is taken in 1/m. For example, 0.010 /m is shown as 10 ‰/m, so with the κu
        // above μ = 35 / 10 = 3.5.
        var kappaY = Expr.Step(SymbolDef.Greek("kappa", "y"), new Const(yieldCurvature),
            "First-yield curvature", UnitConversion.PerMetre_to_PermillePerMetre)
            with { Explanation = "From the moment-curvature analysis." };
        var ratio = Expr.Step("μ", kappaU / kappaY, "Curvature ductility ratio",
                UnitConversion.Dimensionless, 1)
            with { EurocodeRef = "EC2 5.6.3" };
        // Evaluating once here gives the value that both the verdict sentence and the threshold
        // test use.
        var value = ratio.Evaluate();

        // The comparison is inclusive: μ = 3.0 exactly already counts as a large reserve.
        var (severity, title, body) = value >= LargeReserveThreshold
            ? (InsightSeverity.Healthy, "Large reserve for moment redistribution.",
                $"$\\mu$ = $\\kappa_u$ / $\\kappa_y$ = {value:F1}, at or above the large-reserve " +
                $"threshold of {LargeReserveThreshold:F1}.")
            : (InsightSeverity.Warning, "Little reserve beyond first yield.",
                $"$\\mu$ = $\\kappa_u$ / $\\kappa_y$ = {value:F1}, below the large-reserve " +
                $"threshold of {LargeReserveThreshold:F1}.");

        return new DesignInsight(
            InsightKind.Ductility, severity, "Ductility ratio", title, body,
            Root: ratio, HeadlineDisplay: FormulaHeadline(ratio),
            HeadlineIsFormula: true,
            Ec2Reference: "EC2 5.6.3",
            governingLoadCaseId, governingLoadCaseName);
    }

    /// <summary>
    /// The ultimate curvature <c>κu</c> resolved about the first-yield curvature's axis, so the
    /// curvature ratio compares like with like: it is multiplied by the cosine of the angle between
    /// the two curvature axes, or left as it is when the axes coincide.
    /// </summary>
    private static Expr AboutTheYieldCurvatureAxis(
        Expr ultimateCurvature, Angle failureAxis, Angle yieldCurvatureAxis)
    {
        // For example, axes 30° apart give cos = 0.866, so κu is reduced to 86.6 % before the
        // ratio is taken.
        var cosineBetweenAxes = Math.Cos((failureAxis - yieldCurvatureAxis).Radians);

        // EC2 5.6.3 does not define the numerator, and under uniaxial bending the two curvatures
        // share the bending plane's axis, so the projection is the curvature itself and adding it
        // would name a rule the code never gave.
        if (Math.Round(cosineBetweenAxes, 3) == 1.0)
        {
            // The axes count as coinciding once the cosine rounds to 1.000 at three decimals,
            // which holds for angles up to about 1.8° (cos 1.8° ≈ 0.9995). Opposite axes give −1
            // and are still multiplied through.
            return ultimateCurvature;
        }

        // Three decimals here match the precision at which the axes were judged to coincide.
        var cosine = Expr.Var(@"\cos\Delta\theta", cosineBetweenAxes) with
        {
            Label = "cosine between the curvature axes",
            MandatoryDecimals = 3,
            Explanation = @"Resolved about the load's bending axis, which the first-yield curvature is measured about: " +
                          @"at failure the neutral axis is inclined to it by $\Delta\theta$."
        };

        // The parentheses keep the whole strain-over-depth quotient under the cosine factor when
        // it is rendered.
        return new Parens(ultimateCurvature) * cosine;
    }

    /// <summary>
    /// The extreme fibre's strain over the depth it was measured about: the concrete's ultimate
    /// strain over the neutral axis depth at failure where the concrete crushes, the extreme
    /// concrete strain over it where the section is fully compressed, or the limiting bar's strain
    /// limit over its depth less the neutral axis depth. <c>κu</c> is the projection of this
    /// curvature onto the first-yield axis, taken by the caller afterwards.
    /// </summary>
    private static Expr UltimateCurvature(UltimateStrainState strain, Var x_u) => strain.Pivot switch
    {
        UltimatePivot.ConcreteCrushing =>
            PermilleStrain("ε_cu", strain.ConcreteUltimateStrain, "ultimate concrete strain")
            / x_u,
        UltimatePivot.FullyCompressed compressed =>
            PermilleStrain("ε_c,max", compressed.ExtremeFibreStrain, "extreme concrete strain")
            / x_u,
        UltimatePivot.ReinforcementStrainLimit limit =>
            MaterialExprs.StrainLimitPermille(limit.Branch, ultimateStrainPermilleOnTheKLine:
                    line => PermilleStrain("ε_uk", line.UltimateStrain, "strain at maximum force"), "ε_ud")
                / (Expr.Var("d", limit.DepthFromCompressionFace.Millimeters, "mm")
                    with { Label = "depth of the limiting bar" }
                - x_u),
    };

    /// <summary>
    /// Strains are shown to one decimal in per mille, with the unit always printed so the
    /// curvature's units read correctly.
    /// </summary>
    private static Var PermilleStrain([NaturalNotation] string symbol, double strain, string label) =>
        Expr.Strain(symbol, strain, mandatoryDecimals: 1) with { Label = label, AlwaysShowUnit = true };

    /// <summary>
    /// Combined-shear-utilisation insight: flags when each axis passes its own EC2 shear check but
    /// the circular interaction <c>η_x² + η_y²</c> exceeds unity. <paramref name="basis"/> carries
    /// the framing of the closing sentence: with no annex rule the interaction is read as a
    /// research-based estimate, otherwise the annex ratio's own copy is used.
    /// </summary>
    public static DesignInsight BiaxialShear(
        double etaX,
        double etaY,
        BiaxialShearBasis basis,
        Guid governingLoadCaseId, string? governingLoadCaseName)
    {
        var etaXVar = Expr.Var(@"η_x", etaX) with { Label = "shear utilisation along x" };
        var etaYVar = Expr.Var(@"η_y", etaY) with { Label = "shear utilisation along y" };

        var interactionStep = Expr.Step(
                @"\eta_{\mathrm{x}}^2 + \eta_{\mathrm{y}}^2",
                etaXVar.Squared() + etaYVar.Squared(),
                "Biaxial shear interaction (circular n = 2 estimate)", UnitConversion.Dimensionless, 2);
        var interaction = interactionStep.Evaluate();

        // The sentence asserts that the interaction exceeds 1 without testing it, and the severity
        // is always OutOfSpec. Only call this when it does exceed 1. For example, η_x = 0.8 and
        // η_y = 0.7 give 0.64 + 0.49 = 1.13. A null load-case name is quoted as empty.
        var body = $"$\\eta_x^2 + \\eta_y^2$ = {interaction:F2} exceeds 1 " +
                   $"for load case '{governingLoadCaseName}' " +
                   $"($\\eta_x$ = {etaX:F2}, $\\eta_y$ = {etaY:F2}). " +
                   basis.Match(
                       noAnnexRule: _ => "EC2 gives no biaxial-shear rule for a linear member, so each axis is verified on its own and the " +
                                         "verdict is unchanged. The circular interaction (n = 2) is a research-based estimate, not an EC2 requirement; " +
                                         "where it is exceeded the per-axis check can be unconservative for this combined diagonal shear. " +
                                         "The combined diagonal shear also raises the longitudinal chord force.",
                       withinAnnexRatio: within => BiaxialShearCopy.InteractionWithinRatio(within.Ratio, within.Limit));

        // No EC2 clause is cited, because the interaction is not an EC2 rule.
        return new DesignInsight(
            InsightKind.BiaxialShear, InsightSeverity.Fail, "Biaxial shear",
            "Both axes pass, but their combined diagonal shear" +
            " may be unconservative.", body,
            Root: interactionStep, HeadlineDisplay: FormulaHeadline(interactionStep),
            HeadlineIsFormula: true,
            Ec2Reference: null,
            governingLoadCaseId, governingLoadCaseName);
    }
}

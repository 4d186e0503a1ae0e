/*
 * Checks a concrete section against a design axial force and moments about two axes, and builds a
 * printable utilization expression for the check. CheckBendingDesign first takes the governing arm
 * of the actions from UlsFailureStateResolver. It then sorts the case into a regime by which of N,
 * Mx and My are effectively zero. Axial-only cases are measured against the pure axial resistance;
 * every other case is resolved to a failure state on the N-M-M surface, and the utilization is
 * built according to that state's basis. CheckChordOnStrainPlane is a separate static entry that
 * folds shear and torsion chord forces into the actions as extra axial force and moments about the
 * elastic centroid. It then resolves those decomposed actions and reuses the same regime
 * classifier and utilization builder.
 */
using System.Globalization;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using ZalroNo.Section.DomainObjects.Bending;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using ZalroNo.Section.DesignCodes.Loads;
using Serilog;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

/// <summary>
/// Holds no instance state; its only shared values are the two constants, and every method works
/// from its arguments.
/// </summary>
public sealed class EC2BendingStrengthCalculator
{
    // Threshold below which the axial force counts as absent, in kN.
    private const double NTolKn = 0.001;

    // EN 1992-1-1:2023 §8.2.3(8) — bending and compression
    private const string SecondEditionClause = "EN 1992-1-1:2023 §8.2.3(8)";

    /// <summary>
    /// The actions checked are the governing arm returned by the resolver for the chosen load path,
    /// not the caller's actions as given.
    /// </summary>
    public BendingDesignResult CheckBendingDesign(
        ConcreteSection section, UlsDesignActions actions, BendingCalculationOptions? options = null,
        CancellationToken ct = default)
    {
        // A null options argument falls back to a default BendingCalculationOptions instance, so
        // every later step can read opts without null checks.
        var opts = options ?? new BendingCalculationOptions();
        return CheckOneDirection(
            section, UlsFailureStateResolver.GoverningArm(section, actions, opts.LoadPath, ct), opts, ct);
    }

    private BendingDesignResult CheckOneDirection(
        ConcreteSection section, UlsDesignActions actions, BendingCalculationOptions opts,
        CancellationToken ct)
    {
        var N_Ed = actions.N;
        var Mx_Ed = actions.Mx;
        var My_Ed = actions.My;

        // Moments use a tolerance derived from both applied moments, while the axial force uses
        // the fixed NTolKn. For example, N = 0.0005 kN counts as zero and selects a bending-only
        // regime.
        var momentZeroTol = UlsFailureStateResolver.MomentZeroTolerance(Mx_Ed.KilonewtonMeters, My_Ed.KilonewtonMeters);

        var nZero = Math.Abs(N_Ed.Kilonewtons) < NTolKn;
        var mxZero = Math.Abs(Mx_Ed.KilonewtonMeters) < momentZeroTol;
        var myZero = Math.Abs(My_Ed.KilonewtonMeters) < momentZeroTol;

        // Both moments zero gives AxialOnly even when N is also zero; BuildAxialOnlyResult handles
        // that empty case separately.
        var regime = ClassifyRegime(nZero, mxZero, myZero);

        // Axial-only cases skip the N-M-M resolver entirely. All other regimes go to Resolve, and
        // an unresolved outcome becomes a result with zero capacities and status NotCalculated.
        if (regime == BendingRegime.AxialOnly)
            return BuildAxialOnlyResult(
                section, N_Ed, Mx_Ed, My_Ed, actions.EccentricityFloor, opts, ct);

        // A case the resolver cannot bring to a limit state is surfaced as a
        // degenerate result carrying the resolver's reason.
        return UlsFailureStateResolver.Resolve(section, actions, opts.LoadPath, ct) switch
        {
            UlsFailureResolution.Unresolved u => DegenerateResult(N_Ed, Mx_Ed, My_Ed, regime, u.Reason),
            UlsFailureResolution.Resolved r => BuildFailureStateResult(
                section, N_Ed, Mx_Ed, My_Ed, actions.EccentricityFloor, actions.TensileShift, regime,
                nZero, mxZero, myZero, r.State, opts, ct),
        };
    }

    /// <summary>
    /// Turns a resolved failure state into the full result: capacity values, the utilization
    /// expression, the status, the cracking moment, the ductility class and the
    /// minimum-eccentricity disclosure.
    /// </summary>
    private BendingDesignResult BuildFailureStateResult(
        ConcreteSection section, Force N_Ed, Torque Mx_Ed, Torque My_Ed,
        MinimumEccentricityApplication? eccentricityFloor, TensileForceShift? tensileShift,
        BendingRegime regime, bool nZero, bool mxZero, bool myZero,
        UlsFailureState failure, BendingCalculationOptions opts, CancellationToken ct)
    {
        var bendingAxis = failure.BendingAxis;
        // Converts the load azimuth from radians to degrees for the method and description text;
        // π/2 rad prints as 90.0°.
        var angleDeg = failure.LoadAzimuth.Radians * 180 / Math.PI;

        var η = failure.Utilization;
        var nRdKn = failure.N_Rd.Kilonewtons;
        var mxRdKnm = failure.Mx_Rd.KilonewtonMeters;
        var myRdKnm = failure.My_Rd.KilonewtonMeters;

        var method = string.Format(CultureInfo.InvariantCulture,
            "from N-M-M interaction surface, load direction {0:F1}°", angleDeg);

        // Under pure bending the displayed resistance is a magnitude, for example −120 kNm shows
        // as 120. The other regimes keep the sign, so the value stays in the sense of the load
        // direction.
        var mRdxDisplay = regime == BendingRegime.PureBending
            ? Math.Abs(mxRdKnm)
            : mxRdKnm;
        var mRdyDisplay = regime == BendingRegime.PureBending
            ? Math.Abs(myRdKnm)
            : myRdKnm;

        // Capacities are stored as named constants, not derived expressions, because they come
        // from the numerical solve; the provenance text is attached as their explanation.
        var nRdCalc = MakeCapacityCalcValueWithProvenance<Force>(
            "N_{\\mathrm{Rd}}", nRdKn, opts.Units.ForceLabel, ForceUnit.Kilonewton,
            "Obtained by numerical integration of the strain-compatible cross-section response.");
        var mRdxCalc = MakeCapacityCalcValueWithProvenance<Torque>(
            MomentAxisLatex.MRd(opts).Horizontal, mRdxDisplay, opts.Units.MomentLabel, TorqueUnit.KilonewtonMeter,
            "Obtained by numerical integration of the strain-compatible cross-section response.");
        var mRdyCalc = MakeCapacityCalcValueWithProvenance<Torque>(
            MomentAxisLatex.MRd(opts).Vertical, mRdyDisplay, opts.Units.MomentLabel, TorqueUnit.KilonewtonMeter,
            "Obtained by numerical integration of the strain-compatible cross-section response.");

        // The pure axial resistance is optional. Its projected N_Rd is the capacity the AxialForce
        // basis needs, and BuildAxialForceBasisExpr throws when that basis meets a null here.
        var pureAxial = failure.AxialResistance;
        var pureAxialProjection = pureAxial is null
            ? null
            : PureAxialCapacityProjection.For(pureAxial, opts.Units);
        var axialCapacity = pureAxialProjection?.N_Rd;

        PopupVerification? examStaircase = null;
        // Default wording for the numerical method, set by regime. In pure bending it can be
        // replaced by the verification's own reason.
        string? combinedReason = regime switch
        {
            BendingRegime.Eccentric =>
                "Moment resistance was calculated numerically because combined axial force and bending has no single closed-form solution.",
            BendingRegime.Biaxial => MomentCapacityMethodCopy.BiaxialRegime(opts.AxisLetters),
            _ => null
        };
        if (regime == BendingRegime.PureBending)
        {
            // In pure bending a zero Mx means the bending is about the vertical axis, so the My
            // resistance and its symbol are the ones verified.
            var aboutVertical = mxZero;
            var verification = MomentResistanceVerification.For(
                section,
                failure.Capacity is { } solved
                    ? new MomentResistanceVerification.SolvedFailure(solved, failure.FailureBendingAxis)
                    : null,
                aboutVertical,
                (aboutVertical ? mRdyCalc : mRdxCalc).Symbol,
                Math.Abs(aboutVertical ? myRdKnm : mxRdKnm), opts.Units,
                opts.PrestressLosses, opts.BarsInTheLinksBend, Log.ForContext<EC2BendingStrengthCalculator>());
            examStaircase = verification.Block;
            // The verification's reason takes precedence only when it is non-null; otherwise the
            // regime text above is kept.
            combinedReason = verification.Reason ?? combinedReason;
        }

        // A single N_Ed variable is shared by the minimum-eccentricity formulas and the
        // utilization expression, so both print the same symbol and value.
        var nEdVar = Expr.Var("N_{\\mathrm{Ed}}", N_Ed, ForceUnit.Kilonewton) with
            { Label = "design axial force" };
        var horizontal = MomentAxisLatex.HorizontalMEd(opts.AxisLetters);
        var vertical = MomentAxisLatex.VerticalMEd(opts.AxisLetters);
        var myEdVar = Expr.Var(vertical, My_Ed.KilonewtonMeters, opts.Units.MomentLabel) with
            { Label = "design moment about vertical axis" };

        // A floor that was computed but not applied counts as absent for the moment expressions
        // below. It is still passed to the result and the disclosure.
        MinimumEccentricityApplication? effectiveFloor = eccentricityFloor is { WasApplied: true } ? eccentricityFloor : null;

        // The floored design moment of the minimum eccentricity, in the
        // sense the floor was applied.
        StepExpr FlooredMoment(MinimumEccentricityApplication floor, [NaturalNotation] string symbol)
        {
            // The minimum moment is N_Ed times e0, and e0 is taken from the section depth under
            // the selected code version. The reversed sense prints its own form; otherwise the
            // design moment is formed from the combination moment and this minimum.
            var minimum = MinimumEccentricityFormula.MinimumMomentExpr(
                nEdVar, MinimumEccentricityFormula.E0Expr(floor.SectionDepth, opts.Version), opts.Version, opts.Units);
            return floor.Sense == MinimumMomentSense.Reversed
                ? MinimumEccentricityFormula.ReversedDesignMomentExpr(symbol, minimum, opts.Version, opts.Units)
                : MinimumEccentricityFormula.DesignMomentExpr(
                    symbol, "M_Ed,comb", floor.AppliedMoment, minimum, opts.Version, opts.Units);
        }

        // With a tensile shift and a floor together, each floored component is
        // its combination component scaled by the floored moment over the
        // combination moment.
        (Expr, Expr, StepExpr?) ShiftedFlooredMoments(TensileForceShift shift, MinimumEccentricityApplication floor)
        {
            // Example: combination moment 50 kNm, floored moment 80 kNm, components Mx 30 and My
            // 40. Scaled by 80/50 these become 48 and 64 kNm. In the reversed sense each component
            // is negated.
            var floored = FlooredMoment(floor, "M_Ed,0");
            var combination = Expr.Var("M_Ed,comb", floor.AppliedMoment.KilonewtonMeters, opts.Units.MomentLabel) with
                { Label = "combination design moment" };

            Expr FlooredComponent([NaturalNotation] string symbol, string subscript, Torque applied)
            {
                var component = (Expr.Var(
                        SymbolDef.Simple("M", "{\\mathrm{Ed}," + subscript + ",\\mathrm{comb}}"),
                        applied.KilonewtonMeters, opts.Units.MomentLabel) with { Label = "combination moment component" })
                    * floored / combination;
                return Expr.Step(symbol, floor.Sense == MinimumMomentSense.Reversed ? -component : component,
                    "Floored component", opts.Units.MomentKnm);
            }

            // Only the horizontal component carries the tensile shift. The third element is null
            // because the floor is already built into the components.
            return (
                shift.Moment("M_Ed", FlooredComponent(horizontal, opts.AxisLetters.Horizontal, floor.AppliedMx), opts.Units),
                FlooredComponent(vertical, opts.AxisLetters.Vertical, floor.AppliedMy),
                null);
        }

        (Expr, Expr, StepExpr?) moments = (tensileShift, effectiveFloor) switch
        {
            (null, null) => (
                Expr.Var(horizontal, Mx_Ed.KilonewtonMeters, opts.Units.MomentLabel) with { Label = "design moment about horizontal axis" },
                myEdVar,
                null),
            (null, not null) => (
                Expr.Var(horizontal, Mx_Ed.KilonewtonMeters, opts.Units.MomentLabel) with { Label = "design moment about horizontal axis" },
                myEdVar,
                FlooredMoment(effectiveFloor, "M_Ed")),
            (not null, null) => (
                tensileShift.Moment(
                    "M_Ed",
                    Expr.Var(horizontal, tensileShift.Bare.KilonewtonMeters, opts.Units.MomentLabel)
                        with { Label = "design moment about horizontal axis" }, opts.Units),
                myEdVar,
                null),
            (not null, not null) => myZero
                ? (tensileShift.Moment("M_Ed", FlooredMoment(effectiveFloor, "M_Ed,0"), opts.Units), myEdVar, null)
                : ShiftedFlooredMoments(tensileShift, effectiveFloor)
        };
        // The tuple above covers four cases. Without shift or floor it uses the plain design
        // moments. A floor alone adds an overriding design moment. A shift alone shifts the bare
        // horizontal moment. With both, a zero My shifts the floored moment and otherwise each
        // component is scaled. Only the floor-alone case yields a non-null override.
        var (uMx, uMy, overrideMd) = moments;

        // The basis recorded on the failure state chooses the form of the utilization. The
        // override moment replaces the demand moment in the forms that accept one.
        Expr eta = BuildUtilizationExpr(regime, failure.Basis, opts.AxisLetters,
            nEdVar, uMx, uMy, nRdCalc, mRdxCalc, mRdyCalc, axialCapacity, nZero, mxZero, myZero, overrideMd);
        η = eta.Evaluate();
        // Failure needs the utilization to exceed the threshold strictly; a value equal to it
        // passes.
        var status = η > opts.FailureThreshold
            ? DesignCheckStatus.Fail
            : DesignCheckStatus.Pass;

        // Invariant culture keeps the decimal point fixed whatever the machine locale, for example
        // η=0.873.
        var resultDescription = string.Format(CultureInfo.InvariantCulture,
            "Regime={0}, load azimuth={1:F1}°, η={2:F3}, {3}", regime, angleDeg, η, method);

        // M_cr is the bending action that first cracks the section under the
        // given axial force. It is not computed for prestressed sections, and a
        // failed solve is logged and leaves it out of the result.
        CalcValue<Torque>? crackingMomentCalc = null;
        // Solved about the failure state's bending axis, in sagging, with the design axial force.
        // A zero or negative result is treated as no cracking moment.
        if (section is not PrestressedSection)
            try
            {
                var mCrKnm = section.CalculateCrackingMoment(
                    bendingAxis, Force.FromKilonewtons(N_Ed.Kilonewtons), BendingSense.Sagging).KilonewtonMeters;
                if (mCrKnm > 0)
                    crackingMomentCalc = MakeCapacityCalcValue<Torque>("M_{\\mathrm{cr}}", mCrKnm, opts.Units.MomentLabel, TorqueUnit.KilonewtonMeter);
            }
            catch (Exception ex)
            {
                Log.ForContext<EC2BendingStrengthCalculator>().Warning(
                    ex, "Cracking-moment computation failed; M_cr omitted from the bending result.");
            }

        // Ductility insight: the failure mode is classified only when the
        // ultimate strain state is known, with the yield curvature solved lazily.
        var εState = failure.UltimateStrain;
        // The yield curvature is solved only if Classify calls the delegate, and it is solved at
        // the failure state's N_Rd rather than at N_Ed.
        var failureMode = εState is null ? null : BendingFailureMode.Classify(εState,
            () => SolveYieldCurvature(section, bendingAxis, nRdKn));

        // The pure-axial detail note belongs only to checks measured against the axial resistance.
        var examDetailNote = failure.Basis == UlsUtilizationBasis.AxialForce
            ? pureAxialProjection?.DetailNote
            : null;

        var result = new BendingDesignResult(
            N_Ed, Mx_Ed, My_Ed,
            nRdCalc, mRdxCalc, mRdyCalc, crackingMomentCalc, εState, failureMode,
            eta, regime, status, resultDescription, true, examStaircase,
            combinedReason,
            failure,
            examDetailNote,
            eccentricityFloor,
            null,
            NarrowingZoneBlockStress(section, failure),
            tensileShift);
        // The disclosure reads IsMeasuredAgainstAxialResistance from the built result, so the
        // record is created first and the note is added with a with-expression.
        return result with
        {
            MinimumEccentricityNote = MinimumEccentricityDisclosure.For(
                eccentricityFloor, opts.Units, opts.AxisLetters, !result.IsMeasuredAgainstAxialResistance)
        };
    }

    // The compression-block stress for a section whose ultimate compression
    // zone narrows. Null where no block was solved, nothing narrows, or the
    // compression material has no Eurocode-2 rectangular stress block.
    private static StepExpr? NarrowingZoneBlockStress(ConcreteSection section, UlsFailureState failure)
    {
        // Needs a solved bending capacity, because the narrowing zone is found from that
        // capacity's failure axis.
        if (failure.Capacity is not { } bending)
            return null;
        var zone = section.StressBlockNarrowingZone(bending, failure.FailureBendingAxis);
        // A plateau factor of 1 or more means the block keeps its full width, so no reduced stress
        // is printed.
        if (zone is null || zone.PlateauFactor >= 1)
            return null;
        // Takes the first concrete geometry whose ultimate profile is a rectangular block with a
        // positive narrowing reduction; other concrete materials are skipped.
        var block = section.ConcreteGeometries
            .Select(g => g.Material).OfType<Concrete>()
            .Select(c => c.UltimateStressStrainProfile)
            .OfType<RectangularStressBlock>()
            .FirstOrDefault(b => b.NarrowingZoneReduction > 0);
        if (block?.Eurocode2 is not { } eurocode2)
            return null;
        // Printed at the stress the compression block integrated: the
        // reduction factor times the effective concrete strength.
        var blockStress = StressBlockReductionFactor(zone) * (Expr.Var("η_f", eurocode2.Eta)
                          with { Label = "effective strength factor" })
                          * eurocode2.F_cd.Expr;
        return Expr.Step("σ_cd", blockStress, "Compression block stress",
            UnitConversion.Megapascals) with
        {
            Annotation = "EC2 3.1.7(3): the compression zone narrows toward the "
                         + "extreme fibre. $k$ falls from 1 at constant width to "
                         + "0.9 at a triangular zone."
        };
    }

    // The k of EN 1992-1-1 §3.1.7(3), graded on the taper of the compression zone.
    private static StepExpr StressBlockReductionFactor(NarrowingCompressionZone zone)
    {
        // Depths are in millimetres, and only their ratios enter the factor, so the unit cancels.
        var centroidDepth = Expr.Var("c", zone.CentroidDepth, UnitsNet.Units.LengthUnit.Millimeter) with
            { Label = "centroid depth of the compression block" };
        var blockDepth = Expr.Var("\\lambda x", zone.BlockDepth, UnitsNet.Units.LengthUnit.Millimeter) with
            { Label = "depth of the compression block" };
        var sectionDepth = Expr.Var("h_n", zone.SectionDepth, UnitsNet.Units.LengthUnit.Millimeter) with
            { Label = "section depth across the neutral axis" };
        // The ratio uses the block depth while the block stays inside the section; once it reaches
        // past the section, the section depth is used instead.
        var depth = zone.BlockDepth.Meters < zone.SectionDepth.Meters ? blockDepth : sectionDepth;
        // Maps the centroid ratio onto a taper. Example: c/depth = 0.6 gives (0.6 − 0.51)/(0.6667
        // − 0.51) ≈ 0.574.
        var graded = (centroidDepth / depth - 0.51) / (2.0 / 3.0 - 0.51);
        // The taper is capped at 1 only when the zone tapers past constant width by more than 1.
        var taper = Expr.Step("t",
            zone.TaperPastConstantWidth > 1 ? Expr.Min(1.0, graded) : graded,
            "Taper of the compression zone",
            UnitConversion.Dimensionless)
        with
        {
            Explanation = "0 where the block's centroid lies at mid-depth, as in a "
                          + "zone of constant width (0.51 lets chamfers and bar "
                          + "holes count as constant width); 1 at a triangle with "
                          + "its apex at the extreme fibre, centroid at 2/3."
        };
        // With a reduction of 0.1, a taper of 0.574 and h_n ≥ λx, k = 1 − 0.1 × 0.574 ≈ 0.943.
        // When the block reaches past the section, the min term scales the reduction down.
        var factor = 1.0 - (Expr)zone.Reduction * taper * Expr.Min(1.0, sectionDepth / blockDepth);
        return Expr.Step("k", factor, "Stress block reduction factor",
            UnitConversion.Dimensionless) with
        {
            EurocodeRef = "EC2 3.1.7(3)",
            Explanation = "EC2 3.1.7(3) states a flat 10 %. Graded on $t$, the "
                          + "resistance does not jump as the bending axis turns off "
                          + "a face, and $\\min(1, h_n/\\lambda x)$ fades it to the "
                          + "uniform block of pure compression once the block "
                          + "reaches past the section."
        };
    }

    /// <summary>
    /// Returns null instead of throwing, so a failed solve only removes the ductility insight. The
    /// solve is timed under its own performance label.
    /// </summary>
    private static double? SolveYieldCurvature(ConcreteSection section, Angle bendingAxis, double nKn)
    {
        try
        {
            using var _ = PerformanceLogger.Time("Bending.YieldCurvature");
            return section.GetMomentCurvatureYieldCurvature(bendingAxis, Force.FromKilonewtons(nKn));
        }
        catch (Exception ex)
        {
            Log.ForContext<EC2BendingStrengthCalculator>().Warning(ex,
                "Yield-curvature computation failed; ductility insight omitted.");
            return null;
        }
    }

    /// <summary>
    /// Example: N = 0, Mx = 50, My = 0 gives PureBending; N = 200, Mx = 50, My = 0 gives Eccentric;
    /// any nonzero N with both moments nonzero gives Biaxial. Zero N with both moments nonzero is
    /// also Biaxial.
    /// </summary>
    private static BendingRegime ClassifyRegime(bool nZero, bool mxZero, bool myZero)
    {
        if (mxZero && myZero) return BendingRegime.AxialOnly;
        if (nZero) return mxZero || myZero ? BendingRegime.PureBending : BendingRegime.Biaxial;
        return mxZero || myZero ? BendingRegime.Eccentric : BendingRegime.Biaxial;
    }

    private static BendingDesignResult BuildAxialOnlyResult(
        ConcreteSection section, Force N_Ed, Torque Mx_Ed, Torque My_Ed,
        MinimumEccentricityApplication? eccentricityFloor,
        BendingCalculationOptions opts, CancellationToken ct)
    {
        // No axial force and no moment: nothing to check.
        if (Math.Abs(N_Ed.Kilonewtons) < NTolKn)
            return DegenerateResult(N_Ed, Mx_Ed, My_Ed, BendingRegime.AxialOnly, "This load case applies no axial force and no moment, so there is nothing to check");

        // Reached only with a nonzero N_Ed, since the zero case returned above.
        var resolution = UlsFailureStateResolver.ResolvePureAxialResistance(
            section, N_Ed.Kilonewtons, ct);

        if (resolution is PureAxialResolution.Unavailable unavailable)
            return DegenerateResult(N_Ed, Mx_Ed, My_Ed, BendingRegime.AxialOnly, unavailable.Reason);

        // The Unavailable case has already returned, so this cast relies on Resolved being the
        // only other outcome.
        var projection = PureAxialCapacityProjection.For(
            ((PureAxialResolution.Resolved)resolution).Resistance, opts.Units);
        var nRdCalc = projection.N_Rd;
        var nRdKn = nRdCalc.Value.Kilonewtons;

        // Moment capacities are shown as zero because no bending is checked in this regime.
        var mRdxCalc = MakeCapacityCalcValue<Torque>(MomentAxisLatex.MRd(opts).Horizontal, 0, opts.Units.MomentLabel, TorqueUnit.KilonewtonMeter);
        var mRdyCalc = MakeCapacityCalcValue<Torque>(MomentAxisLatex.MRd(opts).Vertical, 0, opts.Units.MomentLabel, TorqueUnit.KilonewtonMeter);

        var nVar = Expr.Var("N_{\\mathrm{Ed}}", N_Ed, ForceUnit.Kilonewton) with { Label = "design axial force" };
        // η is N_Ed over the projected N_Rd; for example 800 kN against 2000 kN gives 0.4.
        Expr eta = nVar.Utilization(nRdCalc.Expr);
        var η = eta.Evaluate();

        var status = η > opts.FailureThreshold
            ? DesignCheckStatus.Fail
            : DesignCheckStatus.Pass;

        return new BendingDesignResult(
            N_Ed, Mx_Ed, My_Ed, nRdCalc, mRdxCalc, mRdyCalc, null, null, null,
            eta, BendingRegime.AxialOnly, status,
            string.Format(CultureInfo.InvariantCulture,
                "Pure axial check: N_Ed={0:F1} kN, N_Rd={1:F1} kN, η={2:F3}",
                N_Ed.Kilonewtons, nRdKn, η),
            true, null, projection.NumericalCapacityReason,
            null, projection.DetailNote, eccentricityFloor,
            MinimumEccentricityDisclosure.For(eccentricityFloor, opts.Units, opts.AxisLetters, false));
    }

    /// <summary>
    /// Chooses the utilization form from the failure state's basis. The switch has no default arm,
    /// so a basis value not listed throws a SwitchExpressionException.
    /// </summary>
    private static Expr BuildUtilizationExpr(
        BendingRegime regime, UlsUtilizationBasis basis, SectionAxisLetters axes, Expr N_Ed,
        Expr mxEd, Expr myEd, CalcValue<Force> N_Rd,
        CalcValue<Torque> Mx_Rd, CalcValue<Torque> My_Rd,
        CalcValue<Force>? axialCapacity, bool nZero, bool mxZero, bool myZero, Expr? designMoment)
    {
        return basis switch
        {
            UlsUtilizationBasis.ProportionalScale =>
                BuildProportionalScaleExpr(
                    regime, axes, N_Ed, mxEd, myEd, N_Rd, Mx_Rd, My_Rd, nZero, mxZero, myZero, designMoment),
            UlsUtilizationBasis.AxialForce =>
                BuildAxialForceBasisExpr(N_Ed, axialCapacity),
            UlsUtilizationBasis.MomentAtHeldAxial =>
                BuildMomentAtHeldAxialExpr(regime, axes, mxEd, myEd, Mx_Rd, My_Rd, mxZero, myZero, designMoment),
        };
    }

    /// <summary>
    /// The AxialForce basis measures N_Ed alone against the pure axial capacity and fails loudly
    /// when none was resolved.
    /// </summary>
    private static Expr BuildAxialForceBasisExpr(Expr nEdAxial, CalcValue<Force>? axialCapacity)
    {
        if (axialCapacity is not { } capacity)
            throw new InvalidOperationException(
                "The AxialForce utilization basis requires the failure state's axial capacity.");
        return nEdAxial.Utilization(capacity.Expr);
    }

    /// <summary>
    /// Measures moment demand against moment resistance, with the axial force held at its design
    /// value.
    /// </summary>
    private static Expr BuildMomentAtHeldAxialExpr(
        BendingRegime regime, SectionAxisLetters axes, Expr mxEd, Expr myEd,
        CalcValue<Torque> Mx_Rd, CalcValue<Torque> My_Rd, bool mxZero, bool myZero, Expr? designMoment)
    {
        // Example: Mx 30 and My 40 give a resultant of 50. Against Mx_Rd 60 and My_Rd 80, whose
        // resultant is 100, η = 0.5. A floored design moment replaces the demand resultant.
        if (regime == BendingRegime.Biaxial)
        {
            // The resultant demand over the resultant resistance at the held axial force.
            return (designMoment ?? Expr.Sqrt(Expr.Pow(mxEd, 2) + Expr.Pow(myEd, 2))).Utilization(
                Expr.Sqrt(Expr.Pow(Mx_Rd.Expr, 2) + Expr.Pow(My_Rd.Expr, 2)));
        }

        // Uses the vertical-axis pair only when Mx is zero and My is not; every other single-axis
        // case falls back to the horizontal pair.
        var mEd = mxZero && !myZero ? myEd : mxEd;
        var mRd = mxZero && !myZero ? My_Rd.Expr : Mx_Rd.Expr;

        // Under pure bending the demand is checked against the directional
        // resistance, which keeps its sign.
        return (designMoment ?? Expr.Abs(mEd)).Utilization(
            regime == BendingRegime.PureBending ? mRd : Expr.Abs(mRd));
    }

    /// <summary>
    /// Builds the utilization for a proportional load path from the ratios of each design action to
    /// its resistance.
    /// </summary>
    private static Expr BuildProportionalScaleExpr(
        BendingRegime regime, SectionAxisLetters axes, Expr nEd, Expr mxEd, Expr myEd, CalcValue<Force> N_Rd,
        CalcValue<Torque> Mx_Rd, CalcValue<Torque> My_Rd, bool nZero, bool mxZero, bool myZero,
        Expr? designMoment)
    {
        // The AxialOnly arm is kept for completeness; CheckOneDirection returns earlier for that
        // regime, but the chord check can also pass it in.
        return regime switch
        {
            BendingRegime.PureBending => mxZero && !myZero
                ? Expr.Abs(myEd).Utilization(My_Rd.Expr)
                : Expr.Abs(mxEd).Utilization(Mx_Rd.Expr),

            BendingRegime.Eccentric => Eccentric(),

            BendingRegime.Biaxial => Biaxial(),

            BendingRegime.AxialOnly => nEd.Utilization(N_Rd.Expr),
        };

        // Pairs the axial ratio with the ratio of the single active moment. The demand moment is
        // taken as a magnitude unless a floored design moment is given.
        Expr Eccentric()
        {
            var aboutVertical = mxZero && !myZero;
            var mEd = aboutVertical ? myEd : mxEd;
            var mRd = aboutVertical ? My_Rd.Expr : Mx_Rd.Expr;
            return Expr.EqualForms(nEd / N_Rd.Expr, (designMoment ?? Expr.Abs(mEd)) / Expr.Abs(mRd)).Utilization();
        }

        Expr Biaxial()
        {
            var axialRatio = nEd / N_Rd.Expr;
            var horizontalRatio = Expr.Abs(mxEd) / Expr.Abs(Mx_Rd.Expr);
            var verticalRatio = Expr.Abs(myEd) / Expr.Abs(My_Rd.Expr);
            var resultantResistance = Expr.Sqrt(Expr.Pow(Mx_Rd.Expr, 2) + Expr.Pow(My_Rd.Expr, 2));
            // With a design moment, the two component ratios are replaced by one ratio of that
            // moment to the resultant resistance. Zero axial force drops the axial ratio, leaving
            // a plain resultant utilization.
            return (nZero, designMoment) switch
            {
                (false, null) => Expr.EqualForms(axialRatio, horizontalRatio, verticalRatio).Utilization(),
                (true, null) => Expr.EqualForms(horizontalRatio, verticalRatio).Utilization(),
                (false, { } moment) => Expr.EqualForms(axialRatio, moment / resultantResistance).Utilization(),
                (true, { } moment) => moment.Utilization(resultantResistance)
            };
        }
    }

    /// <summary>
    /// Folds the chord forces of shear and torsion into the design actions, then checks the
    /// decomposed actions on the strain plane with the proportional load path.
    /// </summary>
    public static StrainPlaneChordOutcome CheckChordOnStrainPlane(
        ConcreteSection section, UlsDesignActions actions, ChordAddends addends,
        SectionShearGeometry geom, PerMetreUnits units, SectionAxisLetters axes,
        CancellationToken ct = default)
    {
        // Only the off-peak, at-peak and capped addends reach the strain plane; the torsion-alone
        // and opposite-the-strands cases throw.
        var (shear, torsionChord, offPeak) = addends switch
        {
            ChordAddends.OffPeak t => (t.Shear, t.Torsion, true),
            ChordAddends.AtPeakMoment t => (t.Shear, t.Torsion, false),
            ChordAddends.CappedAlongTheMember t => (t.Shear, t.Torsion, false),
            ChordAddends.TorsionAlone or ChordAddends.OppositeTheStrands => throw new InvalidOperationException(
                "The strain plane finds its own tension chord, so a case on it is never checked for torsion alone."),
        };

        // A peak value exists only for the capped case and enables the tension-chord
        // redistribution below.
        var peak = addends is ChordAddends.CappedAlongTheMember capped ? capped.Peak : null;
        var stirrups = shear.Capacity.HasProvidedStirrups;
        // Off-peak and capped cases depend on the truss model, so the caller has to rule out
        // sections without stirrups beforehand.
        if ((offPeak || peak is not null) && !stirrups)
            throw new InvalidOperationException(
                "Off the peak moment N_Vd is the truss model's; gate a section without stirrups before calling.");
        // Shear and torsion must share one strut angle before they are combined.
        if (stirrups && torsionChord is not null)
            OneStrutAngle.RefuseMismatch(
                shear.Capacity.CotTheta.Evaluate(), torsionChord.Capacity.CotTheta.Evaluate());
        // When torsion is present its cot θ is used; because of the check above it equals the
        // shear's whenever stirrups exist.
        var cotTheta = torsionChord?.Capacity.CotTheta ?? shear.Capacity.CotTheta;
        var (xAxis, yAxis) = (axes.Horizontal, axes.Vertical);

        var atMaxFibre = geom.Band.CompressionAtMaxFibre;
        var fibreYs = section.ConcreteGeometries.SelectMany(g => g.Points).Select(p => p.Y).ToList();
        // The compression face is the highest concrete fibre when compression is at the maximum
        // fibre, and the lowest otherwise.
        var face = atMaxFibre ? fibreYs.Max() : fibreYs.Min();
        var centroid = section.ElasticCentroid;
        // Depth is measured from the compression face, so the sign is flipped for a compression
        // face at the minimum fibre.
        var depth = Expr.Var("d_c", atMaxFibre ? face - centroid.Y : centroid.Y - face, LengthUnit.Millimeter) with
        {
            Label = "depth of the elastic centroid",
            Explanation = "Depth of the elastic centroid below the compression face."
        };
        var zNode = geom.Partition.ZNode;
        var depthToBand = Expr.Var("d", geom.d, LengthUnit.Millimeter) with { Label = "effective depth" };
        // Lever from the band to the chord node; it is zero when d does not exceed z.
        var dToChord = geom.d > geom.z ? depthToBand - zNode : new Const(0.0);

        // Accumulates N* by adding each chord force to N_Ed in turn.
        Expr nStar = Expr.Var("N_Ed", actions.N, ForceUnit.Kilonewton) with { Label = "design axial force" };
        var mxTerms = new List<Expr>();
        var myTerms = new List<Expr>();

        var mxEdN = Expr.Var(MomentAxisLatex.HorizontalMEd(axes), actions.Mx.KilonewtonMeters, units.MomentLabel) with
        { Label = "design moment about horizontal axis" };
        var myEdN = Expr.Var(MomentAxisLatex.VerticalMEd(axes), actions.My.KilonewtonMeters, units.MomentLabel) with
        { Label = "design moment about vertical axis" };
        StepExpr? nvdStep = null;

        // An offset that would print as zero is dropped, so no vanishing moment term is shown.
        static bool OffsetIsShown(Length offset) => !LengthPrecision.ShowsAsZero(offset);

        // Carries a chord force's horizontal eccentricity from the elastic
        // centroid to the outline centre at the chord's depth.
        void Couple(Expr force, Expr depthExpr, [NaturalNotation] string offset, [NaturalNotation] string moment, string explanation)
        {
            // Here NTolKn acts as a floor in millimetres, which keeps the chord depth strictly
            // positive.
            var chordDepth = Length.FromMillimeters(Math.Max(depthExpr.Evaluate(), NTolKn));
            var y = atMaxFibre ? face - chordDepth : face + chordDepth;
            var spans = section.ConcreteGeometries.Select(g => g.OutlineSpanAt(y))
                .Where(s => s.HasValue).Select(s => s!.Value).ToList();
            if (spans.Count == 0)
                throw new InvalidOperationException("The chord force lies outside the section outline.");
            // Example: spans (−150, 150) give a centre of 0; with the centroid at x = 20 the
            // offset is −20 mm. Spans from several geometries are combined by their outer edges.
            var outlineCentre = (spans.Min(s => s.Item1) + spans.Max(s => s.Item2)) / 2;
            if (!OffsetIsShown(outlineCentre - centroid.X))
                return;
            var e = Expr.Var(offset, outlineCentre - centroid.X, LengthUnit.Millimeter) with
            {
                Label = "horizontal offset of the chord force", Explanation = explanation
            };
            // The horizontal offset of a chord force creates a moment about the vertical axis,
            // which is why it goes to myTerms.
            myTerms.Add(Expr.Step(moment, force * e,
                "Moment of the chord force about the elastic centroid", units.MomentFromKnMm));
        }

        if (stirrups)
        {
            // Off the peak N_Vd is always formed; at the peak it is skipped when V_Ed is within
            // 1e-10 kN of zero.
            if (offPeak || Math.Abs(shear.V_Ed.Value.Kilonewtons) > 1e-10)
            {
                // Example: V_Ed = 100 kN and cot θ = 2.5 give N_Vd = 250 kN.
                nvdStep = Expr.Step("N_Vd", shear.V_Ed.Expr * cotTheta,
                    "Additional tensile force from shear",
                    units.ForceKn) with
                { EurocodeRef = "EN 1992-1-1:2023 Eq. (8.50)" };
                // At the peak only half, 125 kN in the example, is taken off the compression
                // chord; off the peak the full N_Vd is used.
                Expr halfOnCompression = !offPeak
                    ? Expr.Step("N_Vd,c", 0.5 * nvdStep,
                        "Half of $N_{Vd}$, taken off the compression chord", units.ForceKn) with
                    {
                        EurocodeRef = "EN 1992-1-1:2023 Eq. (8.52)"
                    }
                    : nvdStep;
                nStar = nStar + halfOnCompression;
                // Off the peak, N_Vd acts at mid-z below the band when d exceeds z, and at z/2
                // otherwise. At the peak it acts at the chord node lever.
                var eVdd = offPeak
                    ? (geom.d > geom.z ? depthToBand - 0.5 * zNode : 0.5 * zNode)
                    : dToChord;
                // Subtracting the centroid depth turns a depth from the face into an eccentricity
                // about the elastic centroid.
                var eVd = Expr.Step("e_" + yAxis, eVdd - depth,
                    "Eccentricity of $N_{Vd}$ from the elastic centroid", UnitConversion.Millimeters) with
                {
                    EurocodeRef = offPeak ? "EN 1992-1-1:2023 Fig. 8.9" : "EN 1992-1-1:2023 Eq. (8.52)"
                };
                mxTerms.Add(Expr.Step("M_Vd," + xAxis, halfOnCompression * eVd,
                    "Moment of $N_{Vd}$ about the elastic centroid", units.MomentFromKnMm));
                Couple(halfOnCompression, eVdd, "e_" + xAxis, "M_Vd," + yAxis,
                    offPeak
                        ? "Web centre at mid-z, measured from the elastic centroid."
                        : "Outline centre at the compression chord, measured from the elastic centroid.");
                if (peak is not null)
                {
                    // Example: M_Ed = 200 kNm over z = 400 mm gives 500 kN. Adding the 125 kN half
                    // gives 625 kN; with a 560 kN cap, ΔF_t = max(min(625, 560) − 500, 0) = 60 kN.
                    var shift = Expr.Step("F_Ed,M",
                        (Expr.Var("M_Ed", Math.Abs(actions.Mx.KilonewtonMeters), units.MomentLabel)
                            with { Label = "design bending moment" }) / zNode,
                        "Chord force from bending",
                        units.ForceFromKnmPerMm) with { EurocodeRef = "EC2 6.2.3(7)" };
                    var withShear = Expr.Step("F_Ed,V", shift + halfOnCompression, "Chord force with the shear's additional tension",
                        units.ForceKn) with { EurocodeRef = "EC2 Eq. 6.18" };
                    var peakCap = EC2LongitudinalChordCalculator.PeakCap(peak, units);
                    var redistributed = Expr.Step("Δ F_t",
                        Expr.Max(Expr.Min(withShear, peakCap) - shift, new Const(0.0)),
                        "Additional tension in the tension chord, within the peak-moment cap",
                        units.ForceKn) with { EurocodeRef = "EC2 Eq. 6.18" };
                    nStar = nStar + redistributed;
                    // The tension chord sits at d when d exceeds z, and at the node lever z
                    // otherwise.
                    Expr tensionLever = geom.d > geom.z ? depthToBand : zNode;
                    var eHd = Expr.Step("e_t," + yAxis,
                        tensionLever - depth,
                        "Eccentricity of the tension chord from the elastic centroid",
                        UnitConversion.Millimeters) with { EurocodeRef = "EC2 6.2.3(7)" };
                    mxTerms.Add(Expr.Step("M_t," + xAxis, redistributed * eHd,
                        "Moment of the tension-chord share about the elastic centroid",
                        units.MomentFromKnMm));
                    Couple(redistributed, tensionLever, "e_t," + xAxis,
                        "M_t," + yAxis,
                        "Outline centre at the tension chord, measured from the elastic centroid.");
                }
            }
        }

        if (torsionChord is not null)
        {
            // The torsional moment enters as a magnitude, so only the longitudinal force direction
            // from the capacity model sets the sign.
            var tEd = Expr.Var("T_Ed", Torque.FromKilonewtonMeters(Math.Abs(torsionChord.T_Ed.KilonewtonMeters)),
                    TorqueUnit.KilonewtonMeter) with
            { Label = "design torsional moment" };
            var myTaus = new List<Expr>();
            var mzTaus = new List<Expr>();

            foreach (var (sub, index, force) in torsionChord.Capacity.LongitudinalForces(tEd, cotTheta))
            {
                SymbolDef MainKf([NaturalNotation] string symbol) =>
                    TorsionSubSectionGeometries.Suffix(symbol, index);

                // Every longitudinal torsion force is added to N*, one for each thin-walled
                // sub-section.
                nStar = nStar + force;
                var rect = sub.Rectangle;
                // The thin-walled centroid is taken at the rectangle's mid-height.
                var zK = rect.MinY + rect.Height / 2;
                var kfDepth = Expr.Var(MainKf("y_k"), atMaxFibre ? face - zK : zK - face, LengthUnit.Millimeter) with
                {
                    Label = "depth of the thin-walled centroid",
                    Explanation = "Depth of the thin-walled centroid below the compression face."
                };
                // A sub-section centroid shallower than the chord lever is moved down to that
                // lever.
                var kfClamp = kfDepth.Evaluate() < dToChord.Evaluate() ? Expr.Max(kfDepth, dToChord) : kfDepth;
                var eTz = Expr.Step(MainKf("e_T," + yAxis), kfClamp - depth,
                    "Eccentricity of the torsion force from the elastic centroid",
                    UnitConversion.Millimeters) with { EurocodeRef = "EN 1992-1-1:2023 §8.3.4(2)" };
                // These vertical-eccentricity products are summed into the moment about the
                // horizontal axis below.
                myTaus.Add(force * eTz);

                var xc = rect.MinX + rect.Width / 2 - centroid.X;
                if (OffsetIsShown(xc))
                {
                    var eTy = Expr.Var(MainKf("e_T," + xAxis), xc, LengthUnit.Millimeter) with
                    {
                        Label = "horizontal offset of the thin-walled centroid",
                        Explanation = "Thin-walled centroid, measured from the elastic centroid."
                    };
                    mzTaus.Add(force * eTy);
                }
            }

            // Every sub-section adds one product, so Sum receives at least one term when the
            // capacity yields any force.
            mxTerms.Add(Expr.Step(
                "M_T," + xAxis,
                Sum(myTaus),
                "Moment of the torsion force about the elastic centroid",
                units.MomentFromKnMm));
            if (mzTaus.Count > 0)
            {
                myTerms.Add(Expr.Step(
                    "M_T," + yAxis,
                    Sum(mzTaus),
                    "Moment of the torsion force about the elastic centroid",
                    units.MomentFromKnMm));
            }
        }

        var tensionContribution = torsionChord is null
            ? "$N_{Vd}$"
            : nvdStep is null ? "the torsion force" : "$N_{Vd}$ and the torsion force";
        var nStarStep = Expr.Step("N^{*}_Ed", nStar,
            "Axial force with " + tensionContribution,
            units.ForceKn) with
        { EurocodeRef = SecondEditionClause };
        // Chord moments are added when compression is at the maximum fibre and subtracted
        // otherwise, following the side of the compression face.
        var mxStar = mxTerms.Aggregate((Expr)mxEdN, (acc, m) => atMaxFibre ? acc + m : acc - m);
        var mxStarStep = Expr.Step("M^{*}_Ed," + xAxis, mxStar,
            "Moment with " + tensionContribution,
            units.MomentKnm) with
        { EurocodeRef = SecondEditionClause };
        // With no terms about the vertical axis, the plain My variable is used and no step is
        // printed.
        Expr myStar = myTerms.Count == 0
            ? myEdN
            : Expr.Step("M^{*}_Ed," + yAxis,
                myTerms.Aggregate((Expr)myEdN, (acc, m) => acc - m),
                "Moment with " + tensionContribution,
                units.MomentKnm) with
            { EurocodeRef = SecondEditionClause };

        // Passes only the increments over the original actions, so the decomposed actions hold N*,
        // Mx* and My* in total.
        var decomposed = actions.WithChordForces(
            Force.FromKilonewtons(nStarStep.Evaluate() - actions.N.Kilonewtons),
            Torque.FromKilonewtonMeters(mxStarStep.Evaluate() - actions.Mx.KilonewtonMeters),
            Torque.FromKilonewtonMeters(myStar.Evaluate() - actions.My.KilonewtonMeters));
        CalcValue<Force>? nVdCalc = nvdStep?.AsCalcValue<Force>();

        StrainPlaneChordOutcome CheckedOutcome(NamedExpr eta) =>
            new StrainPlaneChordOutcome.Checked(new StrainPlaneChordResult(eta, nVdCalc));

        // The decomposed actions are classified afresh, because the added chord forces can change
        // which actions are effectively zero.
        var examPeakTol = UlsFailureStateResolver
            .MomentZeroTolerance(decomposed.Mx.KilonewtonMeters, decomposed.My.KilonewtonMeters);
        var examNStarZero = Math.Abs(decomposed.N.Kilonewtons) < NTolKn;
        var examMxZero = Math.Abs(decomposed.Mx.KilonewtonMeters) < examPeakTol;
        var examMyZero = Math.Abs(decomposed.My.KilonewtonMeters) < examPeakTol;
        var examRegime = ClassifyRegime(examNStarZero, examMxZero, examMyZero);
        if (examRegime == BendingRegime.AxialOnly)
        {
            // Returns Unresolved for decomposed actions with no force and no moment rather than a
            // zero utilization.
            if (examNStarZero) return new StrainPlaneChordOutcome.Unresolved(
                "This load case applies no axial force and no moment, so there is nothing to check");

            return
                UlsFailureStateResolver.ResolvePureAxialResistance(section, decomposed.N.Kilonewtons, ct) switch
                {
                    PureAxialResolution.Resolved r => CheckedOutcome(
                        nStarStep.Utilization(PureAxialCapacityProjection.For(r.Resistance, units).N_Rd.Expr)),
                    PureAxialResolution.Unavailable reason => new StrainPlaneChordOutcome.Unresolved(reason.Reason),
                };
        }

        // The decomposed actions are resolved along the proportional load path, regardless of the
        // option used by the bending check.
        return UlsFailureStateResolver.Resolve(section, decomposed, UlsLoadPath.Proportional, ct) switch
        {
            UlsFailureResolution.Unresolved u => new StrainPlaneChordOutcome.Unresolved(u.Reason),
            UlsFailureResolution.Resolved r => CheckedOutcome(
                StrainPlaneUtilization(r.State, examRegime, nStarStep,
                    mxStarStep, myStar, examNStarZero, examMxZero, examMyZero, units, axes)),
        };
    }

    /// <summary>
    /// Requires a non-empty list; terms[0] seeds the sum, so an empty list throws.
    /// </summary>
    private static Expr Sum(List<Expr> terms)
        => terms.Skip(1).Aggregate(terms[0], (acc, t) => acc + t);

    /// <summary>
    /// Designates the failure state of the decomposed actions. It never passes a design moment, so
    /// the floored-moment forms are not used here.
    /// </summary>
    private static NamedExpr StrainPlaneUtilization(
        UlsFailureState failure, BendingRegime regime, Expr nStar, Expr mxStar, Expr myStar, bool nZero, bool mxZero,
        bool myZero, PerMetreUnits units, SectionAxisLetters axes)
    {
        // Displayed and denominated as the failure state over the decomposed
        // actions, not the bending check's failure state.
        var pureBending = regime == BendingRegime.PureBending;
        var mxRdKnm = failure.Mx_Rd.KilonewtonMeters;
        var myRdKnm = failure.My_Rd.KilonewtonMeters;

        var nCalc = MakeCapacityCalcValueWithProvenance<Force>(
            "N_{\\mathrm{Rd}}", failure.N_Rd.Kilonewtons, units.ForceLabel, ForceUnit.Kilonewton,
            "Obtained by numerical integration of the strain-compatible cross-section response.");
        var mxCalc = MakeCapacityCalcValueWithProvenance<Torque>(MomentAxisLatex.HorizontalMRd(axes),
            pureBending ? Math.Abs(mxRdKnm) : mxRdKnm, units.MomentLabel, TorqueUnit.KilonewtonMeter,
            "Obtained by numerical integration of the strain-compatible cross-section response.");
        var myCalc = MakeCapacityCalcValueWithProvenance<Torque>(MomentAxisLatex.VerticalMRd(axes),
            pureBending ? Math.Abs(myRdKnm) : myRdKnm, units.MomentLabel, TorqueUnit.KilonewtonMeter,
            "Obtained by numerical integration of the strain-compatible cross-section response.");
        // Present only when the failure state carries a pure axial resistance; otherwise the
        // AxialForce basis throws in the builder.
        var naPureAxial = failure.AxialResistance is { } naBound ? PureAxialCapacityProjection.For(naBound, units).N_Rd : (CalcValue<Force>?)null;
        return (NamedExpr)BuildUtilizationExpr(
            regime, failure.Basis, axes, nStar, mxStar, myStar, nCalc, mxCalc, myCalc, naPureAxial,
            nZero, mxZero, myZero, designMoment: null);
    }


    /// <summary>
    /// Wraps a value already in display units as a named constant, so the printed calculation shows
    /// the number and not a derivation.
    /// </summary>
    private static CalcValue<T> MakeCapacityCalcValue<T>(
        SymbolDef symbol, double valueInDisplayUnit, string displayUnit, Enum unit)
        where T : IQuantity
    {
        var expr = new NamedExpr(symbol, new Const(valueInDisplayUnit), displayUnit);
        return new CalcValue<T>(expr, unit);
    }

    private static CalcValue<T> MakeCapacityCalcValueWithProvenance<T>(
        SymbolDef symbol, double valueInDisplayUnit, string displayUnit, Enum unit, string provenance)
        where T : IQuantity
    {
        var expr = new NamedExpr(symbol, new Const(valueInDisplayUnit), displayUnit)
        {
            Explanation = provenance
        };
        return new CalcValue<T>(expr, unit);
    }

    // Result for a case that cannot reach a limit state: no capacity to
    // show, no hit, and the reason carried verbatim for the headline.
    private static BendingDesignResult DegenerateResult(
        Force N_Ed, Torque Mx_Ed, Torque My_Ed,
        BendingRegime regime, string reason)
    {
        // Uses fixed kN and kNm labels and x/y symbols whatever the options. η is a constant 0,
        // the status is NotCalculated, and the calculated flag is false.
        var nRd0 = MakeCapacityCalcValue<Force>("N_{\\mathrm{Rd}}", 0, "kN", ForceUnit.Kilonewton);
        var mRdx0 = MakeCapacityCalcValue<Torque>("M_{\\mathrm{Rd},x}", 0, "kNm", TorqueUnit.KilonewtonMeter);
        var mRdy0 = MakeCapacityCalcValue<Torque>("M_{\\mathrm{Rd},y}", 0, "kNm", TorqueUnit.KilonewtonMeter);
        return new BendingDesignResult(
            N_Ed, Mx_Ed, My_Ed, nRd0, mRdx0, mRdy0, null, null, null,
            new Const(0.0), regime, DesignCheckStatus.NotCalculated, reason, false, null, null, null);
    }

}

/*
 * Builds the member-level rows of the section check engine: cracked-state and top-fibre tension
 * rows, shear rows read at d from a support face, and rows marked not required, not implemented or
 * carrying a disclosure. The top-fibre tension is computed on the uncracked transformed section at
 * the upper characteristic prestress, one result per quasi-permanent case, ranked into a single
 * row. MemberTopFibreTension exposes that stress so the caller can pass it to
 * MemberTopCrackedStateUnderEitherPrestress as the P_k,sup term. For shear, MemberShearRowsReadAtD
 * recomputes the shear and, where present, the shear–torsion interaction on the input at d, then
 * substitutes them into the member's own rows.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using static ZalroNo.Section.DesignCodes.Eurocode2.SLS.StressActions;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.LoadCases;
using UnitsNet.Units;
using Length = UnitsNet.Length;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

// — member checks ——————————————————————————————————————
public static partial class SectionCheckEngine
{
    /// <summary>The cracked-state row for a member's top fibre: the larger of the stress summed
    /// through the stages and the stress under <c>P_k,sup</c>. Where the latter alone exceeds the
    /// staged sum and reaches the tensile strength, the caveat says the section cracks under
    /// <c>P_k,sup</c>.</summary>
    internal static DesignCheckResult MemberTopCrackedStateUnderEitherPrestress(
        SectionCheckInput basis, RichResultsBuilder rich,
        double stagedSum_MPa, StepExpr underUpperPrestress, Expr tensileStrength,
        string caveat, string detailNote)
    {
        // The staged sum arrives as a plain number, so it is wrapped as a constant step to sit
        // beside the upper-prestress step inside the max expression.
        var staged = Expr.Step("σ_ct,stages", new Const(stagedSum_MPa),
            "Stresses summed through the stages, mean prestress", UnitConversion.Megapascals);

        // Whichever of the two stresses is larger drives the row; for example a staged 1.2 MPa
        // against 1.8 MPa under P_k,sup gives σ_ct,max = 1.8 MPa.
        var stress = Expr.Step("σ_ct,max", Expr.Max(staged, underUpperPrestress),
            "Largest concrete tensile stress in the stage", UnitConversion.Megapascals) with
        {
            EurocodeRef = "EC2 7.1(2)",
        };

        // The caveat is replaced only when P_k,sup alone is strictly above the staged sum, reaches
        // f_ct,eff, and the incoming caveat is exactly the uncracked wording; any other caveat
        // passes through unchanged.
        var crackedUnderUpper = underUpperPrestress.Evaluate() > stagedSum_MPa && underUpperPrestress.Evaluate() >= tensileStrength.Evaluate()
                                && caveat == "Uncracked: the tensile stress stays below $f_{ct,\\mathrm{eff}}$.";

        // This row is always reported against the top face.
        return CrackedStateRow(basis, rich, "top", stress, tensileStrength,
            crackedUnderUpper ? "Cracks under $P_{k,sup}$." : caveat, detailNote);
    }

    /// <summary>One cracked-state row: a face's concrete tension against the effective tensile
    /// strength. In compression the figure is withheld.</summary>
    private static DesignCheckResult CrackedStateRow(SectionCheckInput basis, RichResultsBuilder rich,
        string face, StepExpr stress, Expr tensileStrength, string caveat, string detailNote)
    {
        var result = new CrackedStateResult(stress, tensileStrength);
        var context = CheckContext<SectionCheckInput, IDesignCase>.ForGeometryRow(basis, rich, DesignCheckType.MemberCrackedState);
        // A stress of exactly zero counts as compression, so a face with no tension has its figure
        // withheld.
        var inCompression = stress.Evaluate() <= 0;
        // Only the uncracked wording is swapped for "In compression."; any other caveat is kept
        // even when the face is in compression.
        var caveatToShow = inCompression && caveat == "Uncracked: the tensile stress stays below $f_{ct,\\mathrm{eff}}$." ? "In compression." : caveat;
        var figure = inCompression ? new InformationFigure.Withheld() as InformationFigure : new InformationFigure.Shown();
        // The caveat is passed twice, so the same text serves both parameters of
        // InformationOutsideTheClauseScope.
        return context.InformationOutsideTheClauseScope(
                   context.GeometryRow(result.UtilizationRatio, result, detailNote),
                   caveatToShow, caveatToShow, figure) with
        {
            DisplayName = MemberRowsCopy.CrackedStateAt(face),
        };
    }

    /// <summary>The member's top-fibre tension at the <em>upper</em> characteristic prestress,
    /// taken at the less favourable bound; null where that row carries no tension result.</summary>
    internal static StepExpr? MemberTopFibreTension(SectionCheckInput run, RichResultsBuilder rich, Expr tensileStrength, CancellationToken ct)
    {
        // The delegate is given each bound's own input and builder, so the tension is recomputed
        // per bound and the less favourable row is returned.
        var least = AtLessFavourableBound(run,
            rich, (bound, boundRich) => TopFibreTensionAtUpperPrestress(bound, boundRich, tensileStrength, ct));
        // A row without a TopFibreTensionResult popup, such as a nothing-to-check or missing-input
        // row, yields null here.
        return (least.Popup as TopFibreTensionResult)?.TensileStress;
    }

    /// <summary>Top-fibre tension on the uncracked transformed section, at the <em>upper</em>
    /// characteristic prestress (EC2 7.1(2), cited on the step itself).</summary>
    private static DesignCheckResult TopFibreTensionAtUpperPrestress(SectionCheckInput run,
        RichResultsBuilder rich, Expr tensileStrength, CancellationToken ct)
    {
        // Both are assigned only after the early return below, once a non-zero upper prestress is
        // known.
        SectionCheckInput atUpper;
        StepExpr upperTendonStress;
        // With no characteristic prestress, or none yet transferred where the strands end, the row
        // is returned before any case or section lookup.
        if (run.CharacteristicPrestress is not { } characteristic || characteristic.Upper.Evaluate() == 0)
            return CheckContext<SectionCheckInput, IDesignCase>
                .ForGeometryRow(run, rich, DesignCheckType.MemberTopFibreTension)
                .NothingToCheck("No prestress acts on this section, so its top fibre is not checked.");
        atUpper = characteristic.AtUpper;
        upperTendonStress = characteristic.Upper;

        // From here on the context, cases and section all come from the input at the upper
        // prestress, not from the run passed in.
        var context = CheckContext<SectionCheckInput, IDesignCase>.For(atUpper, rich, DesignCheckType.MemberTopFibreTension);
        var lcs = context.EvaluatedCases(LimitState.SLS_QuasiPermanent);
        // Without a quasi-permanent combination there is nothing to rank, so the row reports
        // missing input.
        if (lcs.Count == 0)
            return context.MissingInput(NoQuasiPermanentCombinationReason);

        if (atUpper.Section is not PrestressedSection section)
            return context.MissingInput(SectionUnavailableReasonFor(atUpper));

        var eProps = section.ElasticProps;

        // The first concrete geometry and the first tendon supply the moduli, so the transformed
        // section assumes one concrete and one strand material.
        var ec = Expr.Var("E_c", section.ConcreteGeometries[0].Material!.ElasticModulus.Megapascals, "MPa")
            with { Label = "concrete elastic modulus" };
        var ep = Expr.Var("E_p", section.Tendons[0].Material!.ElasticModulus.Megapascals, "MPa")
            with { Label = "strand elastic modulus" };
        var ap = Expr.Var("A_p", section.StrandArea.SquareMillimeters, "mm²")
            with { Label = "total strand area" };

        // The elastic stiffnesses divided by E_c give transformed area and inertia in concrete
        // units, the strands already weighted by E_p / E_c.
        var transformedArea = Expr.Step("A_tr", eProps.EA.Expr / ec,
            "Transformed area, strands at E_p / E_c", UnitConversion.KilonewtonPerMegapascal_to_SquareMm);

        var transformedInertia = Expr.Step("I_tr", eProps.EI_xx.Expr / ec,
            "Transformed second moment of area", UnitConversion.KilonewtonSquareMmPerMegapascal_to_MmToTheFourth);

        var transformedTopModulus = Expr.Step("W_tr,top", transformedInertia / eProps.c_top.Expr,
            "Transformed section modulus to the top fibre", UnitConversion.CubicMillimeters);

        // Positive when the strand centroid lies below the reference point, which makes the
        // eccentric term reduce the top-fibre compression.
        var eccToNa = Expr.Var("e_p", (eProps.ReferencePoint.Y - section.StrandCentroid.Y).Millimeters, "mm")
            with { Label = "strand eccentricity below the centroid" };

        // Divides the prestress by 1 − (E_p/E_c)·A_p·(1/A_tr + e_p²/I_tr); with E_p/E_c = 6, A_p =
        // 1000 mm² and the bracket at 1e-5 per mm², the divisor is 0.94 and P_0 is the prestress
        // divided by 0.94.
        var p0 = Expr.Step("P_0", upperTendonStress / (1d - ep / ec * ap * (1d / transformedArea + eccToNa * eccToNa / transformedInertia)),
            "Strand force at zero concrete strain, on the transformed section", UnitConversion.Kilonewtons);

        var axialFromPrestress = Expr.Step("σ_cp", p0 / transformedArea,
            "Axial stress from the prestress", UnitConversion.KilonewtonPerSquareMm_to_MPa);

        var eccentricFromPrestress = Expr.Step("σ_cp,e", p0 * eccToNa / transformedTopModulus,
            "Top-fibre stress from the strand eccentricity", UnitConversion.KilonewtonPerSquareMm_to_MPa);

        // The moment label depends on whether the project is a slab, so the moment units follow
        // the per-metre convention.
        var units = PerMetreUnits.For(atUpper.Project.IsSlab);
        // The closed-form top-fibre stress is trusted on its own only without coupled bending axes
        // and with the strand centroid within 1 mm of the reference point horizontally.
        var centroidOnSymmetryAxis = !section.HasCoupledBendingAxes && Math.Abs((eProps.ReferencePoint.X - section.StrandCentroid.X).Millimeters) < 1.0;
        // Absolute height of the top fibre, used below to tell whether the uncracked peak sits on
        // the top face.
        var topFibre = eProps.ReferencePoint.Y + eProps.c_top.Value;

        return CheckRunner<SectionCheckInput, IDesignCase>.RankToRowRequired(context, lcs, lc =>
        {
            var momentAtTop = Expr.Step("σ_M", QuasiPermanent.BendingMoment(lc.Forces.Mx_kNm, units.Moment.Label) / transformedTopModulus,
                "Top-fibre stress from the moment", UnitConversion.KilonewtonMetrePerCubicMm_to_MPa);

            // Compression is positive here, so for σ_cp = 4, σ_cp,e = 6 and σ_M = 1 MPa the top
            // fibre is at −1 MPa, and the tension taken below is 1 MPa.
            var unifDominates = Expr.Step("σ_c,top", axialFromPrestress - eccentricFromPrestress + momentAtTop,
                "Top-fibre stress on the uncracked transformed section, compression positive", UnitConversion.Megapascals);

            var bending = StressActionsOf(atUpper, lc);
            // The full uncracked stress field gives the peak stress and where it occurs, as a
            // cross-check on the closed-form value.
            var (maxPoint, maxStress) = section.CalculateUncrackedStress(bending.N, bending.Mx, bending.My)
                .ConcreteStressField.GetMaxStress();
            // The closed-form value stands alone when the section is symmetric, or when the
            // field's peak lies more than 1 mm below the top fibre.
            var continueToTheTopFace = centroidOnSymmetryAxis || maxPoint.Y < topFibre - Length.FromMillimeters(1d);
            // Otherwise the larger of the closed-form tension and the field's top-face peak is
            // reported.
            var topFibreTension = continueToTheTopFace
                ? -unifDominates
                : Expr.Max(-unifDominates, Expr.Var("σ_ct,corner", maxStress.Megapascals, "MPa")
                    with { Label = "top-face peak, uncracked section" });

            return new TopFibreTensionResult(
                Expr.Step("σ_ct,top", topFibreTension, "Top-fibre tension on the uncracked transformed section", UnitConversion.Megapascals)
                    with { EurocodeRef = "EC2 7.1(2)" }, tensileStrength);
        }, centroidOnSymmetryAxis ? null : "This section is not symmetric about its vertical axis, so the top-face peak of the uncracked section is checked as well.", ct);
    }

    // — member checks: shear detail ————————————————————————————————
    internal static DesignCheckResult MemberShearWithinHalfDepth(SectionCheckInput basis, RichResultsBuilder rich, DesignCheckType type)
        => CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, type)
            .NotRequired("Within 0.5h of the support's inner edge, which EN 1168 §4.3.3.2.2.3 does not check.");

    /// <summary>Reads a member's own shear rows at <c>d</c> from the support face. Rows other
    /// than shear, and the interaction row where it was not recomputed, stay as they are.</summary>
    internal static ImmutableArray<DesignCheckResult> MemberShearRowsReadAtD(
        ImmutableArray<DesignCheckResult> own, SectionCheckInput atD,
        Func<DesignCheckResult, DesignCheckResult> finished,
        double face_m, double d_m, bool fromTheLeft, bool atTheFace,
        CancellationToken ct)
    {
        var rich = RichResultsBuilder.ForMemberChecks();
        // Shear is recomputed on the input at d and passed through the caller's finishing step
        // before it replaces anything.
        var shear = finished(CalculateShearCheck(atD, rich, ct));
        // The interaction is recomputed only when the member already has an interaction row,
        // avoiding work whose result would be unused.
        DesignCheckResult? interaction = own.Any(row => row.CheckType == DesignCheckType.UlsShearTorsionInteraction)
            ? finished(CalculateShearTorsionInteractionCheck(atD, rich, ct))
            : null;

        return [.. own.Select(MemberShearRow)];

        DesignCheckResult MemberShearRow(DesignCheckResult row)
        {
            // The interaction row is never given the support-face treatment, because atTheFace is
            // forced to false for it.
            return row.CheckType switch
            {
                DesignCheckType.UlsShear => MemberShearReadAtD(shear, row, face_m, d_m, fromTheLeft, atTheFace),
                DesignCheckType.UlsShearTorsionInteraction when interaction is not null
                    => MemberShearReadAtD(interaction, row, face_m, d_m, fromTheLeft, false),
                _ => row,
            };
        }
    }

    /// <summary>One own shear row read at <c>d</c>: the row stays where either reading has no
    /// plain verdict. At the face, the utilization is the larger of the reading's own and the
    /// face shear against the upper limit.</summary>
    private static DesignCheckResult MemberShearReadAtD(DesignCheckResult atD, DesignCheckResult own,
        double face_m, double d_m, bool fromTheLeft, bool atTheFace)
    {
        // An own row or a reading that is neither Pass nor Fail, for example not required or
        // missing input, leaves the own row in place.
        if (atD.Status is not (DesignCheckStatus.Pass or DesignCheckStatus.Fail)
            || own.Status is not (DesignCheckStatus.Pass or DesignCheckStatus.Fail))
            return own;

        var readAt = ShearSectionAtD(face_m, d_m, fromTheLeft);
        // Away from the face, or for the interaction row, the reading replaces the own row with
        // only the section position attached.
        if (atD.CheckType is not DesignCheckType.UlsShear || !atTheFace)
            return atD with { ShearTakenAt = readAt };
        // The face combination needs a named, non-step utilization expression in the reading and
        // an upper limit on the own row; otherwise the own row is kept.
        if (atD.Popup is not ShearDesignResult { UtilizationExpr: NamedExpr namedInner } atDPopup
            || namedInner is StepExpr
            || own.Popup is not ShearDesignResult { Capacity.UpperLimit: { } ownCeiling } ownPopup)
            return own;

        // The reading's upper limit is used only when it matches the own one in kilonewtons;
        // otherwise the own limit is used.
        var capacity = atDPopup.Capacity.UpperLimit is { } readCeiling
                       && readCeiling.Value.Kilonewtons == ownCeiling.Value.Kilonewtons
            ? readCeiling
            : ownCeiling;
        var deficit = Expr.Var("V_Ed,face", ownPopup.V_Ed.Value, ForceUnit.Kilonewton)
                      with { Label = "design shear at the support face" };
        // For example an inner utilization of 0.8 with 300 kN at the face against a 250 kN limit
        // gives max(0.8, 1.2) = 1.2, so the row fails.
        var structural = Expr.Max(namedInner.Inner, deficit / capacity.Expr).Utilization()
                         with { Display = RatioDisplay.Percent };
        var ratio = structural.Evaluate();
        // The limit is flagged as exceeded if the reading already exceeded it or the face shear
        // lies above it.
        return atD with
        {
            Status = ratio <= 1 ? DesignCheckStatus.Pass : DesignCheckStatus.Fail,
            Utilization = RowUtilization.Of(ratio, new UnboundedCause.InItsDeficitShape()),
            Popup = atDPopup with
            {
                UtilizationExpr = structural,
                UtilizationRatio = ratio,
                ExceedsUpperLimit = atDPopup.ExceedsUpperLimit || ownPopup.V_Ed.Value > capacity.Value,
                AtTheFace = new SupportFaceShear(ownPopup.V_Ed.Value, capacity),
            },
            ShearTakenAt = readAt,
        };
    }

    private static StepExpr ShearSectionAtD(double face_m, double d_m, bool fromTheLeft)
    {
        // Both inputs arrive in metres and are scaled by NibStrip_mm before display.
        var faceVar = Expr.Var("x_face", face_m * NibStrip_mm, "mm")
                      with { Label = "support face" };
        var depthVar = Expr.Var("d", d_m * NibStrip_mm, "mm")
                       with { Label = "effective depth at the support face" };
        // From the left the section lies at face plus d, otherwise at face minus d; a face at 0.1
        // and d of 0.2 from the left gives 0.3 before scaling.
        return Expr.Step("x_V", fromTheLeft ? faceVar + depthVar : faceVar - depthVar, "Section the shear is taken at", UnitConversion.Millimeters) with
        {
            EurocodeRef = "EC2 6.2.1(8)",
            Annotation = "Under mainly uniform load the shear is read at d from the support face, against this section's own resistance.",
        };
    }

    /// <summary>A member's row where the filled cores carry the section (EN 1168 Annex F.3):
    /// the filled-core shear row covers it, so this one is not required.</summary>
    internal static DesignCheckResult MemberCarriedByFilledCores(SectionCheckInput basis, RichResultsBuilder rich, DesignCheckType type)
        => CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, type).NotRequired("The filled cores carry this section: see Filled-core shear (EN 1168 Annex F.3).");

    /// <summary>Fire shear at a support of this bearing width: below 70 mm the check is not
    /// implemented; from 70 mm the row stands, disclosing the mid-height longitudinal tie that
    /// Table G.2 assumes.</summary>
    internal static DesignCheckResult MemberFireShearOnItsBearing(
        SectionCheckInput basis, RichResultsBuilder rich, DesignCheckResult row, Length bearing)
    {
        // Rows without a plain Pass or Fail verdict are returned unchanged at the end.
        if (row.Status is DesignCheckStatus.Pass or DesignCheckStatus.Fail)
        {
            // A bearing of 69 mm is reported as not implemented, while 70 mm keeps the row and
            // adds the tie assumption, appended after any existing caveat.
            return bearing.Millimeters < 70d
                ? CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.FireShearAtSupport)
                    .NotImplemented(FireCheckCopy.ShearAtSupportBearingUnderTableG2(bearing.Millimeters))
                : row with
                {
                    Disclosure = DesignCheckDisclosure.For(
                        row.Disclosure?.Caveat is { } caveat
                            ? $"{caveat} Assumes 1.88 cm²/m of longitudinal tie reinforcement at about mid-height, as Table G.2 does (EN 1168 G.2 Note 2)."
                            : "Assumes 1.88 cm²/m of longitudinal tie reinforcement at about mid-height, as Table G.2 does (EN 1168 G.2 Note 2).",
                        row.Disclosure?.DetailNote),
                };
        }

        return row;
    }

    /// <summary>The concrete stress row where the project's exposure class lies outside the
    /// clause's scope: not required.</summary>
    internal static DesignCheckResult MemberCharacteristicStressOutsideItsScope(SectionCheckInput basis, RichResultsBuilder rich)
        => CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.SlsConcreteStress)
            .NotRequired(SlsStressCopy.AppliesOnlyInXdXfAndXs(basis.Project.Exposure.Label));
}

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

using System.Collections.Immutable;
using System.Diagnostics;
using System.Runtime.InteropServices;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.EN1168;
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.LoadCases;
using UnitsNet;
using UnitsNet.Units;

/// <summary>
/// The section design checks, each evaluated at its less favourable bond bound and characteristic prestress
/// corner, with its readiness gating and result translation.
/// </summary>
public static partial class SectionCheckEngine {
    /// <param name="requirement">The condition, with the combination it is evaluated under keyed once by code rule.</param>
    private static DesignCheckResult EvaluateDecompressionCheck(SectionCheckInput basis, RichResultsBuilder rich, SectionPrestress prestress, DecompressionRequirement requirement) {
        // Any other requirement kind throws SwitchExpressionException. The Norwegian table also
        // cites its own clause.
        CheckContext<SectionCheckInput, IDesignCase> context = requirement switch {
            DecompressionRequirement.Ec2Table71N => CheckContext<SectionCheckInput, IDesignCase>.For(basis, rich, DesignCheckType.PrestressDecompression),
            DecompressionRequirement.NorwegianTableNA71N table => CheckContext<SectionCheckInput, IDesignCase>.For(
                basis, rich, DesignCheckType.PrestressDecompression).WithClause(table.Citation)};

        EvaluatedCombinationResolution<IDesignCase> resolution = context.ResolveEvaluatedCombination(requirement.CodePrescribed);
        EvaluatedCombinationSetting combinationSetting = resolution.EvaluatedCombination;
        LimitState evaluatedState = resolution.EvaluatedLimitState;
        bool codePrescribedHasCombinations = resolution.CodePrescribedHasCombinations;
        IReadOnlyList<IDesignCase> cases = resolution.EvaluatedCases;

        // An empty case list is reported as missing input, offering the resolution's suggested
        // fallback.
        if (cases.Count == 0) {
            return context.MissingInput(
                MissingInputReason.Combination(evaluatedState, EvaluatedCombinationProjection.MissingCombinationMessage(evaluatedState)),
                combinationSetting, requirement.CodePrescribed,
                resolution.SuggestedFallback);
        }

        // A companion drawn alongside the row's cases, so the row folds both reads into its one governing verdict.
        LimitState? companionState = CompanionEvaluatedAlongside(requirement.Companion, requirement.CodePrescribed, evaluatedState,
                combinationSetting);

        if (companionState is { } companion) {

            // The companion is added only after the empty-cases check, so missing primary cases
            // are reported even if the companion has some.
            resolution = context.AlsoEvaluating(resolution, companion);
            cases = resolution.EvaluatedCases;
        }

        SectionPrestress artifacts = prestress;
        PrestressedSection evaluatedSection = artifacts.FinalSection;
        bool hasBondedTendons = evaluatedSection.BondedStrandGeometries.Count > 0;

        // The missing-combination verdict is reached before this one, so a section without bonded
        // tendons and without combinations reports missing input.
        if (!hasBondedTendons) {
            return context.NothingToCheck(
                "The section has no bonded tendons to check for decompression.", combinationSetting,
                requirement.CodePrescribed);
        }

        SectionStaging.Composite? stages = null;

        // A staging that is neither Waiting nor Composite leaves `stages` null and takes the
        // uncracked single-section path.
        switch (StagingOf(basis, cases)) {
            case SectionStaging.Waiting waiting:
                return context.MissingInput(waiting.Reason, combinationSetting,
                    requirement.CodePrescribed);
            case SectionStaging.Composite composite:
                stages = composite;
                break;
        }

        // Tension at the probed fibre is held against fctm.
        var tensileLimit = Pressure.FromMegapascals(basis.ConcreteGrade.Fctm_MPa.Value);
        var tendonOutlines = BondedTendonOutlines(artifacts);
        var sectionHeight_mm = basis.Project.SectionHeight_mm;
        // This starts at negative infinity so the first probed stress always takes over. If no
        // stress is probed, `governingCase` stays null and the row becomes a could-not-evaluate
        // row.
        var governingTension = Pressure.FromMegapascals(double.NegativeInfinity);
        IDesignCase? governingCase = null;
        var governingLocation = (X: Length.Zero, Y: Length.Zero);
        StagedStress? governingStaged = null;

        foreach (var theCase in cases) {
            var actions = DesignActions.For(theCase.Forces, basis.Project.MemberType);
            Func<Length, Length, StagedStress>? stagedAt = null;
            Func<Length, Length, Pressure> stressAt;
            (double X, double Y)? tension;

            if (stages is { } compositeStaging) {
                // A split is expected for every evaluated case, including companion cases added
                // above.
                var stated = compositeStaging.Splits[theCase.Id];
                var slabActions = compositeStaging.Topped.SlabEquivalentOf(
                    stated.SlabAloneElastic, stated.CompositeElastic, compositeStaging.Release, 1);
                var slabSection = compositeStaging.Topped.Slab;
                tension = slabSection.UncrackedTensionDirection(slabActions.N, slabActions.M_x, slabActions.M_y);
                stagedAt = (x, y) => compositeStaging.Topped.SlabConcreteAt(
                    new Point(x, y), stated.SlabAloneElastic, stated.CompositeElastic, compositeStaging.Release);

                stressAt = (x, y) => stagedAt(x, y).Total;
            } else {
                StressAnalysisResult stress;

                try {
                    // A case whose uncracked analysis fails is skipped rather than failing the
                    // row. The composite branch has no such catch, so its errors propagate.
                    stress = evaluatedSection.CalculateUncrackedStress(actions.N, actions.Mx, actions.My);
                } catch (AnalysisError) {
                    continue;
                }

                tension = evaluatedSection.UncrackedTensionDirection(actions.N, actions.Mx, actions.My);
                stressAt = stress.ConcreteStressField.GetStressAt;

            }

            foreach ((var tendonX, var tendonY, var outlineMm) in tendonOutlines) {
                // The probe reaches past the tendon outline by the required depth. For example, a
                // 25 mm depth with a 6.35 mm outline radius probes at ±31.35 mm from the tendon
                // centre.
                var tendonToFibre = requirement.Depth + outlineMm;

                // Both sides of the tendon are probed, and only the larger stress is kept.
                foreach (var signedOffset in new[] { tendonToFibre, -tendonToFibre }) {
                    (Length X, Length Y) location;

                    if (tension is var (dirX, dirY)) {
                        location = GradientProbeFibre(tendonX, tendonY, signedOffset, dirX, dirY, evaluatedSection);
                    } else {
                        // With no tension direction, the probe moves only in Y and is clamped to
                        // 0..section height. For example, tendon Y 40 mm with offset -60 mm probes
                        // at Y 0.
                        var widthWise = Length.FromMillimeters(Math.Clamp(
                            (tendonY + signedOffset).Millimeters, 0, sectionHeight_mm));

                        location = (tendonX, widthWise);
                    }

                    var tensionHere = stressAt(location.X, location.Y);

                    // The comparison is strict, so on equal stress the earlier case and location
                    // stay governing.
                    if (tensionHere > governingTension) {
                        governingTension = tensionHere;
                        governingCase = theCase;
                        governingLocation = location;
                        // This is null outside composite staging, which selects the unstaged
                        // decompression calculation below.
                        governingStaged = stagedAt?.Invoke(location.X, location.Y);
                    }
                }
            }
        }

        if (governingCase == null) {
            return context.CouldNotEvaluateGeometryRow(
                PrestressCopy.NoCaseForDecompression(EvaluatedCombinationProjection.Word(evaluatedState).ToLowerInvariant()),
                codePrescribedHasCombinations, evaluatedCombination: combinationSetting,
                codePrescribedLimitState: requirement.CodePrescribed);
        }

        // The controlling case rendering its own tensile stress and the limit it is held against.
        var sectionSide = EvaluatedCombinationProjection.CheckedUnder(evaluatedState, companionState);
        var requirement_location = new DecompressionFibre(governingLocation.X, governingLocation.Y, basis.AxisLetters);

        DecompressionResult requirement_result;

        if (governingStaged is { } governing) {
            requirement_result = EC2DecompressionCalculator.CheckStagedDecompression(
                governing, tensileLimit, requirement,
                checkedUnder: sectionSide, governingCaseName: governingCase.Name, criticalFibre: requirement_location);
        } else {
            requirement_result = EC2DecompressionCalculator.CheckDecompression(
                governingTension, tensileLimit, requirement, checkedUnder: sectionSide, governingCaseName: governingCase.Name,
                criticalFibre: requirement_location);
        }

        return context.Row(
            requirement_result.UtilizationRatio, governingCase.Name, governingCase.Id, popup: requirement_result,
            detailNote: EvaluatedCombinationProjection.Disclosure(combinationSetting, evaluatedState,
                requirement.CodePrescribed, context.Identity.Ec2Paragraph),
            evaluatedCombination: combinationSetting, codePrescribedLimitState: requirement.CodePrescribed,
            codePrescribedHasCombinations: codePrescribedHasCombinations);
    }

    /// <summary>
    /// The probed fibre: the tendon point moved by <paramref name="signedOffset"/> along the uncracked-tension
    /// direction, with the reach clamped to the section's own extent along that direction so the probe never
    /// leaves the concrete.
    /// </summary>
    internal static (Length X, Length Y) GradientProbeFibre(
        Length centroidX, Length centroidY, Length signedOffset, double dirX, double dirY,
        ConcreteSection section) {

        // Every vertex is projected onto the tension direction, and the reach is clamped to their
        // extreme projections. For example, with direction (0,1), centroid Y 0.05 m, offset -0.08
        // m and vertices spanning 0..0.2 m, the target -0.03 is clamped to 0. That gives a reach
        // of -0.05 m and a probe at Y 0. With no points, min exceeds max and Math.Clamp throws.
        var centroidProjection = centroidX.Meters * dirX + centroidY.Meters * dirY;
        var minimumProjection = double.PositiveInfinity;
        var maximumProjection = double.NegativeInfinity;

        foreach (var point in section.Points) {
            var projection = point.X.Meters * dirX + point.Y.Meters * dirY;
            if (projection < minimumProjection) minimumProjection = projection;
            if (projection > maximumProjection) maximumProjection = projection;
        }

        var reach = Math.Clamp(
            centroidProjection + signedOffset.Meters, minimumProjection, maximumProjection) - centroidProjection;

        return (Length.FromMeters(centroidX.Meters + reach * dirX), Length.FromMeters(centroidY.Meters + reach * dirY));
    }

    /// <summary>
    /// Every placed tendon's centre and outline radius, read from the prestress's tendon placements.
    /// </summary>
    private static IReadOnlyList<(Length X, Length Y, Length OutlineRadius)> BondedTendonOutlines(
        SectionPrestress prestress) {

        var outlines = new List<(Length X, Length Y, Length OutlineRadius)>();

        outlines.AddRange(prestress.Tendons.Placements.Select(placement => (
            X: Length.FromMillimeters(placement.X_mm), Y: Length.FromMillimeters(placement.Y_mm),
            OutlineRadius: Length.FromMillimeters(placement.OutlineRadius_mm))));

        return outlines;
    }

    /// <summary>
    /// SLS concrete stress at the less favourable bond bound, then the less favourable characteristic
    /// prestress corner.
    /// </summary>
    internal static DesignCheckResult CalculateSlsConcreteStressCheck(
        SectionCheckInput basis, Expr fck, RichResultsBuilder rich,
        CancellationToken ct) => AtLessFavourableBound(basis, rich,
            (at, atRich) => AtLessFavourableCharacteristic(at, atRich,
                (atCorner, cornerRich) => EvaluateSlsConcreteStressCheck(atCorner, fck, cornerRich, ct)));

    /// <summary>
    /// SLS concrete stress in the quasi-permanent load combination, at the less favourable bond bound, then the
    /// less favourable characteristic prestress corner.
    /// </summary>
    internal static DesignCheckResult CalculateSlsConcreteStressQuasiPermanentCheck(
        SectionCheckInput basis, Expr fck, RichResultsBuilder rich,
        CancellationToken ct) => AtLessFavourableBound(basis, rich,
            (at, atRich) => AtLessFavourableCharacteristic(at, atRich,
                (atCorner, cornerRich) => EvaluateSlsConcreteStressQuasiPermanentCheck(atCorner, fck, cornerRich, ct)));

    /// <summary>
    /// SLS reinforcement stress, at the less favourable bond bound, then the less favourable characteristic
    /// prestress corner.
    /// </summary>
    internal static DesignCheckResult CalculateSlsSteelStressCheck(
        SectionCheckInput basis, RichResultsBuilder rich,
        CancellationToken ct) => AtLessFavourableBound(basis, rich,
            (at, atRich) => AtLessFavourableCharacteristic(at, atRich,
                (atCorner, cornerRich) => EvaluateSlsSteelStressCheck(atCorner, cornerRich, ct)));

    /// <summary>
    /// SLS crack width, at the less favourable bond bound, then the less favourable characteristic prestress
    /// corner.
    /// </summary>
    internal static DesignCheckResult CalculateSlsCrackWidthCheck(
        SectionCheckInput basis, RichResultsBuilder rich,
        CancellationToken ct) => AtLessFavourableBound(basis, rich,
            (at, atRich) => AtLessFavourableCharacteristic(at, atRich,
                (atCorner, cornerRich) => EvaluateSlsCrackWidthCheck(atCorner, cornerRich, ct)));

    /// <summary>
    /// The minimum-reinforcement crack-control check, at the less favourable bond bound.
    /// </summary>
    internal static DesignCheckResult CalculateSlsMinReinforcementCrackControlCheck(
        SectionCheckInput basis, RichResultsBuilder rich) =>
        AtLessFavourableBound(basis, rich, EvaluateSlsMinReinforcementCrackControlCheck);

    /// <summary>
    /// This check spans only the bond bounds, not the characteristic corners. Artifacts are taken
    /// per bound basis.
    /// </summary>
    internal static DesignCheckResult CalculateSlsPrestressTendonStressCheck(
        SectionCheckInput basis, RichResultsBuilder rich, SectionPrestress prestress, CancellationToken ct) =>
        AtLessFavourableBound(basis, rich,
            (b, r) => EvaluateSlsPrestressTendonStressCheck(b, r, ArtifactsOf(b, prestress), ct));

    /// <summary>
    /// Tensile-decompression verdict over the row's load cases: tensile stress at the bonded-tendon fibre vs the
    /// concrete tensile strength, at the less favourable bond bound, then the less favourable characteristic
    /// prestress corner. The requirement carries the row's code clause and its <c>CodePrescribed</c> state.
    /// </summary>
    internal static DesignCheckResult CalculateDecompressionCheck(
        SectionCheckInput basis, RichResultsBuilder rich, SectionPrestress prestress, DecompressionRequirement requirement) =>
        AtLessFavourableBound(basis, rich,
            (b, r) => AtLessFavourableCharacteristic(b, r,
                (c, rc) => EvaluateDecompressionCheck(c, rc, ArtifactsOf(c, prestress), requirement)));

    /// <summary>
    /// The prestressed evaluation artifacts of a section check's basis: the run's own on a run basis, and the
    /// basis's own <see cref="SectionCheckInput.Prestress"/> on a bound or characteristic basis.
    /// </summary>
    private static SectionPrestress ArtifactsOf(SectionCheckInput basis, SectionPrestress run) =>
        basis.Kind switch {
            SectionCheckInput.BasisKind.Run => run,
            SectionCheckInput.BasisKind.Bound or SectionCheckInput.BasisKind.Characteristic =>
                basis.Prestress ?? throw new UnreachableException(
                    "A bound or characteristic basis is built on the run's prestress.")
        };

    /// <summary>
    /// Prestress variance at the characteristic corners: absent a characteristic layer, the check runs once on
    /// the basis; otherwise it runs at the upper and the lower corner, each into its own child of the rich
    /// results, and the more adverse verdict is kept, ties going to the lower corner. Only the governing
    /// corner's marks are merged upward.
    /// </summary>
    private static DesignCheckResult AtLessFavourableCharacteristic(
        SectionCheckInput basis, RichResultsBuilder rich, Func<SectionCheckInput, RichResultsBuilder, DesignCheckResult> check) {

        if (basis.CharacteristicPrestress is not { } corners) {
            return check(basis, rich);
        }

        // Each corner writes into its own child, so the discarded corner's marks never reach
        // `rich`.
        var upperRich = rich.Child();
        var lowerRich = rich.Child();
        var upperResult = check(corners.AtUpper, upperRich);
        var lowerResult = check(corners.AtLower, lowerRich);

        return Governing(corners, rich, (upperResult, upperRich), (lowerResult, lowerRich));
    }

    private static DesignCheckResult Governing(
        CharacteristicBounds pair, RichResultsBuilder rich,
        (DesignCheckResult Result, RichResultsBuilder Rich) upper,
        (DesignCheckResult Result, RichResultsBuilder Rich) lower) {

        (DesignCheckResult Result, RichResultsBuilder Rich) governing;
        SectionCheckInput governingBasis;
        StepExpr governingFinal;

        // Ties go to the lower corner: the upper corner governs only when it is strictly more
        // severe.
        if (Severity(lower.Result).CompareTo(Severity(upper.Result)) < 0) {
            (governing, governingBasis, governingFinal) = (upper, pair.AtUpper, pair.Upper);
        } else {
            (governing, governingBasis, governingFinal) = (lower, pair.AtLower, pair.Lower);
        }

        // Only the governing child's marks are merged.
        rich.MergeFrom(governing.Rich);

        // With no popup there is nothing to annotate, so no characteristic read or bond copy is
        // attached.
        var governingRead = governing.Result.Popup == null
            ? null
            : governingBasis.AtCharacteristic;

        return governing.Result with {
            Bond = new PrestressBondReading(
                governingRead == null ? null : PrestressBondCopy.AtCharacteristic(governingRead),
                [governingFinal]) { ReadAt = governingBasis, Characteristic = governingRead }
        };
    }

    /// <summary>
    /// The transfer check: with the bond within its bounds, evaluated on the lower bond corner's transfer
    /// section and, where it yields a result, carrying that corner's transfer share and shares; otherwise
    /// evaluated on the run's prestress.
    /// </summary>
    internal static DesignCheckResult CalculatePrestressTransferConcreteCheck(
        SectionCheckInput basis, RichResultsBuilder rich, SectionPrestress prestress,
        StageContext.Transfer stage) {

        // Only the lower bond corner's transfer section is evaluated, never the upper one.
        if (prestress.Bond is not SectionBond.Within within) {
            return EvaluatePrestressTransferConcreteCheck(basis, rich, prestress, stage);
        }

        var undecayed = EvaluatePrestressTransferConcreteCheck(
            basis, rich, prestress with { TransferSection = within.LowerTransferSection }, stage);

        // The bond line is attached only when the check produced a popup.
        return undecayed.Popup != null
            ? undecayed with { Bond = new PrestressBondReading(
                PrestressBondCopy.AtLowerBound(within.Lower.TransferShare, within.BondedLengths), within.Lower.Shares) }
            : undecayed;
    }

    /// <summary>
    /// The check at the less favourable bond bound: absent bond bounds, the check runs once on the basis;
    /// otherwise it runs at the lower and the upper bound, each into its own child of the rich results, and
    /// the more adverse verdict is kept.
    /// </summary>
    internal static DesignCheckResult AtLessFavourableBound(
        SectionCheckInput basis, RichResultsBuilder rich, Func<SectionCheckInput, RichResultsBuilder, DesignCheckResult> check) {

        if (basis.Bond is not { } bond) {
            return check(basis, rich);
        }

        var lowerRich = rich.Child();
        var upperRich = rich.Child();
        var lowerResult = check(bond.Lower, lowerRich);
        var upperResult = check(bond.Upper, upperRich);

        return Governing(bond, rich, (lowerResult, lowerRich), (upperResult, upperRich));
    }

    /// <summary>
    /// The more adverse of the two bond bounds' verdicts, ties going to the lower bound. The governing verdict
    /// carries the governing corner's bond line joined to its own, and that corner's shares ahead of its own walk.
    /// </summary>
    private static DesignCheckResult Governing(
        BondBounds bond, RichResultsBuilder rich,
        (DesignCheckResult Result, RichResultsBuilder Rich) lower,
        (DesignCheckResult Result, RichResultsBuilder Rich) upper) {

        // Ties go to the lower bound, because `>=` keeps the lower result when both severities are
        // equal.
        var lowerGoverns = Severity(lower.Result).CompareTo(Severity(upper.Result)) >= 0;
        (DesignCheckResult Result, RichResultsBuilder Rich) governing;
        SectionCheckInput governingBasis;
        BondedAt governingCorner;

        if (lowerGoverns) {
            (governing, governingBasis, governingCorner) = (lower, bond.Lower, bond.Within.Lower);
        } else {
            (governing, governingBasis, governingCorner) = (upper, bond.Upper, bond.Within.Upper);
        }

        rich.MergeFrom(governing.Rich);

        // The characteristic level runs inside the bond level, so its reading arrives here as
        // `carried`. That reading's line, walk, basis and characteristic read are kept and placed
        // behind this corner's own. Swapping the nesting order would drop the characteristic
        // reading.
        var carried = governing.Result.Bond;
        var line = governing.Result.Popup == null
            ? null
            : PrestressBondCopy.Join(
                PrestressBondCopy.AtLessFavourable(governingCorner.FinalShare, bond.Within.BondedLengths, lowerGoverns),
                carried?.Line);

        return governing.Result with {
            Bond = new PrestressBondReading(
                line,
                [.. governingCorner.Shares, .. (carried?.Walk ?? ImmutableArray<StepExpr>.Empty)]) {
                ReadAt = carried?.ReadAt ?? governingBasis, Characteristic = carried?.Characteristic
            }
        };
    }

    /// <summary>
    /// The verdict read at the upper bond corner: with the bond within its bounds and a result to show, it carries
    /// the upper corner's final share and, when <paramref name="walk"/> is set, the upper corner's shares; the
    /// verdict then takes on the basis's carried values.
    /// </summary>
    internal static DesignCheckResult AtUpperBound(SectionCheckInput basis, DesignCheckResult result, bool walk) {

        var upperCorner = basis;

        // Without a Within bond or a popup, no bond reading is added and only the carried values
        // are applied.
        if (basis.Prestress?.Bond is not SectionBond.Within within || result.Popup == null) {
            return WithItsCarriedValues(upperCorner, result, default);
        }

        return WithItsCarriedValues(upperCorner,
            result with { Bond = new PrestressBondReading(PrestressBondCopy.AtUpperBound(
                within.Upper.FinalShare, within.BondedLengths), walk ? within.Upper.Shares : []) }, default);
    }

    /// <summary>
    /// The hollow-core web-shear verdict at the first checked section: where the verdict carries a transfer
    /// reading, it carries that reading's α_L and l_x as its bond line.
    /// </summary>
    internal static DesignCheckResult AtFirstCheckedSection(DesignCheckResult result) {

        // Only the two hollow-core web-shear popups carry a transfer reading. Any other result
        // passes through unchanged.
        TransferAtSection? transfer = result.Popup switch {
            HollowCoreWebShearResult web => web.Transfer,
            HollowCoreToppedWebShearResult topped => topped.Transfer,
            _ => null};

        return transfer == null
            ? result
            : result with { Bond = new PrestressBondReading(
                PrestressBondCopy.AtUpperBound(transfer.AlphaL, new BondedLengths(transfer.l_x)), []) };
    }

    /// <summary>
    /// Severity is compared as a tuple: rank first, then utilization. For example, a Warning beats
    /// any Pass whatever their utilizations. NotImplemented outranks Pass, and NotCalculated ranks
    /// below Pass. A status missing from the switch throws SwitchExpressionException.
    /// </summary>
    private static (int Rank, RowUtilization Tie) Severity(DesignCheckResult result) => (
        result.Status switch {
            DesignCheckStatus.Fail => 6,
            DesignCheckStatus.Warning => 5,
            DesignCheckStatus.NotImplemented => 4,
            DesignCheckStatus.Pass => 3,
            DesignCheckStatus.NotCalculated => 2,
            DesignCheckStatus.NotApplicable => 1,
            DesignCheckStatus.NotRequired => 0 },
        result.Utilization);

    internal static IEnumerable<DesignCheckResult> CalculateProductStandardDisclosure(
        SectionCheckInput basis, RichResultsBuilder rich) {

        // Every shape other than hollow core yields no row. A shape missing from the switch throws
        // SwitchExpressionException.
        var productShape = basis.Project.Shape switch {
            SectionShape.Circular or SectionShape.TSection or SectionShape.InvertedT or SectionShape.SlabStrip
            or SectionShape.IGirder or SectionShape.CustomOutline or SectionShape.Rectangular
                => false,
            SectionShape.HollowCore => true
        };

        if (!productShape) {
            yield break;
        }

        yield return CheckContext<SectionCheckInput, IDesignCase>.For(
                basis, rich, DesignCheckType.ProductStandardNotIdentified)
            .NotImplemented(
                "This outline is not identified as a product, so no product-standard checks are included. "
                + "Import the drawing again as a hollow core slab if that is what it is.");
    }
}

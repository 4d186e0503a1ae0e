/*
 * Turns a section's cracked state into EC2 crack-control inputs: SigmaSInversion builds the inputs
 * for the allowed steel stress, using a slab or beam steel layout and an effective reinforcement
 * ratio that depends on whether the section has a neutral axis. CrackedSpacingDepths solves a
 * cracked section and reads off its height, compression depth and stressed tension steel. The
 * prestressed §7.3.2 check first assigns shared static fields (annex, cracking stresses, depths,
 * prestress and reset accumulators) and only then ranks the quasi-permanent cases. It reads those
 * accumulators after ranking to choose between nothing-to-check, could-not-evaluate,
 * not-implemented and a result row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.Parameters;
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DomainObjects.Bending;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.DomainObjects.Materials;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    // Table 7.3N inverted: the steel-stress cap `σs(wmax)` on the tension face.
    private static SlsMinReinforcementCrackControlCalculator.SigmaSAllowedInputs SigmaSInversion(
        ProjectFacts project, TensileZoneFrame frame, AllowableCrackWidth wMax, CrackedDepths cracked,
        double fctEff_MPa, double alphaE, double Es_MPa)
    {
        // With no stressed steel on the tension face, the inputs carry only the crack width limit,
        // depths, Es and the face, and no layout or ratio is built.
        StressedSteelDepth? steel = cracked.SteelInTension;
        if (steel is null)
            return new SlsMinReinforcementCrackControlCalculator.SigmaSAllowedInputs.BareTensionFace(
                wMax, cracked.H_mm, cracked.X_mm, Es_MPa, frame.TensionFace);
        var layout = project.IsSlab ? SlabCrackControlLayout(project, frame) : BeamCrackControlLayout(frame);
        var units = PerMetreUnits.For(project.IsSlab);
        // A null neutral axis means the whole section is in tension, so the ratio is spread over
        // each face band. Otherwise it uses the single tension-face band, and for a slab that
        // band's depth is measured to the layers holding the partition's bar centroids.
        Expr rhoPEff = frame.Na is null
            ? CrackSpacingExprs.RhoPEffInEachFaceBand(
                layout.AsEff_mm2, ThroughTensionFaceBandAreas(project, frame.Section, frame.DepthRule), units)
            : CrackSpacingExprs.RhoPEffInTensionFaceBand(
                layout.AsEff_mm2,
                TensileZoneGeometry.AreaOf(frame.EffectiveTensionBand()),
                project.IsSlab ? frame.BandDepth.MeasuredTo(SlabBarLayerBands.AtBars(project.SlabLayers, frame.Section, frame.Partition.Bars.Select(bar => bar.Centroid))) : frame.BandDepth,
                Length.FromMillimeters(cracked.H_mm), units, layout.Scope);
        // The bond duration factor is always taken for long-term loading here, whatever the case.
        double kt = EC2CrackWidthCalculator.kt_duration(LoadDuration.LongTerm);
        return new SlsMinReinforcementCrackControlCalculator.SigmaSAllowedInputs.SteelOnTensionFace(
            wMax, layout.Cover_mm, layout.PhiEq_mm, rhoPEff, layout.Spacing_mm, cracked.H_mm, cracked.X_mm,
            steel, kt, fctEff_MPa, alphaE, Es_MPa, project.ReinforcementBond, layout.Scope,
            project.CrackWidthStrainLevel);
    }

    // A cracked-section solve the bar spacing reads the depths off — `null` when the analysis fails.
    private static CrackedDepths? CrackedSpacingDepths(ConcreteSection section, Force N, Torque Mx, Torque My,
        CrackSpacingCoefficients crackSpacing)
    {
        SelfConsistentCrackedResult solved;
        try
        {
            // Only AnalysisError is caught, so any other exception from the solve still reaches
            // the caller.
            solved = SelfConsistentCrackedSolver.Solve(section, N, Mx, My);
        }
        catch (AnalysisError)
        {
            return null;
        }

        // The frame is built from the solver's own converged forces rather than the requested N,
        // Mx and My, with strands treated as developed.
        var frame = CrackWidthNaFrame.Evaluate(section, solved, solved.SolvedN, solved.SolvedMx,
            solved.SolvedMy, crackSpacing, new CrackWidthNaFrame.StrandCrackControl.Developed());
        // The tension steel is located where the lumped reinforcement stress is largest, and only
        // when the tension face carries steel; otherwise the third depth is null and
        // SigmaSInversion takes its bare-face branch.
        return new CrackedDepths(frame.H_mm, frame.X_mm, frame.TensionFaceCarriesSteel
            ? frame.StressedSteelAt(solved.Field.LumpedReinforcementStresses.GetMaxStress().Location)
            : null);
    }

    /// <summary>
    /// The tuple items map positionally onto CaseLayout as the beam layout's arguments do: Item4
    /// cover, Item2 equivalent diameter, Item1 steel area, Item3 spacing.
    /// </summary>
    private static CaseLayout SlabCrackControlLayout(ProjectFacts project, TensileZoneFrame frame)
    {
        IReadOnlyList<ISlabBarLayer> layers = project.SlabLayers;
        double h_mm = frame.H.Millimeters;
        // Without a neutral axis the through-tension layout is used, and a strip with no layer in
        // either band throws rather than returning a partial layout.
        if (frame.Na is null)
            return SlabThroughTensionLayout(project.SlabThroughTension, frame.Section, h_mm, frame.TensionFaceIsTop, frame.DepthRule)
                ?? throw new InvalidOperationException("A through-tensioned slab strip with steel in tension holds no layer in either through-tension band.");

        // A tension face on top is read as hogging, one on the bottom as sagging, so the band is
        // looked up from the matching face.
        BendingSense sense = frame.TensionFaceIsTop ? BendingSense.Hogging : BendingSense.Sagging;
        // The first lookup uses the tensile zone depth h − x; for h = 200 mm and x = 60 mm that is
        // 140 mm.
        var zoneBand = SlabBarLayerBands.CrackControlBand(layers, h_mm, (frame.H - frame.X).Millimeters, sense)
            ?? throw new InvalidOperationException("A slab strip with steel in tension holds no layer in its tensile zone.");
        // The zone band's second item is turned into an effective band depth, and the layers are
        // looked up again with that narrower depth.
        Length bandDepth = frame.BendingDepth(Length.FromMillimeters(zoneBand.Item2)).Value;
        // If layers lie within the effective band, that band's steel is used with the
        // EffectiveTensionBand scope. Otherwise the code falls back to the whole tensile zone's
        // band with the TensionZone scope.
        if (SlabBarLayerBands.CrackControlBand(layers, h_mm, bandDepth.Millimeters, sense) is { } effectiveBand)
            return new CaseLayout(effectiveBand.Item4, effectiveBand.Item2, effectiveBand.Item1, effectiveBand.Item3,
                new CrackControlSteelScope.EffectiveTensionBand());
        return new CaseLayout(zoneBand.Item4, zoneBand.Item2, zoneBand.Item1, zoneBand.Item3,
            new CrackControlSteelScope.TensionZone());
    }

    private static CaseLayout? SlabThroughTensionLayout(ISlabLayerThroughTension slab, ConcreteSection section,
        double h_mm, bool tensionFaceIsTop, EffectiveTensionDepthRule depthRule)
    {
        TensionFace face = tensionFaceIsTop ? TensionFace.Top(section) : TensionFace.Bottom(section);
        // Area and equivalent diameter come from the first band tuple, cover and spacing from the
        // second; null when the slab reports no crack-control bands for that face.
        if (slab.CrackControl(section, h_mm, face, depthRule) is not { } bands)
            return null;
        return new CaseLayout(bands.Item2.Item4, bands.Item1.Item2, bands.Item1.Item1, bands.Item2.Item3,
            ThroughTensionScope(section, face, depthRule));
    }

    private static CrackControlSteelScope ThroughTensionScope(ConcreteSection section, TensionFace face,
        EffectiveTensionDepthRule depthRule)
        => CrackWidthNaFrame.TieStateBand(section, face, depthRule).Scope;

    /// <summary>
    /// The bars inside the effective band are preferred. Only when that band is empty does every
    /// bar in the tension partition count, and the scope then drops to TensionZone.
    /// </summary>
    private static CaseLayout BeamCrackControlLayout(TensileZoneFrame frame)
    {
        IReadOnlyList<CPGeom> inBand = frame.BarsInEffectiveBand();
        IReadOnlyList<CPGeom> bars;
        CrackControlSteelScope scope;
        if (inBand.Count > 0)
        {
            bars = inBand;
            // Bars in the band under through-tension take the tie-state band's scope, so the scope
            // matches the band the ratio is computed over.
            scope = frame.Na is null
                ? ThroughTensionScope(frame.Section, frame.TensionFace, frame.DepthRule)
                : new CrackControlSteelScope.EffectiveTensionBand();
        }
        else
        {
            bars = frame.Partition.Bars;
            scope = new CrackControlSteelScope.TensionZone();
        }

        // Cover comes from the tension face's bar row, and a section reaching here without one
        // throws.
        double cover_mm = frame.TensionFaceBarCover_mm
            ?? throw new InvalidOperationException("A section with steel in tension holds no bar row.");
        return new CaseLayout(cover_mm, CrackControlBarLayout.EquivalentDiameterOver(bars),
            bars.Sum(bar => bar.Area.SquareMillimeters), frame.TensionFaceBarSpacing_mm, scope);
    }

    /// <summary>
    /// Tension is positive N, and both moments must be within the tolerance in absolute value: N =
    /// 50 kN with Mx = My = 0 is pure tension, while N = 0 never is.
    /// </summary>
    internal static bool IsPureTension(Force N, Torque Mx, Torque My)
        => N.Kilonewtons > 0 && Math.Abs(Mx.KilonewtonMeters) <= PureTensionMomentToleranceKNm
                                && Math.Abs(My.KilonewtonMeters) <= PureTensionMomentToleranceKNm;

    // The §7.3.2 tension steel — the slab's per-unit-width layer areas summed, the beam's one row.
    private static double CrackControlSteelArea_mm2(ProjectFacts project)
        => project.IsSlab ? project.SlabLayers.Sum(layer => layer.AsPerMetre_mm2) : project.TotalBarArea_mm2;

    // Beams return the section's through-tension face band areas as they are; a slab's bands are
    // measured to its bar layers.
    private static IReadOnlyList<FaceBandArea> ThroughTensionFaceBandAreas(
        ProjectFacts project, ConcreteSection section, EffectiveTensionDepthRule depthRule)
    {
        // Each slab band is copied with `with`, only its depth re-measured to the bar layers in
        // that band; the section's own list is returned untouched for beams.
        IReadOnlyList<FaceBandArea> areas = TensileZoneGeometry.ThroughTensionFaceBandAreas(section, depthRule);
        if (!project.IsSlab)
            return areas;
        var dividing = new List<FaceBandArea>();
        dividing.AddRange(areas.Select(band => band with
        {
            Depth = band.Depth.MeasuredTo(SlabBarLayerBands.InBand(project.SlabLayers, section, band.Band)),
        }));
        return dividing.AsReadOnly();
    }

    // The §7.3.2 crack-control minimum reinforcement on a prestressed section, evaluated under the
    // quasi-permanent combination; the worst case is published.
    private static DesignCheckResult CalculatePrestressedMinReinforcementCrackControl(
        CheckContext<SectionCheckInput, IDesignCase> ctx, SectionCheckInput basis, PrestressedSection section)
    {
        ProjectFacts project = basis.Project;
        const LimitState quasiPermanent = LimitState.SLS_QuasiPermanent;
        var conditions = ctx.ResolveEvaluatedCombination(quasiPermanent);
        EvaluatedCombinationSetting evaluatedWith = conditions.EvaluatedCombination;
        LimitState evaluatedLimitState = conditions.EvaluatedLimitState;
        // With no evaluated case the check reports missing input and carries the suggested
        // fallback combination.
        if (conditions.EvaluatedCases.Count == 0)
            return ctx.MissingInput(MissingInputReason.Combination(evaluatedLimitState, EvaluatedCombinationProjection.MissingCombinationMessage(evaluatedLimitState)),
                evaluatedWith, quasiPermanent, conditions.SuggestedFallback);

        // These static fields hold this run's state and must be assigned before the cases are
        // ranked below, since the ranking callback runs against them.
        _minimumCase = new PrestressedMinimumScope { section = section, basis = basis };
        _nationalAnnex = basis.DesignCode.NationalAnnex;
        _fctEff = Pressure.FromMegapascals(basis.ConcreteGrade.Fctm_MPa!.Value);
        _sigmaCtP = _nationalAnnex.GetCrackingStress(_fctEff, section.ConcreteCharacteristicTensileStrength, project.Exposure.ExposureClass, project.Exposure.Durability);
        ExposureReading exposure = project.Exposure;
        _staged = null;
        // A Waiting staging stops the check with its reason; only a Composite staging sets
        // _staged, which every later topping and depth choice keys on.
        SectionStaging staging = StagingOf(basis, conditions.EvaluatedCases);
        if (staging is SectionStaging.Waiting waitingOn)
            return ctx.MissingInput(waitingOn.Reason, evaluatedWith, quasiPermanent);
        if (staging is SectionStaging.Composite composite)
            _staged = composite;
        // The topping's own cracking stress — its own grade's values, never the slab's.
        var toppingMaterial = basis.CarriedCompositeStress is null
            ? null
            : _staged?.Topped.ToppingConcrete.First().Material as Concrete;
        // The topping strength falls back in order: the topping material's own mean tensile
        // strength, then the cast grade's fctm when staged, then the section's fct,eff.
        _toppingFctEff = toppingMaterial?.MeanTensileStrength
                         ?? (_staged is null ? _fctEff : Pressure.FromMegapascals(_staged.Cast.Grade.Fctm_MPa!.Value));
        // Without staging the topping cracking stress is simply the section's, so the later copy
        // can compare both concretes without a null.
        _toppingSigmaCtP = _staged is null ? _sigmaCtP : _nationalAnnex.GetCrackingStress(
            _toppingFctEff, toppingMaterial?.CharacteristicTensileStrength
                            ?? Pressure.FromMegapascals(_staged.Cast.Grade.Fctk005_MPa!.Value),
            exposure.ExposureClass, exposure.Durability);
        _fyk_MPa = project.ReinforcementFyk.Megapascals;
        // For a 200 mm slab under a 75 mm cast topping, _h_mm is 275 mm.
        _h_mm = project.SectionHeight_mm + (_staged?.Cast.Thickness.Millimeters ?? 0.0);    // the whole composite section
        _Ac_mm2 = project.GrossArea_mm2 + (_staged?.Topped.Topping.Sum(g => g.Area.SquareMillimeters) ?? 0.0);
        // Staged sections size the depth factor on the slab's own height, not the composite's 275
        // mm in that example.
        _kDepth = _staged is not null
            ? new SlsMinReinforcementCrackControlCalculator.SizeFactorDepth.OfTheSlabUnderItsTopping(
                project.SectionHeight_mm)
            : new SlsMinReinforcementCrackControlCalculator.SizeFactorDepth.OfTheSection(_h_mm);

        _preTensioned = project.Tensioning is TendonTensioning.PreTensioned;
        // The bonded post-tensioned flag is passed to the lower characteristic prestress, which
        // supplies rInf.
        _prestress = new SlsMinReinforcementCrackControlCalculator.LowerCharacteristicPrestress(
            new MeanPrestressForce(basis.PrestressInstant, section.PrestressForce.Kilonewtons),
            project.Tensioning is TendonTensioning.PostTensionedBonded);
        _rInf = _prestress.RInf(_nationalAnnex);
        _proofStress = (basis.Prestress ?? throw new InvalidOperationException(
            "A prestressed section reached EC2 7.3.2 without its tendon grade.")).Tendons.Fp01k;
        _xi = EC2CrackWidthCalculator.xi_bond_strands(_preTensioned, basis.ConcreteGrade.Fck_MPa);

        _division = CrackControlDivision.Of(section);
        _units = PerMetreUnits.Total;
        // The accumulators are reset for each run and read after ranking. Reference equality keeps
        // two results apart by identity even when their values match, and negative infinity lets
        // any case's utilisation exceed the start.
        _anyCaseOwesTheMinimum = false;
        _dividedToppingCaseNames = new List<string>();
        List<string> withheldCaseNames = new();
        _overTheBars = new HashSet<SlsMinReinforcementCrackControlResult>(ReferenceEqualityComparer.Instance);
        _outsideTheZone = new Dictionary<SlsMinReinforcementCrackControlResult, TendonsOutsideBand>(ReferenceEqualityComparer.Instance);
        _highestUtilization = double.NegativeInfinity;
        // WhereTheGroutSettles wraps EvaluateCase and collects into withheldCaseNames the names of
        // cases it withholds, which GroutWithheld turns into a caveat.
        var worst = CheckRunner<SectionCheckInput, IDesignCase>.RankBy(ctx, conditions.EvaluatedCases,
            CheckRunner<SectionCheckInput, IDesignCase>.WhereTheGroutSettles(EvaluateCase, withheldCaseNames),
            OrderCrackControlFlag, default);
        string situationDisclosure = EvaluatedCombinationProjection.Disclosure(
            evaluatedWith, evaluatedLimitState, quasiPermanent, ctx.Identity.Ec2Paragraph);

        WithheldCases? withheldReason = CheckRunner<SectionCheckInput, IDesignCase>.GroutWithheld(withheldCaseNames);
        string? withheldCaveat = withheldReason?.Caveat;
        // Nothing is reported as checked only when no case owed the minimum and none was withheld;
        // the message names both concretes' cracking stresses when staged.
        if (!_anyCaseOwesTheMinimum && withheldCaveat is null)
            return ctx.NothingToCheck(_staged is null
                    ? MinReinforcementCrackControlCopy.TensionBelowCrackingStress(
                        _nationalAnnex.CrackingStressPlainLabel, _sigmaCtP, evaluatedLimitState)
                    : MinReinforcementCrackControlCopy.TensionBelowCrackingStressInEachConcrete(
                        _nationalAnnex.CrackingStressPlainLabel, _sigmaCtP, _toppingSigmaCtP, evaluatedLimitState),
                evaluatedWith, quasiPermanent);

        string? dividedToppingCaveat = _dividedToppingCaseNames.Count > 0
            ? MinReinforcementCrackControlCopy.TensileZoneInTheToppingOfADividedSlabNotImplemented(
                CaseNames.EachOnce(_dividedToppingCaseNames)) : null;
        // Withheld cases make the result unevaluable if nothing was ranked, or if a
        // divided-topping case exists and the worst is not a proven fail. The Withheld reason is
        // attached only when there is no divided-topping caveat.
        if (withheldCaveat is not null && (worst is null || (dividedToppingCaveat is not null
                && !CheckRunner<SectionCheckInput, IDesignCase>.IsAProvenFail(worst))))
            return ctx.CouldNotEvaluate(worst?.Item1.Name ?? "-", worst?.Item1.Id ?? Guid.Empty,
                    CombineNotes(dividedToppingCaveat, withheldCaveat),
                    conditions.CodePrescribedHasCombinations, worst?.Item3, situationDisclosure, evaluatedWith, quasiPermanent)
                with { Withheld = dividedToppingCaveat is null ? withheldReason : null };
        // A passing or missing worst beside divided-topping cases is reported as not implemented.
        // Reaching here with no worst and no caveat throws.
        if (worst is null || dividedToppingCaveat is not null && worst.Value.Item2 <= 1.0)
            return ctx.NotImplemented(dividedToppingCaveat
                ?? throw new InvalidOperationException("A case owed the §7.3.2 minimum, yet none was ranked or left unbuilt."),
                evaluatedWith, quasiPermanent);

        string? governingStatus = worst.Value.Item3.GoverningPart is { } governingPart ? MinReinforcementCrackControlCopy.PartGoverns(governingPart) : null;
        // An infinite utilisation for a case recorded as having no tendon in its zone becomes an
        // unbounded row whose cause names the band depth, nearest tendon depth and As,min.
        RowUtilization worstUtilization = _outsideTheZone.TryGetValue(worst.Value.Item3, out TendonsOutsideBand outsideBand) && double.IsPositiveInfinity(worst.Value.Item2)
            ? new RowUtilization.Unbounded(new UnboundedCause.Stated(
                MinReinforcementCrackControlCopy.NoBondedTendonInTheTensileZone(
                    outsideBand.BandDepth, outsideBand.NearestTendonDepth, worst.Value.Item3.As_min!.Value),
                "Add bars"))
            : RowUtilization.Of(worst.Value.Item2, new UnboundedCause.InItsDeficitShape());
        // The breakdown note appears only when the worst is not among the over-the-bars results
        // and another case reached a higher utilisation.
        _row = ctx.Row(
            worstUtilization, worst.Value.Item1.Name, worst.Value.Item1.Id, worst.Value.Item3,
            CombineNotes(governingStatus, situationDisclosure), evaluatedWith, quasiPermanent,
            conditions.CodePrescribedHasCombinations, dividedToppingCaveat)
            // Only the overall flag means the largest-As_min part governs.
            with { BreakdownNote = !_overTheBars.Contains(worst.Value.Item3) && worst.Value.Item2 < _highestUtilization
                ? "On a prestressed section the flagged case is the failing one owing the largest $A_{s,min}$, not the highest utilisation." : null };
        // With withheld cases the row is returned beside the withheld reason rather than on its
        // own.
        return withheldReason is null ? _row : ctx.BesideWithheld(_row, withheldReason, () => _row!);
    }
}

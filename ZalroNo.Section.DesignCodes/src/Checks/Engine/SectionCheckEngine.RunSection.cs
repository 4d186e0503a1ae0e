/*
 * Runs the cross-section design checks for one section in a fixed order, from ULS bending and
 * shear through SLS stress and cracking, prestress and detailing, and collects their results in
 * one list. Each check runs inside its own profiler stage. Checks are added only when the member
 * type, geometry, topping, prestress, catalog state or code version calls for them. The finished
 * list goes through the catalog-withholding step, and through the topped-slab disclosure when a
 * topping is present. Helpers here also gather the steel for restrained-face cracking and attach
 * carried values to a check result.
 */
using System.Collections.Immutable;
using UnitsNet;
using UnitsNet.Units;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Checks.Profiling;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using ZalroNo.Section.DesignCodes.Eurocode2.Versions;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public static partial class SectionCheckEngine
{
    /// <summary>
    /// Gathers cover, equivalent bar diameter, effective reinforcement ratio and bar spacing for
    /// the steel inside the through-tension bands. Members other than slabs read these from
    /// individual bars. Slabs read them from the slab layer layout. Both paths throw rather than
    /// return a partial result when no steel is found in the bands.
    /// </summary>
    private static RestrainedFaceSteel SteelInTheBandOf(
        ProjectFacts project,
        ConcreteSection section,
        TensionFace tensionFace,
        double h_mm,
        EffectiveTensionDepthRule depthRule)
    {
        if (!project.IsSlab)
        {
            // Only bars inside a through-tension band, as set by depthRule, count toward the
            // effective area and the equivalent diameter.
            var throughTension = TensileZoneGeometry.BarsInThroughTensionBands(
                section,
                section.LumpedReinforcementGeometries.Select(bar => bar.Geom),
                depthRule);
            if (throughTension.Count == 0)
            {
                throw new InvalidOperationException("A restrained section with steel holds no bar in either through-tension band.");
            }

            var phi_eq_mm = CrackControlBarLayout.EquivalentDiameterOver(throughTension);
            var as_eff_mm2 = throughTension.Sum(bar => bar.Area.SquareMillimeters);
            // Cover and spacing are both read on the tension row at a zero angle, so this path
            // always treats the section as unrotated.
            var cover_mm = BarSpacingEvaluator.CoverToTensionRow_mm(section, Angle.Zero, tensionFace)
                ?? throw new InvalidOperationException("A restrained section with steel holds no bar row.");
            var spacing_mm = BarSpacingEvaluator.MaxCentreSpacingOnTensionRow(section, Angle.Zero, tensionFace);
            // The summed bar area and the band areas combine into one effective ratio per face
            // band. PerMetreUnits picks the units for the member kind, which here is always a
            // non-slab.
            var rho = CrackSpacingExprs.RhoPEffInEachFaceBand(
                as_eff_mm2, ThroughTensionFaceBandAreas(project, section, depthRule), PerMetreUnits.For(project.IsSlab));
            return new RestrainedFaceSteel(cover_mm, phi_eq_mm, rho, spacing_mm, project.ReinforcementBond, ThroughTensionScope(section, tensionFace, depthRule));
        }

        // The slab path takes cover, diameter, area and spacing from one layout object. The
        // top-fibre flag chooses which face is in tension.
        var layout = SlabThroughTensionLayout(project.SlabThroughTension, section, h_mm, tensionFace.IsTopLocalFibre, depthRule)
            ?? throw new InvalidOperationException("A restrained slab strip with steel holds no layer in either through-tension band.");
        var slabRho = CrackSpacingExprs.RhoPEffInEachFaceBand(
            layout.AsEff_mm2, ThroughTensionFaceBandAreas(project, section, depthRule), PerMetreUnits.For(project.IsSlab));
        return new RestrainedFaceSteel(layout.Cover_mm, layout.PhiEq_mm, slabRho, layout.Spacing_mm, project.ReinforcementBond, ThroughTensionScope(section, tensionFace, depthRule));
    }

    /// <summary>
    /// Builds the result list in the order the stages run, so results appear in the order the
    /// checks were added. Because each stage sits in a using block, it is closed even when its
    /// check throws.
    /// </summary>
    internal static IReadOnlyList<DesignCheckResult> RunSection(
        SectionCheckInput input,
        StageContext.Persistent final,
        BendingRanking bending,
        bool computesFireRows,
        IDesignCheckProfiler profiler,
        RichResultsBuilder rich,
        CancellationToken ct)
    {
        var checks = new List<DesignCheckResult>();

        using (profiler.Stage(DesignCheckStage.UlsBending))
        {
            // Bending gets CancellationToken.None, so ct is not passed to this check.
            checks.Add(CalculateBendingCheck(input, rich, bending, CancellationToken.None));
        }

        using (profiler.Stage(DesignCheckStage.UlsShear))
        {
            checks.Add(CalculateShearCheck(input, rich, ct));
        }

        // The torsion, shear-torsion interaction and torsion-link checks run only for member types
        // that do not carry only one-way actions.
        if (!DesignActions.CarriesOnlyOneWayActions(input.Project.MemberType))
        {
            using (profiler.Stage(DesignCheckStage.UlsTorsion))
            {
                checks.Add(CalculateTorsionCheck(input, rich, ct));
            }

            using (profiler.Stage(DesignCheckStage.UlsShearTorsionInteraction))
            {
                checks.Add(CalculateShearTorsionInteractionCheck(input, rich, ct));
            }

            using (profiler.Stage(DesignCheckStage.UlsTorsionLinks))
            {
                checks.Add(CalculateTorsionLinksCheck(input, rich, ct));
            }
        }

        using (profiler.Stage(DesignCheckStage.UlsLongitudinalChordAdequacy))
        {
            checks.Add(CalculateLongitudinalChordAdequacyCheck(input, rich, ct));
        }

        if (HasWebFlangeJunction(input))
        {
            using (profiler.Stage(DesignCheckStage.UlsWebFlangeShear))
            {
                checks.Add(CalculateWebFlangeShearCheck(input, rich, ct));
            }
        }

        if (input.Project.Topping is not null)
        {
            using (profiler.Stage(DesignCheckStage.UlsInterfaceShear))
            {
                checks.Add(CalculateInterfaceShearCheck(input, rich, ct));
            }
        }

        using (profiler.Stage(DesignCheckStage.HollowCoreEn1168))
        {
            // When the catalog lacks the section, this stage adds nothing instead of running the
            // hollow-core checks.
            checks.AddRange(CatalogLacksTheSection(input)
                ? []
                : CalculateHollowCoreEn1168Checks(input, rich, ct));
        }

        using (profiler.Stage(DesignCheckStage.ProductStandard))
        {
            checks.AddRange(CalculateProductStandardDisclosure(input, rich));
        }

        using (profiler.Stage(DesignCheckStage.Fire))
        {
            // Fire rows need both the caller's flag and a catalog entry for the section. If either
            // is missing, the stage adds nothing.
            checks.AddRange(computesFireRows && !CatalogLacksTheSection(input) ? CalculateFireChecks(input, rich, ct) : []);
        }

        using (profiler.Stage(DesignCheckStage.SlsConcreteStress))
        {
            // Both concrete stress checks take the 28-day strength worked out from the same
            // concrete grade.
            checks.Add(CalculateSlsConcreteStressCheck(input, TwentyEightDayStrength(input.ConcreteGrade), rich, ct));
        }

        using (profiler.Stage(DesignCheckStage.SlsConcreteStressQuasiPermanent))
        {
            checks.Add(CalculateSlsConcreteStressQuasiPermanentCheck(input, TwentyEightDayStrength(input.ConcreteGrade), rich, ct));
        }

        using (profiler.Stage(DesignCheckStage.SlsSteelStress))
        {
            checks.Add(CalculateSlsSteelStressCheck(input, rich, ct));
        }

        // Crack width is checked only when the persistent final stage requires it. The
        // minimum-reinforcement, skin and restraint checks below run either way.
        if (ChecksCrackWidth(final))
        {
            using (profiler.Stage(DesignCheckStage.SlsCrackWidth))
            {
                checks.Add(CalculateSlsCrackWidthCheck(input, rich, ct));
            }
        }

        using (profiler.Stage(DesignCheckStage.SlsMinReinforcementCrackControl))
        {
            checks.Add(CalculateSlsMinReinforcementCrackControlCheck(input, rich));
        }

        using (profiler.Stage(DesignCheckStage.SlsSkinReinforcement))
        {
            checks.Add(CalculateSlsSkinReinforcementCheck(input, rich));
        }

        using (profiler.Stage(DesignCheckStage.SlsRestraintCrackWidth))
        {
            checks.Add(CalculateSlsRestraintCrackWidthCheck(input, rich));
        }

        // The prestress checks run only when the input has prestress data. Transfer concrete
        // stress is checked with the prestress transfer state.
        if (input.Prestress is { } prestress)
        {
            using (profiler.Stage(DesignCheckStage.PrestressJacking))
            {
                checks.Add(CalculatePrestressJackingCheck(input, rich, prestress));
            }

            using (profiler.Stage(DesignCheckStage.PrestressInitialForce))
            {
                checks.Add(CalculatePrestressInitialForceCheck(input, rich, prestress));
            }

            using (profiler.Stage(DesignCheckStage.PrestressTransferConcrete))
            {
                checks.Add(CalculatePrestressTransferConcreteCheck(input, rich, prestress, prestress.Transfer));
            }

            using (profiler.Stage(DesignCheckStage.SlsPrestressTendonStress))
            {
                checks.Add(CalculateSlsPrestressTendonStressCheck(input, rich, prestress, ct));
            }

            // Decompression is added only when DecompressionAt returns a value for the final
            // stage.
            if (DecompressionAt(input, final) is { } decompression)
            {
                using (profiler.Stage(DesignCheckStage.PrestressDecompression))
                {
                    checks.Add(CalculateDecompressionCheck(input, rich, prestress, decompression));
                }
            }

            // The code version picks the tendon brittle-failure rule. Only the reduced-tendon-area
            // rule adds a check, and any other value adds nothing.
            switch (input.DesignCode.Version.BrittleFailureOfTendons)
            {
                case TendonFailureRule.ReducedTendonAreaUnderFrequentMoment:
                    using (profiler.Stage(DesignCheckStage.PrestressBrittleFailure))
                    {
                        checks.Add(CalculatePrestressBrittleFailureCheck(input, rich, prestress, ct));
                    }

                    break;
                case TendonFailureRule.NoSectionVerification:
                    break;
            }
        }

        using (profiler.Stage(DesignCheckStage.Detailing))
        {
            checks.AddRange(CalculateDetailingChecks(input, rich));
        }

        // With a topping, each result is first mapped through the topped-slab disclosure. The
        // whole list then passes through the catalog-withholding step.
        return WithheldWhileTheCatalogLacksTheSection(
            input,
            input.Project.Topping is not null ? checks.Select(ToppedSlabReading.Disclosed) : checks);
    }

    /// <summary>
    /// Shear is computed in full and then handed to AtUpperBound with its flag set to false.
    /// </summary>
    internal static DesignCheckResult CalculateShearCheck(SectionCheckInput input, RichResultsBuilder rich, CancellationToken ct) =>
        AtUpperBound(input, EvaluateShearCheck(input, rich, ct), false);

    /// <summary>
    /// Vy selects the Y stirrups. Every other axis falls through to the X stirrups.
    /// </summary>
    private static ProvidedShearReinforcement StirrupsFor(SectionCheckInput input, ShearAxis axis) =>
        axis == ShearAxis.Vy ? input.Project.StirrupsY.Value : input.Project.StirrupsX.Value;

    /// <summary>
    /// Attaches carried-value notes to a result's popup for inputs that have a release. Without a
    /// release or a popup, the result comes back unchanged.
    /// </summary>
    private static DesignCheckResult WithItsCarriedValues(
        SectionCheckInput basis,
        DesignCheckResult result,
        ImmutableArray<StepExpr> caps = default)
    {
        if (basis.Release is not { } release
            || result.Popup is not { } popup)
        {
            return result;
        }

        // The set uses reference equality, so a node counts as present only when that exact
        // expression object appears in the utilization tree. An equal-looking copy does not count.
        var walked = Descendants(popup.UtilizationExpr).ToHashSet(ReferenceEqualityComparer.Instance);
        var walk = walked.OfType<Var>().ToList();
        // Only the first T_Ed and the first N_Ed variable found in the tree get a note.
        var tEd = walk.FirstOrDefault(v => v.Symbol == (SymbolDef)"T_Ed");
        var nEd = walk.FirstOrDefault(v => v.Symbol == (SymbolDef)"N_Ed");
        // Without prestress, the strand list is empty, so stressReplaced is false and no strand
        // notes are added.
        var strandPulls = (basis.Prestress?.StrandLayers.Select(l => l.FinalStress.Expr) ?? [])
            .ToList();
        // If the tree uses a strand's final-stress expression directly, the bond line moves from
        // T_Ed to the strand notes. For example, with one such strand, T_Ed gets the plain
        // axial-stress text with no line, and the strand note gets the bonded text with the
        // result's bond line.
        var stressReplaced = strandPulls.Any(walked.Contains);
        var bondedLine = stressReplaced ? null : result.Bond?.Line;
        return result with
        {
            Carried =
            [
                .. tEd is null ? [] : new[] { new CarriedValue(
                    tEd,
                    bondedLine is null ? ShearCheckCopy.PrestressAxialStress(basis.PrestressInstant) : ShearCheckCopy.BondedPrestressAxialStress(basis.PrestressInstant),
                    bondedLine) },
                .. nEd is null ? [] : new[] { new CarriedValue(nEd, ShearCheckCopy.PrestressMoment(basis.PrestressInstant), null) },
                .. strandPulls.Select(e => new CarriedValue(
                    e,
                    stressReplaced ? ShearCheckCopy.BondedPrestressAxialStress(basis.PrestressInstant) : ShearCheckCopy.PrestressAxialStress(basis.PrestressInstant),
                    stressReplaced ? bondedLine : null)),
                .. caps.IsDefault ? [] : caps
                    .SelectMany(s => s.Inner is Add a ? new[] { a.Left, a.Right }.OfType<Mul>().Select(m => new CarriedValue(m, s.Description)) : [])
            ],
        };
    }
}

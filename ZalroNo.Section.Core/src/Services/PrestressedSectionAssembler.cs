using System.Collections.Immutable;
using System.Runtime.InteropServices;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Loads;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.Expressions;
// ZalroNo's DomainObjects geometry, used when building the prestressed section below.
using AcadGeom = ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using ZalroNo.Section.DomainObjects.Section;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;
using ZalroNo.Section.DesignCodes.Eurocode2.Versions;
using ZalroNo.Section.DesignCodes.PrestressLossCalculators;
using Eurocode2Pl = ZalroNo.Section.DesignCodes.PrestressLossCalculators;
using ZalroNo.Section.DesignCodes.Loads;
using UnitsNet;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Builds the prestressed sections from the prestressing, and gathers what is read off them.
/// </summary>
public static class PrestressedSectionAssembler
{
    /// <summary>
    /// The decimals a strand stress is rounded to when strands are grouped into layers.
    /// </summary>
    private const int PrintedStressDecimals = 1;

    public static PrestressArtifacts Build(ApplicationState state, CancellationToken ct = default)
        => Build(SectionBuildInputs.From(state), ct);

    public static PrestressArtifacts Build(SectionBuildInputs inputs, CancellationToken ct = default)
    {
        PrestressingState prestress = inputs.Prestressing;
        TendonSystem system = prestress.System;
        // The layout resolves tendon positions across the overall width.
        double stripWidth_mm = inputs.Geometry.OverallWidth;

        (Pressure fc28, Material finalConcrete) = SectionGeometryBuilder.ResolveAnalysisConcrete(inputs);

        Eurocode2DesignCode designCode = inputs.DesignCode.CreateDesignCode();
        (Material transferConcrete, Pressure fci) = PrestressConcreteAgeing.TransferConcrete(inputs, finalConcrete, designCode);

        // Read from the library, the basis of every tendon's stress.
        PrestressingSteelGrade grade = EC2PrestressingSteel.GradeByName(prestress.StrandGrade);
        // The library gives Ep in GPa, for example 195 GPa is 195000 MPa.
        Pressure steelModulus = Pressure.FromGigapascals(grade.Ep_GPa);

        IReadOnlyList<TendonLevel> levels = prestress.Layout.TendonLevels(stripWidth_mm);
        // An empty layout stops here. Every later step, down to choosing the governing tendon,
        // assumes at least one level.
        if (levels.Count == 0)
        {
            throw new SectionConstructionException(
                "The prestress layout places no prestressing steel; cannot build a prestressed section.");
        }

        // Per level and not under one stress: each level was stretched to its own magnitude.
        Dictionary<Guid, Pressure> initialStressPerLevel = levels.ToDictionary(
            l => l.Id,
            l => Pressure.FromMegapascals(l.InitialStress_MPa));

        // The losses EC2 draws apart: 5.10.6 elastic shortening, and 5.10.5-(4) time-dependent loss.
        // One method applies to every strand the member carries.
        Eurocode2Pl.ElasticShorteningMethod elasticMethod = ElasticMethod(prestress);
        Eurocode2Pl.LossInputMode lossMode = LossMode(prestress.Losses);

        // What 5.10.6 sees of the loading at transfer.
        TransferLoadingBasis transferLoading = ResolveTransferLoading(inputs);

        BondState transferBond = TransferBond(system);
        BondState finalBond = FinalBond(system);

        // The sections the losses are read off, with every strand at its initial stress.
        PrestressedSection transferStage = BuildStage(inputs, finalConcrete, MaterialPerLevel(grade, initialStressPerLevel), transferBond, system, new PrestressStatedUnder.PrestressAlone(), ct);
        // Pre-tensioned and unbonded post-tensioned members keep the same bond at both stages, so
        // the transfer model is reused and not built twice. Only a bonded post-tensioned member
        // gets a second, grouted model.
        PrestressedSection finalStage = transferBond == finalBond
            ? transferStage
            : BuildStage(inputs, finalConcrete, MaterialPerLevel(grade, initialStressPerLevel), finalBond, system, new PrestressStatedUnder.PrestressAlone(), ct);

        PrestressLossBasis transferBasis = transferStage.CalculateLossBasis();
        PrestressLossBasis finalBasis = finalStage.CalculateLossBasis();

        // 5.10.8 Note 2: a topping on the sheet is cast on the sheet, at the age it joins in.
        double evaluationAge_days = PrestressConcreteAgeing.EvaluationAgeDays(inputs);
        // The topping is built on the service model, at the same evaluation age as creep and
        // shrinkage.
        SectionTopping topping = ToppingOf(inputs, finalStage, designCode.Version, evaluationAge_days);

        // The net concrete area, second moment and centroid come from the service model, since
        // only the time-dependent loss reads them.
        Area stripArea = finalBasis.NetConcreteArea;
        AreaMomentOfInertia stripI = finalBasis.ConcreteSecondMoment;
        Length stripCentroidY = finalBasis.ConcreteCentroid.Y;

        // These points carry the initial stresses, so the transfer concrete stress sees the
        // prestress before any loss.
        IReadOnlyList<TendonStressPoint> tendonPoints = TendonPoints(levels, initialStressPerLevel);

        (Force N, Torque Mx, Torque My, string? basisNote) = ElasticShorteningActions(system, transferLoading);

        // A bonded transfer model adds no note, so only the loading note, if any, remains.
        string? tendonBasis = JoinedNotes(SectionBasisNote(transferBond), basisNote);

        Dictionary<Guid, Pressure> concreteStressAtTransfer = new(levels.Count);
        Dictionary<Guid, Pressure> stressAfterElastic = new(levels.Count);

        // 5.10.6: the concrete stress at each tendon at transfer and the stress left after
        // elastic shortening; a manual loss is taken as given.
        foreach (TendonLevel level in levels)
        {
            if (lossMode is Eurocode2Pl.LossInputMode.Computed)
            {
                Pressure concreteStress = Eurocode2Pl.LossConcreteStressCalculator.ConcreteStressAtLevel(
                    transferBasis, tendonPoints,
                    Length.FromMillimeters(level.X_mm), Length.FromMillimeters(level.Y_mm),
                    N, Mx, My);
                CalcValue<Pressure> elasticLoss = Eurocode2Pl.ElasticShorteningCalculator.Compute(
                    elasticMethod, steelModulus, transferConcrete.ElasticModulus, concreteStress, tendonBasis);

                concreteStressAtTransfer[level.Id] = concreteStress;
                // The stress left after elastic shortening is kept per level, for example 1395 −
                // 38 = 1357 MPa. The quasi-permanent stresses below are read with these values.
                stressAfterElastic[level.Id] = initialStressPerLevel[level.Id] - elasticLoss.Value;
            }
            else
            {
                // LossMode yields only Computed or Manual, so anything that is not Computed is
                // Manual here.
                Eurocode2Pl.LossInputMode.Manual manual = (Eurocode2Pl.LossInputMode.Manual)lossMode;
                // A manual loss reads no concrete stress, so zero stands in the report. The given
                // elastic loss is subtracted as it is, for example 1395 − 45 = 1350 MPa.
                concreteStressAtTransfer[level.Id] = Pressure.Zero;
                stressAfterElastic[level.Id] = initialStressPerLevel[level.Id] - manual.ElasticLoss;
            }
        }

        // The quasi-permanent stresses below use the prestress after elastic shortening, not the
        // initial one.
        IReadOnlyList<TendonStressPoint> tendonPointsAfterElastic = TendonPoints(levels, stressAfterElastic);

        // The governing quasi-permanent combination is resolved ahead of the loop, so every
        // tendon reads its stress under the same combination.
        GoverningQuasiPermanent? governingQuasiPermanent = lossMode is Eurocode2Pl.LossInputMode.Computed
            ? SelectGoverningQuasiPermanent(finalBasis, tendonPointsAfterElastic, inputs, topping, finalStage)
            : null;

        Pressure fcm = Pressure.FromMegapascals(inputs.ConcreteGrade.Fcm_MPa.Value);
        // In manual mode the time-dependent loss is given, so creep and shrinkage are not
        // evaluated and zero is passed on.
        double creepCoefficient = lossMode is Eurocode2Pl.LossInputMode.Computed
            ? PrestressConcreteAgeing.CreepCoefficient(inputs, designCode.Version, fcm, evaluationAge_days)
            : 0d;
        double shrinkageStrain = lossMode is Eurocode2Pl.LossInputMode.Computed
            ? PrestressConcreteAgeing.ShrinkageStrain(inputs, designCode.Version, fc28, fcm, evaluationAge_days)
            : 0d;

        // 5.10.5 (1): where each tendon's initial stress is taken from.
        string initialStressSource = PrestressPremises.For(prestress).InitialStress;

        // The steel area summed at each tendon depth.
        Dictionary<double, double> steelByDepth = SteelAtDepth(levels);

        // MoveToImmutable needs the count to equal the capacity exactly. The loop below must add
        // one report per level, no more and no fewer, or it throws.
        ImmutableArray<TendonLossReport>.Builder chainsByTendon = ImmutableArray.CreateBuilder<TendonLossReport>(levels.Count);
        foreach (TendonLevel level in levels)
        {
            // The tendon area is the total steel at this level's depth. Two levels at y = 50 mm
            // with 100 mm² each both read Ap = 200 mm². The eccentricity is unsigned: y = 50 with
            // the centroid at 120 gives 70 mm.
            Eurocode2Pl.PrestressLossInputs chainInputs = new()
            {
                InitialStress = initialStressPerLevel[level.Id],
                InitialStressSource = initialStressSource,
                Grade = grade,
                RelaxationClass = prestress.RelaxationClass,
                ElasticShortening = elasticMethod,
                Mode = lossMode,
                ConcreteModulusAtTransfer = transferConcrete.ElasticModulus,
                ConcreteModulusFinal = finalConcrete.ElasticModulus,
                ConcreteStressAtTendonTransfer = concreteStressAtTransfer[level.Id],

                // The governing combination's concrete stress at the tendon, read off the
                // final-stage section.
                ConcreteStressAtTendonQuasiPermanent = lossMode is Eurocode2Pl.LossInputMode.Computed
                    ? QuasiPermanentStressAt(
                          finalBasis, tendonPointsAfterElastic,
                          Length.FromMillimeters(level.X_mm), Length.FromMillimeters(level.Y_mm),
                          governingQuasiPermanent, topping, finalStage)
                    : Pressure.Zero,
                ConcreteStressAtTendonTransferBasis = tendonBasis,
                ConcreteStressAtTendonQuasiPermanentBasis = SectionBasisNote(finalBond),

                // Only the time-dependent loss reads these, and 5.10.6 reads no creep at all.
                CreepCoefficient = creepCoefficient,
                ShrinkageStrain = shrinkageStrain,

                // Ap is the steel area at this tendon's depth; the eccentricity is the tendon's
                // distance from the net section's centroid.
                TendonArea = Area.FromSquareMillimeters(steelByDepth[level.Y_mm]),
                ConcreteArea = stripArea,
                ConcreteSecondMoment = stripI,
                TendonEccentricity = Length.FromMillimeters(Math.Abs(level.Y_mm - stripCentroidY.Millimeters)),
                GoverningQuasiPermanentCombination = governingQuasiPermanent?.CombinationName,
                ToppingShrinkage = topping.ShrinkageAtTendon(new AcadGeom.Point(Length.FromMillimeters(level.X_mm), Length.FromMillimeters(level.Y_mm)), steelModulus),
            };

            // One report per level, in the order of levels.
            chainsByTendon.Add(new TendonLossReport(level.Id, level.Name, Eurocode2Pl.PrestressLossPipeline.Compute(chainInputs)));
        }
        ImmutableArray<TendonLossReport> tendonLosses = chainsByTendon.MoveToImmutable();

        // 5.10.8 reads the governing tendon's total loss as the member's one loss of prestress.
        Eurocode2Pl.PrestressLossReport governingLosses = GoverningLossChain(tendonLosses);

        // Keyed by tendon Id, which must be unique, like the level Ids above.
        Dictionary<Guid, Pressure> sigmaPmAfterElasticPerTendon = tendonLosses.ToDictionary(
            c => c.TendonId, c => c.Losses.SigmaPm0.Value);
        Dictionary<Guid, Pressure> sigmaPmInfPerTendon = tendonLosses.ToDictionary(
            c => c.TendonId, c => c.Losses.SigmaPmInfinity.Value);

        // This decides the loading the prestress is stated under in both check sections.
        PrestressStatedUnder prestressStatedUnder = StatedUnder(system, lossMode, transferLoading);

        // The sections the checks are made on, each strand at its own stress after the losses of that stage.
        PrestressedSection transferSection = BuildStage(inputs, transferConcrete, MaterialPerLevel(grade, sigmaPmAfterElasticPerTendon), TransferBond(system), system, prestressStatedUnder, ct);
        PrestressedSection finalSection = BuildStage(inputs, finalConcrete, MaterialPerLevel(grade, sigmaPmInfPerTendon), FinalBond(system), system, prestressStatedUnder, ct);

        IEurocode2NationalAnnex nationalAnnex = designCode.NationalAnnex;

        // The transmission length uses the tensile strength at release from fci. The anchorage
        // uses the final section's characteristic tensile strength.
        ImmutableArray<StrandLayer> strandLayers = StrandLayers(
            inputs,
            levels,
            tendonLosses,
            EC2TransmissionLength.DesignTensileStrengthAtRelease(fci, nationalAnnex.GammaConcrete, nationalAnnex.AlphaCT),
            EC2StrandAnchorage.DesignTensileStrength(finalSection.ConcreteCharacteristicTensileStrength, nationalAnnex.GammaConcrete, nationalAnnex.AlphaCT),
            EC2StrandAnchorage.DevelopedStress(EC2PrestressingSteel.DesignLaw(grade)));

        // Each stage can be rebuilt over a subset of strands along the member. The last argument
        // gives every tendon its layer's final stress.
        SectionBondBuilder stagesAlongTheMember = new(
            strandLayers,
            grade,
            new StrandStage(transferSection, sigmaPmAfterElasticPerTendon.ToImmutableDictionary(), (strands, token) => BuildStage(inputs, transferConcrete, strands, TransferBond(system), system, transferSection.PrestressStatedUnder, token)),
            new StrandStage(finalSection, sigmaPmInfPerTendon.ToImmutableDictionary(), (strands, token) => BuildStage(inputs, finalConcrete, strands, FinalBond(system), system, finalSection.PrestressStatedUnder, token)),
            strandLayers.SelectMany(layer => layer.TendonIds.Select(id => KeyValuePair.Create(id, layer.FinalStress))).ToImmutableDictionary());

        // With no distance from the member end, the section is read as fully bonded and no stage
        // is rebuilt.
        BondReading reading = prestress.DistanceFromMemberEnd_mm is { } distance
            ? stagesAlongTheMember.AtDistance(Length.FromMillimeters(distance), ct)
            : BondReading.FullyBonded;

        return new PrestressArtifacts(finalSection, transferSection, governingLosses, tendonLosses, prestress.TransferBasis, transferLoading, strandLayers, reading.Bond, reading.Anchorage, topping, stagesAlongTheMember);
    }

    /// <summary>
    /// The structural topping cast on the section, with its shrinkage at the evaluation age, or none.
    /// </summary>
    private static SectionTopping ToppingOf(SectionBuildInputs inputs, PrestressedSection slab, IEurocode2Version version, double evaluationAge_days)
    {
        StructuralToppingState? toppingState = StructuralToppingOf.Geometry(inputs.Geometry);
        // A member with no structural topping reads the shared None instance.
        if (toppingState is null) return SectionTopping.None.Instance;

        // The topping pieces sit on the slab's own geometry. Their shrinkage is taken on the slab
        // with those pieces cast.
        ImmutableArray<AcadGeom.CPGeom> pieces = [.. SectionGeometryBuilder.BuildToppingPieces(inputs, slab.CompoundGeometry, toppingState)];
        return new SectionTopping.Cast(
            pieces,
            toppingState,
            PrestressConcreteAgeing.ToppingShrinkageOf(inputs, version, ToppedSection.Cast(slab, pieces), toppingState, evaluationAge_days));
    }

    /// <returns>
    /// One layer per group of pre-tensioned levels sharing diameter, bond condition and stresses,
    /// ordered from the lowest level up; none for post-tensioning.
    /// </returns>
    private static ImmutableArray<StrandLayer> StrandLayers(
        SectionBuildInputs inputs,
        IReadOnlyList<TendonLevel> levels,
        ImmutableArray<TendonLossReport> tendonLosses,
        CalcValue<Pressure> f_ctd_t,
        CalcValue<Pressure> f_ctd,
        CalcValue<Pressure> sigma_ud)
    {
        // Only pre-tensioned strands have transmission and anchorage lengths, so post-tensioning
        // yields no layers.
        if (inputs.Prestressing.System is not TendonSystem.PreTensioned)
        {
            return ImmutableArray<StrandLayer>.Empty;
        }

        // The transmission length is a function of the diameter, so a level with none has no
        // transmission length to read: fail at once, before any of the layer is built.
        if (levels.Any(l => l.StrandDiameter_mm <= 0))
        {
            throw new InvalidOperationException(
                "Every pre-tensioned level has a strand diameter: the placement guard refuses a strand with " +
                "none before the transmission length is read.");
        }

        // The overall height is what places each strand within Figure 8.2's bond zones.
        Length h = Length.FromMillimeters(inputs.Geometry.OverallHeight);
        Dictionary<Guid, PrestressLossReport> chains = tendonLosses.ToDictionary(c => c.TendonId, c => c.Losses);

        // Strands that share one bond condition, diameter and stresses step through 5.40
        // and 5.41 together.
        List<IGrouping<(double Diameter, StrandBondCondition Condition, double, double), TendonLevel>> groups = levels
            .GroupBy(level => (
                Diameter: level.StrandDiameter_mm,

                // A hollow-core unit's strands read the hollow-core condition; otherwise the
                // condition follows from the strand's height in the section.
                Condition: inputs.Geometry is HollowCoreGeometryState
                    ? new StrandBondCondition.HollowCoreUnit()
                    : StrandBondCondition.FromFigure82(h, Length.FromMillimeters(level.Y_mm)),
                Math.Round(chains[level.Id].SigmaPm0.Value.Megapascals, PrintedStressDecimals),
                Math.Round(chains[level.Id].SigmaPmInfinity.Value.Megapascals, PrintedStressDecimals)))
            .OrderBy(g => g.Min(l => l.Y_mm))
            .ToList();

        // A single layer carries no index. Several are numbered from 1, lowest first, so a layer's
        // label follows its height.
        return [.. groups.Select((group, i) => LayerOf(group, groups.Count == 1 ? null : $"{i + 1}"))];

        StrandLayer LayerOf(IGrouping<(double Diameter, StrandBondCondition Condition, double, double), TendonLevel> group, string? index)
        {
            Length diameter = Length.FromMillimeters(group.Key.Diameter);

            // Any level of the group stands for the whole group, since its stresses match the
            // others to within the rounding used for grouping.
            PrestressLossReport chain = chains[group.First().Id];
            TransmissionLengths transmission = EC2TransmissionLength.For(diameter, chain.SigmaPm0, f_ctd_t, inputs.Prestressing.StrandRelease, group.Key.Condition, index);
            StepExpr fbpt = EC2StrandAnchorage.BondStrength(f_ctd, group.Key.Condition, index);

            // The two forces sum Ap times stress over every level of the group, first at the
            // stress after elastic shortening and then after all losses. The stress and anchorage
            // length come from the representative level.
            return new StrandLayer(
                ImmutableCollectionsMarshal.AsImmutableArray(group.Select(l => l.Id).ToArray()),
                transmission,
                group.Aggregate(Force.Zero, (sum, l) => sum + TendonForce(l, chains[l.Id].SigmaPm0.Value)),
                group.Aggregate(Force.Zero, (sum, l) => sum + TendonForce(l, chains[l.Id].SigmaPmInfinity.Value)),
                chain.SigmaPmInfinity,
                diameter,
                group.Key.Condition,
                fbpt,
                EC2StrandAnchorage.AnchorageLength(transmission.Upper, diameter, chain.SigmaPmInfinity, fbpt, sigma_ud, index));
        }
    }

    /// <summary>
    /// The strand material of each level, at that level's stress.
    /// </summary>
    private static Func<Guid, SteelStrand> MaterialPerLevel(PrestressingSteelGrade grade, IReadOnlyDictionary<Guid, Pressure> stressPerLevel)
        => levelId => EC2PrestressingSteel.Create(grade, stressPerLevel[levelId]);

    private static IReadOnlyList<TendonStressPoint> TendonPoints(IReadOnlyList<TendonLevel> levels, IReadOnlyDictionary<Guid, Pressure> stressPerLevel)
        => [.. levels
            .Select(l => new TendonStressPoint(
                Area.FromSquareMillimeters(l.Area_mm2),
                Length.FromMillimeters(l.X_mm),
                Length.FromMillimeters(l.Y_mm),
                stressPerLevel[l.Id]))];

    /// <summary>
    /// Every level's own area, summed at its depth.
    /// </summary>
    private static Dictionary<double, double> SteelAtDepth(IReadOnlyList<TendonLevel> levels)
        => levels.GroupBy(level => level.Y_mm).ToDictionary(depth => depth.Key, depth => depth.Sum(level => level.Area_mm2));

    /// <summary>
    /// The losses of the tendon that loses the most, with a note naming it when the member has
    /// several tendons.
    /// </summary>
    private static Eurocode2Pl.PrestressLossReport GoverningLossChain(ImmutableArray<TendonLossReport> chains)
    {
        // levels were checked non-empty, so the list is never empty here. On equal percentage
        // losses MaxBy keeps the first tendon.
        TendonLossReport governing = chains.MaxBy(c => c.Losses.PercentageLoss.Value)!;
        // A single tendon's losses stand without a note naming it.
        return chains.Length == 1
            ? governing.Losses
            : governing.Losses with { Notes = governing.Losses.Notes.Add(PrestressCopy.LossesShownForTendon(governing.TendonName, chains.Length)) };
    }

    /// <summary>
    /// The section under accidental partial factors, with the tendon areas reduced by the given
    /// share and every strand at its stress after all losses.
    /// </summary>
    public static PrestressedSection ReducedTendonAreaSection(
        SectionBuildInputs inputs,
        PrestressArtifacts artifacts,
        double tendonAreaShare,
        CancellationToken ct = default)
    {
        // Accidental partial factors come from the national annex, the same factors as the
        // composite below.
        AccidentalPartialFactors factors = AccidentalPartialFactors.Of(inputs.DesignCode.CreateDesignCode().NationalAnnex);
        (Material concrete, SteelBar steel) = SectionGeometryBuilder.ResolveAccidentalAnalysisMaterials(inputs, factors);

        PrestressingSteelGrade grade = EC2PrestressingSteel.GradeByName(inputs.Prestressing.StrandGrade);
        Dictionary<Guid, Pressure> sigmaPmInf = artifacts.TendonLosses.ToDictionary(c => c.TendonId, c => c.Losses.SigmaPmInfinity.Value);

        TendonSystem system = inputs.Prestressing.System;
        AcadGeom.CompoundGeometry baseModel = SectionGeometryBuilder.BuildCompound(inputs, concrete, steel, factors.GammaC, ct)
            ?? throw new SectionConstructionException("Section geometry is incomplete; cannot build a prestressed section.");
        // Strands are built at their stress after all losses under γP, with their area scaled by
        // tendonAreaShare.
        IReadOnlyList<AcadGeom.CPGeom> holedStrands = SectionGeometryBuilder.BuildStrandGeometries(inputs.Prestressing, id => EC2PrestressingSteel.Create(grade, sigmaPmInf[id], factors.GammaP), inputs.Geometry.OverallWidth, tendonAreaShare);

        // The reduced section always takes the service bond and the loading of the service check
        // section.
        return BuildStage(inputs, baseModel, concrete, holedStrands, FinalBond(system), system, artifacts.FinalSection.PrestressStatedUnder, ct);
    }

    /// <summary>
    /// The same member's composite model under the same reduced tendon areas.
    /// </summary>
    public static PrestressedSection ReducedTendonAreaComposite(
        SectionBuildInputs inputs,
        PrestressArtifacts artifacts,
        double tendonAreaShare,
        CancellationToken ct = default)
    {
        // The composite is built over the reduced section, so the topping joins the same reduced
        // tendon areas.
        PrestressedSection net = ReducedTendonAreaSection(inputs, artifacts, tendonAreaShare, ct);

        AccidentalPartialFactors factors = AccidentalPartialFactors.Of(inputs.DesignCode.CreateDesignCode().NationalAnnex);

        // No topping: the reduced section is the composite.
        return artifacts.Topping switch
        {
            SectionTopping.Cast cast => ToppedSection.Cast(net, SectionGeometryBuilder.BuildAccidentalToppingPieces(inputs, net.CompoundGeometry, cast.State, factors)).Composite,
            SectionTopping.None => net,
        };
    }

    /// <returns>The pre-tensioned model at one stage, its strands bonded.</returns>
    internal static PrestressedSection PretensionedStage(
        SectionBuildInputs inputs,
        Material concrete,
        Func<Guid, SteelStrand> strandMaterialFor,
        PrestressStatedUnder prestressStatedUnder,
        CancellationToken ct)
        => BuildStage(inputs, concrete, strandMaterialFor, BondState.Bonded, inputs.Prestressing.System, prestressStatedUnder, ct);

    private static PrestressedSection BuildStage(
        SectionBuildInputs inputs, Material concrete,
        Func<Guid, SteelStrand> strandMaterialFor, BondState bond, TendonSystem system,
        PrestressStatedUnder prestressStatedUnder, CancellationToken ct)
    {
        // The gross concrete is rebuilt for each stage from that stage's concrete.
        AcadGeom.CompoundGeometry gross = SectionGeometryBuilder.BuildCompound(inputs, concrete, ct)
            ?? throw new SectionConstructionException("Section geometry is incomplete; cannot build a prestressed section.");

        double stripWidth_mm = inputs.Geometry.OverallWidth;

        IReadOnlyList<AcadGeom.CPGeom> strands = SectionGeometryBuilder.BuildStrandGeometries(inputs.Prestressing, strandMaterialFor, stripWidth_mm);

        return BuildStage(inputs, gross, concrete, strands, bond, system, prestressStatedUnder, ct);
    }

    /// <returns>The section model over the given gross geometry and strands, bonded or in open ducts.</returns>
    private static PrestressedSection BuildStage(
        SectionBuildInputs inputs, AcadGeom.CompoundGeometry gross, Material concrete,
        IReadOnlyList<AcadGeom.CPGeom> strands, BondState bond, TendonSystem system,
        PrestressStatedUnder prestressStatedUnder, CancellationToken ct)
    {
        double stripWidth_mm = inputs.Geometry.OverallWidth;
        // This is null for pre-tensioning. Post-tensioned systems get grouted or non-grouted ducts
        // at the layout's positions.
        DuctConfig? ducts = DuctConfigForSystem(inputs, system);

        // The gross concrete with the tendon ducts holed out, built only when it is asked for.
        AcadGeom.CompoundGeometry HoledForDucts() => PrestressedSection.HoleTheConcrete(
            gross,
            SectionGeometryBuilder.BuildDuctGeometries(inputs.Prestressing, Length.FromMillimeters(DuctDiameterMm(system)), concrete, stripWidth_mm),
            ct);

        // A bonded model holes the concrete where the strands sit and adds the strands into the
        // compound itself. An unbonded model holes the concrete for the ducts and hands the
        // strands over separately, so they add no stiffness to the concrete.
        return bond == BondState.Bonded
            ? new PrestressedSection(
                PrestressedSection.HoleTheConcrete(gross, strands, ct).Add(strands),
                prestressStatedUnder,
                PrestressAppliedTo.ForBondedStrandsIn(ducts, HoledForDucts),
                new RecommendedUnbondedTendonStress(),
                null,
                gross,
                ducts)
            : new PrestressedSection(
                HoledForDucts(),
                prestressStatedUnder,
                new PrestressAppliedTo.ThisSection(),
                new RecommendedUnbondedTendonStress(),
                strands,
                gross,
                ducts);
    }

    /// <returns>The ducts of a post-tensioned member at the layout's positions; none for pre-tensioning.</returns>
    private static DuctConfig? DuctConfigForSystem(SectionBuildInputs inputs, TendonSystem system)
    {
        return system switch
        {
            TendonSystem.PreTensioned => null,
            TendonSystem.PostTensionedBonded bonded => new DuctConfig.GroutedMetal
            {
                DuctDiameter = Length.FromMillimeters(bonded.DuctDiameter_mm),
                Positions = DuctPositions(),
            },
            TendonSystem.PostTensionedUnbonded unbonded => new DuctConfig.NonGroutedOrPlastic
            {
                DuctDiameter = Length.FromMillimeters(unbonded.DuctDiameter_mm),
                Positions = DuctPositions(),
            },
            _ => throw new ArgumentOutOfRangeException(nameof(system), system, "Unknown tendon system.")
        };

        // The layout's positions in millimetres, for the tendons the ducts are holed at.
        IReadOnlyList<(Length X, Length Y)> DuctPositions()
            => inputs.Prestressing.Layout.ResolvePositions(inputs.Geometry.OverallWidth)
                .Select(p => (Length.FromMillimeters(p.Item1), Length.FromMillimeters(p.Item2)))
                .ToList();
    }

    // ---------------------------------------------------------------
    // THE BOND ASSUMPTION, per 5.10.8 (Note 1 under figure 52).
    // ---------------------------------------------------------------

    /// <summary>
    /// Whether a section model's strands are bonded to the concrete, or sit unbonded in open ducts.
    /// </summary>
    private enum BondState
    {
        Bonded,
        UnbondedWithDucts
    }

    /// <summary>
    /// The bond at transfer: pre-tensioned strands are bonded, post-tensioned tendons sit in open ducts.
    /// </summary>
    private static BondState TransferBond(TendonSystem system) => system switch
    {
        // A strand cast in the precast unit is bonded in its unit at every stage.
        TendonSystem.PreTensioned => BondState.Bonded,

        // A ducted tendon is not: it is unbonded while the ducts are open, i.e. until grouting.
        TendonSystem.PostTensionedBonded => BondState.UnbondedWithDucts,
        TendonSystem.PostTensionedUnbonded => BondState.UnbondedWithDucts,
        _ => throw new ArgumentOutOfRangeException(nameof(system), system, "Unknown tendon system.")
    };

    /// <summary>
    /// The bond in service: a bonded post-tensioned member is grouted, so its tendons are
    /// bonded there.
    /// </summary>
    private static BondState FinalBond(TendonSystem system) => system switch
    {
        TendonSystem.PreTensioned => BondState.Bonded,
        TendonSystem.PostTensionedBonded => BondState.Bonded,
        TendonSystem.PostTensionedUnbonded => BondState.UnbondedWithDucts,
        _ => throw new ArgumentOutOfRangeException(nameof(system), system, "Unknown tendon system.")
    };

    /// <returns>The note stating the section a concrete stress of 5.10.6 is read on, or none where the strands are bonded.</returns>
    private static string? SectionBasisNote(BondState bond) => bond switch
    {
        BondState.Bonded => null,
        BondState.UnbondedWithDucts => "Concrete stress taken on the section with the tendon ducts open.",
    };

    /// <summary>
    /// The duct diameter of a post-tensioned system; a pre-tensioned tendon has none.
    /// </summary>
    private static double DuctDiameterMm(TendonSystem system) => system switch
    {
        TendonSystem.PostTensionedBonded b => b.DuctDiameter_mm,
        TendonSystem.PostTensionedUnbonded u => u.DuctDiameter_mm,
        _ => throw new InvalidOperationException("Pre-tensioned tendons have no ducts.")
    };

    /// <returns>5.10.6's elastic shortening rule for the member's tendon system.</returns>
    private static Eurocode2Pl.ElasticShorteningMethod ElasticMethod(PrestressingState prestress)
        => prestress.System is TendonSystem.PreTensioned
            ? new Eurocode2Pl.ElasticShorteningMethod.Pretensioned()
            : new Eurocode2Pl.ElasticShorteningMethod.PostTensioned(prestress.StrandCount);

    /// <returns>
    /// Losses computed to 5.10.5-(4), or given values the computation is bypassed with.
    /// </returns>
    private static Eurocode2Pl.LossInputMode LossMode(LossDetermination losses)
        => losses switch
        {
            LossDetermination.Computed => new Eurocode2Pl.LossInputMode.Computed(),
            LossDetermination.ManualOverride m => new Eurocode2Pl.LossInputMode.Manual(
                Pressure.FromMegapascals(m.ElasticLoss_MPa),
                Pressure.FromMegapascals(m.TimeDependentLoss_MPa)),
            _ => throw new ArgumentOutOfRangeException(nameof(losses), losses, "Unknown loss determination.")
        };

    /// <summary>
    /// The quasi-permanent combination a time-dependent loss is read under.
    /// </summary>
    private sealed record GoverningQuasiPermanent(string CombinationName, DesignActions Actions, ElasticActions OnTheComposite);

    /// <summary>
    /// The quasi-permanent combination whose concrete stress at the strand centroid is the
    /// greatest, each combination evaluated once on the final-stage section; none where the
    /// project has no quasi-permanent combination.
    /// </summary>
    private static GoverningQuasiPermanent? SelectGoverningQuasiPermanent(PrestressLossBasis basis, IReadOnlyList<TendonStressPoint> tendons, SectionBuildInputs inputs, SectionTopping topping, PrestressedSection slab)
    {
        Dictionary<Guid, BasicLoadState> basicLoads = inputs.BasicLoads.Items.ToDictionary(b => b.Id);

        // Starting at negative infinity makes the first combination always win over the start
        // value. With no quasi-permanent combination the result stays null.
        // Kept in megapascals: UnitsNet refuses an infinite quantity.
        double worst_MPa = double.NegativeInfinity;
        GoverningQuasiPermanent? governing = null;

        List<LoadCombinationState> quasiPermanent = QuasiPermanentCombinations(inputs);

        // With a cast topping each combination's loads are split between the slab alone and the
        // composite; without one the whole combination acts on the final-stage section.
        Func<LoadCombinationState, GoverningQuasiPermanent> entryOf = topping switch
        {
            SectionTopping.Cast => QuasiPermanentSplits(inputs, quasiPermanent) switch
            {
                LoadingConditionSplits.Stated stated => lc => new GoverningQuasiPermanent(lc.Name, stated[lc.Id].SlabAlone, stated[lc.Id].CompositeElastic),
                LoadingConditionSplits.Unstated unstated => throw new SectionConstructionException(unstated.Conditions.Caveat),
            },
            SectionTopping.None => lc => new GoverningQuasiPermanent(lc.Name, DesignActions.For(lc.Evaluate(basicLoads), inputs.MemberType), ElasticActions.None),
        };

        foreach (LoadCombinationState lc in quasiPermanent)
        {
            GoverningQuasiPermanent entry = entryOf(lc);
            // Each combination is ranked by the stress at the strand centroid, not at each tendon.
            // The chosen one is then applied to every tendon.
            Pressure stress = QuasiPermanentStressAt(
                basis, tendons, basis.StrandCentroidX, basis.StrandCentroidY, entry, topping, slab);

            // Strictly greater: on equal stresses the earlier combination in the list is kept.
            if (stress.Megapascals > worst_MPa)
            {
                worst_MPa = stress.Megapascals;
                governing = entry;
            }
        }

        return governing;
    }

    /// <returns>
    /// Every load combination whose limit state is the quasi-permanent one.
    /// </returns>
    private static List<LoadCombinationState> QuasiPermanentCombinations(SectionBuildInputs inputs)
        => inputs.GetAllLoadCombinationsWithResults().Where(lc => lc.LimitState == LimitState.SLS_QuasiPermanent).ToList();

    /// <returns>The split of each quasi-permanent combination's loads between the slab alone and the composite.</returns>
    internal static LoadingConditionSplits QuasiPermanentSplits(SectionBuildInputs inputs) => QuasiPermanentSplits(inputs, QuasiPermanentCombinations(inputs));

    /// <param name="combinations">The caller's own quasi-permanent set, so one request reads each of its combinations once.</param>
    private static LoadingConditionSplits QuasiPermanentSplits(SectionBuildInputs inputs, IEnumerable<LoadCombinationState> combinations)
    {
        Dictionary<Guid, BasicLoadState> basicLoads = inputs.BasicLoads.Items.ToDictionary(b => b.Id);
        return LoadingConditionSplits.Of(combinations.Select(lc => KeyValuePair.Create(lc.Id, LoadingConditionSplitOf.Of(lc, basicLoads, inputs.MemberType))));
    }

    /// <summary>
    /// The concrete stress at one tendon under the governing quasi-permanent combination, read
    /// on the final-stage section; under prestress alone when the member has no such combination.
    /// </summary>
    private static Pressure QuasiPermanentStressAt(PrestressLossBasis basis, IReadOnlyList<TendonStressPoint> tendons, Length x, Length y, GoverningQuasiPermanent? quasiPermanent, SectionTopping topping, PrestressedSection slab)
    {
        // No quasi-permanent combination in the load set: no load for 5.10.6 to see.
        if (quasiPermanent is null)
        {
            // With no combination, only the prestress acts: all three actions are zero.
            return Eurocode2Pl.LossConcreteStressCalculator.ConcreteStressAtLevel(
                basis, tendons, x, y, Force.Zero, Torque.Zero, Torque.Zero);
        }

        Pressure concreteStress = Eurocode2Pl.LossConcreteStressCalculator.ConcreteStressAtLevel(
            basis, tendons, x, y, quasiPermanent.Actions.N, quasiPermanent.Actions.Mx, quasiPermanent.Actions.My);

        return topping switch
        {
            // Concrete cast on the section: the slab concrete's increment under the composite
            // actions is taken off the stress.
            SectionTopping.Cast cast => concreteStress - cast.On(slab).SlabConcreteIncrementAt(new AcadGeom.Point(x, y), quasiPermanent.OnTheComposite),

            // A member in one piece: the section's own stress.
            SectionTopping.None => concreteStress,
        };
    }

    /// <returns>
    /// The loading at transfer: the chosen combination's design actions, prestress alone where
    /// none is chosen, or a marker where the chosen combination no longer exists.
    /// </returns>
    private static TransferLoadingBasis ResolveTransferLoading(SectionBuildInputs inputs)
    {
        // No combination chosen means prestress alone acts at transfer.
        if (inputs.Prestressing.TransferLoading is not TransferLoading.FromCombination chosen) return new TransferLoadingBasis.PrestressAlone();

        // By Id, not by an index into the other loading conditions.
        Guid targetId = chosen.Combination.RuntimeId;
        LoadCombinationState? combination = inputs.GetAllLoadCombinationsWithResults().FirstOrDefault(c => c.Id == targetId);
        // A chosen combination that no longer exists gives a marker, not an exception.
        if (combination is null) return new TransferLoadingBasis.DesignatedCombinationMissing();

        Dictionary<Guid, BasicLoadState> basicLoads = inputs.BasicLoads.Items.ToDictionary(b => b.Id);
        return new TransferLoadingBasis.FromCombination(combination.Name, DesignActions.For(combination.Evaluate(basicLoads), inputs.MemberType));
    }

    /// <returns>The actions elastic shortening reads at transfer: the transfer loading's for pre-tensioning, none for post-tensioning, with a note where a chosen loading is left out.</returns>
    private static (Force N, Torque Mx, Torque My, string? basisNote) ElasticShorteningActions(TendonSystem system, TransferLoadingBasis transferLoading) => system switch
    {
        TendonSystem.PreTensioned when transferLoading is TransferLoadingBasis.FromCombination loading => (loading.Actions.N, loading.Actions.Mx, loading.Actions.My, null),
        TendonSystem.PreTensioned => (Force.Zero, Torque.Zero, Torque.Zero, null),
        TendonSystem.PostTensionedBonded or TendonSystem.PostTensionedUnbonded => (Force.Zero, Torque.Zero, Torque.Zero, transferLoading is TransferLoadingBasis.FromCombination loading ? PrestressCopy.ActionsAtStressingNotInElasticShortening(loading.CombinationName) : null),
        _ => throw new ArgumentOutOfRangeException(nameof(system), system, "Unknown tendon system."),
    };

    /// <returns>Which loading the member was stressed under, for the model the ultimate checks are made on; prestress alone where none was chosen.</returns>
    private static PrestressStatedUnder StatedUnder(TendonSystem system, Eurocode2Pl.LossInputMode lossMode, TransferLoadingBasis transferLoading) => transferLoading switch
    {
        TransferLoadingBasis.FromCombination loading => system switch
        {
            TendonSystem.PreTensioned => lossMode switch
            {
                Eurocode2Pl.LossInputMode.Computed => new PrestressStatedUnder.UnderCombination(loading.CombinationName, loading.Actions.N, loading.Actions.Mx, loading.Actions.My),
                Eurocode2Pl.LossInputMode.Manual => new PrestressStatedUnder.PrestressAlone(),
            },
            TendonSystem.PostTensionedBonded => new PrestressStatedUnder.UnderCombination(loading.CombinationName, loading.Actions.N, loading.Actions.Mx, loading.Actions.My),
            TendonSystem.PostTensionedUnbonded => new PrestressStatedUnder.PrestressAlone(),
            _ => throw new ArgumentOutOfRangeException(nameof(system), system, "Unknown tendon system."),
        },
        _ => new PrestressStatedUnder.PrestressAlone(),
    };

    // The force of a level's strand at the given stress: Pm = Ap * stress.
    internal static Force TendonForce(TendonLevel level, Pressure stress) => Area.FromSquareMillimeters(level.Area_mm2) * stress;

    /// <summary>
    /// Joins two notes, either of which may be absent.
    /// </summary>
    private static string? JoinedNotes(string? first, string? second)
        => first is not null ? second is not null ? $"{first} {second}" : first : second;
}

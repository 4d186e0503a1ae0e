using System.Collections.Concurrent;
using System.Collections.Immutable;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.StageSteps;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using ZalroNo.Section.Member;
using UnitsNet;

namespace ZalroNo.Section.Core.MemberEngine;

/// <summary>
/// The stage step of a prestressed member's section: per cut, the structural model at
/// release with the design-check inputs for that cut alongside.
/// </summary>
internal sealed partial class SectionStageStep : ISectionStep<SectionStageState>
{
    /// <summary>
    /// One cut's inputs to the stage steps: its check template, its tendon levels and strand
    /// placements, the prototype stage step and the section frames.
    /// </summary>
    private sealed partial class CutVariant
    {
        public static CutVariant Build(CutPlan plan, CutSection cut, MemberDefinition member,
            TransferBasis transferBasis, double s,
            PrestressingSteelGrade grade,
            StrandDetailing strandDetailing, CancellationToken ct, CutVariant? full = null)
        {
            var state = cut.State;
            var build = CutSections.BuildResult(cut, ct);
            // Missing artifacts are tolerated only when a full variant is given. Its prestress
            // stands in below.
            if (build.Section is null || (build.Artifacts is null && full is null))
                throw new SectionConstructionException("The member's section does not build. Fix the section under Profile first.");

            // No stress results exist yet, so the snapshot starts with an empty result map.
            var checkInput = new DesignCheckSnapshot(state, build.Section, null, ImmutableDictionary<Guid, StressAnalysisResult>.Empty, build.Artifacts)
            {
                StrandDetailing = strandDetailing,
            };
            var basis = DesignCheckBasis.From(checkInput, SectionAxisLetters.Section);
            var template = CutSections.Template(cut, basis.Engine);
            // A staged member is a single-span member; its crack-width control is the
            // member header's.
            var exposure = template.Project.Exposure;
            var project = template.Project with
            {
                UncrackedShear = new UncrackedShear.SingleSpanMember(),
                SpallingAtRelease = member.SpallingAtRelease,
                Exposure = exposure with
                {
                    ManualMaxSetIn = new ManualMaxCrackWidthControl.MemberHeader(),
                },
            };
            var releaseTemplate = template with { Project = project };

            var inputs = CutSections.Inputs(cut);
            var geometry = cut.Outline.Geometry;
            // Tendon levels and strand placements both resolve from the same overall width.
            var levels = state.Prestressing.Layout.TendonLevels(geometry.OverallWidth);
            var layers = build.Artifacts?.StrandLayers ?? ImmutableArray<StrandLayer>.Empty;

            // Concrete of the cut's own inputs.
            var (_, finalConcrete) = SectionGeometryBuilder.ResolveAnalysisConcrete(inputs);
            var designCode = inputs.DesignCode.CreateDesignCode();
            var sigmaP0 = levels.ToDictionary(
                level => level.Id, level => Pressure.FromMegapascals(level.InitialStress_MPa));
            // This is the base of the creep reference modulus. For example, an E_cm of 35000 MPa
            // gives E_c,ref = 1.05 × 35000 = 36750 MPa.
            var ecm_MPa = releaseTemplate.Ecm.Megapascals;
            var concreteRegions = cut.Body.Outlines
                .SelectMany(outline => new ConcreteRegion[] { new ConcreteRegion.SolidPolygon(Vertices(outline.Polygon.Shell)) }
                    .Concat(outline.Polygon.Holes.Select(hole => (ConcreteRegion)new ConcreteRegion.VoidPolygon(Vertices(hole)))))
                .ToImmutableArray();
            var bars = build.Section.LumpedReinforcementGeometries
                .Select(bar => new FrameBar(
                    bar.Centroid.X.Meters, bar.Centroid.Y.Meters, bar.Area.SquareMeters, bar.Material.ElasticModulus.Megapascals))
                .ToImmutableArray();
            var rebarLayers = bars.Select(bar => bar.Layer).ToImmutableArray();
            // Reference modulus of the creep solve: E_c,ref = 1.05·E_cm.
            var referenceModulus = new CalcExpr(
                Expr.Step(
                        new SymbolDef("E", "c,ref", true),
                        1.05 * Expr.Var(new SymbolDef("E", "cm", true), ecm_MPa, "MPa")
                            with { Label = "concrete elastic modulus" },
                        "Reference modulus of the creep solve",
                        UnitConversion.Megapascals)
                    with { EurocodeRef = "EC2 3.1.4(2)" }, 1);
            // Only a cast topping yields a topping. Any other kind leaves no later concrete
            // segment and no composite frame.
            var topping = member.Topping is MemberTopping.Cast cast ? ToppingOn(inputs, cut, cast, member) : null;
            // These arrays run parallel to the levels, index for index, and convert millimetres to
            // metres. For example, a level at 50 mm becomes 0.05 m, and 93 mm² becomes 9.3e-5 m².
            var levelY_m = levels.Select(level => level.Y_mm / 1000).ToImmutableArray();
            var levelArea_m2 = levels.Select(level => level.Area_mm2 / 1e6).ToImmutableArray();
            var levelStress_MPa = levels.Select(level => level.InitialStress_MPa).ToImmutableArray();
            var area_m2 = cut.Body.Area.SquareMeters;

            // At transfer each level keeps its initial stress, taken at mid-length.
            var prototype = new AemmStageStep(new StageSection(
                concrete: concreteRegions,
                rebar: rebarLayers,
                tendons: levels.Select((level, i) => Tendon(
                    grade, levelY_m[i], levelArea_m2[i], levelStress_MPa[i], member.Length_m / 2, null)).ToImmutableArray(),
                creepReferenceModulus_MPa: referenceModulus,
                strips: Strips,
                laterConcretes: topping is { } later ? ImmutableArray.Create(later.Concrete) : ImmutableArray<LaterConcrete>.Empty));
            var national = designCode.NationalAnnex;
            // The release state: the cut's concrete at transfer and the stresses after release.
            var (_, releasedConcrete) = PrestressConcreteAgeing.TransferConcrete(inputs, finalConcrete, designCode);
            // The transfer age is the start of the member's Transfer stage. It sets the concrete
            // of the release analysis.
            var transferAge_days = member.StageChain[Stage.Transfer].StartAge_days;
            var heatCuringLoss = HeatCuringLoss(member.HeatCuring, grade);
            // The prototype is retensioned to each level's initial stress after relaxation up to
            // transfer, less the heat-curing loss, then evaluated with the concrete at the transfer
            // age, so heat curing must be resolved before this step.
            var released = ReleasedStresses(prototype.Retensioned(levels.Select(
                    (level, i) => Tendon(grade, levelY_m[i], levelArea_m2[i],
                        AtRelease_MPa(grade, state.Prestressing.RelaxationClass, transferAge_days, levelStress_MPa[i])
                        - (heatCuringLoss?.Evaluate() ?? 0.0),
                        member.Length_m / 2, heatCuringLoss)).ToImmutableArray()),
                levels.Count, StageConcrete.At(state.Concrete.Grade, ecm_MPa, s, transferBasis, transferAge_days),
                transferAge_days);
            // Maps each level id to its position, so the positional stresses of the released
            // section line up with the levels. Duplicate level ids make this throw.
            var levelOf = levels.Select((level, i) => KeyValuePair.Create(level.Id, i)).ToImmutableDictionary();
            // The cut's depth.
            var depth_m = geometry.OverallHeight / 1000;

            var designTensileStrength = EC2TransmissionLength.DesignTensileStrengthAtRelease(releasedConcrete, national.GammaConcrete, national.AlphaCT);
            // Each level gets both its stress after release and its initial stress. Both are
            // looked up by position through levelOf.
            layers = ReleasedLayers(layers,
                levelId => released[levelOf[levelId]],
                levelId => levelStress_MPa[levelOf[levelId]],
                designTensileStrength, state.Prestressing.StrandRelease, grade);
            if (full is not null)
            {
                // With a full variant, each layer keeps its placements and takes its transmission
                // lengths from the full variant's layer carrying the same strand.
                layers = layers
                    .Select(layer => layer with
                    {
                        TransmissionLengths = full.Layers.Single(
                            source => source.TendonIds.Contains(layer.TendonIds[0])).TransmissionLengths
                    })
                    .ToImmutableArray();
            }

            // Without a release prestress, the full variant's prestress is used. The tendon losses
            // still come only from the release template, or are empty, and each one's σ_pm0 is its
            // level's released stress, the heat-curing loss deducted.
            var prestress = (releaseTemplate.Prestress ?? full!.Template.Prestress) with
            {
                StrandLayers = layers,
                TendonLosses = (releaseTemplate.Prestress?.TendonLosses ?? ImmutableArray<TendonLossReport>.Empty)
                    .Select(loss => loss with { Losses = loss.Losses with { SigmaPm0 = released[levelOf[loss.TendonId]] } })
                    .ToImmutableArray(),
            };
            // The regions built above are solid or void polygons only, so the circle arm is never
            // reached from this method.
            var frame = new SectionFrame(
                concreteRegions.Select(region => region switch
                {
                    ConcreteRegion.SolidPolygon p => p.Vertices,
                    ConcreteRegion.VoidPolygon p => p.Vertices,
                    ConcreteRegion.VoidCircle => throw new InvalidOperationException(
                        "A member's profile reaches its stage step as polygons only."),
                }).ToImmutableArray(),
                prototype.Top_m, prototype.Bottom_m, levels.Select((level, i) => new FrameStrand(
                    X_m: level.X_mm / 1000,
                    Y_m: levelY_m[i],
                    Area_m2: levelArea_m2[i])).ToImmutableArray(),
                AbsentStrands(plan.Slab, cut))
            {
                SlabLoops_m = SlabLoops(plan.Slab, cut),
                DrawnStrands = state.Prestressing.Layout.ResolvePlacements(geometry.OverallWidth)
                    .Select(placement => new FrameStrand(
                        X_m: placement.X / 1000, Y_m: placement.Y / 1000, Area_m2: placement.Area_mm2 / 1e6))
                    .ToImmutableArray(),
                Bars = bars,
            };
            // The per-stage sections and contexts are read off the build values set below
            // (SectionOf, ContextOf). A level with no strand layer gets a transmission length of 0.
            // The composite frame raises the top by the topping thickness, for example 60 mm moves
            // it up 0.06 m, and appends the topping loops to the concrete loops.
            return new CutVariant
            {
                Section = cut,
                ReleaseDesignTensileStrength = designTensileStrength,
                Template = releaseTemplate with { Prestress = prestress },
                Member = member,
                NationalAnnex = national,
                Layers = layers,
                LevelIds = levels.Select(level => level.Id).ToArray().ToImmutableArray(),
                LevelY_m = levelY_m,
                LevelArea_m2 = levelArea_m2,
                LevelInitialStress_MPa = levelStress_MPa,
                LevelLpt1_m = levels
                    .Select(level => layers.Where(layer => layer.TendonIds.Contains(level.Id))
                        .Select(layer => layer.TransmissionLengths.Lower.Value.Meters).DefaultIfEmpty().Max())
                    .ToImmutableArray(),
                LevelAcross_m = levels.Select(level => plan.AcrossOf(cut, level.X_mm)).ToImmutableArray(),
                Placements = state.Prestressing.Layout.ResolvePlacements(geometry.OverallWidth)
                    .Select(placement => (placement.X / 1000, placement.Y / 1000, placement.StrandId)).ToArray().ToImmutableArray(),
                Prototype = prototype,
                Frame = frame,
                Topping = topping,
                CompositeFrame = topping is { } composite
                    ? frame with
                    {
                        Top_m = frame.Top_m + composite.State.Thickness_mm / 1000.0,
                        ConcreteLoops_m = [.. frame.ConcreteLoops_m, .. composite.Loops],
                        ToppingLoops_m = composite.Loops,
                        ToppingBars = composite.Mesh,
                    }
                    : null,
                build = build,
                inputs = inputs,
                finalConcrete = finalConcrete,
                designCode = designCode,
                grade = grade,
                sigmaP0 = sigmaP0,
                ct = ct,
                state = state,
                s = s,
                transferBasis = transferBasis,
                member = member,
                levelY_m = levelY_m,
                levelArea_m2 = levelArea_m2,
                levelStress_MPa = levelStress_MPa,
                transferAge_days = transferAge_days,
                heatCuringLoss = heatCuringLoss,
                released = released,
                levelOf = levelOf,
                full = full,
                layers = layers,
                plan = plan,
                cut = cut,
                prestress = prestress,
                Width_m = cut.Body.Width.Meters,
                Height_m = depth_m,
                Area_m2 = area_m2,
                CentroidAcross_m = plan.AcrossOf(cut, cut.Body.CentroidX.Millimeters),
            };
        }

        private readonly ConcurrentDictionary<LinkZone, SectionCheckInput> _templateWithLinksOf = new();
    }
}

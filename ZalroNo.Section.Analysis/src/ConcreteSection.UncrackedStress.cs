using ZalroNo.Section.Analysis.Services;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Extensions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.NumericExtensions;
using System;
using System.Collections.Generic;
using System.Linq;
using UnitsNet;

namespace ZalroNo.Section.Analysis
{
    public partial class ConcreteSection
    {
        /// <summary>
        /// The uncracked fibre stress field for one load case, built from the gross elastic properties.
        /// </summary>
        /// <param name="N">Design axial force (+tension).</param>
        /// <param name="M_x">Design moment about the section X-axis.</param>
        /// <param name="M_y">Design moment about the section Y-axis.</param>
        public virtual StressAnalysisResult CalculateUncrackedStress(Force N, Torque M_x, Torque M_y = default)
        {
            GrossElasticProperties props = ElasticProps;
            Point centroid = new Point(props.ReferencePoint.X, props.ReferencePoint.Y);
            StressFieldRule ruleAt = StressFieldRules.LinearElastic(new StrainField(
                new ElasticStrainPlane(N, M_x, M_y, props.EA, centroid, props.EI_xx, props.EI_yy, props.EI_xy).StrainAt));
            // When the section has no neutral axis the depth stays null and the assembler receives
            // null.
            Length? depth = UncrackedNeutralAxisLineCore(N, M_x, M_y)?.Depth;
            // Only concrete meshed geometries and lumped bars are assembled. Strands are passed
            // empty, so bonded strands carry no stress in this result.
            return StressFieldAssembler.Assemble(
                MeshedGeometries.Where(g => g.Material is Concrete).ToList(),
                LumpedReinforcementGeometries,
                Array.Empty<StrandGeometry>(),
                ConcreteGeometries, ruleAt, GetAnalysisSection, false, depth);
        }

        /// <summary>
        /// The direction of the greatest principal tension of the uncracked strain plane, or null when the
        /// section is nowhere in tension.
        /// </summary>
        public (double cos, double sin)? UncrackedTensionDirection(Force N, Torque M_x, Torque M_y = default)
            => UncrackedStrainPlane(N, M_x, M_y).TensionDirection();

        /// <summary>
        /// The uncracked strain plane built from the gross elastic properties.
        /// </summary>
        private protected virtual ElasticStrainPlane UncrackedStrainPlane(Force N, Torque M_x, Torque M_y)
            => new ElasticStrainPlane(N, M_x, M_y, ElasticProps.EA, ElasticProps.ReferencePoint,
                ElasticProps.EI_xx, ElasticProps.EI_yy, ElasticProps.EI_xy);

        /// <summary>
        /// The neutral-axis line of the uncracked stress field. Null when no neutral axis exists.
        /// </summary>
        /// <param name="N">Design axial force (+tension).</param>
        /// <param name="M_x">Design moment about the section X-axis.</param>
        /// <param name="M_y">Design moment about the section Y-axis.</param>
        public virtual UncrackedNeutralAxis? UncrackedNeutralAxisLine(Force N, Torque M_x, Torque M_y = default)
            => UncrackedNeutralAxisLineCore(N, M_x, M_y);

        /// <summary>
        /// The body of <see cref="UncrackedNeutralAxisLine"/>, reachable from derived sections.
        /// </summary>
        private protected UncrackedNeutralAxis? UncrackedNeutralAxisLineCore(Force N, Torque M_x, Torque M_y)
        {
            NeutralAxisLine? nullableLine = NeutralAxisGeometry.UncrackedLine(this, N, M_x, M_y);
            if (nullableLine is not NeutralAxisLine line) return null;

            ElasticStrainPlane plane = new ElasticStrainPlane(N, M_x, M_y, ElasticProps.EA, ElasticProps.ReferencePoint,
                ElasticProps.EI_xx, ElasticProps.EI_yy, ElasticProps.EI_xy);
            // The tension extreme fibre is taken at the neutral axis's own angle.
            Length tension = GetCachedExtremeFibre(line.Theta).Item2;
            (Length depth, TensionFace face) = NeutralAxisGeometry.DepthFromCompressionFace(this, line, plane);
            return new UncrackedNeutralAxis(line.Theta, depth, tension, face);
        }

        /// <summary>
        /// The bars in tension under the uncracked stress field, their total area and the greatest distance
        /// from their centroid to a concrete fibre, along with whether the concrete is wholly or partly in tension.
        /// </summary>
        public virtual TensionPartition PartitionTensionBars(Force N, Torque M_x, Torque M_y = default)
        {
            NeutralAxisLine? nullableLine = NeutralAxisGeometry.UncrackedLine(this, N, M_x, M_y);
            // With no neutral axis the partition reports theta as zero.
            Angle theta = nullableLine.HasValue ? nullableLine.Value.Theta : Angle.Zero;
            StressFieldRule rule = UncrackedStressFieldRule(N, M_x, M_y);

            // Strands are evaluated alongside the bars, but only the bar stresses in Item1 are
            // kept. Bars without a source geometry are dropped.
            var tensionedBars = StressFieldAssembler.EvaluateLumped(LumpedReinforcementGeometries, BondedStrandGeometries, rule).Item1
                .Where(s => s.Stress > Pressure.Zero && s.SourceGeometry != null)
                .Select(s => s.SourceGeometry!)
                .ToList();

            var concreteStresses = ConcreteGeometries
                .SelectMany(g => g.Points.Select(p => rule(p, g.Material)))
                .ToList();
            // A zero-stress fibre counts toward allInTension but not toward anyInTension. With no
            // concrete points, All gives true and Any gives false.
            bool allInTension = concreteStresses.All(s => s >= Pressure.Zero);
            bool anyInTension = concreteStresses.Any(s => s > Pressure.Zero);

            // Returning here keeps the division by barArea and the Max/Min over concrete points
            // from running when no bar is in tension.
            if (tensionedBars.Count == 0)
                return new TensionPartition(Array.Empty<CPGeom>(), Length.Zero, Area.Zero, theta, false, allInTension, anyInTension);

            double barArea = tensionedBars.Sum(g => g.Area.SquareMeters);
            // This is the area-weighted Y of the tensioned bars. For 100 mm² at 0.05 m and 300 mm²
            // at 0.15 m it gives (100·0.05 + 300·0.15) / 400 = 0.125 m.
            double barCentroidY = tensionedBars.Sum(g => g.Area.SquareMeters * g.Centroid.Y.Meters) / barArea;

            var concreteYs = ConcreteGeometries
                .SelectMany(g => g.Points)
                .Select(p => p.Y.Meters)
                .ToList();
            // Max and Min throw on an empty sequence, so a section with tensioned bars must have
            // at least one concrete point.
            double top = concreteYs.Max();
            double bottom = concreteYs.Min();

            // The reach is measured along global Y only, whatever theta is. With top 0.6 m, bottom
            // 0 and the bar centroid at 0.125 m, reach = max(0.475, 0.125) = 0.475 m.
            Length reach = UnitsNetExtensions.Meters(Math.Max(top - barCentroidY, barCentroidY - bottom));
            return new TensionPartition(tensionedBars, reach, Area.FromSquareMeters(barArea), theta, true, allInTension, anyInTension);
        }

        /// <summary>
        /// The bars and bonded strands stressed in tension under the uncracked stress field.
        /// </summary>
        public NetTensionReinforcement PartitionNetTensionReinforcement(Force N, Torque M_x, Torque M_y = default)
        {
            (var lumpedStresses, var strandStresses) = UncrackedLumpedStresses(N, M_x, M_y);

            // A positive stress is tension under the +tension convention.
            var tensionedBars = lumpedStresses
                .Where(s => s.Stress > Pressure.Zero && s.SourceGeometry != null)
                .Select(s => s.SourceGeometry!);

            var tensionedStrands = strandStresses
                .Where(s => s.Stress > Pressure.Zero && s.SourceGeometry != null)
                .Select(s => s.SourceGeometry!);

            // The list is materialised once so that the stored items and the Count test come from
            // one evaluation.
            var withinConcreteTension = tensionedBars.Concat(tensionedStrands).ToList();

            return new NetTensionReinforcement(withinConcreteTension, withinConcreteTension.Count > 0);
        }

        /// <summary>
        /// The decompression strain at a point; a plain section takes it as zero.
        /// </summary>
        private protected virtual double DecompressionStrainAt(double x_Meters, double y_Meters) => 0.0;

        /// <summary>
        /// The bonded strands whose centroid lies in concrete tension under the uncracked stress field.
        /// </summary>
        public IReadOnlyList<CPGeom> BondedStrandsInConcreteTension(Force N, Torque M_x, Torque M_y)
        {
            // Exiting early here means ConcreteGeometries[0] is only indexed when strands exist.
            if (BondedStrandGeometries.Count == 0)
                return Array.Empty<CPGeom>();

            // Each strand centroid is evaluated with the first concrete geometry's material. The
            // test therefore asks whether the concrete at that point is in tension, not what the
            // strand's own stress is.
            var concrete = ConcreteGeometries[0].Material;
            var stressAt = UncrackedStressFieldRule(N, M_x, M_y);

            var tensionedStrands = new List<CPGeom>();
            tensionedStrands.AddRange(
                BondedStrandGeometries
                    .Where(strand =>
                        stressAt(strand.Centroid, concrete) > Pressure.Zero)
                    .Select(strand => strand.Geom));

            return tensionedStrands.AsReadOnly();
        }

        /// <summary>
        /// The grout's placement relative to stressing. A composite overrides it; a plain section answers None.
        /// </summary>
        internal virtual ConcreteCastAfterStressing Grout => ConcreteCastAfterStressing.None;

        /// <summary>
        /// Whether the pour went in after this section's strands were stressed. A composite overrides
        /// this; a plain section answers None.
        /// </summary>
        internal virtual ConcreteCastAfterStressing CastAfterStressing => ConcreteCastAfterStressing.None;

        /// <summary>
        /// The bonded strand's decompression strain: the value at its centroid.
        /// </summary>
        public double DecompressionStrainAt(StrandGeometry bondedStrand)
            => DecompressionStrainAt(bondedStrand.Centroid.X.Meters, bondedStrand.Centroid.Y.Meters);

        /// <summary>
        /// The bonded strand's stress when the concrete around it is at zero strain.
        /// </summary>
        public Pressure BondedStrandStressAtZeroConcreteStrain(StrandGeometry bondedStrand)
            => -(bondedStrand.Material.ElasticModulus
                 * LumpedForceIntegrator.EffectivePrestressStrainOffset(bondedStrand.Material, DecompressionStrainAt(bondedStrand)));

        private protected virtual StressFieldRule UncrackedStressFieldRule(Force N, Torque M_x, Torque M_y)
            => StressFieldRules.LinearElastic(new StrainField(new ElasticStrainPlane(N, M_x, M_y, ElasticProps.EA, ElasticProps.ReferencePoint,
                ElasticProps.EI_xx, ElasticProps.EI_yy, ElasticProps.EI_xy).StrainAt));

        internal StressFieldRule UncrackedRuleUnder(Force N, Torque M_x, Torque M_y)
            => UncrackedStressFieldRule(N, M_x, M_y);

        private (List<ReinforcementStress> lumpedStresses, List<ReinforcementStress> strandStresses)
            UncrackedLumpedStresses(Force N, Torque M_x, Torque M_y)
            => StressFieldAssembler.EvaluateLumped(
                LumpedReinforcementGeometries, BondedStrandGeometries, UncrackedStressFieldRule(N, M_x, M_y));

        private static StressFieldRule ElasticStressFieldRule(Force N, Torque M_x, Torque M_y, Force EA,
            Point centroid, double EI_xx, double EI_yy, double EI_xy)
            => StressFieldRules.LinearElastic(new StrainField(new ElasticStrainPlane(N, M_x, M_y, EA, centroid, EI_xx, EI_yy, EI_xy).StrainAt));

        /// <summary>
        /// The mean tensile strength of the section's concrete.
        /// </summary>
        public Pressure ConcreteMeanTensileStrength => SectionConcrete.MeanTensileStrength;

        /// <summary>
        /// The characteristic tensile strength of the section's concrete.
        /// </summary>
        public Pressure ConcreteCharacteristicTensileStrength => SectionConcrete.CharacteristicTensileStrength;

        /// <summary>
        /// The concrete of the section's first concrete geometry; throws when that material is not concrete.
        /// </summary>
        private Concrete SectionConcrete
            => ConcreteGeometries.First().Material as Concrete
               ?? throw new InvalidOperationException("ConcreteSection must have concrete material");

        public virtual StressAnalysisResult CalculateStresses(Force N, Torque M_x, Torque M_y)
        {
            // The uncracked field is always computed first because it decides whether the section
            // cracks.
            var uncrackedResult = CalculateUncrackedStress(N, M_x, M_y);
            // Cracking is decided by the peak stress GetMaxStress reports on the uncracked field,
            // compared against the mean tensile strength with tension positive. Only a strictly
            // greater value switches to the cracked solve, so a peak exactly at the strength stays
            // uncracked.
            return uncrackedResult.ConcreteStressField.GetMaxStress().Item2 > ConcreteMeanTensileStrength
                ? CalculateCrackedStresses(N, M_x, M_y)
                : uncrackedResult.ReadOn(() => UncrackedSectionState(N, M_x, M_y), HoldsStrands);
        }

        /// <summary>
        /// The uncracked stresses together with the section's uncracked elastic state, whatever the tensile
        /// stress reached.
        /// </summary>
        public StressAnalysisResult CalculateUncrackedStresses(Force N, Torque M_x, Torque M_y)
            => CalculateUncrackedStress(N, M_x, M_y)
                .ReadOn(() => UncrackedSectionState(N, M_x, M_y), HoldsStrands);

        /// <summary>
        /// The cracked section's stresses from the self-consistent cracked solve, with the cracked elastic state.
        /// </summary>
        /// <param name="N">Design axial force (+tension).</param>
        /// <param name="M_x">Design moment about the section X-axis.</param>
        /// <param name="M_y">Design moment about the section Y-axis.</param>
        public virtual StressAnalysisResult CalculateCrackedStresses(Force N, Torque M_x, Torque M_y)
        {
            var cracked = SelfConsistentCrackedSolver.Solve(this, N, M_x, M_y);
            // The cracked state is passed as a delegate, so CrackedSectionState runs only if
            // ReadOn invokes it.
            return cracked.Field.ReadOn(() => CrackedSectionState(cracked), HoldsStrands);
        }

        /// <summary>
        /// The reinforcement stresses at the ultimate state, from the ultimate neutral-axis depth at the given angle.
        /// </summary>
        public virtual StressAnalysisResult CalculateUltimateStress(UltimateBendingResults ultimateResults, Angle theta = default)
        {
            Length depth = ultimateResults.depth_NA;
            // The ultimate plane is anchored at the first point CalculateExtremeFibre_Local
            // returns at theta, together with the ultimate neutral-axis depth.
            Point extremeFibre = CalculateExtremeFibre_Local(Points, theta).Item1;
            StressFieldRule rule = StressFieldRules.Ultimate(new StrainField(UltimatePlane(extremeFibre, depth, theta).StrainAt));
            List<ReinforcementStress> barStresses = StressFieldAssembler.EvaluateLumped(
                LumpedReinforcementGeometries, Array.Empty<StrandGeometry>(), rule).Item1;
            // The ultimate result carries only bar stresses; its concrete field and strand
            // stresses are empty and its depth is null.
            return new StressAnalysisResult(ConcreteStressField.Empty(true),
                barStresses.Count > 0 ? new ReinforcementStresses(barStresses) : ReinforcementStresses.Empty(),
                ReinforcementStresses.Empty(), null);
        }

        protected Point CalculateGeometricCentroid()
        {
            (double firstMomentX, double firstMomentY, double area) = SectionPropertyCalculator.CalculateGeometricFirstMoments(AllGeometries);
            (Length x, Length y) = SectionPropertyCalculator.CalculateCentroid(area, firstMomentY, firstMomentX);
            return new Point(x, y);
        }

        protected Point CalculateElasticCentroid()
        {
            (double firstMomentX, double firstMomentY, double area) = SectionPropertyCalculator.CalculateElasticFirstMoments(AllGeometries);
            (Length x, Length y) = SectionPropertyCalculator.CalculateCentroid(area, firstMomentY, firstMomentX);
            return new Point(x, y);
        }

        /// <summary>
        /// The tendons acting on the elastic section; a plain section has none.
        /// </summary>
        private protected virtual IReadOnlyList<TendonOnTheSection> TendonsOnTheElasticSection
            => Array.Empty<TendonOnTheSection>();

        /// <summary>Whether the section holds bonded strands or tendons.</summary>
        private protected bool HoldsStrands
            => BondedStrandGeometries.Count != 0 || TendonsOnTheElasticSection.Count != 0;

        /// <summary>
        /// The uncracked elastic section state from the gross properties, the steels and the tendons.
        /// Null when the section has no single concrete modulus or no steel families.
        /// </summary>
        private protected ElasticSectionState UncrackedSectionState(Force N, Torque M_x, Torque M_y)
        {
            // No elastic state is built without one concrete modulus and at least one steel
            // family.
            if (OneConcreteModulus() is not Pressure ES || SteelFamilies() is not { } steelFamilies) return null;
            StiffnessTensor tensor = new StiffnessTensor(ElasticProps.EA, ElasticProps.ReferencePoint,
                ElasticProps.EI_xx.Value, ElasticProps.EI_yy.Value, ElasticProps.EI_xy.Value);
            // The concrete area is recovered from stiffness as (EA_total − Σ steel EA) / Ec. With
            // EA 3.1e9 N, steel 0.1e9 N and Ec 30e9 Pa it gives 0.1 m².
            Area concreteAreaMu = Area.FromSquareMeters((tensor.EA.Newtons - steelFamilies.Sum(f => f.Tensor.EA.Newtons)) / ES.Pascals);
            // A purely axial state has no neutral axis; the section is then uniformly stressed.
            if (UncrackedNeutralAxisLineCore(N, M_x, M_y) is not { } axis)
                return new ElasticSectionState.UniformlyStressed(ES,
                    new List<ElasticSteel>(steelFamilies.Select(f => f.Steel)).AsReadOnly(),
                    TendonsOnTheElasticSection, concreteAreaMu);

            CompressionFrame frame = UncrackedFrame(axis, N, M_x, M_y);
            // The gross centroid projected on the frame normal is the datum both second moments
            // are taken about. The cracked state instead uses a point on the neutral axis.
            double cc0 = frame.NormalX * tensor.Centroid.X.Meters + frame.NormalY * tensor.Centroid.Y.Meters;
            (AreaMomentOfInertia concreteM, var areaMomentSteel) = SecondMomentsAbout(tensor, steelFamilies, frame, cc0, ES);
            return new ElasticSectionState.Uncracked(ES, areaMomentSteel, TendonsOnTheElasticSection, frame, frame.DepthOf(tensor.Centroid),
                concreteAreaMu, concreteM);
        }

        /// <summary>
        /// The elastic section state of a cracked solve.
        /// </summary>
        public ElasticSectionState ElasticStateOf(SelfConsistentCrackedResult solved) => CrackedSectionState(solved);

        /// <summary>
        /// The cracked section state: the neutral axis comes from the solve; the second moments, the concrete
        /// first moment on the compression side and the steel on each side are taken about it.
        /// </summary>
        private protected ElasticSectionState CrackedSectionState(SelfConsistentCrackedResult solved)
        {
            // A tie state, a mix of concrete moduli or no steel families yields no cracked state.
            if (solved.IsTieState
                || OneConcreteModulus() is not Pressure ES
                || SteelFamilies() is not { } steelFamilies)
                return null;

            StiffnessTensor tensor = new StiffnessTensor(solved.EA, solved.Centroid,
                solved.EI_xx, solved.EI_yy, solved.EI_xy);
            // The neutral axis is rebuilt from the solved cracked stiffness and actions, not from
            // the gross properties. A null line gives no state.
            NeutralAxisLine? nullableLine = NeutralAxisGeometry.Line(tensor, solved.SolvedN, solved.SolvedMx, solved.SolvedMy);
            if (nullableLine is not NeutralAxisLine line) return null;

            ElasticStrainPlane plane = tensor.BuildPlane(solved.SolvedN, solved.SolvedMx, solved.SolvedMy);
            (Length depth, TensionFace tensionFace) = NeutralAxisGeometry.DepthFromCompressionFace(this, line, plane);
            // The tension extreme fibre at the same angle as the neutral axis.
            Length extreme = GetCachedExtremeFibre(line.Theta).Item2;
            var frame = new CompressionFrame(line.Theta, depth, extreme, tensionFace);
            // Here the datum is a point on the solved neutral axis, so the second moments are
            // about that axis rather than about a centroid.
            double cc0 = frame.NormalX * line.Point.X.Meters + frame.NormalY * line.Point.Y.Meters;
            // The concrete's and the steels' second moments, each about cc0.
            (AreaMomentOfInertia concreteM, var steelM) = SecondMomentsAbout(tensor, steelFamilies, frame, cc0, ES);
            Volume concreteMu = ConcreteFirstMomentOnTheCompressionSide(line, frame, tensionFace);
            (var pressAbove, var pulledBelow) = SteelOnEachSide(steelFamilies, frame, cc0);

            return new ElasticSectionState.Cracked(ES, steelM, TendonsOnTheElasticSection, frame,
                frame.DepthOf(ElasticProps.ReferencePoint), concreteM, concreteMu, pressAbove, pulledBelow);
        }

        private Volume ConcreteFirstMomentOnTheCompressionSide(NeutralAxisLine line, CompressionFrame frame,
            TensionFace tensionFace)
        {
            Length zeroLineDepth = frame.ZeroLineDepth;
            var zeroLineLocal = line.Point.ToLocal(line.Theta);
            // The tension fibre lies zeroLineDepth beyond the zero line in local Y. Its sign
            // follows which local face is in tension.
            Length tensionFibre = tensionFace.IsTopLocalFibre ? zeroLineLocal.Y - zeroLineDepth : zeroLineLocal.Y + zeroLineDepth;
            var steelCentroids = ReinforcementCentroids;
            double moment = 0d;
            foreach (var component in ConcreteGeometries)
                foreach (var piece in component.ClipToBand(line.Theta, zeroLineLocal.Y, tensionFibre, steelCentroids))
                    moment += piece.Area.SquareMeters * (zeroLineDepth - frame.DepthOf(piece.Centroid)).Meters;
            return UnitsNet.Volume.FromCubicMeters(moment);
        }
    }
}

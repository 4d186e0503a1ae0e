using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ZalroNo.Section.DomainObjects.Bending;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.Section;
using ZalroNo.Section.NumericExtensions;
using UnitsNet;

namespace ZalroNo.Section.Analysis
{
    /// <summary>
    /// A concrete section carrying both bonded and unbonded prestressing strands.
    /// </summary>
    public class PrestressedSection : ConcreteSection
    {
        private readonly List<StrandGeometry> _unbondedStrands;

        /// The gross concrete geometry as supplied, which duct holing reads when converting
        /// unbonded tendons to bonded ones. Null where none has been supplied.
        private readonly CompoundGeometry _grossConcreteGeometry;

        /// Calculates ultimate stress for unbonded strands.
        private readonly IUnbondedTendonStressCalculator _unbondedTendonStressCalculator;

        // Self-consistent cracked results memoised per exact actions, so repeated checks on the same
        // actions hit the cache. Bounded by MaxCrackedStateCacheSize.
        private readonly ConcurrentDictionary<ExactActions, SelfConsistentCrackedResult> _crackedStates = new();

        /// <summary>
        /// The same cap bounds both _crackedStates and _crackingReaches, since both go through
        /// Cached.
        /// </summary>
        private const int MaxCrackedStateCacheSize = 256;

        internal SelfConsistentCrackedResult CrackedState(Force N, Torque M_x, Torque M_y, Func<SelfConsistentCrackedResult> solve)
        {
            return Cached(_crackedStates, ExactActions.Of(N, M_x, M_y), _ => solve());
        }

        /// A cache lookup that clears the cache once it holds MaxCrackedStateCacheSize entries.
        private static TValue Cached<TKey, TValue>(ConcurrentDictionary<TKey, TValue> cache, TKey key, Func<TKey, TValue> solve)
            where TKey : notnull
        {
            // Clearing drops every memoised result at once when the cap is reached, rather than
            // evicting one. The next call re-solves. Under concurrent calls, GetOrAdd may run
            // solve more than once for a key, so solve must give the same result each time.
            if (cache.TryGetValue(key, out var cached))
                return cached;
            if (cache.Count >= MaxCrackedStateCacheSize)
                cache.Clear();
            return cache.GetOrAdd(key, solve);
        }

        /// Cracking reaches solved once per axial force, bending sense, tensile strength and prestress
        /// share at a moment of ReachMoment_kNm, and scaled from there.
        private readonly ConcurrentDictionary<(double N_N, int sense, double f_ctPa, double prestressShare), CrackingReach> _crackingReaches = new();

        internal const int MaxGroutCrackingPasses = 200;
        private const double GroutCrackingStrainTolerance = 1e-13; // 1e-13 m/m

        private double[]? _elasticFibres;

        // The moment the cracking reach is solved at for uniaxial bending.
        private const double ReachMoment_kNm = 1000.0;

        // ================================================================
        // Properties
        // ================================================================

        /// <summary>Total area of all prestressing strands, bonded and unbonded.</summary>
        public Area StrandArea { get; }

        /// <summary>Resultant force from all prestressing strands, calculated at the elastic centroid.</summary>
        public Force PrestressForce { get; }

        /// <summary>Resultant moment about x-axis from all prestressing strands, calculated at the elastic centroid.</summary>
        public Torque PrestressMoment { get; }

        /// <summary>Resultant moment about x-axis from all prestressing strands, calculated at the gross section's reference point.</summary>
        public Torque PrestressMomentGross { get; }

        /// <summary>Moment about y-axis from all prestressing strands, calculated at the elastic centroid.</summary>
        public Torque PrestressMomentY { get; }

        /// <summary>Resultant prestressing force on the transformed section — bonded + unbonded, with the concrete cast after stressing.</summary>
        public Force PrestressForceOnTransformedSection { get; }

        /// <summary>Moment about x on the transformed section — bonded + unbonded.</summary>
        public Torque PrestressMomentOnTransformedSection { get; }

        /// <summary>Moment about y on the transformed section — bonded + unbonded.</summary>
        public Torque PrestressMomentYOnTransformedSection { get; }

        /// <summary>The tendons' point actions on the transformed section.</summary>
        internal IReadOnlyList<PrestressPointAction> PrestressPointActionsOnTransformedSection { get; }

        /// <summary>The tendon actions on the transformed section — bonded first, then unbonded.</summary>
        public IReadOnlyList<TendonAction> TendonActionsOnTransformedSection { get; }

        private protected override IReadOnlyList<TendonOnTheSection> TendonsOnTheElasticSection { get; }

        /// <summary>Unbonded strand geometries only.</summary>
        public IReadOnlyList<StrandGeometry> UnbondedStrandGeometries => _unbondedStrands.AsReadOnly();

        /// <summary>All strand geometries — bonded first, then unbonded.</summary>
        public override IReadOnlyList<StrandGeometry> Tendons { get; }

        private protected override bool CarriesPrestressingStrands =>
            base.CarriesPrestressingStrands || _unbondedStrands.Count != 0;

        public Point StrandCentroid { get; }

        /// <summary>
        /// The gross concrete geometry as the section was supplied. Null where none was supplied;
        /// <see cref="ConvertToBonded"/> needs it to hole the ducts with <see cref="HoleTheConcrete"/>.
        /// </summary>
        public CompoundGeometry? GrossConcreteGeometry => _grossConcreteGeometry;

        /// <summary>
        /// True when this section already carries a crack it inherited, in which case
        /// <see cref="CalculateStresses(Force, Torque, Torque)"/> goes straight to the cracked analysis.
        /// </summary>
        public bool CarriesACrack { get; private init; }

        /// <summary>The ducts this section's tendons run in.</summary>
        public DuctConfig? DuctConfig { get; }

        /// <summary>The state this section's prestress's equilibrium is integrated under.</summary>
        public PrestressStatedUnder PrestressStatedUnder { get; }

        /// <summary>The section the prestress was applied to, whose elastic properties its
        /// decompression strain plane is drawn in.</summary>
        public PrestressAppliedTo PrestressAppliedTo { get; }

        /// <summary>The prestress's equilibrium, integrated once over the section the prestress was
        /// applied to: the decompression strain plane the strand stresses are read against.</summary>
        public DecompressionStrainSolve DecompressionSolve { get; }

        /// The grout the girder's ducts hold.
        internal override ConcreteCastAfterStressing Grout { get; }

        /// The concrete cast after stressing: the grout, and the topping as well.
        internal override ConcreteCastAfterStressing CastAfterStressing { get; }

        // ================================================================
        // Primary constructors
        // ================================================================

        public PrestressedSection(
            CompoundGeometry geometry,
            PrestressStatedUnder prestressStatedUnder,
            PrestressAppliedTo prestressAppliedTo,
            IUnbondedTendonStressCalculator unbondedTendonStressCalculator,
            IEnumerable<CPGeom>? unbondedStrands = null,
            CompoundGeometry? grossConcreteGeometry = null,
            DuctConfig? ductConfig = null)
            : base(geometry, allowStrands: true)
        {
            // Any failure other than a SectionConstructionException is logged and rethrown wrapped
            // in one. SectionConstructionExceptions thrown here pass through as they are.
            try
            {
                // A null list gives no unbonded strands. Any unbonded polygon whose material is
                // not a SteelStrand stops construction.
                _unbondedStrands = unbondedStrands?
                    .Select(g =>
                    {
                        var t = g.Material as SteelStrand;
                        if (t is null) throw new SectionConstructionException($"Unbonded strand material '{g.Material.GetType().Name}' is not a SteelStrand.", nameof(PrestressedSection));
                        return new StrandGeometry(g, t);
                    })
                    .ToList()
                    ?? new List<StrandGeometry>();

                _grossConcreteGeometry = grossConcreteGeometry;
                _unbondedTendonStressCalculator = unbondedTendonStressCalculator;
                DuctConfig = ductConfig;
                PrestressStatedUnder = prestressStatedUnder;
                PrestressAppliedTo = prestressAppliedTo;

                // A bonded post-tensioned strand's eps_ce belongs to the section its duct was open in,
                // so such strands are refused on ThisSection.
                if (prestressAppliedTo is PrestressAppliedTo.ThisSection
                    && PrestressAppliedTo.BondedStrandsArePostTensioned(ductConfig)
                    && BondedStrandGeometries.Any())
                {
                    throw new SectionConstructionException(
                        "A bonded post-tensioned strand was stressed with its duct open, so its eps_ce belongs to that " +
                        "section: pass PrestressAppliedTo.ThisSectionWithItsDuctsOpen with the duct-holed section, not ThisSection.",
                        nameof(PrestressedSection));
                }

                // Meshed reinforcement is an assembly concern.
                if (MeshedReinforcementGeometries.Count != 0)
                    throw new InvalidOperationException("Meshed reinforcement geometries are not permitted in PrestressedSection.");

                // All tendons (bonded + unbonded) combined for resultant computation — bonded first, then unbonded.
                Tendons = [.. BondedStrandGeometries, .. _unbondedStrands];

                StrandArea = Tendons.Aggregate(Area.Zero, (sum, s) => sum + s.Area);
                StrandCentroid = AreaCentroidOf(Tendons, StrandArea);

                // The prestress action on the gross elastic section: the resultant of every tendon's prestress stress times its area.
                IReadOnlyList<PrestressPointAction> prestressActions = [.. Tendons.Select(s => new PrestressPointAction(s.Material.PrestressStress * s.Area, s.Centroid))];

                (PrestressForce, PrestressMoment, PrestressMomentY) = ResultantsAbout(ElasticCentroid, prestressActions);

                var gross = GeometricProps;
                PrestressMomentGross = ResultantsAbout(gross.ReferencePoint, prestressActions).Moment_x;

                DecompressionSolve = StrainOfTheSectionThePrestressWasAppliedTo(prestressAppliedTo, prestressActions, prestressStatedUnder);

                // Bonded strands act at their stress at zero concrete strain. Unbonded ones act at
                // their stated prestress stress, with no strain compatibility with the concrete.
                TendonsOnTheElasticSection =
                [
                    .. BondedStrandGeometries.Select(s => new TendonOnTheSection.Bonded(new TendonAction(s, BondedStrandStressAtZeroConcreteStrain(s)))),
                    .. _unbondedStrands.Select(s => new TendonOnTheSection.Unbonded(new TendonAction(s, s.Material.PrestressStress))),
                ];

                // The tendon actions on the transformed section, and their point actions.
                TendonActionsOnTransformedSection = [.. TendonsOnTheElasticSection.Select(t => t.Action)];

                PrestressPointActionsOnTransformedSection = [.. TendonActionsOnTransformedSection.Select(a => new PrestressPointAction(a.TensionAtItsStressDatum, a.Tendon.Centroid))];

                // Both must come after DecompressionSolve, whose strain they read.
                Grout = ConcreteCastAfterStressing.GroutIn(CompoundGeometry, prestressAppliedTo, new StrainField(DecompressionSolve.CompressionPositiveStrainAt));
                CastAfterStressing = ConcreteCastAfterStressing.GroutAndToppingIn(CompoundGeometry, prestressAppliedTo, new StrainField(DecompressionSolve.CompressionPositiveStrainAt));

                // The transformed-section resultant: the tendons' point actions and the actions of the
                // concrete cast after stressing on the uncracked section.
                var (PF, PMx_elastic, PMy_elastic) = ResultantsAbout(ElasticCentroid,
                    [.. PrestressPointActionsOnTransformedSection, .. CastAfterStressing.ActionsOnTheUncrackedSection]);
                PrestressForceOnTransformedSection = PF;
                PrestressMomentOnTransformedSection = PMx_elastic;
                PrestressMomentYOnTransformedSection = PMy_elastic;
            }
            catch (Exception ex) when (ex is not SectionConstructionException)
            {
                AnalysisLog.ConstructionError(ex.Message, ex, nameof(PrestressedSection));
                throw new SectionConstructionException($"Failed to construct {nameof(PrestressedSection)}: {ex.Message}", ex, nameof(PrestressedSection));
            }
        }

        private protected override double DecompressionStrainAt(double x_Meters, double y_Meters) => DecompressionSolve.CompressionPositiveStrainAt(x_Meters, y_Meters);

        /// The decompression strain plane of the section the prestress's action is taken from, under
        /// the actions the load case holds on top of it.
        private DecompressionStrainSolve StrainOfTheSectionThePrestressWasAppliedTo(PrestressAppliedTo appliedTo, IReadOnlyList<PrestressPointAction> prestress, PrestressStatedUnder actions)
        {
            // The section the prestress was applied to, and the point the held axial action acts at.
            var (prestressedSection, elasticCentroid) = appliedTo switch
            {
                PrestressAppliedTo.ThisSection => (CompoundGeometry, ElasticCentroid),
                PrestressAppliedTo.ThisSectionWithItsDuctsOpen withTheDuctsOpen
                    => (withTheDuctsOpen.DuctHoledSection, ElasticCentroid),
                PrestressAppliedTo.ThePrecastBeforeItsTopping beforeItsTopping
                    => (beforeItsTopping.Precast, beforeItsTopping.PrecastElasticCentroid),
                _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(appliedTo)
            };

            // Strand polygons are left out, so the plane comes only from the concrete and other
            // non-strand materials the prestress acted on.
            var concrete = prestressedSection.Geometries
                .Where(g => g.Material is not SteelStrand)
                .ToList();
            var (elasticQ_x, elasticQ_y, elasticArea) = Services.SectionPropertyCalculator.CalculateElasticFirstMoments(concrete);
            var (concreteAreaCentroidX, concreteAreaCentroidY) = Services.SectionPropertyCalculator.CalculateCentroid(elasticArea, elasticQ_y, elasticQ_x);
            var concreteElasticCentroid = new Point(concreteAreaCentroidX, concreteAreaCentroidY);
            var props = PropertyCalculator.CalculateElasticProperties(concrete, concreteElasticCentroid, prestressedSection);

            var (N_held, M_x_held, M_y_held) = actions switch
            {
                PrestressStatedUnder.PrestressAlone => (Force.Zero, Torque.Zero, Torque.Zero),
                PrestressStatedUnder.UnderCombination combination => (combination.N, combination.M_x, combination.M_y),
                _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(actions)
            };
            // The held axial force acts at the elastic centroid of the section the prestress was
            // applied to. For a precast section before its topping, that centroid is the one
            // recorded when the topping was cast, so its offset from the concrete centroid adds a
            // moment.
            var actionOnConcrete = new PrestressPointAction(-N_held, elasticCentroid);
            var (N_total, Mx, My) = ResultantsAbout(concreteElasticCentroid, [.. prestress, actionOnConcrete]);
            // These resultants are the prestress alone, without the held actions, and are recorded
            // separately from the plane.
            var (prestress_N, prestress_Mx, _) = ResultantsAbout(concreteElasticCentroid, prestress);

            var concretes = concrete.Select(g => g.Material).OfType<Concrete>().Select(c => c.ElasticModulus).Distinct().ToList();
            // The axial action is negated here; the held moments are added on top of the
            // prestress-plus-held-force moments about the concrete centroid.
            var strainField = new StrainField(new ElasticStrainPlane(
                -N_total, Mx + M_x_held, My + M_y_held, props.EA, concreteElasticCentroid,
                props.EI_xx, props.EI_yy, props.EI_xy).StrainAt);

            return new DecompressionStrainSolve(
                strainField, props.EA, props.EI_xx, concreteElasticCentroid,
                concretes is [var e] ? e : null,
                concrete.Any(g => g.Material is not Concrete),
                prestress_N,
                prestress_Mx,
                actions);
        }

        // ================================================================
        // Helpers
        // ================================================================

        private static (Force N, Torque Moment_x, Torque Moment_y) ResultantsAbout(
            Point referencePoint,
            IReadOnlyList<PrestressPointAction> actions)
        {
            var sumF = Force.Zero;
            var sumMx = Torque.Zero;
            var sumMy = Torque.Zero;
            foreach (var a in actions)
            {
                sumF += a.Force;
                // The moment about x uses the y offset and the moment about y the x offset, both
                // with the force's own sign. For example, 100 kN acting 0.2 m above the reference
                // gives 20 kN·m about x.
                sumMx += a.Force * (a.Location.Y - referencePoint.Y);
                sumMy += a.Force * (a.Location.X - referencePoint.X);
            }
            return (sumF, sumMx, sumMy);
        }

        /// <summary>Area-weighted centroid of a set of strand geometries.</summary>
        private static Point AreaCentroidOf(IReadOnlyList<StrandGeometry> strands, Area totalArea)
        {
            // With no strand area the centroid is taken as the origin instead of dividing by zero.
            if (totalArea <= Area.Zero)
                return new Point(Length.Zero, Length.Zero);
            return new Point(
                strands.Sum(s => s.Area.SquareMeters * s.Centroid.X.Meters).Meters() / totalArea.SquareMeters,
                strands.Sum(s => s.Area.SquareMeters * s.Centroid.Y.Meters).Meters() / totalArea.SquareMeters);
        }

        /// <summary>
        /// Ultimate-state bending results including the contribution of unbonded strands, whose
        /// stress comes from the unbonded tendon stress calculator.
        /// </summary>
        private protected override UltimateBendingResults UltimateSectionActions(
            Length depth_NA,
            Angle theta,
            UltimateConcreteLaw law,
            CancellationToken ct)
        {
            var bondedResults = base.UltimateSectionActions(depth_NA, theta, law, ct);

            // With no unbonded strands the stress calculator is never called.
            if (_unbondedStrands.Count == 0)
                return bondedResults;

            var unbondedForces = CalculateUnbondedStrandForces();

            var totalMx = bondedResults.M_x + unbondedForces.M_x;
            var totalMy = bondedResults.M_y + unbondedForces.M_y;
            return bondedResults with
            {
                N = bondedResults.N + unbondedForces.N,
                M_x = totalMx,
                M_y = totalMy,
                M_xy = Math.Sqrt(totalMx.NewtonMeters * totalMx.NewtonMeters + totalMy.NewtonMeters * totalMy.NewtonMeters).NewtonMeters()
            };
        }

        /// <summary>
        /// Sum of unbonded-strand forces and their moments about the section's ElasticCentroid.
        /// Wraps <see cref="UltimateUnbondedStrandForces"/> to provide the resultant SectionForces envelope.
        /// </summary>
        private SectionForces CalculateUnbondedStrandForces()
        {
            var forces = default(SectionForces);
            foreach (var (strand, tension) in UltimateUnbondedStrandForces())
            {
                // Unbonded tension enters the resultant with a negative sign, the sign
                // SectionForces carries it in here.
                var prestressForce = -tension;
                forces.N += prestressForce;
                forces.M_x += prestressForce * (strand.Centroid.Y - ElasticCentroid.Y);
                forces.M_y += prestressForce * (strand.Centroid.X - ElasticCentroid.X);
            }
            return forces;
        }

        /// <summary>
        /// Unbonded-strand ultimate tensions paired with their geometries, as a list of
        /// <c>(Strand, tension)</c> tuples. Order: <c>_unbondedStrands</c> order.
        /// </summary>
        public IReadOnlyList<(StrandGeometry Strand, Force Tension)> UltimateUnbondedStrandForces()
        {
            // The order must match _unbondedStrands; UnbondedStrandTerms pairs the entries by it.
            return [.. _unbondedStrands.Select(strand => (strand, UnbondedUltimateStress(strand) * strand.Area))];
        }

        private protected override IReadOnlyList<UltimateUnbondedStrandTerm> UnbondedStrandTerms(
            Func<Point, Length> depthFromCompressionFace)
        {
            return [.. UltimateUnbondedStrandForces().Select(term => new UltimateUnbondedStrandTerm(
                term.Strand,
                depthFromCompressionFace(term.Strand.Centroid),
                term.Tension))];
        }

        private Pressure UnbondedUltimateStress(StrandGeometry unbondedStrand)
        {
            return _unbondedTendonStressCalculator.CalculateUltimateStress(
                unbondedStrand.Material.PrestressStress,
                unbondedStrand.Geom,
                this);
        }

        // ================================================================
        // Ultimate Stress
        // ================================================================

        public override StressAnalysisResult CalculateUltimateStress(UltimateBendingResults ultimateResults, Angle theta = default)
        {
            var depth_NA = ultimateResults.depth_NA;

            // The extreme fibre in the section's local axes at theta.
            var (extremeFibre, _) = CalculateExtremeFibre_Local(Points, theta);

            // The ultimate strain plane through the neutral axis, with the prestress's decompression strain on top.
            var stressFieldRule = Services.StressFieldRules.UltimateWithPrestress(
                new StrainField(UltimatePlane(extremeFibre, depth_NA, theta).StrainAt),
                new StrainField(DecompressionStrainAt));

            // Only lumped bars and bonded strands get stresses here. The concrete field stays
            // empty and unbonded strands are not listed.
            var (lumpedReinforcementStresses, strandStresses) = Services.StressFieldAssembler.EvaluateLumped(
                LumpedReinforcementGeometries,
                BondedStrandGeometries,
                stressFieldRule);

            var concreteStressField = ConcreteStressField.Empty(isCrackedByDefault: true);
            var reinforcementStresses = lumpedReinforcementStresses.Count > 0 ? new ReinforcementStresses(lumpedReinforcementStresses) : ReinforcementStresses.Empty();
            var strandStressesCollection = strandStresses.Count > 0 ? new ReinforcementStresses(strandStresses) : ReinforcementStresses.Empty();

            return new StressAnalysisResult(concreteStressField, reinforcementStresses, strandStressesCollection);
        }

        public override StressAnalysisResult CalculateUncrackedStress(Force N, Torque M_x, Torque M_y = default)
        {
            // Share 1.0 means the full prestress.
            var (totalAxialForce, totalMomentAboutX_atElasticCentroid, totalMomentAboutY_atElasticCentroid) = UncrackedTotals(N, M_x, M_y, 1.0);
            return CalculateUncrackedStressCore(totalAxialForce, totalMomentAboutX_atElasticCentroid, totalMomentAboutY_atElasticCentroid);
        }

        /// <summary>Convenience overload: M_y is zero, for callers that don't carry biaxial bending.</summary>
        public StressAnalysisResult CalculateUncrackedStress(Force axialForce, Torque bendingMoment) =>
            CalculateUncrackedStress(axialForce, bendingMoment, Torque.Zero);

        /// <summary>Elastic strain plane under the prestressed gross-section state, the prestress action
        /// and the external loads both inside it.</summary>
        private protected override ElasticStrainPlane UncrackedStrainPlane(Force N, Torque M_x, Torque M_y)
        {
            var (totalAxialForce, totalMomentAboutX, totalMomentAboutY) = UncrackedTotals(N, M_x, M_y, 1.0);
            return UncrackedPlaneUnder(totalAxialForce, totalMomentAboutX, totalMomentAboutY);
        }

        /// The prestressed section's own elastic relation under the given total actions.
        private ElasticStrainPlane UncrackedPlaneUnder(Force totalN, Torque totalM_x, Torque totalM_y) => new(
            totalN, totalM_x, totalM_y,
            ElasticProps.EA, ElasticProps.ReferencePoint, ElasticProps.EI_xx, ElasticProps.EI_yy, ElasticProps.EI_xy);

        /// <summary>
        /// Total axial force and moments about each axis under a given prestress share and external loads,
        /// including unbonded strands. The share lets callers scale the prestress — see
        /// <see cref="ShareOfPrestressAtTensileStrength"/>.
        /// </summary>
        private (Force N, Torque M_x, Torque M_y) UncrackedTotals(Force N, Torque M_x, Torque M_y, double prestressShare)
        {
            var linear = LinearUncrackedTotals(N, M_x, M_y, prestressShare);

            // Without concrete cast after stressing, the linear relation is the uncracked one.
            if (CastAfterStressing.IsEmpty)
                return linear;
            var departure = GroutDepartureUnder(linear, prestressShare);
            return (linear.N - departure.N, linear.M_x + departure.M_x, linear.M_y + departure.M_y);
        }

        /// <summary>The concrete's relation under the prestress held as a plain section property.</summary>
        private (Force N, Torque M_x, Torque M_y) LinearUncrackedTotals(Force N, Torque M_x, Torque M_y, double prestressShare)
        {
            // At share s the prestress enters s times. Adding the withheld part cancels (1 - s) of
            // the transformed-section prestress. For example, share 0.6 and 1000 kN give N - 600
            // kN and M_x + 0.6 · P_Mx.
            var (prestressForce, prestressMomentAboutX, prestressMomentAboutY) = PrestressWithheld(prestressShare);

            return (
                N + prestressForce - PrestressForceOnTransformedSection,
                M_x + prestressMomentAboutX + PrestressMomentOnTransformedSection,
                M_y + prestressMomentAboutY + PrestressMomentYOnTransformedSection);
        }

        /// <summary>
        /// The actions the concrete cast after stressing sheds where it cracks at its own strain,
        /// iterated until the uncracked strain plane settles.
        /// </summary>
        private (Force N, Torque M_x, Torque M_y) GroutDepartureUnder((Force N, Torque M_x, Torque M_y) linear, double prestressShare)
        {
            var plane = UncrackedPlaneUnder(linear.N, linear.M_x, linear.M_y);
            for (var pass = 1; pass <= MaxGroutCrackingPasses; pass++)
            {
                // Each pass takes the actions shed by the cracked cast concrete under the current
                // plane and re-solves the plane with them. It stops when successive planes differ
                // by no more than 1e-13 strain anywhere the cast concrete reads them.
                var departure = ResultantsAbout(
                    ElasticCentroid,
                    CastAfterStressing.ActionsWhereItCrackedUnder(new StrainField(plane.StrainAt), prestressShare));
                var next = UncrackedPlaneUnder(
                    linear.N - departure.N, linear.M_x + departure.Moment_x, linear.M_y + departure.Moment_y);
                if (CastAfterStressing.LargestStrainDifference(next, plane) <= GroutCrackingStrainTolerance)
                    return departure;
                plane = next;
            }
            // It throws after MaxGroutCrackingPasses passes, never returning an unsettled
            // departure.
            throw GroutCrackingDidNotSettle(linear.N, linear.M_x, linear.M_y);
        }

        /// <summary>The strain plane of an increment of actions on top of a held strain, with the grout's
        /// cracking under the total strain taken relative to its cracking under the held strain.</summary>
        internal ElasticStrainPlane IncrementPlaneUnder(Force N, Torque M_x, Torque M_y, StrainField heldStrain, double prestressShare)
        {
            var plane = UncrackedPlaneUnder(N, M_x, M_y);
            // Only the grout is iterated here, not the topping; with no grout the increment is
            // plain elastic.
            if (Grout.IsEmpty)
                return plane;
            // The grout's cracking under the held strain alone is subtracted from each pass, so
            // only the change caused by the increment enters. Cracking already present under the
            // held strain is not counted twice.
            var heldDeparture = ResultantsAbout(ElasticCentroid, Grout.ActionsWhereItCrackedUnder(heldStrain, prestressShare));
            for (var pass = 1; pass <= MaxGroutCrackingPasses; pass++)
            {
                var departure = ResultantsAbout(
                    ElasticCentroid,
                    Grout.ActionsWhereItCrackedUnder(new StrainField((x, y) => heldStrain(x, y) + plane.StrainAt(x, y)), prestressShare));
                var next = UncrackedPlaneUnder(
                    N - (departure.N - heldDeparture.N),
                    M_x + (departure.Moment_x - heldDeparture.Moment_x),
                    M_y + (departure.Moment_y - heldDeparture.Moment_y));
                if (Grout.LargestStrainDifference(next, plane) <= GroutCrackingStrainTolerance)
                    return next;
                plane = next;
            }
            throw GroutCrackingDidNotSettle(N, M_x, M_y);
        }

        /// The exception every convergence loop of the grout's cracking raises when its fixpoint
        /// does not settle, the log entry for it alongside.
        internal static GroutCrackingDidNotSettleError GroutCrackingDidNotSettle(Force N, Torque M_x, Torque M_y)
        {
            var message =
                $"Uncracked analysis failed to converge: the grout cracking at its own strain did not settle within {MaxGroutCrackingPasses} passes for " +
                $"N={N.Kilonewtons:F1} kN, M_x={M_x.KilonewtonMeters:F1} kNm, M_y={M_y.KilonewtonMeters:F1} kNm.";
            AnalysisLog.NonConvergence("PrestressedSection.GroutCracking", residual: N.Newtons);
            return new GroutCrackingDidNotSettleError(message, N.Newtons);
        }

        /// <summary>
        /// Neutral-axis (zero-stress locus) line of the section under N, M_x, M_y during the uncracked stage.
        /// </summary>
        public override UncrackedNeutralAxis? UncrackedNeutralAxisLine(Force N, Torque M_x, Torque M_y = default)
        {
            var (totalAxialForce, totalMomentAboutX_atElasticCentroid, totalMomentAboutY_atElasticCentroid) = UncrackedTotals(N, M_x, M_y, 1.0);
            return UncrackedNeutralAxisLineCore(totalAxialForce, totalMomentAboutX_atElasticCentroid, totalMomentAboutY_atElasticCentroid);
        }

        /// The stress rule under the full prestress.
        private protected override Services.StressFieldRule UncrackedStressFieldRule(Force N, Torque M_x, Torque M_y) =>
            UncrackedRuleUnder(N, M_x, M_y, 1.0);

        /// The stress rule under an arbitrary share of the prestress.
        internal Services.StressFieldRule UncrackedRuleUnder(Force N, Torque M_x, Torque M_y, double prestressShare) =>
            LinearElasticStressFieldRule(new StrainField(UncrackedStrainPlane(N, M_x, M_y, prestressShare).StrainAt));

        /// The strain plane under an arbitrary share of the prestress, the grout's departure out of it included.
        internal ElasticStrainPlane UncrackedStrainPlane(Force N, Torque M_x, Torque M_y, double prestressShare)
        {
            var (totalAxialForce, totalMomentAboutX_atElasticCentroid, totalMomentAboutY_atElasticCentroid) = UncrackedTotals(N, M_x, M_y, prestressShare);
            return new ElasticStrainPlane(totalAxialForce, totalMomentAboutX_atElasticCentroid, totalMomentAboutY_atElasticCentroid,
                ElasticProps.EA, ElasticCentroid, ElasticProps.EI_xx, ElasticProps.EI_yy, ElasticProps.EI_xy);
        }

        private StressAnalysisResult CalculateUncrackedStressCore(
            Force totalAxialForce,
            Torque totalMomentAboutX_atElasticCentroid,
            Torque totalMomentAboutY_atElasticCentroid)
        {
            var plane = new ElasticStrainPlane(
                totalAxialForce, totalMomentAboutX_atElasticCentroid, totalMomentAboutY_atElasticCentroid,
                ElasticProps.EA, ElasticCentroid, ElasticProps.EI_xx, ElasticProps.EI_yy, ElasticProps.EI_xy);
            var stressFieldRule = LinearElasticStressFieldRule(new StrainField(plane.StrainAt));

            var nad = UncrackedNeutralAxisLineCore(totalAxialForce, totalMomentAboutX_atElasticCentroid, totalMomentAboutY_atElasticCentroid);
            var nadDepth = nad is null ? (Length?)null : nad.Value.Depth;

            var concreteGeometries = MeshedGeometries.Where(g => g.Material is Concrete).ToList();
            var baseResult = Services.StressFieldAssembler.Assemble(
                concreteGeometries,
                LumpedReinforcementGeometries,
                BondedStrandGeometries,
                ConcreteGeometries,
                stressFieldRule,
                GetAnalysisSection,
                isCracked: false,
                neutralAxisDepth: nadDepth);

            // The grout's stress field is drawn into the concrete stress field.
            if (!Grout.IsEmpty)
                baseResult = new StressAnalysisResult(
                    baseResult.ConcreteStressField.WithTheCastDrawn(() => Grout.DrawnInTheUncrackedSectionUnder(new StrainField(plane.StrainAt))),
                    baseResult.LumpedReinforcementStresses,
                    baseResult.StrandStresses,
                    baseResult.NeutralAxisDepth);

            if (_unbondedStrands.Count == 0)
                return baseResult;

            // Unbonded strands are listed at their prestress stress whatever the loads, after the
            // bonded ones.
            var unbondedStrandStresses = baseResult.StrandStresses.GetAll().ToList();
            foreach (var unbondedStrand in _unbondedStrands)
                unbondedStrandStresses.Add(new ReinforcementStress(unbondedStrand.Centroid, unbondedStrand.Material.PrestressStress, unbondedStrand.Geom));

            return new StressAnalysisResult(
                baseResult.ConcreteStressField,
                baseResult.LumpedReinforcementStresses,
                unbondedStrandStresses.Count > 0 ? new ReinforcementStresses(unbondedStrandStresses) : ReinforcementStresses.Empty(),
                baseResult.NeutralAxisDepth);
        }

        // ================================================================
        // Cracking Moment
        // ================================================================

        public override Torque CalculateCrackingMoment(Angle theta, BendingSense sense)
        {
            // The prestress sets the axial action, so these orientation-only overloads are
            // refused.
            throw new NotSupportedException(
                "A prestressed cracking moment depends on the prestress actions. Use CalculateCrackingMoment(Force externalTensionPositiveN).");
        }

        public override Torque CalculateCrackingMoment(Angle theta, Force N, BendingSense sense)
        {
            throw new NotSupportedException(
                "A prestressed cracking moment depends on the prestress actions. Use CalculateCrackingMoment(Force externalTensionPositiveN).");
        }

        public Torque CalculateCrackingMoment(Force externalTensionPositiveN) =>
            CalculateCrackingMoment(externalTensionPositiveN, Angle.Zero);

        /// <summary>
        /// The signed gross moment at which the section cracks in the bending orientation
        /// <paramref name="theta"/>. Where concrete is cast after stressing, its cracking changes the
        /// prestress actions, so the moment is iterated until it settles.
        /// </summary>
        public Torque CalculateCrackingMoment(Force externalTensionPositiveN, Angle theta)
        {
            // Without concrete cast after stressing this linear value is final.
            var arithmetic = CrackingMomentUnder(externalTensionPositiveN, theta, PrestressForceOnTransformedSection, PrestressMomentOnTransformedSection, PrestressMomentYOnTransformedSection);
            if (CastAfterStressing.IsEmpty)
                return arithmetic;

            // The grout's departure changes the prestress actions with the section's cracking: iterate from the linear
            // value until consecutive values coincide.
            for (var pass = 1; pass <= MaxGroutCrackingPasses; pass++)
            {
                var (moment_x, moment_y) = theta.MomentAbout(arithmetic);
                // The departure is taken at full prestress under the moment found on the previous
                // pass, resolved into x and y at theta.
                var departure = GroutDepartureUnder(LinearUncrackedTotals(externalTensionPositiveN, moment_x, moment_y, 1.0), 1.0);
                var next = CrackingMomentUnder(
                    externalTensionPositiveN, theta,
                    PrestressForceOnTransformedSection + departure.N,
                    PrestressMomentOnTransformedSection + departure.M_x,
                    PrestressMomentYOnTransformedSection + departure.M_y);
                // Relative tolerance of 1e-9 plus 1e-9 N·m absolute, so a moment near zero can
                // still settle. For example, at 500 kNm the values must agree to about 5e-4 N·m.
                if (Math.Abs(next.NewtonMeters - arithmetic.NewtonMeters) <= 1e-9 * Math.Abs(next.NewtonMeters) + 1e-9)
                    return next;
                arithmetic = next;
            }
            var (finalMx, finalMy) = theta.MomentAbout(arithmetic);
            throw GroutCrackingDidNotSettle(externalTensionPositiveN, finalMx, finalMy);
        }

        private Torque CrackingMomentUnder(Force externalTensionPositiveN, Angle theta, Force P, Torque P_M_x, Torque P_M_y)
        {
            // The prestress's moments reduced to the bending orientation; the prestress's own signed moment is
            // subtracted from the core cracking moment to give it in gross-moment terms.
            var (MMiT_cg, MMiT_cg_Y) = theta.MomentAcross(theta.SignedMomentAcross(P_M_x, P_M_y));

            // The core takes the axial action as P - N. For example, 100 kN external tension
            // against P = 1500 kN gives 1400 kN. The prestress's own signed moment in theta's
            // orientation is taken off, giving the result as a gross moment.
            return CalculateCrackingMomentCore(theta, -(externalTensionPositiveN - P), BendingSense.Sagging, MMiT_cg, MMiT_cg_Y)
                - theta.SignedMomentAbout(P_M_x, P_M_y);
        }

        private protected override Torque ScheduleCrackingMoment(Angle theta, Force n_ext) => CalculateCrackingMoment(n_ext, theta);
        private protected override Torque MarkedCrackingMoment(Angle theta, Force n_ext, Torque M_cr_schedule) => M_cr_schedule;
        private protected override (double Min, double Max) CrackedRigidityMomentWindow(Angle theta, Force n_ext, Torque M_cr_schedule, double M_start_Nm)
        {
            // The window is |M_cr| to 2|M_cr| whatever the sign. For example, M_cr = -300 kNm
            // gives 300 to 600 kNm in N·m.
            var mcrSigned = Math.Abs(M_cr_schedule.NewtonMeters);
            return (mcrSigned, 2.0 * mcrSigned);
        }

        private protected override SelfConsistentCrackedResult SolveCrackedState(Force n_ext, Torque M_x, Torque M_y) =>
            SelfConsistentCrackedSolver.Solve(this, n_ext, M_x, M_y);

        /// <summary>
        /// The highest uncracked concrete stress over the concrete fibres under an external load and a
        /// given share of the prestress.
        /// </summary>
        public Pressure PeakUncrackedConcreteStress(Force N, Torque M_x, Torque M_y, double prestressShare)
        {
            // Allocation-free hot path over fibres cached on first use.
            var fibres = _elasticFibres ??= ElasticFibresOf(ConcreteGeometries);
            // An empty buffer means some material is a strand or is neither steel nor concrete, so
            // every fibre goes through the stress rule instead.
            if (fibres.Length == 0)
            {
                // No flat fibre buffer for these materials: evaluate the stress rule at every fibre.
                var rule = UncrackedRuleUnder(N, M_x, M_y, prestressShare);
                return ConcreteGeometries.SelectMany(g => g.Points.Select(p => rule(p, g.Material))).Max();
            }
            var plane = UncrackedStrainPlane(N, M_x, M_y, prestressShare);
            // The first fibre seeds the maximum. Stress is taken as minus E times the plane's
            // strain.
            var maxCompression = -(fibres[2] * plane.StrainAt(fibres[0], fibres[1]));
            for (var i = 3; i < fibres.Length; i += 3)
            {
                var stress = -(fibres[i + 2] * plane.StrainAt(fibres[i], fibres[i + 1]));
                // A strict greater-than keeps the first fibre at a tie, matching the rule's
                // evaluation order.
                if (stress.CompareTo(maxCompression) > 0)
                    maxCompression = stress;
            }
            return maxCompression.Pascals();
        }

        // Flat scan buffer: {x, y, E, x, y, E, …}, ordered as geometries × Points so a first-maximum tie fibre matches the stress rule's evaluation order.
        private static double[] ElasticFibresOf(List<CPGeom> geometries)
        {
            // One strand or unsupported material turns the fast path off for the whole section.
            if (geometries.Any(g => g.Material is SteelStrand
                                    || g.Material is not (Steel or Concrete)))
                return [];

            return geometries
                .SelectMany(g => g.Points, (g, p) => new[] { p.X.Meters, p.Y.Meters, g.Material.ElasticModulus.Pascals })
                .SelectMany(fibre => fibre)
                .ToArray();
        }

        /// <summary>
        /// The share of the prestress at which the peak uncracked concrete stress under the given actions
        /// reaches <paramref name="f_ct"/>: uncracked without prestress, cracked even at full prestress,
        /// or reached at a share in between.
        /// </summary>
        public PrestressShareAtTensileStrength ShareOfPrestressAtTensileStrength(Force N, Torque M_x, Torque M_y, Pressure f_ct)
        {
            // The rules at zero and at full prestress.
            var withoutPrestress = UncrackedRuleUnder(N, M_x, M_y, ZeroShare);
            var withFullPrestress = UncrackedStressFieldRule(N, M_x, M_y);

            // Each fibre's stress is linear in the share: its stress without prestress plus the share times
            // the prestress's contribution.
            var fibres = ConcreteGeometries.SelectMany(g => g.Points.Select(p =>
            {
                var bare = withoutPrestress(p, g.Material).Pascals;
                return (bare, Prestress: withFullPrestress(p, g.Material).Pascals - bare);
            })).ToList();
            // Max throws on an empty sequence, so this needs at least one concrete fibre. A peak
            // of exactly f_ct counts as uncracked.
            var uncrackedPeak = fibres.Max(f => f.bare);
            if (uncrackedPeak <= f_ct.Pascals)
                return new PrestressShareAtTensileStrength.UncrackedWithoutPrestress(uncrackedPeak.Pascals());

            // Fibres the prestress relieves reach f_ct at a share; fibres it loads bound the reachable share;
            // a fibre above f_ct that the prestress does not relieve cracks at every share.
            var crossings = fibres.Where(f => f.Prestress < 0)
                .Select(f => (share: (f.bare - f_ct.Pascals) / -f.Prestress, f)).ToList();
            // A fibre the prestress loads reaches f_ct at (f_ct - bare) / Prestress, which caps
            // the usable share. For example, bare 1 MPa, f_ct 3 MPa and Prestress 4 MPa give 0.5.
            // With no such fibre the cap is infinite.
            var unreachable = fibres.Where(f => f.Prestress > 0)
                .Select(f => (f_ct.Pascals - f.bare) / f.Prestress).DefaultIfEmpty(double.PositiveInfinity).Min();
            var prestressNeverRelieves = fibres.Any(f => f.Prestress >= 0 && f.bare > f_ct.Pascals);
            var uncrackedKnee = crossings.Count > 0 ? crossings.MaxBy(s => s.share) : default;
            // The Count test must come before the knee's share is read: with no crossings the knee
            // is the default tuple, whose share of 0 would wrongly pass. A knee above the cap or
            // above full prestress also counts as cracked.
            if (prestressNeverRelieves || crossings.Count == 0 || uncrackedKnee.share > Math.Min(unreachable, 1.0))
                return new PrestressShareAtTensileStrength.CracksAtFullPrestress(fibres.Max(f => f.bare + f.Prestress).Pascals());

            return new PrestressShareAtTensileStrength.Reached(uncrackedKnee.share, uncrackedKnee.f.bare.Pascals(), Pressure.FromPascals(-uncrackedKnee.f.Prestress));
        }

        public PrestressedCrackingState? CrackingStateUnder(Force N, Torque M_x, Torque M_y, Pressure f_ct, double prestressShare)
        {
            if (CrackingScaleUnder(N, M_x, M_y, f_ct, prestressShare) is not { } scale) return null;
            // The state of the case scaled to where it reaches cracking.
            return StateUnderTheCase(N, M_x * scale, M_y * scale, prestressShare);
        }

        /// The scale on a case's actions at which it reaches cracking under a share of the prestress,
        /// or null where it does not.
        public double? CrackingScaleUnder(Force N, Torque M_x, Torque M_y, Pressure f_ct, double prestressShare)
        {
            // With concrete cast after stressing the relation is not linear: start from the linear reach and
            // solve for the scale at the tensile strength.
            if (!CastAfterStressing.IsEmpty)
            {
                // The linear reach at the case's own actions only seeds the secant. Where the case
                // never cracks linearly, null is returned without iterating.
                var crossed = CrackingReachUnder(N, M_x, M_y, f_ct, prestressShare).ScaleFor(1.0);
                if (crossed is not { } scale) return null;
                return ScaleAtTensileStrength(N, M_x, M_y, f_ct, prestressShare, scale);
            }
            var nm = M_x.KilonewtonMeters;

            // Uniaxial bending scales linearly from a reach solved once at ReachMoment_kNm; anything else is solved directly.
            if (M_y.NewtonMeters != 0.0 || nm == 0.0)
                return CrackingReachUnder(N, M_x, M_y, f_ct, prestressShare).ScaleFor(1.0);

            var sense = Math.Sign(nm);
            // The key holds exact doubles, so any change in N, f_ct or share misses the cache.
            // Only the sign of M_x enters the key, never its size.
            var reach = Cached(_crackingReaches,
                (N.Newtons, sense, f_ct.Pascals, prestressShare),
                _ => CrackingReachUnder(N, Torque.FromKilonewtonMeters(sense * ReachMoment_kNm), Torque.Zero, f_ct, prestressShare));
            // Without concrete cast after stressing the stresses are linear in the moment, so a
            // reach solved at ±1000 kNm scales. For example, M_x = 250 kNm gives times 0.25; with
            // Reach 3.2 the case cracks at a scale of 12.8.
            return reach.ScaleFor(Math.Abs(nm) / ReachMoment_kNm);
        }

        /// <summary>The smallest scale on the actions at which a fibre uncracked under the axial force alone
        /// reaches f_ct, and the scale past which every fibre cracked under the axial force alone has closed.</summary>
        private CrackingReach CrackingReachUnder(Force N, Torque M_x, Torque M_y, Pressure f_ct, double prestressShare)
        {
            var atRest = UncrackedRuleUnder(N, Torque.Zero, Torque.Zero, prestressShare);
            var underTheCase = UncrackedRuleUnder(N, M_x, M_y, prestressShare);
            double? reach = null;
            var closedAt = 0.0;
            foreach (var geometry in ConcreteGeometries)
            {
                foreach (var point in geometry.Points)
                {
                    var atRestStress = atRest(point, geometry.Material).Pascals;
                    var perUnitScale = underTheCase(point, geometry.Material).Pascals - atRestStress;
                    if (atRestStress >= f_ct.Pascals)
                    {
                        // A fibre at or above f_ct with no moment that the case does not relieve
                        // (perUnitScale >= 0) stays cracked at every scale, so the whole reach is
                        // Never.
                        if (perUnitScale >= 0)
                            return CrackingReach.Never;
                        // The scale at which a relieved fibre falls back to f_ct. For example, 3.0
                        // MPa at rest, f_ct 2.5 MPa and -1.0 MPa per unit scale close at 0.5.
                        // ClosedAt keeps the largest such scale.
                        closedAt = Math.Max(closedAt, (atRestStress - f_ct.Pascals) / -perUnitScale);
                    }
                    else if (perUnitScale > 0)
                    {
                        // The scale at which a fibre the case loads reaches f_ct. For example, -4
                        // MPa at rest, f_ct 3 MPa and +2 MPa per unit scale reach it at 3.5. Reach
                        // keeps the smallest. Fibres the case unloads never set it.
                        var scale = (f_ct.Pascals - atRestStress) / perUnitScale;
                        if (reach is null || scale < reach)
                            reach = scale;
                    }
                }
            }
            return new CrackingReach(reach, closedAt);
        }

        /// <summary>The section's scale into cracking at unit actions, and the scale past which the fibres
        /// cracked under the axial force alone have closed.</summary>
        private readonly record struct CrackingReach(double? Reach, double ClosedAt)
        {
            public static CrackingReach Never { get; } = new(Reach: null, ClosedAt: double.PositiveInfinity);

            /// The scale a case at this multiple of the unit actions cracks at.
            public double? ScaleFor(double times)
            {
                // Gives Reach / times only when ClosedAt <= times and Reach > ClosedAt, otherwise
                // null. Fibres cracked under the axial force alone must have closed by this
                // multiple, and the reach must lie beyond the closing scale. For example, Reach
                // 3.0, ClosedAt 0.2 and times 0.5 give a scale of 6.0.
                if (Reach is { } r && ClosedAt <= times && r > ClosedAt) return r / times;
                return null;
            }
        }

        /// <summary>No prestress.</summary>
        private const double ZeroShare = 0.0;

        /// The state of one load case under a share of the prestress: the uncracked strand stresses, and
        /// the cracked ones solved on demand.
        public PrestressedCrackingState? StateUnderTheCase(Force N, Torque M_x, Torque M_y, double prestressShare)
        {
            // The withheld part of the prestress is handed to the cracked solve as extra external
            // actions. The uncracked rule below instead takes the share directly, together with
            // the unchanged loads.
            var (held_Pd, held_M_x, held_M_y) = PrestressWithheld(prestressShare);
            var N_applied = N + held_Pd;
            var M_x_applied = M_x + held_M_x;
            var M_y_applied = M_y + held_M_y;

            var uncrackedRule = UncrackedRuleUnder(N, M_x, M_y, prestressShare);

            // The cracked strand stresses are solved only when a caller asks for them.
            var inTheCrack = new Lazy<ReinforcementStresses>(() => SelfConsistentCrackedSolver.Solve(this, N_applied, M_x_applied, M_y_applied).Field.StrandStresses);

            return new PrestressedCrackingState(N_applied, M_x_applied, M_y_applied,
                [.. BondedStrandGeometries.Select(strand => new StrandStress(strand, uncrackedRule(strand.Centroid, strand.Material), BondedStrandStressAtZeroConcreteStrain(strand)))],
                strand => inTheCrack.Value.GetStress(strand.Geom));
        }

        /// The scale at which the peak uncracked concrete stress reaches f_ct, starting from the linear reach.
        private double ScaleAtTensileStrength(Force N, Torque M_x, Torque M_y, Pressure f_ct, double prestressShare, double linearReach)
        {
            var (settled, scale) = ScaleWhereTheExcessVanishes(
                s => (PeakUncrackedConcreteStress(N, M_x * s, M_y * s, prestressShare) - f_ct).Pascals,
                f_ct,
                linearReach);
            // The last scale reached goes into the error so the log shows where it stopped.
            if (!settled)
                throw GroutCrackingDidNotSettle(N, M_x * scale, M_y * scale);
            return scale;
        }

        /// Secant iteration from zero and the linear reach to the scale where the excess over f_ct vanishes.
        internal static (bool Settled, double Scale) ScaleWhereTheExcessVanishes(Func<double, double> excess_Pascals, Pressure f_ct, double linearReach)
        {
            var previousExcess = excess_Pascals(0.0);
            var previousScale = 0.0;
            var excess = excess_Pascals(linearReach);
            var scale = linearReach;
            for (var pass = 1; pass <= MaxGroutCrackingPasses; pass++)
            {
                // The tolerance is 1e-9 of f_ct plus PrincipalAxisCouplingTolerance, in pascals.
                if (Math.Abs(excess) <= 1e-9 * Math.Abs(f_ct.Pascals) + PrincipalAxisCouplingTolerance)
                    return (true, scale);
                // Secant step through the last two points. For example, excess -3 MPa at scale 0
                // and +1 MPa at scale 2 give a next scale of 1.5.
                var next = scale - excess * (scale - previousScale) / (excess - previousExcess);
                previousExcess = excess;
                previousScale = scale;
                excess = excess_Pascals(next);
                scale = next;
            }
            return (false, scale);
        }

        /// A copy of this section with every strand's material replaced by <paramref name="strandOf"/>'s
        /// reading of it, keeping the strand's makeup, bonded and unbonded strands alike.
        public PrestressedSection WithStrands(Func<StrandGeometry, SteelStrand> strandOf, PrestressStatedUnder prestressStatedUnder)
        {
            CPGeom WithItsStrand(CPGeom g) =>
                g.Material is not SteelStrand description
                    ? g
                    : new CPGeom(g.Polygon, strandOf(new StrandGeometry(g, description)) with { Makeup = description.Makeup });
            var geometry = new CompoundGeometry([.. CompoundGeometry.Geometries.Select(WithItsStrand)]);
            var next = new PrestressedSection(
                geometry, prestressStatedUnder, PrestressAppliedTo, _unbondedTendonStressCalculator,
                [.. _unbondedStrands.Select(s => WithItsStrand(s.Geom))], _grossConcreteGeometry, DuctConfig) { CarriesACrack = CarriesACrack };
            next.TakesOutlineFrom(this);
            return next;
        }

        /// <summary>
        /// A copy of this section with every strand's prestress stress scaled by <paramref name="factor"/>,
        /// bonded and unbonded strands alike.
        /// </summary>
        public PrestressedSection WithPrestressTimes(double factor)
        {
            CPGeom WithItsPrestressScaled(CPGeom g) =>
                g.Material is not SteelStrand description
                    ? g
                    : new CPGeom(g.Polygon, description with { PrestressStress = description.PrestressStress * factor });
            var geometry = new CompoundGeometry([.. CompoundGeometry.Geometries.Select(WithItsPrestressScaled)]);
            var next = new PrestressedSection(
                geometry, PrestressStatedUnder, PrestressAppliedTo, _unbondedTendonStressCalculator,
                [.. _unbondedStrands.Select(s => WithItsPrestressScaled(s.Geom))], _grossConcreteGeometry, DuctConfig) { CarriesACrack = CarriesACrack };
            next.TakesOutlineFrom(this);
            return next;
        }

        /// A copy of this section that carries its crack — <see cref="CarriesACrack"/> set, geometry and everything else as the receiver's.
        public PrestressedSection WithCarriedCrack()
        {
            var next = new PrestressedSection(
                CompoundGeometry, PrestressStatedUnder, PrestressAppliedTo, _unbondedTendonStressCalculator,
                _unbondedStrands.Select(s => s.Geom).ToList(), _grossConcreteGeometry, DuctConfig)
                { CarriesACrack = true };
            next.TakesOutlineFrom(this);
            return next;
        }

        /// <summary>
        /// This pretensioned slab with its topping cast on: the new section is the slab plus the topping,
        /// with the prestress applied to the precast section before its topping.
        /// </summary>
        /// <param name="topping">The concrete cast on the slab.</param>
        public PrestressedSection WithToppingCastOn(IReadOnlyList<CPGeom> topping)
        {
            // Only a section without unbonded tendons can take a topping.
            if (_unbondedStrands.Count != 0)
                throw new SectionConstructionException(
                    "A topping is cast on a pretensioned slab: this one carries an unbonded tendon.", nameof(PrestressedSection));
            // The concrete stage recorded is the one the prestress already acted on: the
            // duct-holed section where the ducts were open.
            var concreteStage = PrestressAppliedTo switch
            {
                PrestressAppliedTo.ThisSection => CompoundGeometry,
                PrestressAppliedTo.ThisSectionWithItsDuctsOpen withTheDuctsOpen => withTheDuctsOpen.DuctHoledSection,
                PrestressAppliedTo.ThePrecastBeforeItsTopping => throw new SectionConstructionException(
                    "This section already carries its topping.", nameof(PrestressedSection)),
                _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(PrestressAppliedTo)
            };
            return new PrestressedSection(
                CompoundGeometry.Add(topping), PrestressStatedUnder,
                new PrestressAppliedTo.ThePrecastBeforeItsTopping(concreteStage, ElasticCentroid),
                _unbondedTendonStressCalculator, Array.Empty<CPGeom>(),
                _grossConcreteGeometry?.Add(topping.Where(g => g.Material is Concrete)), DuctConfig);
        }

        /// <summary>The part of the prestress withheld at a share of it.</summary>
        internal (Force N, Torque M_x, Torque M_y) PrestressWithheld(double share) => (
            PrestressForceOnTransformedSection * (1 - share),
            -PrestressMomentOnTransformedSection * (1 - share),
            -PrestressMomentYOnTransformedSection * (1 - share));

        /// <summary>The linear elastic stress rule under a strain field, with the prestress's
        /// decompression strain on top.</summary>
        internal Services.StressFieldRule LinearElasticStressFieldRule(StrainField strainField) =>
            Services.StressFieldRules.LinearElasticWithPrestress(strainField, new StrainField(DecompressionStrainAt));

        /// <summary>
        /// The quantities the prestress losses are computed from, derived from this section — see
        /// <see cref="PrestressLossBasis"/> for the per-field definitions and units.
        /// </summary>
        public PrestressLossBasis CalculateLossBasis() => Services.PrestressLossBasisCalculator.Compute(this);


        // ================================================================
        // Convenience: Stresses at the Estimated NA Position
        // ================================================================

        public override bool HasUnbondedTendons()
        {
            if (_unbondedStrands.Count > 0) return true;
            // A concrete polygon with negative area also counts as an unbonded tendon.
            return ConcreteGeometries.Any(g => g.Area < Area.Zero);
        }

        /// <summary>
        /// Returns a section whose tendons are all bonded: the gross concrete geometry has a duct holed
        /// for every tendon and the tendons are added back as bonded strands, with the prestress applied
        /// to this section with its ducts open.
        /// </summary>
        public PrestressedSection ConvertToBonded()
        {
            // A section with no unbonded tendons is returned as it is, not copied.
            if (!HasUnbondedTendons()) return this;

            // The duct holing needs the gross concrete geometry.
            if (_grossConcreteGeometry is not { } fullGeometry)
                throw new InvalidOperationException(
                    "ConvertToBonded requires the section's original gross concrete geometry to reconstruct the grouted duct area; " +
                    "a section built without it cannot be converted.");

            var strandGeoms = Tendons.Select(s => s.Geom).ToList();
            // Ducts are holed from the gross geometry, then every tendon, bonded or not, is added
            // back as a polygon. The new section therefore carries no unbonded strands.
            var newGeometry = HoleTheConcrete(fullGeometry, strandGeoms).Add(strandGeoms);
            return new PrestressedSection(newGeometry, PrestressStatedUnder, new PrestressAppliedTo.ThisSectionWithItsDuctsOpen(CompoundGeometry),
                _unbondedTendonStressCalculator);
        }

        /// <summary>
        /// A geometry with a void holed into the concrete for each hole polygon. Only concrete
        /// polygons are holed; non-concrete polygons are preserved as-is.
        /// </summary>
        public static CompoundGeometry HoleTheConcrete(CompoundGeometry geometry, IReadOnlyList<CPGeom> holes,
            CancellationToken ct = default)
        {
            var concrete = geometry.Geometries.Where(g => g.Material is Concrete).ToList();

            var others = geometry.Geometries.Where(g => g.Material is not Concrete);

            var updatedGeometry = new List<CPGeom>();
            updatedGeometry.AddRange(VoidSubtraction.Apply(concrete, holes, ct)); // with voids subtracted
            updatedGeometry.AddRange(others); // prestress etc. preserved as-is

            return new CompoundGeometry(updatedGeometry);
        }

        /// <summary>
        /// Stress analysis under combined axial force <paramref name="N_ext"/> and bending moment <paramref name="M_ext"/>
        /// about the x-axis, with no moment about the y-axis.
        /// </summary>
        public StressAnalysisResult CalculateStresses(Force N_ext, Torque M_ext) => CalculateStresses(N_ext, M_ext, Torque.Zero);

        public override StressAnalysisResult CalculateStresses(Force N, Torque M_x, Torque M_y)
        {
            // A carried crack skips the uncracked check entirely.
            if (CarriesACrack) return CalculateCrackedStresses(N, M_x, M_y);

            var (totalAxialForce, totalMomentAboutX_atElasticCentroid, totalMomentAboutY_atElasticCentroid) = UncrackedTotals(N, M_x, M_y, 1.0);
            var uncracked = CalculateUncrackedStressCore(totalAxialForce, totalMomentAboutX_atElasticCentroid, totalMomentAboutY_atElasticCentroid);

            // A peak stress equal to the mean tensile strength still counts as uncracked.
            if (uncracked.ConcreteStressField.GetMaxStress().Item2 <= ConcreteMeanTensileStrength)
                return uncracked.ReadOn(() => UncrackedSectionState(totalAxialForce, totalMomentAboutX_atElasticCentroid, totalMomentAboutY_atElasticCentroid), HoldsStrands);

            return CalculateCrackedStresses(N, M_x, M_y);
        }

        public override StressAnalysisResult CalculateCrackedStresses(Force N, Torque M_x, Torque M_y)
        {
            var solved = SelfConsistentCrackedSolver.Solve(this, N, M_x, M_y);
            var field = solved.Field;
            return field.ReadOn(() => CrackedSectionState(solved), HoldsStrands);
        }

        /// <summary>A bonded strand's action on the elastic section, at its stress at zero concrete strain.</summary>
        private TendonOnTheSection.Bonded BondedOnTheElasticSection(StrandGeometry s) => new(new TendonAction(s, BondedStrandStressAtZeroConcreteStrain(s)));
    }
}

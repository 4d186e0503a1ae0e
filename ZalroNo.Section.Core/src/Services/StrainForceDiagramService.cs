using System.Collections.Immutable;
using ZalroNo.DesignCodes.Reinforcement;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Extensions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using UnitsNet;
using DesignActions = ZalroNo.Section.DesignCodes.Loads.DesignActions;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Computes normalized strain distribution and force data for the section-level diagram at a given ULS.
/// </summary>
public static partial class StrainForceDiagramService
{
    /// <summary>Reinforcement bars within this distance (mm) are grouped into one layer for rendering.</summary>
    private const double LayerGroupingTolerance_mm = 5.0;

    /// <summary>
    /// Two readings of one depth are taken as the same depth when they differ by no more than this.
    /// </summary>
    private const double FloatNoiseBetweenTwoReadingsOfOneDepth_mm = 1e-6;

    /// <summary>
    /// Fibres whose depths differ by no more than this lie on the same plane.
    /// </summary>
    private const double SameFibreDepth_mm = 0.001;

    /// <summary>
    /// Groups adjacent items into clusters (layers) based on a depth tolerance.
    /// Items are sorted ascending by depth; each joins the last cluster when it lies within the
    /// tolerance of that cluster's first item, otherwise it starts a new cluster.
    /// </summary>
    /// <typeparam name="T">Element type.</typeparam>
    /// <param name="sortedItems">A pre-sorted list (ascending by depth).</param>
    /// <param name="depthSelector">Function that extracts the depth key for grouping.</param>
    /// <returns>List of clusters, each cluster is a list of items at a similar depth.</returns>
    private static List<List<T>> ClusterByDepth<T>(List<T> sortedItems, Func<T, double> depthSelector)
    {
        // An empty input yields no clusters, so callers get no layers rather than an empty one.
        if (sortedItems.Count == 0) return [];

        var clusters = new List<List<T>> { new() { sortedItems[0] } };

        for (int i = 1; i < sortedItems.Count; i++)
        {
            var depth = depthSelector(sortedItems[i]);
            // Each item is measured against the cluster's first item, not its last, so no cluster
            // spans more than the tolerance. Items at 0, 4 and 8 mm give {0, 4} and {8}, because 8
            // − 0 > 5.
            var lastDepth = depthSelector(clusters[^1][0]);

            // This assumes ascending input, so the difference is never negative. The 5 mm layer
            // tolerance applies whatever the caller groups.
            if (depth - lastDepth <= LayerGroupingTolerance_mm)
            {
                clusters[^1].Add(sortedItems[i]);
            }
            else
            {
                clusters.Add([sortedItems[i]]);
            }
        }

        return clusters;
    }

    /// <summary>
    /// Computes the strain-force diagram dataset for a given section and applied load case.
    /// For an ultimate limit state the diagram shows the failure state; for a service limit state it shows
    /// the elastic <paramref name="slsStressResult"/>; with neither, or when the computation fails, it
    /// returns <c>null</c>.
    /// </summary>
    public static StrainForceDiagramData? Compute(
        ConcreteSection section,
        LoadCombinationState loadCase,
        MemberType memberType,
        MinimumEccentricityMode minimumEccentricityMode,
        IReadOnlyList<ReinforcementBarState> bars,
        UlsLoadPath loadPath,
        ForceRegimeBasis regimeBasis,
        StressAnalysisResult? slsStressResult = null)
    {
        // Any failure inside the section laws degrades the view to "no diagram".
        try
        {
            // Nothing to size: no bending interaction to locate, neutral axis at infinity, strains all zero.
            if (loadCase.HasNoAxialOrMomentDemand) return null;

            // Built once and shared, so the ULS branch and the SLS bending axis both start from
            // the same member-type actions.
            var actions = DesignActions.For(loadCase.CachedForces, memberType);
            var limitState = loadCase.LimitState;

            // Accidental and fatigue combinations are drawn at the failure state, the same as ULS.
            if (limitState is LimitState.ULS or LimitState.ACC or LimitState.EQU)
            {
                var resolved = UlsFailureStateResolver.DrawnArm(
                    section,
                    loadCase,
                    memberType,
                    regimeBasis,
                    UlsDesignActions.For(actions, section, memberType, minimumEccentricityMode),
                    loadPath);

                // The diagram reads the actions the failure state derived, so it sits on the same arm.
                return ComputeUlsAtFailureState(
                    section,
                    resolved,
                    UlsFailureStateResolver.BendingAxisFromLoads(resolved.Mx, resolved.My),
                    bars,
                    loadPath);
            }

            // An SLS diagram exists only with a stress result. Its bending axis is moved onto the
            // solved neutral axis branch nearest the load axis.
            return slsStressResult is null
                ? null
                : ComputeSls(
                    section,
                    AlongTheSolvedNeutralAxis(
                        UlsFailureStateResolver.BendingAxisFromLoads(actions.Mx, actions.My),
                        slsStressResult.ElasticSection),
                    bars,
                    slsStressResult);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Whether the compressed face is drawn at the bottom of the diagram for the given bending axis angle.
    /// </summary>
    private static bool IsCompressionAtBottom(Angle theta) =>
        Math.Abs((theta.Degrees % 360.0 + 540.0) % 360.0 - 180.0) > 90.0;

    private static StrainForceDiagramData? ComputeUlsAtFailureState(
        ConcreteSection section,
        UlsDesignActions actions,
        Angle appliedMomentAxis,
        IReadOnlyList<ReinforcementBarState> bars,
        UlsLoadPath loadPath)
    {
        var resolution = UlsFailureStateResolver.Resolve(section, actions, loadPath);

        // Arms are tried in order. A resolved state with no moment resistance yields null before
        // its capacity is read, and a resolved state without a capacity falls to the last arm.
        return resolution switch
        {
            // No moment resistance in the loads' sense: no strained pair to draw.
            UlsFailureResolution.Resolved { State.HasNoMomentResistanceInTheLoadsSense: true } => null,

            // The resolved capacity drives both the neutral axis and the diagram.
            UlsFailureResolution.Resolved { State.Capacity: { } capacity } r =>
                ComputeUls(section, capacity, r.State.FailureBendingAxis, bars),

            // Without a resolved capacity, fall back to the section's capacity about the applied axis.
            UlsFailureResolution.Resolved or UlsFailureResolution.Unresolved =>
                ComputeUls(
                    section,
                    section.UltimateBendingCapacity(actions.N, appliedMomentAxis),
                    appliedMomentAxis,
                    bars),
        };
    }

    /// <summary>
    /// Draws the failure state: a linear strain plane through zero at the neutral axis, concrete
    /// and layer forces, and the stress block for the concrete law at the ultimate pivot.
    /// </summary>
    private static StrainForceDiagramData? ComputeUls(
        ConcreteSection section,
        UltimateBendingResults ulsResult,
        Angle theta,
        IReadOnlyList<ReinforcementBarState> bars)
    {
        var depthNA = ulsResult.depth_NA;

        // The extreme fibre on the compressed side for this bending axis, and the section depth along it.
        var (extremeFibre, extremeFibreDistance) = ConcreteSection.CalculateExtremeFibre_Local(section.Points, theta);
        double sectionDepth = extremeFibreDistance.Millimeters;

        // 1. Strain distribution via linear interpolation along depth, anchored at the extreme fibre strain.
        double ε_top = section.UltimateExtremeFibreStrain(depthNA, theta);
        double depth_NA_mm = depthNA.Millimeters;
        // This is the same line evaluated at the far fibre. With ε_top = 0.0035, x = 100 mm and
        // depth 500 mm, ε_bottom = 0.0035 × (100 − 500) / 100 = −0.014. A zero neutral axis depth
        // gives a non-finite value here.
        double ε_bottom = ε_top * (depth_NA_mm - sectionDepth) / depth_NA_mm;

        CompressionZoneMath.CalculateNeutralAxisPoint(
            section.CompoundGeometry.Geometries.First(g => g.Material is Concrete),
            depthNA,
            theta);
        var reinforcementLayers = BuildReinforcementLayers(
            section,
            extremeFibre,
            depthNA,
            theta,
            ε_top,
            bars);

        // 2. Concrete resultant force and its lever arm as computed for the ultimate state.
        var concreteResultant = section.UltimateConcreteResultant(ulsResult, theta);
        var concreteForces = concreteResultant is (var force, var leverArm)
            ? new ConcreteForceData(force.Kilonewtons, leverArm.Millimeters)
            : null;

        // 3. Stress block geometry from the extreme fibre strain and the concrete law at the ultimate pivot.
        double stressBlockHeight;
        double stressBlockStress;
        StressBlockType stressBlockType;
        IReadOnlyList<(double Depth_mm, double NormalizedStress)>? parabolicSamples = null;

        // With no concrete geometry, First throws and Compute returns null.
        var concrete = section.ConcreteGeometries.Select(g => g.Material).OfType<Concrete>().First();
        var concreteLaw = ulsResult.ConcreteLaw.For(
            section.UltimatePivotAt(depthNA, theta),
            concrete.UltimateStressStrainProfile);

        if (concreteLaw is RectangularStressBlock block)
        {
            stressBlockType = StressBlockType.Rectangular;
            // The block starts where the strain falls to the threshold. With threshold 0.0007,
            // ε_top = 0.0035 and x = 100 mm, the height is (1 − 0.2) × 100 = 80 mm. It is negative
            // when ε_top is below the threshold.
            stressBlockHeight = (1.0 - block.ThresholdStrain / ε_top) * depth_NA_mm;
            stressBlockStress = block.PlateauStress.Megapascals
                                * section.StressBlockPlateauFactor(ulsResult, theta);
        }
        else if (concreteLaw is ParabolicRectangularProfile)
        {
            stressBlockType = StressBlockType.ParabolicRectangular;
            // The curved block covers the whole compression depth, and its peak is the stress at
            // the extreme fibre strain.
            stressBlockHeight = depth_NA_mm;
            stressBlockStress = Math.Abs(concreteLaw.GetStress(ε_top).Megapascals);

            // One sample per 5% of the swept depth gives the renderer the curved profile at the screen
            // scale without shipping the concrete law across the Core/Desktop boundary.
            var samples = new List<(double Depth_mm, double NormalizedStress)>(21);
            for (int sampleIndex = 0; sampleIndex <= 20; sampleIndex++)
            {
                // The first tuple item holds the fraction t, not millimetres. t = 0 is the extreme
                // fibre (strain ε_top) and t = 1 is the neutral axis (strain zero), so 21 samples
                // step by 0.05.
                double t = sampleIndex / 20.0;
                double depthFromNa = t * depth_NA_mm;
                double strain = ε_top * (1.0 - depthFromNa / depth_NA_mm);
                double stress = Math.Abs(concreteLaw.GetStress(strain).Megapascals);
                // A zero peak stress would give NaN, so every sample reads 0 instead.
                double normalized = stressBlockStress > 0.0 ? stress / stressBlockStress : 0.0;
                samples.Add((t, normalized));
            }

            parabolicSamples = samples;
        }
        else
        {
            // Any other concrete law is drawn as a rectangle over the full compression depth, at
            // the stress at ε_top.
            stressBlockType = StressBlockType.Rectangular;
            stressBlockHeight = depth_NA_mm;
            stressBlockStress = Math.Abs(concreteLaw.GetStress(ε_top).Megapascals);
        }

        // Clamps the negative height a rectangular block gives when ε_top is below its threshold
        // strain.
        stressBlockHeight = Math.Max(0, stressBlockHeight);

        // 8. Concrete outlines for the red-edge visualization.
        var compressedOutlines = ProjectSectionOutlines(section, extremeFibre, theta);

        // 9. Reinforcement and strand positions.
        var barPositions = ProjectBarPositions(bars, extremeFibre, theta);
        var strandPositions = ProjectStrandPositions(section, extremeFibre, theta);
        // True when theta, reduced to (−180°, 180°], lies more than 90° from zero. 0° and 90° give
        // false; 180° and −120° give true.
        var compressionAtBottom = IsCompressionAtBottom(theta);

        // Stage 3 marks the ultimate state, drawn as cracked.
        return new StrainForceDiagramData(
            Stage: new AnalysisStageInfo(3, "ULS", true),
            NeutralAxis: new NeutralAxisInfo(depthNA.Millimeters, theta.Degrees, sectionDepth),
            Strains: new StrainDistributionData(
                ε_top,
                ε_bottom,
                reinforcementLayers.Select(l => l.Strain).ToList()),
            ConcreteForce: concreteForces,
            ReinforcementForces: reinforcementLayers.Select(l => l.Force).ToList(),
            StressBlock: new StressBlockData(
                stressBlockType,
                stressBlockStress,
                stressBlockHeight,
                parabolicSamples,
                null),
            SectionDepth_mm: sectionDepth,
            SectionOutlines: compressedOutlines,
            BarPositions: barPositions,
            StrandPositions: strandPositions,
            CompressionAtBottom: compressionAtBottom,
            Interface: null);
    }

    /// <summary>
    /// Carries the neutral axis inclination the elastic solve found onto the branch nearest the load axis
    /// (the inclination is periodic in π). Where no inclination was solved, the load axis stands.
    /// </summary>
    private static Angle AlongTheSolvedNeutralAxis(Angle loadAxis, ElasticSectionState solved)
    {
        Angle? observed = solved switch
        {
            ElasticSectionState.Cracked cracked => cracked.Frame.NeutralAxisInclination,
            ElasticSectionState.Uncracked uncracked => uncracked.Frame.NeutralAxisInclination,
            ElasticSectionState.UniformlyStressed or null => null,
        };

        if (observed is not { } axis)
            return loadAxis;

        // IEEERemainder by π leaves a value in [−π/2, π/2]. The result therefore stays within a
        // quarter turn of the load axis and differs from the solved angle by a whole multiple of
        // π. Load 10° with solved 200°: the difference of 190° leaves 10°, giving 20°.
        var shifted = loadAxis.Radians + Math.IEEERemainder(axis.Radians - loadAxis.Radians, Math.PI);
        // Wraps into (−π, π]. Load 175° with solved 5° gives 185°, returned as −175°.
        var reconciled = shifted > Math.PI ? shifted - 2 * Math.PI : shifted <= -Math.PI ? shifted + 2 * Math.PI : shifted;
        return Angle.FromRadians(reconciled);
    }

    /// <summary>
    /// Computes the SLS elastic strain-force diagram data from the <see cref="StressAnalysisResult"/>
    /// the stress analysis produced.
    /// </summary>
    private static StrainForceDiagramData ComputeSls(
        ConcreteSection section,
        Angle theta,
        IReadOnlyList<ReinforcementBarState> bars,
        StressAnalysisResult stressResult)
    {
        bool isCracked = stressResult.ConcreteStressField.IsCracked;

        var (extremeFibre, extremeFibreDistance) = ConcreteSection.CalculateExtremeFibre_Local(section.Points, theta);
        double sectionDepth = extremeFibreDistance.Millimeters;

        double elasticModulus = section.ConcreteGeometries
            .Select(g => g.Material)
            .OfType<Concrete>()
            .First()
            .ElasticModulus.Megapascals;

        var (σ_top, σ_bottom) = stressResult.ConcreteStressField.GetStressAtExtremeFibres(theta);
        double σ_topMPa = σ_top.Megapascals;
        double σ_bottomMPa = σ_bottom.Megapascals;

        // This can be NaN when an uncracked section has no stress gradient, or has no reported
        // depth.
        var depthNA_mm = NeutralAxisDepthAlongTheta(section, theta, sectionDepth, stressResult, σ_topMPa, σ_bottomMPa);

        // The strain takes the opposite sign to the stress. −10 MPa with E = 33 000 MPa gives
        // +3.03e-4.
        double ε_top = -σ_topMPa / elasticModulus;

        double StrainAlongNeutralAxis(double depth_mm) => ε_top * (depthNA_mm - depth_mm) / depthNA_mm;

        // A cracked bottom fibre is read from the line through ε_top and zero at the neutral axis,
        // not from its stress.
        double ε_bottom = isCracked
            ? StrainAlongNeutralAxis(sectionDepth)
            : -σ_bottomMPa / elasticModulus;

        // The uncracked line never divides by the neutral axis depth, so a NaN depth cannot reach
        // the strand strains.
        double DrawnPlaneStrain(double depth_mm) => isCracked
            ? StrainAlongNeutralAxis(depth_mm)
            : ε_top + (ε_bottom - ε_top) * depth_mm / sectionDepth;

        // One history only. Clustering runs per history, so a second history's bars would never
        // share a layer with these.
        var stressHistories = new List<IEnumerable<PlacedBar>>
        {
            PlacedBar.Drawn(bars, section.LumpedReinforcementGeometries)
        };

        var reinforcementLayers = BuildSlsReinforcementLayers(
            section,
            stressResult,
            extremeFibre,
            theta,
            stressHistories,
            DrawnPlaneStrain);

        // Resultant force magnitude and location are read from the stress field; the location is
        // transformed into the rotated local frame.
        var compressionResultant = stressResult.ConcreteStressField.CompressionResultant();
        // The lever arm is the resultant's depth below the extreme fibre in the rotated frame.
        var concreteForces = compressionResultant is (var force, var location)
            ? new ConcreteForceData(force.Kilonewtons, (extremeFibre.Y - location.ToLocal(theta).Y).Millimeters)
            : null;

        // 7. SLS stress block outline — linear between surface and depthNA
        double stressBlockStress = Math.Abs(σ_topMPa);
        double stressBlockHeight = depthNA_mm;

        // Only an uncracked section carries a top-to-bottom linear profile. A cracked block ends
        // at the neutral axis.
        var linearProfile = isCracked ? null : new LinearStressProfile(σ_topMPa, σ_bottomMPa);

        // 8. Concrete outlines for the red-edge visualization
        var compressedOutlines = ProjectSectionOutlines(section, extremeFibre, theta);

        // 9. SLS bar positions
        var barPositions = ProjectBarPositions(bars, extremeFibre, theta);
        var strandPositions = ProjectStrandPositions(section, extremeFibre, theta);
        var compressionAtBottom = IsCompressionAtBottom(theta);

        // Stage 2 is cracked and stage 1 is uncracked.
        return new StrainForceDiagramData(
            Stage: new AnalysisStageInfo(isCracked ? 2 : 1, "SLS", isCracked),
            NeutralAxis: new NeutralAxisInfo(depthNA_mm, theta.Degrees, sectionDepth),
            Strains: new StrainDistributionData(
                ε_top,
                ε_bottom,
                reinforcementLayers.Select(l => l.Strain).ToList()),
            ConcreteForce: concreteForces,
            ReinforcementForces: reinforcementLayers.Select(l => l.Force).ToList(),
            StressBlock: new StressBlockData(
                StressBlockType.Linear,
                stressBlockStress,
                stressBlockHeight,
                null,
                linearProfile),
            SectionDepth_mm: sectionDepth,
            SectionOutlines: compressedOutlines,
            BarPositions: barPositions,
            StrandPositions: strandPositions,
            CompressionAtBottom: compressionAtBottom,
            Interface: null);
    }

    /// <summary>
    /// The neutral axis depth along the bending axis. The reported depth stands unless the depth recomputed
    /// from the cracked plane or from the extreme fibre stresses differs from it by more than float noise.
    /// Without a reported depth, a cracked section takes half its depth and an uncracked one none.
    /// </summary>
    private static double NeutralAxisDepthAlongTheta(
        ConcreteSection section, Angle theta, double sectionDepth_mm,
        StressAnalysisResult stressResult, double σ_top, double σ_bottom)
    {
        bool isCracked = stressResult.ConcreteStressField.IsCracked;

        // With no reported depth, a cracked section takes half its depth. An uncracked one gets
        // NaN, which the strain line tolerates.
        if (stressResult.NeutralAxisDepth is not { } reportedDepth)
            return isCracked ? sectionDepth_mm / 2.0 : double.NaN;

        // The uncracked zero lies where the linear stress crosses zero. Depth 500 mm, σ_top −6 and
        // σ_bottom 4 give 500 × (−6) / (−10) = 300 mm. Equal stresses give NaN.
        double? computedDepth_mm = isCracked
            ? CrackedPlaneZeroBetweenTheExtremeFibres(section, theta, sectionDepth_mm, stressResult.ElasticSection)
            : σ_top != σ_bottom ? sectionDepth_mm * σ_top / (σ_top - σ_bottom) : double.NaN;

        double reportedDepth_mm = reportedDepth.Millimeters;

        // The negated comparison also returns a NaN computed depth in place of the reported one. A
        // null computed depth keeps the reported one.
        return computedDepth_mm is { } computed
               && !(Math.Abs(computed - reportedDepth_mm) <= FloatNoiseBetweenTwoReadingsOfOneDepth_mm)
            ? computed
            : reportedDepth_mm;
    }

    /// <summary>
    /// Depth of the cracked zero-strain plane, scaled between the section's extreme fibres along the bending
    /// axis; only for a cracked section that carries no tendons.
    /// </summary>
    private static double? CrackedPlaneZeroBetweenTheExtremeFibres(
        ConcreteSection section,
        Angle theta,
        double sectionDepth_mm,
        ElasticSectionState state)
    {
        // Sections with tendons, or that are uncracked, return null and keep the reported depth.
        if (state is not ElasticSectionState.Cracked { Frame: var frame, Tendons.Count: 0 })
            return null;

        var topFibre_mm = frame.DepthOf(section.Points.MaxBy(p => p.ToLocal(theta).Y)).Millimeters;
        var bottomFibre_mm = frame.DepthOf(section.Points.MinBy(p => p.ToLocal(theta).Y)).Millimeters;
        if (bottomFibre_mm == topFibre_mm)
            return null;

        // Rescales frame depths onto the diagram depth. Top at 20, bottom at 520 and zero line at
        // 220 with a 500 mm section give 500 × 200 / 500 = 200 mm. The equal-depth guard above
        // prevents division by zero.
        return sectionDepth_mm * (frame.ZeroLineDepth.Millimeters - topFibre_mm) / (bottomFibre_mm - topFibre_mm);
    }

    /// <summary>
    /// Builds the ULS layers. Bars and strands are clustered separately and then merged by depth,
    /// and all strains come from the one plane through zero at the neutral axis.
    /// </summary>
    private static List<LayerData> BuildReinforcementLayers(
        ConcreteSection section,
        Point extremeFibre,
        Length depthNA,
        Angle theta,
        double ε_top,
        IReadOnlyList<ReinforcementBarState> bars)
    {
        var layers = new List<LayerData>();

        var lumpedReinforcements = section.LumpedReinforcementGeometries;
        // Zip pairs bars and lumped geometries by index and stops at the shorter list, so both
        // must share order.
        var reinforcementItems = bars
            .Zip(lumpedReinforcements, (bar, geom) =>
            {
                var local = new Point(Length.FromMillimeters(bar.X), Length.FromMillimeters(bar.Y))
                    .ToLocal(theta);
                double depth = (extremeFibre.Y - local.Y).Millimeters;
                double area = ReinforcementBarCatalog.BarAreaMm2(bar.Diameter);
                return (Geom: geom, DepthFromExtremeFibre_mm: depth, Area_mm2: area);
            })
            .OrderBy(x => x.DepthFromExtremeFibre_mm)
            .ToList();

        double depthNA_mm = depthNA.Millimeters;
        var reinforcementClusters = ClusterByDepth(reinforcementItems, x => x.DepthFromExtremeFibre_mm);
        var reinforcementItemsWithForce = reinforcementClusters.Select(group =>
            {
                double avgDepth = group.Average(g => g.DepthFromExtremeFibre_mm);
                double totalArea = group.Sum(g => g.Area_mm2);
                // Every bar in a layer takes the plane strain at the layer's mean depth.
                double strain = ε_top * (depthNA_mm - avgDepth) / depthNA_mm;
                // MPa × mm² gives N, and /1000 gives kN: 500 MPa on 314 mm² gives 157 kN. The
                // negation makes a negative material stress a positive force, which is flagged
                // compressive below.
                double force = -group.Sum(eachBar => eachBar.Geom.Material.StressStrainProfile.GetStress(strain).Megapascals * eachBar.Area_mm2) / 1000.0;
                // Negating back gives the area-weighted mean stress in the material's own sign.
                double normalizedStress = -force * 1000.0 / totalArea;
                return (DepthFromExtremeFibre_mm: avgDepth, Strain_NormalizedWithDepth: strain, Quantity: group.Count, Area_mm2: totalArea, Force_kN: force, NormalizedStress: normalizedStress, IsPrestress: false);
            });

        // Only a prestressed section contributes unbonded strands; any other section has none.
        var strandItems = section switch
        {
            PrestressedSection prestressedSection => prestressedSection.UltimateUnbondedStrandForces(),
            _ => []
        };
        // Bonded strand forces are evaluated at this neutral axis and bending axis. Unbonded
        // forces take no strain input here.
        var tendonItemsWithForce = section
            .UltimateBondedStrandForces(depthNA, theta)
            .Concat(strandItems)
            .Select(s => (
                DepthFromExtremeFibre_mm: (extremeFibre.Y - s.Item1.Centroid.ToLocal(theta).Y).Millimeters,
                Area_mm2: s.Item1.Area.SquareMillimeters,
                Force_kN: s.Item2.Kilonewtons))
            .OrderBy(item => item.DepthFromExtremeFibre_mm)
            .ToList();
        var strandClusters = ClusterByDepth(tendonItemsWithForce, s => s.DepthFromExtremeFibre_mm);
        var strandLayerItemsWithForce = strandClusters.Select(group =>
            {
                double avgDepth = group.Average(g => g.DepthFromExtremeFibre_mm);
                double totalArea = group.Sum(g => g.Area_mm2);
                double totalForce = group.Sum(g => g.Force_kN);
                double strain = ε_top * (depthNA_mm - avgDepth) / depthNA_mm;
                double normalizedStress = -totalForce * 1000 / totalArea;
                return (DepthFromExtremeFibre_mm: avgDepth, Strain_NormalizedWithDepth: strain, Quantity: group.Count, Area_mm2: totalArea, Force_kN: totalForce, NormalizedStress: normalizedStress, IsPrestress: true);
            });

        var allLayerItems = reinforcementItemsWithForce.Concat(strandLayerItemsWithForce)
            .OrderBy(l => l.DepthFromExtremeFibre_mm);
        // Indices are assigned after the merge, so they follow depth. At equal depth the stable
        // sort keeps bars before strands.
        int layerIndex = 0;
        foreach (var layer in allLayerItems)
        {
            layers.Add(new LayerData(
                Strain: new ReinforcementLayerStrain(layer.DepthFromExtremeFibre_mm, layer.Strain_NormalizedWithDepth, layer.Quantity, layer.Area_mm2),
                Force: new ReinforcementLayerForce(layerIndex++, layer.DepthFromExtremeFibre_mm, layer.Force_kN, layer.NormalizedStress, IsTension: !(layer.Force_kN > 0), IsStrand: layer.IsPrestress),
                Force_kN: layer.Force_kN));
        }

        return layers;
    }

    /// <summary>
    /// Builds the SLS layers. Bar strain comes from each group's stress over its modulus, while
    /// strand strain is read off the drawn plane.
    /// </summary>
    private static List<LayerData> BuildSlsReinforcementLayers(
        ConcreteSection section,
        StressAnalysisResult stressResult,
        Point extremeFibre,
        Angle theta,
        IEnumerable<IEnumerable<PlacedBar>> stressHistories,
        Func<double, double> drawnPlaneStrain)
    {
        var layers = new List<LayerData>();

        var rebarItemsWithForce = stressHistories
            .SelectMany(history =>
            {
                var items = history
                    .Select(item => (
                        item.Geom,
                        DepthFromExtremeFibre_mm: (extremeFibre.Y - item.At.ToLocal(theta).Y).Millimeters,
                        item.Area_mm2,
                        Stress: stressResult.LumpedReinforcementStresses.GetStress(item.Geom.Geom)))
                    .OrderBy(x => x.DepthFromExtremeFibre_mm)
                    .ToList();
                // Clusters are formed per history, so a layer never mixes bars from two histories.
                return ClusterByDepth(items, x => x.DepthFromExtremeFibre_mm);
            })
            .Select(group =>
            {
                double avgDepth = group.Average(g => g.DepthFromExtremeFibre_mm);
                double totalArea = group.Sum(g => g.Area_mm2);
                // The force keeps the sign of the reported stress, unlike the ULS layers.
                double totalForce = group.Sum(g => g.Stress.Megapascals * g.Area_mm2) / 1000.0;
                // Area-weighted mean. 100 MPa on 200 mm² with 200 MPa on 100 mm² gives 40 kN and
                // 133.3 MPa.
                double meanStress = totalForce * 1000.0 / totalArea;
                // The first bar's modulus stands for the whole group, and a non-positive modulus
                // gives zero strain.
                double modulus = group.First().Geom.Material.ElasticModulus.Megapascals;
                double strain = modulus > 0 ? -meanStress / modulus : 0;
                return (DepthFromExtremeFibre_mm: avgDepth, Strain_NormalizedWithDepth: strain, Quantity: group.Count, Area_mm2: totalArea, Force_kN: totalForce, NormalizedStress: meanStress, IsPrestress: false);
            });

        var tendonItemsWithForce = section.Tendons
            .Select(s =>
            {
                double depth = (extremeFibre.Y - s.Centroid.ToLocal(theta).Y).Millimeters;
                double area = s.Area.SquareMillimeters;
                double force_kN = stressResult.StrandStresses.GetStress(s.Geom).Megapascals * area / 1000.0;
                return (DepthFromExtremeFibre_mm: depth, Area_mm2: area, Force_kN: force_kN);
            })
            .OrderBy(item => item.DepthFromExtremeFibre_mm)
            .ToList();
        var strandClusters = ClusterByDepth(tendonItemsWithForce, s => s.DepthFromExtremeFibre_mm);
        var strandLayerItemsWithForce = strandClusters.Select(group =>
            {
                double avgDepth = group.Average(g => g.DepthFromExtremeFibre_mm);
                double totalArea = group.Sum(g => g.Area_mm2);
                double totalForce = group.Sum(g => g.Force_kN);
                // Strands take the drawn plane's strain at the layer depth, not a strain from
                // their own stress.
                double strain = drawnPlaneStrain(avgDepth);
                double normalizedStress = totalForce * 1000 / totalArea;
                return (DepthFromExtremeFibre_mm: avgDepth, Strain_NormalizedWithDepth: strain, Quantity: group.Count, Area_mm2: totalArea, Force_kN: totalForce, NormalizedStress: normalizedStress, IsPrestress: true);
            });

        var allLayerItems = rebarItemsWithForce.Concat(strandLayerItemsWithForce)
            .OrderBy(l => l.DepthFromExtremeFibre_mm);
        int layerIndex = 0;
        foreach (var layer in allLayerItems)
        {
            layers.Add(new LayerData(
                Strain: new ReinforcementLayerStrain(layer.DepthFromExtremeFibre_mm, layer.Strain_NormalizedWithDepth, layer.Quantity, layer.Area_mm2),
                Force: new ReinforcementLayerForce(layerIndex++, layer.DepthFromExtremeFibre_mm, layer.Force_kN, layer.NormalizedStress, IsTension: !(layer.Force_kN > 0), IsStrand: layer.IsPrestress),
                Force_kN: layer.Force_kN));
        }

        return layers;
    }

    private static IReadOnlyList<DiagramBarPosition> ProjectStrandPositions(ConcreteSection section, Point extremeFibre, Angle theta)
    {
        var strands = new List<DiagramBarPosition>();
        // Each strand is drawn at the diameter of a circle with its area.
        strands.AddRange(section.Tendons.Select(strand =>
            DiagramPositionOf(
                strand.Centroid,
                EquivalentDiameter.Of(strand.Area),
                extremeFibre,
                theta)));
        return [.. strands];
    }

    /// <summary>The diagram's own projection of a reinforcement centroid: lateral position, depth below the extreme fibre and diameter.</summary>
    private static DiagramBarPosition DiagramPositionOf(Point centroid, Length diameter, Point extremeFibre, Angle theta)
    {
        var local = centroid.ToLocal(theta);
        return new DiagramBarPosition(
            local.X.Millimeters,
            (extremeFibre.Y - local.Y).Millimeters,
            diameter.Millimeters);
    }

    /// <summary>
    /// Every concrete outline ring projected onto the diagram frame — the renderer strokes each ring
    /// separately, so a void between regions never bridges into one polygon.
    /// </summary>
    private static IReadOnlyList<IReadOnlyList<(double X, double Y)>> ProjectSectionOutlines(ConcreteSection section, Point extremeFibre, Angle theta) =>
        [.. section.ConcreteGeometries
            .SelectMany(g => g.SilhouetteLoops(section.ReinforcementCentroids))
            .Select(ring => (IReadOnlyList<(double X, double Y)>)[.. ring
                .Select(p =>
                {
                    var l = p.ToLocal(theta);
                    // Y becomes depth below the extreme fibre, growing away from the compressed
                    // face.
                    return (X: l.X.Millimeters, Y: (extremeFibre.Y - l.Y).Millimeters);
                })])];

    /// <summary>
    /// Projects the editable reinforcement bars onto the diagram frame.
    /// </summary>
    private static IReadOnlyList<DiagramBarPosition> ProjectBarPositions(
        IReadOnlyList<ReinforcementBarState> bars,
        Point extremeFibre,
        Angle theta) =>
        [.. bars.Select(bar =>
        {
            var centre = new Point(Length.FromMillimeters(bar.X), Length.FromMillimeters(bar.Y)).ToLocal(theta);
            var depthFromExtremeFibre = (extremeFibre.Y - centre.Y).Millimeters;
            // The bar diameter is passed on as millimetres without conversion.
            return new DiagramBarPosition(centre.X.Millimeters, depthFromExtremeFibre,
                bar.Diameter);
        })];

    private record LayerData(ReinforcementLayerStrain Strain, ReinforcementLayerForce Force, double Force_kN);

    /// <summary>A reinforcement geometry placed at a drawing position with its area.</summary>
    private readonly record struct PlacedBar(RebarGeometry Geom, Point At, double Area_mm2)
    {
        /// <summary>
        /// Pairs by index and stops at the shorter list. The position and area come from the
        /// editable bar, and only the geometry is lumped.
        /// </summary>
        public static IEnumerable<PlacedBar> Drawn(
            IReadOnlyList<ReinforcementBarState> bars,
            IReadOnlyList<RebarGeometry> lumped) =>
            bars.Zip(lumped, (bar, geom) => new PlacedBar(
                geom,
                new Point(Length.FromMillimeters(bar.X), Length.FromMillimeters(bar.Y)),
                ReinforcementBarCatalog.BarAreaMm2(bar.Diameter)));

        /// <summary>
        /// For bars with no editable state: drawn at their own centroid with their own area.
        /// </summary>
        public static PlacedBar Representative(RebarGeometry geom) =>
            new(geom, geom.Centroid, geom.Area.SquareMillimeters);
    }
}

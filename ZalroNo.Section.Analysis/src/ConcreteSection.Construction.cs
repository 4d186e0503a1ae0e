using System.Collections.Concurrent;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using UnitsNet;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// Represents the geometric properties of cross-section from which all derived properties can be calculated.
/// Supports nonlinear concrete materials that evaluate properties per geometry.
/// </summary>
public partial class ConcreteSection
{
    private readonly ConcurrentDictionary<CPGeom, Lazy<AnalysisSection>> _analysisSections = new();
    private ConcurrentDictionary<double, (Point Point, Length Distance)> _extremeFibreCache = NewMemo<double, (Point Point, Length Distance)>(MaxExtremeFibreCacheSize);
    /// <summary>Constant-axial slices of the interaction curve, each computed at most once.</summary>
    private readonly ConcurrentDictionary<double, TaskCompletionSource<SlicedInteractionCurve>> _constantAxialSlices = new();
    /// <summary>
    /// Interaction envelopes, solved once per (curvature, points) and shared by every caller with
    /// this section's geometry. The stored arrays must never be written.
    /// </summary>
    private readonly ConcurrentDictionary<(double Curvature, int PointCount), TaskCompletionSource<SolvedEnvelopePoint[]>> _interactionEnvelopes = new();
    /// <summary>Each steel bar with an inclined top branch and its strain limit.</summary>
    private readonly (Point Centroid, InclinedTopBranch Branch)[] _strainLimitedBars = [];
    // Concurrent: the cached section instance is shared by callers running in parallel,
    // and a plain Dictionary does not survive simultaneous inserts.
    private ConcurrentDictionary<UltimateCapacityKey, UltimateBendingResults> _ultimateCapacities
        = NewMemo<UltimateCapacityKey, UltimateBendingResults>(MaxUltimateCapacityCacheSize);
    /// <summary>
    /// Derived sections choose whether strands are accepted.
    /// </summary>
    protected ConcreteSection(CompoundGeometry compoundGeometry, bool allowStrands)
    {
        try
        {
            CompoundGeometry = compoundGeometry;
            AllGeometries = compoundGeometry.Geometries;
            ConcreteGeometries = AllGeometries.Where(g => g.Material is Concrete).ToList();
            MeshedGeometries = AllGeometries.Where(g => g.Material.IsMeshed).ToList();
            // These geometries are never evicted from the analysis-section cache.
            _permanentMeshKeys = MeshedGeometries.ToHashSet();
            MeshedReinforcementGeometries = AllGeometries
                .Where(g => g.Material is Steel && g.Material.IsMeshed)
                .ToList();
            // Strands are kept out of the lumped bars and meshed steel goes to the meshed list, so
            // each steel geometry lands in exactly one list.
            LumpedReinforcementGeometries = AllGeometries
                .Where(g => g.Material is Steel s
                           && s is not SteelStrand
                           && !g.Material.IsMeshed)
                .Select(g => new RebarGeometry(g, (Steel)g.Material))
                .ToList();
            BondedStrandGeometries = AllGeometries
                .Where(g => g.Material is SteelStrand)
                .Select(g => new StrandGeometry(g, (SteelStrand)g.Material))
                .ToList();
            // An infinite ultimate compressive strain means the bar has no strain limit and is
            // skipped.
            _strainLimitedBars = LumpedReinforcementGeometries
                .Select(bar => bar.Material.StressStrainProfile is SteelInclinedHardening hardening
                               && !double.IsPositiveInfinity(hardening.UltimateCompressiveStrain)
                    ? ((Point, InclinedTopBranch)?)(bar.Centroid, hardening.Branch)
                    : null)
                .OfType<(Point Centroid, InclinedTopBranch Branch)>()
                .ToArray();
            if (_strainLimitedBars.Length > 0)
            {
                // Only a stress block with no Eurocode2 variant is refused; one that has it passes
                // and sets the flag below.
                if (ConcreteGeometries.Any(g => g.Material is Concrete
                        { UltimateStressStrainProfile: RectangularStressBlock { Eurocode2: null } }))
                {
                    throw new SectionConstructionException(
                        "This stress block has no parabola-rectangle for a compression face short of ε_cu3, which bars with a strain limit leave it at. Use the horizontal top branch for the bars, or the parabola-rectangle for the concrete.",
                        "ConcreteSection");
                }
            }
            // By this point any rectangular block present has a Eurocode2 variant, since the check
            // above would have thrown otherwise.
            _concreteLawStepsAtThePivotSwitch = _strainLimitedBars.Length > 0
                && ConcreteGeometries.Any(g => g.Material is Concrete
                    { UltimateStressStrainProfile: RectangularStressBlock });

            // Any material other than concrete or steel would fall into none of the lists above.
            var unsupported = AllGeometries.Where(g =>
                g.Material is not Concrete && g.Material is not Steel).ToList();
            if (unsupported.Count > 0)
            {
                throw new SectionConstructionException(
                    $"Material '{unsupported[0].Material.GetType().Name}' is neither Concrete nor Steel and would be silently excluded from analysis.",
                    "ConcreteSection");
            }
            // A plain ConcreteSection passes false; only a derived section may accept strands.
            if (!allowStrands && BondedStrandGeometries.Count > 0)
            {
                throw new SectionConstructionException(
                    "Geometry contains prestressing strands, which a plain ConcreteSection would half-analyze (integrated in ULS, omitted from elastic SLS). Use PrestressedSection.",
                    "ConcreteSection");
            }


            // Both centroids must exist before the properties, which are taken about them.
            GeometricCentroid = CalculateGeometricCentroid();
            ElasticCentroid = CalculateElasticCentroid();

            var geomProps = PropertyCalculator.CalculateGeometricProperties(AllGeometries, GeometricCentroid, CompoundGeometry);
            var elasticProps = PropertyCalculator.CalculateElasticProperties(AllGeometries, ElasticCentroid, CompoundGeometry);

            GeometricProps = geomProps;
            ElasticProps = elasticProps;

            // The lowest ultimate strain governs; a section with no concrete gets 0.
            ConcreteUltimateStrain = ConcreteGeometries
                .Select(g => g.Material)
                .OfType<Concrete>()
                .Select(conc => conc.UltimateStressStrainProfile.UltimateCompressiveStrain)
                .DefaultIfEmpty(0)
                .Min();

            // When every concrete uses a parabola-rectangle law, the pivot strain is the lowest
            // of their plateau strains; otherwise it stays unset.
            var parabolae = ConcreteGeometries
                .Select(g => ((Concrete)g.Material).UltimateStressStrainProfile)
                .ToArray();
            // With no concrete, or any concrete on another law, the pivot strain stays null.
            if (parabolae.Length > 0 && parabolae.All(profile => profile is ParabolicRectangularProfile))
            {
                CompressionPivotStrain = parabolae.Min(profile => profile.PlateauStrain);
            }

            // The largest plateau strain among concrete and steel; laws without a plateau are
            // dropped, and 0 is used when none has one.
            ConcreteBracketSaturationStrain = AllGeometries
                .Select(g => g.Material switch
                {
                    Concrete concrete => concrete.UltimateStressStrainProfile.PlateauStrain,
                    Steel steel => steel.StressStrainProfile.PlateauStrain,
                    _ => null
                })
                .OfType<double>()
                .DefaultIfEmpty(0)
                .Max();
        }
        catch (Exception ex) when (ex is not SectionConstructionException)
        {
            // SectionConstructionException passes through unwrapped, so its message is not
            // prefixed twice.
            AnalysisLog.ConstructionError(ex.Message, ex, "ConcreteSection");
            throw new SectionConstructionException($"Failed to construct ConcreteSection: {ex.Message}", ex, "ConcreteSection");
        }
    }

    /// <summary>The compressive strain at which the concrete law runs flat: the lowest plateau strain when every
    /// concrete uses a parabola-rectangle law, otherwise null.</summary>
    private double? CompressionPivotStrain { get; }
    public CompoundGeometry CompoundGeometry { get; }
    public double ConcreteUltimateStrain { get; }
    public double ConcreteBracketSaturationStrain { get; }
    public Point GeometricCentroid { get; }
    public Point ElasticCentroid { get; }
    public GrossGeometricProperties GeometricProps { get; }
    public GrossElasticProperties ElasticProps { get; }
    /// <summary>
    /// Computed once; a derived section reuses its outline source's points.
    /// </summary>
    public List<Point> Points => _points ??= _outlineSource?.Points
        ?? CompoundGeometry.Geometries.SelectMany(x => x.Points).ToList();
    public List<CPGeom> ConcreteGeometries { get; }

    /// <summary>
    /// Mesh-convertible geometries:
    /// concrete + meshed reinforcements (steel).
    /// Externally accessible.
    /// </summary>
    public List<CPGeom> MeshedGeometries { get; }

    /// <summary>
    /// Meshed reinforcement geometries
    /// (steel materials that can be meshed).
    /// Used internally.
    /// </summary>
    internal List<CPGeom> MeshedReinforcementGeometries { get; }

    /// <summary>
    /// Reinforcement geometries that are NOT meshed
    /// (e.g. lumped point reinforcement).
    /// Externally accessible.
    /// </summary>
    public IReadOnlyList<RebarGeometry> LumpedReinforcementGeometries { get; }

    /// <summary>
    /// The section's bonded prestressing strands.
    /// </summary>
    public IReadOnlyList<StrandGeometry> BondedStrandGeometries { get; }

    /// <summary>
    /// The section's prestressing strands. Empty for a pure ConcreteSection, whose constructor refuses strand
    /// geometries outright; a PrestressedSection exposes its bonded strands here. Unbonded tendons remain
    /// shell-boundary loads and are never part of the concrete section's ULS or SLS.
    /// </summary>
    public virtual IReadOnlyList<StrandGeometry> Tendons => BondedStrandGeometries;
    /// <summary>
    /// A plain section never has unbonded tendons.
    /// </summary>
    public virtual bool HasUnbondedTendons() => false;

    /// <summary>True if any lumped steel bar carries its own law's strain limit.</summary>
    public bool HasStrainLimitedReinforcement => _strainLimitedBars.Length > 0;

    /// <summary>
    /// Gets all geometries in cross-section.
    /// May include Geometries with different materials.
    /// </summary>
    public IReadOnlyCollection<CPGeom> AllGeometries { get; }

    /// <summary>
    /// True if the section has any bonded flexural reinforcement: lumped bars or
    /// bonded prestressing strands.
    /// </summary>
    public bool HasBondedReinforcement =>
        LumpedReinforcementGeometries.Count > 0 ||
        BondedStrandGeometries.Count > 0;

    private void RequireBondedReinforcement(string message)
    {
        if (!HasBondedReinforcement)
            throw new InvalidOperationException(message);
    }

    /// <summary>A claim's outcome, whoever observes it: a waiter discarding the task would otherwise re-raise the
    /// fault in its finalizer. Cancellation is passed on as cancellation.</summary>
    private static void FailClaimObservingItsFault<T>(TaskCompletionSource<T> claim, Exception ex)
    {
        if (ex is OperationCanceledException cancelled)
        {
            // The token travels with the cancellation, so waiters get an
            // OperationCanceledException rather than a fault.
            claim.SetCanceled(cancelled.CancellationToken);
        }
        else
        {
            claim.SetException(ex);
            // Reading Exception marks the fault as observed; without it a task nobody awaits is
            // reported through TaskScheduler.UnobservedTaskException when it is finalized.
            _ = claim.Task.Exception;
        }
    }

    /// <summary>
    /// Centroids of every geometry that is not concrete.
    /// </summary>
    public IReadOnlyList<Point> ReinforcementCentroids => _reinforcementCentroids ??= AllGeometries
        .Where(g => g.Material is not Concrete)
        .Select(g => g.Centroid)
        .ToList();
    /// <summary>
    /// Public entry point for retrieving an analysis section.
    ///
    /// Analysis sections are cached per geometry; geometries owned by the outline
    /// source are answered by that source.
    ///
    /// Design note:
    /// All public access flows through here,
    /// ensuring a single controlled entry point without
    /// exposing internal caching mechanics.
    /// </summary>
    public AnalysisSection GetAnalysisSection(CPGeom geometry)
    {
        // A geometry that belongs to the outline source is served from that source's cache.
        if (_outlineSource is { } source && source._permanentMeshKeys.Contains(geometry))
            return source.GetAnalysisSection(geometry);

        // Double-checked creation without locking: the concurrent dictionary tolerates races.
        if (_analysisSections.TryGetValue(geometry, out var cached))
            return cached.Value;

        // Past the cap, shed the non-permanent entries.
        if (_analysisSections.Count - _permanentMeshKeys.Count >= MaxAnalysisSectionsCacheSize)
            EvictAnalysisSectionsCache();

        // Under a race GetOrAdd may build more than one Lazy, but only the stored one is read, so
        // each geometry's AnalysisSection is built at most once.
        return _analysisSections
            .GetOrAdd(geometry, g => new Lazy<AnalysisSection>(
                () => new AnalysisSection(g),
                LazyThreadSafetyMode.ExecutionAndPublication))
            .Value;
    }

    /// <summary>
    /// Polygons are compared by reference and in order, so the source's extreme fibres, points and
    /// permanent meshes also hold for this section.
    /// </summary>
    private protected void TakesOutlineFrom(ConcreteSection source)
    {
        // The derived section must hold the very same polygons as the source, in the same order.
        if (!AllGeometries.Select(g => g.Polygon)
                .SequenceEqual(source.AllGeometries.Select(g => g.Polygon), ReferenceEqualityComparer.Instance))
        {
            throw new SectionConstructionException("A section derived from another keeps its outline: the same polygons, in the same order.", "ConcreteSection");
        }
        _outlineSource = source;
    }
    /// <summary>
    /// Elastic properties of the whole section about the given reference point.
    /// </summary>
    public GrossElasticProperties GetElasticPropertiesAboutPoint(Point referencePoint)
        => PropertyCalculator.CalculateElasticProperties(AllGeometries, referencePoint, CompoundGeometry);

    /// <summary>
    /// The extreme fibre for an axis angle, memoised by the angle in radians. A section that
    /// takes its outline from another defers to that one.
    /// </summary>
    private (Point Point, Length Distance) GetCachedExtremeFibre(Angle theta)
    {
        // A derived section shares its source's memo instead of filling its own.
        if (_outlineSource is { } source) return source.GetCachedExtremeFibre(theta);

        var key = theta.Radians;
        if (Volatile.Read(ref _extremeFibreCache).TryGetValue(key, out var cached))
            return cached;

        var result = CalculateExtremeFibre_Local(Points, theta);

        // Past the cap, start over with an empty cache.
        if (Interlocked.Increment(ref _extremeFibreEntries) > MaxExtremeFibreCacheSize)
        {
            // The fresh dictionary is published before the counter is zeroed; a result added to
            // the old one during the swap is simply lost from the cache.
            Volatile.Write(ref _extremeFibreCache, NewMemo<double, (Point Point, Length Distance)>(
                MaxExtremeFibreCacheSize));
            Volatile.Write(ref _extremeFibreEntries, 0);
        }
        // The first result stored for a key wins; a racing caller still returns its own result.
        Volatile.Read(ref _extremeFibreCache).TryAdd(key, result);
        return result;
    }

    /// <summary>A concurrent dictionary sized for the given number of entries.</summary>
    private static ConcurrentDictionary<TKey, TValue> NewMemo<TKey, TValue>(int entries) where TKey : notnull
        => new(Environment.ProcessorCount, 2 * entries);

    /// <summary>
    /// Removes non-permanent analysis sections, keeping the last 50 of them.
    /// </summary>
    private void EvictAnalysisSectionsCache()
    {
        const int keep = 50;
        // With 50 or fewer non-permanent keys the count passed to Take is zero or negative and
        // nothing is removed. Permanent keys are never evicted.
        var meshedFirst = _analysisSections.Keys.Where(key => !_permanentMeshKeys.Contains(key)).ToList();
        foreach (var key in meshedFirst.Take(meshedFirst.Count - keep))
            _analysisSections.TryRemove(key, out _);
    }

    /// <summary>
    /// Ultimate bending capacity under the axial force N about the axis at angle theta.
    /// The engine takes the axial force with the opposite sign.
    /// </summary>
    public UltimateBendingResults UltimateBendingCapacity(Force N, Angle theta,
        CancellationToken ct = default)
        => UltimateBendingCapacityEngine(-N, theta, ct);

    internal UltimateBendingResults UltimateBendingCapacityEngine(Force nComp, Angle theta,
        CancellationToken ct = default)
    {
        // Keyed on the raw bits and the unit, so 0 and -0 are separate entries, and the same force
        // in kN and in N is solved twice.
        var key = new UltimateCapacityKey(
            BitConverter.DoubleToInt64Bits(nComp.Value), nComp.Unit,
            BitConverter.DoubleToInt64Bits(theta.Value), theta.Unit);
        if (Volatile.Read(ref _ultimateCapacities).TryGetValue(key, out var cached))
            return cached;

        var result = SolvedUltimateBendingCapacity(nComp, theta, ct);

        // Past the cap, start over with an empty cache.
        if (Interlocked.Increment(ref _ultimateCapacityEntries) > MaxUltimateCapacityCacheSize)
        {
            Volatile.Write(ref _ultimateCapacities, NewMemo<UltimateCapacityKey, UltimateBendingResults>(
                MaxUltimateCapacityCacheSize));
            Volatile.Write(ref _ultimateCapacityEntries, 0);
        }
        Volatile.Read(ref _ultimateCapacities).TryAdd(key, result);
        return result;
    }
}

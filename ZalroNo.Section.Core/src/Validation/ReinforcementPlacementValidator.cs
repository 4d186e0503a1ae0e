/*
 * Checks reinforcement placement in a section and republishes the result as the application state
 * changes. Each piece is an occupancy disk in millimetres. Pairs of disks are compared by clear
 * gap, and each disk is tested against the outline, which is held in metres, and against a link
 * region. ReinforcementValidityProvider seeds its subject with a result for the current state,
 * then recomputes only when one of six state members changes. Its Validate gathers the pairwise
 * disks and, for slabs, the smeared prestress layer disks, and checks the two groups separately.
 */
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Loads;
using NetTopologySuite.Geometries;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ZalroNo.Section.Core.Validation;

public static class ReinforcementPlacementValidator
{
    private const double OverlapTolerance_mm = 1e-6;
    private const double MmPerM = 1000.0;

    /// <summary>
    /// Each unordered pair is tested once, and a problem found in one direction is recorded in
    /// both, so each piece's entry names the other. A pair that fails only one way throws.
    /// Environment checks follow for every disk.
    /// </summary>
    public static IReadOnlyList<GeometryProblem> Validate(IReadOnlyList<OccupancyDisk> disks, PlacementEnvironment environment)
    {
        var problems = new List<GeometryProblem>();
        for (int i = 0; i < disks.Count; i++)
        {
            for (int j = i + 1; j < disks.Count; j++)
            {
                GeometryProblem? forward = PairProblem(disks[i], disks[j], environment.PieceClearance_mm);
                if (forward is null)
                    continue;
                problems.Add(forward);

                GeometryProblem? backward = PairProblem(disks[j], disks[i], environment.PieceClearance_mm);
                if (backward is null)
                    throw new InvalidOperationException(
                        $"Placement pair test is not symmetric: {disks[i].Kind} {disks[i].Id} vs {disks[j].Kind} "
                        + $"{disks[j].Id} is a problem one way but not the other.");

                problems.Add(backward);
            }
        }

        foreach (var disk in disks)
            problems.AddRange(AgainstEnvironment(disk, environment));

        return problems;
    }

    /// <summary>
    /// Checks one disk against each obstacle in one direction only, skipping any obstacle that
    /// shares its Id so a disk is not tested against its own entry, then against the environment.
    /// </summary>
    public static IReadOnlyList<GeometryProblem> ValidateCandidate(
        OccupancyDisk candidate,
        IReadOnlyList<OccupancyDisk> obstacles,
        PlacementEnvironment environment)
    {
        var problems = new List<GeometryProblem>();
        foreach (var o in obstacles)
        {
            if (o.Id == candidate.Id)
                continue;
            GeometryProblem? pair = PairProblem(candidate, o, environment.PieceClearance_mm);
            if (pair is not null)
                problems.Add(pair);
        }

        problems.AddRange(AgainstEnvironment(candidate, environment));
        return problems;
    }

    private static IEnumerable<GeometryProblem> AgainstEnvironment(OccupancyDisk disk, PlacementEnvironment environment)
    {
        // A null outline skips both cover tests. A disk that fails the gross outline is Outside,
        // flagged InAVoid when it still fits within the shell of a holed polygon. Only a disk
        // inside the concrete is then tested for cover, against the free surface or, when there is
        // none, the gross outline.
        if (environment.GrossOutline is Geometry grossOutline)
        {
            if (!IsContained(disk, grossOutline))
            {
                yield return new GeometryProblem.Outside(disk.Id, disk.Kind)
                {
                    InAVoid = IsWithinTheOuterEdge(disk, grossOutline),
                };
            }
            else if (!IsContained(disk, environment.SurfaceOutline ?? grossOutline, environment.SurfaceClearance_mm))
            {
                yield return new GeometryProblem.NoCover(disk.Id, disk.Kind);
            }
        }

        // The link region is never tested against a disk with its own Id, and bars are exempt from
        // it when LinkHoldsOffBars is false.
        if (environment.LinkRegion is { } region && disk.Id != region.Id
            && (environment.LinkHoldsOffBars || disk.Kind != ElementKind.Rebar)
            && ClashesWith(disk, region))
        {
            yield return new GeometryProblem.Overlap(disk.Id, disk.Kind, region.Id, region.Kind);
        }
    }

    public static double ClearGap_mm(OccupancyDisk a, OccupancyDisk b)
    {
        double dx = a.X_mm - b.X_mm, dy = a.Y_mm - b.Y_mm;
        // Centre distance minus both radii: centres 30 mm apart with diameters 16 and 20 give 30 -
        // 18 = 12 mm, and a negative value means the disks overlap.
        return Math.Sqrt((dx * dx) + (dy * dy)) - ((a.Diameter_mm + b.Diameter_mm) / 2);
    }

    public static bool IsBelowClearance(OccupancyDisk a, OccupancyDisk b, double clearance_mm)
        => ClearGap_mm(a, b) < clearance_mm - OverlapTolerance_mm;

    private static GeometryProblem? PairProblem(OccupancyDisk piece, OccupancyDisk other, double clearance_mm)
    {
        double gap = ClearGap_mm(piece, other);
        // Overlap takes precedence over TooClose. With a 20 mm piece clearance, a gap of 12 mm is
        // TooClose and a gap of -1 mm is an Overlap. The argument order only sets which Id is
        // reported first.
        if (gap < -OverlapTolerance_mm)
            return new GeometryProblem.Overlap(piece.Id, piece.Kind, other.Id, other.Kind);

        return gap < clearance_mm - OverlapTolerance_mm
            ? new GeometryProblem.TooClose(piece.Id, piece.Kind, other.Id, other.Kind)
            : null;
    }

    /// <summary>
    /// Rebuilds each holed polygon from its shell alone, so a disk counts as in a void when it fits
    /// inside the outer edge but not inside the real outline.
    /// </summary>
    private static bool IsWithinTheOuterEdge(OccupancyDisk disk, Geometry grossOutline)
        => Enumerable.Range(0, grossOutline.NumGeometries).Select(grossOutline.GetGeometryN).OfType<Polygon>()
            .Any(polygon => polygon.Holes.Length > 0
                            && IsContained(disk, polygon.Factory.CreatePolygon(polygon.Shell), 0));

    public static bool IsContained(OccupancyDisk disk, Geometry grossOutline, double clearance_mm = 0)
    {
        // Disk values are millimetres and the outline is in metres, so the centre and the buffer
        // radius are divided by 1000. A 16 mm bar with 2 mm clearance buffers to (8 + 2 -
        // 0.000001) / 1000 m, just under 0.01 m, and that buffer must be fully covered by the
        // outline.
        var centre = new Coordinate(disk.X_mm / MmPerM, disk.Y_mm / MmPerM);
        var footprint = grossOutline.Factory.CreatePoint(centre)
            .Buffer((disk.Diameter_mm / 2 + clearance_mm - OverlapTolerance_mm) / MmPerM);
        return grossOutline.Covers(footprint);
    }

    public static bool ClashesWith(OccupancyDisk disk, ObstacleRegion region)
    {
        var centre = region.Area.Factory.CreatePoint(new Coordinate(disk.X_mm / MmPerM, disk.Y_mm / MmPerM));
        // Shrinking the radius by the tolerance means a region that only touches the disk's edge
        // does not clash. The distance is zero when the centre lies inside the region.
        double radius = (disk.Diameter_mm / 2 - OverlapTolerance_mm) / MmPerM;
        return region.Area.Distance(centre) < radius;
    }
}

public sealed class ReinforcementValidityProvider : IReinforcementValidityProvider, IDisposable
{
    private readonly StateStore _stateStore;
    private readonly BehaviorSubject<ReinforcementValidityResult> _result;
    private readonly CompositeDisposable _disposables;

    /// <summary>The validity of the state's reinforcement, again whenever the state changes.</summary>
    public ReinforcementValidityProvider(StateStore stateStore)
    {
        _stateStore = stateStore;
        _disposables = new CompositeDisposable();
        // Seeding the subject gives Current and Disks a value before any state is published.
        _result = new BehaviorSubject<ReinforcementValidityResult>(ComputeFromCurrent());
        // Skip(1) drops the first emission and leaves the seed in place. Only a change in one of
        // the six compared members triggers a new computation.
        _disposables.Add(stateStore.State
            .Skip(1)
            .DistinctUntilChanged(static s => (s.MemberType, s.Reinforcement, s.Prestressing, s.SlabReinforcement, s.Geometry, s.Stirrups))
            .Select(Compute)
            .Subscribe(_result.OnNext));
    }

    public IObservable<IReadOnlyList<GeometryProblem>> Problems => _result.Select(r => r.Problems).AsObservable();

    public IReadOnlyList<GeometryProblem> Current => _result.Value.Problems;

    public IReadOnlyList<OccupancyDisk> Disks => _result.Value.Disks;

    private ReinforcementValidityResult ComputeFromCurrent() => Compute(_stateStore.CurrentState);

    /// <summary>
    /// Uses the full environment for the state, and the environment factory runs only when there
    /// are disks to check.
    /// </summary>
    public static ReinforcementValidityResult Compute(ApplicationState state)
        => Validate(state.MemberType, state.Reinforcement, state.Prestressing, state.SlabReinforcement, state.Geometry,
            () => ReinforcementOccupancy.EnvironmentFor(state, 0, null));

    /// <summary>
    /// Checks against the rendered outline polygon without the cage and returns only the problems.
    /// A null rendered outline is passed on to EnvironmentWithoutCage as null.
    /// </summary>
    public static IReadOnlyList<GeometryProblem> ComputeBuildability(
        MemberType memberType, ReinforcementState reinforcement, PrestressingState prestressing,
        SlabReinforcementState slabReinforcement, GeometryState geometry)
        => Validate(memberType, reinforcement, prestressing, slabReinforcement, geometry,
            () => ReinforcementOccupancy.EnvironmentWithoutCage(
                SectionGeometryBuilder.BuildRenderOutline(geometry)?.Polygon, geometry)).Problems;

    private static ReinforcementValidityResult Validate(
        MemberType memberType, ReinforcementState reinforcement, PrestressingState prestressing,
        SlabReinforcementState slabReinforcement, GeometryState geometry, Func<PlacementEnvironment> environment)
    {
        var disks = PairwiseDisks(memberType, reinforcement, prestressing, slabReinforcement, geometry);
        // Smeared slab prestress layers form their own group and are validated apart from the
        // pairwise disks, so the two groups are never compared with each other.
        var smearedDisks = memberType == MemberType.Slab
            ? ReinforcementOccupancy.SlabPrestressLayerDisks(prestressing, geometry.OverallWidth).ToList()
            : new List<OccupancyDisk>();
        // With nothing to check, the result is empty and the environment is never built.
        if (disks.Count == 0 && smearedDisks.Count == 0)
            return new ReinforcementValidityResult(Array.Empty<GeometryProblem>(), Array.Empty<OccupancyDisk>());

        var placementEnvironment = environment();
        var problems = disks.Count == 0
            ? new List<GeometryProblem>()
            : ReinforcementPlacementValidator.Validate(disks, placementEnvironment).ToList();
        if (smearedDisks.Count > 0)
            problems.AddRange(ReinforcementPlacementValidator.Validate(smearedDisks, placementEnvironment));

        IReadOnlyList<OccupancyDisk> mappedDisks = smearedDisks.Count == 0
            ? disks
            : disks.Concat(smearedDisks).ToList();
        return new ReinforcementValidityResult(problems, mappedDisks);
    }

    private static List<OccupancyDisk> PairwiseDisks(MemberType memberType, ReinforcementState reinforcement,
        PrestressingState prestressing, SlabReinforcementState slabReinforcement, GeometryState geometry)
    {
        bool slab = memberType == MemberType.Slab;
        // Slab layer disks are added only for slabs, after the disks from
        // ReinforcementOccupancy.From.
        var disks = ReinforcementOccupancy.From(slab, reinforcement, prestressing).ToList();
        if (slab)
            disks.AddRange(ReinforcementOccupancy.SlabLayerDisks(slabReinforcement, geometry.OverallWidth));
        return disks;
    }

    public void Dispose() => _disposables.Dispose();
}

public sealed record ReinforcementValidityResult(
    IReadOnlyList<GeometryProblem> Problems, IReadOnlyList<OccupancyDisk> Disks);

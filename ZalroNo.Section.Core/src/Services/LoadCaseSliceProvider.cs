using System.Reactive.Linq;
using System.Threading;
using ZalroNo.Desktop.Reactive;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services.Bending;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.LoadCases;
using UnitsNet;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Cuts the capacity surface through the selected ultimate-state combination on demand. A cancelled
/// run yields null instead of an error.
/// </summary>
public class LoadCaseSliceProvider : ILoadCaseSliceProvider
{
  // Share of the surface's extent on each axis within which a case counts as lying on the slice the selected case
  // is cut at.
  private const double SamePlaneTolerance = 0.02;

  // How much gap the position markers on each chart may leave between them, measured against the span that chart
  // actually plots.
  private const double VisibleGapShareOfThePlottedSpan = 0.02;

  private readonly StateStore _stateStore;
  private readonly IChart3DSettingsService _chart3DSettings;
  private readonly INMMPointProvider _nmmPoints;
  private readonly DemandGatedCompute<LoadCaseSlice> _core;

  public IObservable<Computed<LoadCaseSlice>> Slice => _core.Output;

  public Computed<LoadCaseSlice> CurrentSlice => _core.Current;

  public LoadCaseSliceProvider(
    IInteractionSurfaceProvider surfaceProvider,
    ISelectedCaseBendingProvider selectedCaseBending,
    StateStore stateStore,
    IChart3DSettingsService chart3DSettings,
    ILoadCaseSelectionService selectionService,
    INMMPointProvider nmmPoints,
    IConcreteSectionProvider sectionProvider)
  {
    _stateStore = stateStore;
    _chart3DSettings = chart3DSettings;
    _nmmPoints = nmmPoints;

    // Serviceability cases are mapped to null, so selecting one gives no slice rather than cutting
    // the ultimate-state surface at a serviceability load.
    var inputs = Observable.CombineLatest(
      selectionService.SelectedLoadCase
           .Select(lc => lc?.LimitState.IsSls() == true ? null : lc)
           .DistinctUntilChanged(LoadCaseForceComparer.Instance),
      nmmPoints.Points
               .DistinctUntilChanged(NMMPointProjection.ForcesComparer),
      // How much of the section still stands once cracking has set in.
      sectionProvider.Prestress
                     .Select(c => OnceCrackedSection.From(c.Ghost))
                     .DistinctUntilChanged(),
      static (selected, _, onceCracked) => new SliceInputs(selected, onceCracked));

    _core = DemandGatedCompute.Create(
      "SliceProvider",
      surfaceProvider.Surface,
      selectedCaseBending.Bending,
      Computed.Lift(inputs),
      TimeSpan.FromMilliseconds(100),
      ComputeSliceAsync,
      log: PerformanceLogger.LogInfo,
      upstreams: [surfaceProvider, selectedCaseBending]);
  }

  public IDisposable RequestDemand(string reason) => _core.RequestDemand(reason);

  public IDisposable RequestDemandWhile(IObservable<bool> condition, string reason) =>
    _core.RequestDemandWhile(condition, reason);

  private async Task<LoadCaseSlice?> ComputeSliceAsync(
    Interaction3DSurface surface,
    SelectedCaseBending bending,
    SliceInputs? inputs,
    CancellationToken ct)
  {
    var selected = inputs?.Selected;

    if (surface == null || selected == null)
    {
      return null;
    }

    try
    {
      // A cancel before or during the run ends in the catch below, so callers see null, the same
      // as when there is nothing to show.
      return await Task.Run(
          () =>
          {
            using var _ = PerformanceLogger.Time(nameof(LoadCaseSliceProvider) + ".BuildSlice");
            // inputs is non-null here, because selected came from it and was checked.
            return BuildSlice(surface, bending, selected, inputs!.OnceCracked, ct);
          },
          ct);
    }
    catch (OperationCanceledException)
    {
      return null;
    }
  }

  private LoadCaseSlice? BuildSlice(
    Interaction3DSurface surface,
    SelectedCaseBending bending,
    LoadCombinationState selected,
    OnceCrackedSection onceCracked,
    CancellationToken ct)
  {
    // Slice every combination that has results.
    var combinations = _stateStore.CurrentState.GetAllLoadCombinationsWithResults();

    // If the selected case is not among the combinations with results, fall back to the selected case itself.
    var loadCase = combinations.FirstOrDefault(lc => lc.Id == selected.Id) ?? selected;

    ct.ThrowIfCancellationRequested();

    // The emitted points only trigger a rerun; the values are read here from CurrentPoints. Ids
    // must be unique, or ToDictionary throws.
    var outerPointsById = _nmmPoints.CurrentPoints.ToDictionary(p => p.Id);

    // Without a point for the selected case there is nothing to show.
    if (!outerPointsById.TryGetValue(loadCase.Id, out var selectedLoadPoint))
    {
      return null;
    }

    var point = ToLoadPoint(selectedLoadPoint);

    // Three cuts through the surface, each held at one of the load's own values:
    //  N–Mx at the load's own My.
    //  N–My at the load's own Mx.
    //  Mx–My at the load's own N.
    var solvedExact = SolveExactSlice(
      surface,
      ct,
      new InteractionSliceConstraint.ConstantMomentY(Torque.FromKilonewtonMeters(point.My_kNm)),
      (vertex, snapshot) => InteractionPoint.FromEngine(vertex, r => r.M_x.KilonewtonMeters, snapshot));
    var onMy = SolveExactSlice(
      surface,
      ct,
      new InteractionSliceConstraint.ConstantMomentX(Torque.FromKilonewtonMeters(point.Mx_kNm)),
      (vertex, snapshot) => InteractionPoint.FromEngine(vertex, r => r.M_y.KilonewtonMeters, snapshot));
    var onN = SolveExactSlice(
      surface,
      ct,
      new InteractionSliceConstraint.ConstantAxial(Force.FromKilonewtons(point.N_kN)),
      BiaxialPoint.FromEngine);

    ct.ThrowIfCancellationRequested();

    // Each tolerance is 2% of the surface's extent on that axis. For example, N from -2000 to 5000
    // kN gives 7000 × 0.02 = 140 kN.
    var (nTolerance, mxTolerance, myTolerance) = CalculateTolerances(surface);
    var zScale = UtilizationMath.CalculateZScale(surface);
    var warningThreshold = _chart3DSettings.WarningThreshold;
    var failureThreshold = _chart3DSettings.FailureThreshold;
    // Bending results from an earlier selection are ignored until results for this case arrive, so
    // a stale ratio or cracked state never shows for the new case.
    var hasValidCalculationResults =
      bending is not null && bending.LoadCaseId == loadCase.Id ? bending : null;
    var utilizationRatio = hasValidCalculationResults?.Result.UtilizationRatio;

    // The section that still stands once cracked, capped against the section the surface was built from.
    var onceCrackedSection = onceCracked?.Capping(surface.StrainProfiles?.Section);
    var onceCrackedProfiles = onceCrackedSection != null ? new EnvelopeStrainProfileReader(onceCrackedSection) : null;
    // Cracked only when the current case's results say so and a cracked section could be built.
    var cracked =
      hasValidCalculationResults is { CrackedAtTheAnchorage: true } &&
      onceCrackedProfiles != null;

    // Once cracked, the load is read where the capacity marker projection places it on the cracked section.
    var loadPoint = cracked
      ? CapacityMarkerProjection.LoadPoint(point, hasValidCalculationResults!.Result)
      : point;
    // The outline is built whenever cracked profiles exist, even if the section is not cracked;
    // then it is cut at the uncracked point.
    var onceCrackedPoints = onceCrackedProfiles == null ? null : SolveCrackedOutline(onceCrackedProfiles, loadPoint, ct);

    // The capacity planes are cut from the cracked section when it applies, otherwise from the surface's own.
    var capacityProfiles = cracked ? onceCrackedProfiles : surface.StrainProfiles;

    // Capacity-plane slices, one per plot, each cut on its own axis at the value the capacity marker sits at. A plane
    // whose marker would sit on the load's own line gets none.
    var projection = UtilizationMath.TryComputeRay(point, surface, zScale, warningThreshold, failureThreshold);
    var capacityNm = projection == null
      ? null
      : CapacityMarkerProjection.For(projection.SurfaceIntersection, hasValidCalculationResults);

    // The marker is compared with loadPoint, which may be the cracked reading, but the neighbour
    // cases below are matched against the uncracked point.
    var capacityVsMy = capacityNm == null
      ? null
      : SolveCapacityPlane(
        Math.Abs(capacityNm.My_kNm - loadPoint.My_kNm) > myTolerance,
        capacityNm.My_kNm,
        new InteractionSliceConstraint.ConstantMomentY(Torque.FromKilonewtonMeters(capacityNm.My_kNm)),
        (vertex, snapshot) => InteractionPoint.FromEngine(vertex, r => r.M_x.KilonewtonMeters, snapshot));
    var capacityVsMx = capacityNm == null
      ? null
      : SolveCapacityPlane(
        Math.Abs(capacityNm.Mx_kNm - loadPoint.Mx_kNm) > mxTolerance,
        capacityNm.Mx_kNm,
        new InteractionSliceConstraint.ConstantMomentX(Torque.FromKilonewtonMeters(capacityNm.Mx_kNm)),
        (vertex, snapshot) => InteractionPoint.FromEngine(vertex, r => r.M_y.KilonewtonMeters, snapshot));

    ct.ThrowIfCancellationRequested();

    var solvedExactCases = new List<SliceCase>();
    var onMyCases = new List<SliceCase>();
    var onNCases = new List<SliceCase>();

    // If the selected case fell back to itself because it has no results, it is not in this list,
    // so no chart lists it as the loaded case.
    foreach (var combination in combinations)
    {
      // Checked once per case so that an abandoned selection stops early.
      ct.ThrowIfCancellationRequested();

      var isLoadedCase = combination.Id == loadCase.Id;

      // Missing a point means there are no results, so we skip this case entirely.
      if (!outerPointsById.TryGetValue(combination.Id, out var outerPoint))
      {
        continue;
      }

      var outerLoad = ToLoadPoint(outerPoint);
      var loadUtilizationRatio =
        UtilizationMath.TryComputeRatio(outerLoad, surface, zScale);
      // The selected case shows the ratio from its bending results when present; every other case
      // shows the ratio read off the surface. Null stays null through the percent.
      var displayedRatio = isLoadedCase && utilizationRatio != null ? utilizationRatio : loadUtilizationRatio;
      var displayedRatioPercent = displayedRatio * 100;

      // The loaded case is always listed, even when the tolerance shuts out every other case.
      if (isLoadedCase || Math.Abs(outerLoad.My_kNm - point.My_kNm) <= myTolerance)
      {
        // Mx and N lead as this chart's coordinates; the full N, Mx, My follow.
        solvedExactCases.Add(new SliceCase(
          combination.Id,
          combination.Name,
          outerLoad.Mx_kNm,
          outerLoad.N_kN,
          outerLoad.N_kN,
          outerLoad.Mx_kNm,
          outerLoad.My_kNm,
          displayedRatioPercent,
          isLoadedCase,
          combination.LimitState));
      }

      if (isLoadedCase || Math.Abs(outerLoad.Mx_kNm - point.Mx_kNm) <= mxTolerance)
      {
        onMyCases.Add(new SliceCase(
          combination.Id,
          combination.Name,
          outerLoad.My_kNm,
          outerLoad.N_kN,
          outerLoad.N_kN,
          outerLoad.Mx_kNm,
          outerLoad.My_kNm,
          displayedRatioPercent,
          isLoadedCase,
          combination.LimitState));
      }

      if (isLoadedCase || Math.Abs(outerLoad.N_kN - point.N_kN) <= nTolerance)
      {
        onNCases.Add(new SliceCase(
          combination.Id,
          combination.Name,
          outerLoad.Mx_kNm,
          outerLoad.My_kNm,
          outerLoad.N_kN,
          outerLoad.Mx_kNm,
          outerLoad.My_kNm,
          displayedRatioPercent,
          isLoadedCase,
          combination.LimitState));
      }
    }

    // The marker gap is measured against the ring actually on screen: the cracked outline when
    // cracked, otherwise the uncracked N slice.
    IReadOnlyList<IReadOnlyList<BiaxialPoint>> drawn =
      cracked && onceCrackedPoints != null ? onceCrackedPoints.MxMy : onN.Arcs;
    var casesOnPlane = onNCases;

    // The Mx–My capacity plane is only shown where its marker stands visibly apart from the curve already drawn.
    var capacityOnMxMy = capacityNm == null
      ? null
      : SolveCapacityPlane(
        OffTheDrawnRing(drawn, casesOnPlane, capacityNm.Mx_kNm, capacityNm.My_kNm),
        capacityNm.N_kN,
        new InteractionSliceConstraint.ConstantAxial(Force.FromKilonewtons(capacityNm.N_kN)),
        BiaxialPoint.FromEngine);

    ct.ThrowIfCancellationRequested();

    // The curves and their held values come from the load's own point, never from the cracked
    // reading. Only the N cut reports an out-of-range cause.
    return new LoadCaseSlice(
        solvedExact.Arcs,
        onMy.Arcs,
        onN.Arcs,
        point.My_kNm,
        point.Mx_kNm,
        point.N_kN,
        solvedExactCases,
        onMyCases,
        onNCases,
        utilizationRatio,
        solvedExact.ControlPoints,
        onMy.ControlPoints,
        onN.ControlPoints,
        surface.StrainProfiles,
        onN.OutOfRangeCause?.Message,
        capacityVsMy,
        capacityVsMx,
        capacityOnMxMy)
      {
        OnceCracked = onceCrackedPoints,
      };

    CapacityPlane<TPoint>? SolveCapacityPlane<TPoint>(
      bool apart,
      double held,
      InteractionSliceConstraint constraint,
      Func<SolvedEnvelopePoint, SectionSnapshotId, TPoint> toPoint)
    {
      // No plane when the marker is too close or no profiles exist, and none for an empty cut, so
      // nothing empty is drawn.
      if (!apart || capacityProfiles == null)
      {
        return null;
      }

      var arcs = SolveExactSlice(capacityProfiles, ct, constraint, toPoint).Arcs;
      return arcs.Count != 0 ? new CapacityPlane<TPoint>(arcs, held) : null;
    }
  }

  private static CrackedOutline SolveCrackedOutline(
    EnvelopeStrainProfileReader profiles,
    Interaction3DPoint at,
    CancellationToken ct) =>
    new(
      SolveExactSlice(
        profiles,
        ct,
        new InteractionSliceConstraint.ConstantMomentY(Torque.FromKilonewtonMeters(at.My_kNm)),
        (vertex, snapshot) => InteractionPoint.FromEngine(vertex, r => r.M_x.KilonewtonMeters, snapshot)).Arcs,
      SolveExactSlice(
        profiles,
        ct,
        new InteractionSliceConstraint.ConstantMomentX(Torque.FromKilonewtonMeters(at.Mx_kNm)),
        (vertex, snapshot) => InteractionPoint.FromEngine(vertex, r => r.M_y.KilonewtonMeters, snapshot)).Arcs,
      SolveExactSlice(
        profiles,
        ct,
        new InteractionSliceConstraint.ConstantAxial(Force.FromKilonewtons(at.N_kN)),
        BiaxialPoint.FromEngine).Arcs);

  /// <summary>
  ///   Whether the marker at (mx, my) lies further from every drawn arc than a small share of the span the chart
  ///   plots, so that it does not disappear into the curve.
  /// </summary>
  private static bool OffTheDrawnRing(
    IReadOnlyList<IReadOnlyList<BiaxialPoint>> drawn,
    IReadOnlyList<SliceCase> cases,
    double mx,
    double my)
  {
    // Nothing is drawn on the plane, so the marker cannot collide with it.
    if (drawn.All(arc => arc.Count == 0))
    {
      return true;
    }

    // The bounds start at the marker, so the marker's own position is part of the plotted span.
    var xMin = mx;
    var xMax = mx;
    var yMin = my;
    var yMax = my;

    void Extend(double x, double y)
    {
      xMin = Math.Min(xMin, x);
      xMax = Math.Max(xMax, x);
      yMin = Math.Min(yMin, y);
      yMax = Math.Max(yMax, y);
    }

    // The whole curve, not the control points: the nearest arc can run far from all of its own knots.
    var nearest = double.MaxValue;
    foreach (var arc in drawn)
    {
      for (var i = 0; i < arc.Count; i++)
      {
        Extend(arc[i].Mx_kNm, arc[i].My_kNm);
        var (ax, ay) = (arc[i].Mx_kNm, arc[i].My_kNm);
        // The last vertex pairs with itself, so an arc is never closed from its end back to its
        // start.
        var (bx, by) = i + 1 < arc.Count ? (arc[i + 1].Mx_kNm, arc[i + 1].My_kNm) : (ax, ay);
        nearest = Math.Min(nearest, DistanceToSegment(mx, my, ax, ay, bx, by));
      }
    }

    // The cases an arc never passes through: part of the plotted span all the same.
    foreach (var c in cases)
    {
      Extend(c.X, c.Y);
    }

    // The share of the plotted extent on its largest axis.
    var thresholdRadius = VisibleGapShareOfThePlottedSpan * Math.Max(xMax - xMin, yMax - yMin);

    // Strict: if the drawn points and the cases all sit on the marker, the span and the threshold
    // are both 0, and the marker counts as not apart.
    return nearest > thresholdRadius;
  }

  private static double DistanceToSegment(double px, double py, double ax, double ay, double bx, double by)
  {
    var (dx, dy) = (bx - ax, by - ay);
    var lengthSquared = dx * dx + dy * dy;
    // A zero-length segment gives t = 0, the distance to a. The clamp keeps the foot of the
    // perpendicular on the segment.
    var t = lengthSquared == 0 ? 0 : Math.Clamp(((px - ax) * dx + (py - ay) * dy) / lengthSquared, 0, 1);
    var (cx, cy) = (px - (ax + t * dx), py - (ay + t * dy));
    return Math.Sqrt(cx * cx + cy * cy);
  }

  /// <summary>
  /// With no surface points each extent is double.MinValue - double.MaxValue, which overflows to
  /// negative infinity. Then no neighbour counts as on-plane, and every capacity marker counts as
  /// apart.
  /// </summary>
  private static (double N, double Mx, double My) CalculateTolerances(Interaction3DSurface surface)
  {
    var minN = double.MaxValue;
    var maxN = double.MinValue;
    var minMx = double.MaxValue;
    var maxMx = double.MinValue;
    var minMy = double.MaxValue;
    var maxMy = double.MinValue;

    foreach (var station in surface.SurfacePoints)
    {
      foreach (var p in station)
      {
        minN = Math.Min(minN, p.N_kN);
        maxN = Math.Max(maxN, p.N_kN);
        minMx = Math.Min(minMx, p.Mx_kNm);
        maxMx = Math.Max(maxMx, p.Mx_kNm);
        minMy = Math.Min(minMy, p.My_kNm);
        maxMy = Math.Max(maxMy, p.My_kNm);
      }
    }

    return (
      (maxN - minN) * SamePlaneTolerance,
      (maxMx - minMx) * SamePlaneTolerance,
      (maxMy - minMy) * SamePlaneTolerance);
  }

  public void Dispose() => _core.Dispose();

  // A slicing run's inputs change together, so they live together.
  private sealed record SliceInputs(
    LoadCombinationState Selected,
    // What is still standing once cracking has set in.
    OnceCrackedSection OnceCracked);

  // One slicing run over one constraint, with the axial capacity error it raised, if any.
  private sealed record SolvedSlice<TPoint>(
    List<IReadOnlyList<TPoint>> Arcs,
    IReadOnlyList<TPoint> ControlPoints,
    AxialCapacityExceededError? OutOfRangeCause = null)
  {
    /// <summary>
    /// A fresh instance each time, since Arcs is a mutable list.
    /// </summary>
    public static SolvedSlice<TPoint> None => new(new List<IReadOnlyList<TPoint>>(), []);
  }

  /// <summary>
  ///   One slicing run over the surface's strain profiles, projected into the plot's points. Without strain profiles
  ///   there is nothing to slice.
  /// </summary>
  private static LoadCaseSliceProvider.SolvedSlice<TPoint> SolveExactSlice<TPoint>(
    Interaction3DSurface surface,
    CancellationToken ct,
    InteractionSliceConstraint constraint,
    Func<SolvedEnvelopePoint, SectionSnapshotId, TPoint> toPoint)
  {
    // Without profiles the result has no arcs, no control points and no error.
    if (surface.StrainProfiles is not { } profiles)
    {
      return SolvedSlice<TPoint>.None;
    }
    return SolveExactSlice(profiles, ct, constraint, toPoint);
  }

  private static LoadCaseSliceProvider.SolvedSlice<TPoint> SolveExactSlice<TPoint>(
    EnvelopeStrainProfileReader profiles,
    CancellationToken ct,
    InteractionSliceConstraint constraint,
    Func<SolvedEnvelopePoint, SectionSnapshotId, TPoint> toPoint)
  {
    var slice = profiles.Section.GetSlicedInteractionCurve(constraint, ct);

    // The same vertex can appear in several arcs and among the control points; it is projected once and the
    // projection shared.
    var projected = new Dictionary<Object, TPoint>(ReferenceEqualityComparer.Instance);
    TPoint Project(SolvedEnvelopePoint vertex)
    {
      if (projected.TryGetValue(vertex, out var previous))
      {
        return previous;
      }
      var result = toPoint(vertex, profiles.Snapshot);
      projected[vertex] = result;
      return result;
    }

    var arcs = new List<IReadOnlyList<TPoint>>(slice.Arcs.Count);
    foreach (var arc in slice.Arcs)
    {
      var points = new List<TPoint>(arc.Vertices.Count);
      foreach (var vertex in arc.Vertices)
      {
        points.Add(Project(vertex));
      }
      arcs.Add(points);
    }

    var controlPoints = new List<TPoint>(slice.ControlPoints.Count);
    foreach (var vertex in slice.ControlPoints)
    {
      controlPoints.Add(Project(vertex));
    }

    return new SolvedSlice<TPoint>(arcs, controlPoints, slice.OutOfRangeCause);
  }

  private static Interaction3DPoint ToLoadPoint(NMMPoint point) =>
    new(point.N_kN, point.Mx_kNm, point.My_kNm);
}

/*
 * Finds a section's cracked elastic state by collecting its reinforcement geometries and running
 * SolveCore. SolveCore returns one of two outcomes: a converged fixed point or a moment-free axial
 * case. Resolved turns either outcome into a SelfConsistentCrackedResult, calling a field-assembly
 * delegate that differs for reinforced and prestressed sections. EffectiveActions is the shared
 * step that moves external and point actions onto whichever centroid is current. TensorsConverged
 * and IsClose decide when the iteration stops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.Analysis.Diagnostics;
using ZalroNo.Section.Analysis.Services;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.NumericExtensions;
using NetTopologySuite.Geometries;
using UnitsNet;
using Force = UnitsNet.Force;
using Length = UnitsNet.Length;
using Point = ZalroNo.Section.DomainObjects.Geometry.Point;
using Torque = UnitsNet.Torque;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// Solves for a reinforced or prestressed section's own crack line and cracked distribution under <c>N</c>,
/// <c>M_x</c> and <c>M_y</c>, rather than accepting an orientation and a compressed side from outside.
///
/// Starting from the gross elastic stiffness, each iteration integrates the compression zone under the current strain
/// plane, carries the external actions and any prestress point actions to that zone's own centroid, and finds the
/// neutral-axis line from the resulting stiffness (<see cref="NeutralAxisGeometry.Line"/>). The iteration stops once two
/// successive stiffness tensors agree; a two-step oscillation is damped by averaging the last two tensors.
///
/// <para>
/// For a prestressed section, concrete cast after stressing adds its own actions on the uncracked section and its own
/// contribution to the cracked compression zone. A moment-free load has no crack line; it is resolved as a tie carried by
/// the reinforcement alone.
/// </para>
/// </summary>
public static class SelfConsistentCrackedSolver
{
    /// <summary>
    /// Each pass, including the first one from the gross plane, counts toward this bound; once it
    /// is used up, NonConvergenceError is thrown.
    /// </summary>
    private const int MaxIterations = 50;
    /// <summary>
    /// Relative part of IsClose; it is also multiplied by the gross rigidity scale to give the
    /// absolute floor for EI_xy.
    /// </summary>
    private const double RelativeTolerance = 1e-09;
    /// <summary>
    /// Absolute floors let values near zero compare by a fixed margin. For example, EA values of 0
    /// and 5e-7 N count as equal.
    /// </summary>
    private const double AxialFloorNewtons = 1e-06;
    private const double RigidityFloorNewtonMetresSquared = 1e-06;
    private const double CentroidFloorMetres = 1e-06;

    /// <summary>
    /// A plain reinforced section has no prestress point actions and no concrete cast after
    /// stressing, so only the external actions drive the solve.
    /// </summary>
    public static SelfConsistentCrackedResult Solve(ConcreteSection section, Force N, Torque M_x, Torque M_y)
    {
        // Meshed reinforcement comes first, then lumped bars. The same list feeds the
        // compression-zone integration, the tie case and the cracked pieces.
        var reinforcementGeometries = section.MeshedReinforcementGeometries
            .Concat(section.LumpedReinforcementGeometries.Select(r => r.Geom))
            .ToList();
        return Resolved(
            section,
            reinforcementGeometries,
            SolveCore(section, reinforcementGeometries, Array.Empty<PrestressPointAction>(), ConcreteCastAfterStressing.None, N, M_x, M_y),
            (pieces, plane, depth) => AssembleReinforcedField(section, pieces, plane, depth));
    }

    /// <summary>
    /// Uniaxial form: M_y is taken as zero.
    /// </summary>
    public static SelfConsistentCrackedResult Solve(PrestressedSection section, Force N_ext, Torque M_ext)
        => Solve(section, N_ext, M_ext, Torque.Zero);

    /// <summary>
    /// SolveAfresh is passed to the section's CrackedState as a delegate, and the result comes back
    /// through it. Whether the delegate runs on a given call depends on CrackedState.
    /// </summary>
    public static SelfConsistentCrackedResult Solve(PrestressedSection section, Force N_ext, Torque M_x_ext, Torque M_y_ext)
        => section.CrackedState(N_ext, M_x_ext, M_y_ext, () => SolveAfresh(section, N_ext, M_x_ext, M_y_ext));

    private static SelfConsistentCrackedResult SolveAfresh(PrestressedSection section, Force N_ext, Torque M_x_ext, Torque M_y_ext)
    {
        // These point actions are subtracted from N and moved to the current centroid on every
        // pass of EffectiveActions.
        var pointActions = section.PrestressPointActionsOnTransformedSection;
        // Only lumped bars and bonded strands give stiffness here, and meshed reinforcement is not
        // included. Unbonded strands enter later as fixed stresses in AssemblePrestressedField.
        var reinforcementGeometries = section.LumpedReinforcementGeometries.Select(r => r.Geom)
            .Concat(section.BondedStrandGeometries.Select(s => s.Geom))
            .ToList();
        return Resolved(
            section,
            reinforcementGeometries,
            SolveCore(section, reinforcementGeometries, pointActions, section.CastAfterStressing, N_ext, M_x_ext, M_y_ext),
            (pieces, plane, depth) => AssemblePrestressedField(section, pieces, plane, depth));
    }

    /// <summary>
    /// Staged entry point. It returns the converged line and a plane rebuilt from the converged
    /// tensor and actions. There is no tie state to fall back on, so a moment-free load throws.
    /// </summary>
    internal static (NeutralAxisLine, ElasticStrainPlane) SolveWithEachConcreteAtItsOwnStrain(
        ConcreteSection section,
        List<CPGeom> reinforcementGeometries,
        IReadOnlyList<PrestressPointAction> steelActions,
        ConcreteCastAfterStressing eachConcrete,
        Force N_ext,
        Torque M_x_ext,
        Torque M_y_ext)
    {
        // The private base constructor limits the outcomes to the two nested records, so this
        // switch covers every case.
        return SolveCore(section, reinforcementGeometries, steelActions, eachConcrete, N_ext, M_x_ext, M_y_ext) switch
        {
            CrackedFixedPoint.Converged converged =>
                (converged.Line, converged.Tensor.BuildPlane(converged.N, converged.M_x, converged.M_y)),
            CrackedFixedPoint.PureAxial => throw new AnalysisError(
                "Cracked analysis failed: a staged section under a moment-free load has no crack line to solve for, and the staged reading has no tie state.",
                null,
                N_ext.Newtons),
        };
    }

    /// <summary>
    /// Sends a converged outcome to BuildResult and a moment-free outcome to the reinforcement-only
    /// tie.
    /// </summary>
    private static SelfConsistentCrackedResult Resolved(
        ConcreteSection section,
        List<CPGeom> reinforcementGeometries,
        CrackedFixedPoint fixedPoint,
        Func<CrackedPieces, ElasticStrainPlane, Length, StressAnalysisResult> assembleField)
    {
        return fixedPoint switch
        {
            CrackedFixedPoint.Converged converged => BuildResult(
                section, converged.Line, converged.Pieces, converged.Tensor,
                converged.N, converged.M_x, converged.M_y, converged.Iterations, assembleField),
            CrackedFixedPoint.PureAxial pureAxial => ResolvePureAxial(section, reinforcementGeometries, pureAxial.N, assembleField),
        };
    }

    /// <summary>
    /// grout is the concrete cast after stressing. When it is empty, the loop uses pointActions as
    /// they are and the bare compression-zone tensor.
    /// </summary>
    private static CrackedFixedPoint SolveCore(
        ConcreteSection section,
        List<CPGeom> reinforcementGeometries,
        IReadOnlyList<PrestressPointAction> pointActions,
        ConcreteCastAfterStressing grout,
        Force N_ext,
        Torque M_x_ext,
        Torque M_y_ext)
    {
        // The gross centroid stays the point at which the external actions are taken as acting, on
        // every pass.
        var grossProps = section.ElasticProps;
        var gross = new StiffnessTensor(
            grossProps.EA,
            grossProps.ReferencePoint,
            grossProps.EI_xx.Value,
            grossProps.EI_yy.Value,
            grossProps.EI_xy.Value);

        IReadOnlyList<PrestressPointAction> initialActions;
        if (grout.IsEmpty)
        {
            initialActions = pointActions;
        }
        else
        {
            // The cast concrete's actions on the uncracked section are used only for this first
            // gross step. Inside the loop, its actions come from InACrackedSectionUnder.
            initialActions = [.. pointActions, .. grout.ActionsOnTheUncrackedSection];
        }

        // The reference and the centroid are the same point here, so N_ext adds no transfer
        // moment; only the point actions add moment.
        var (N, M_x, M_y) = EffectiveActions(N_ext, M_x_ext, M_y_ext, gross.Centroid, initialActions, gross.Centroid);

        // This is an exact zero test. For example, an external N with no moments and no point
        // actions gives PureAxial.
        if (M_x.NewtonMeters == 0d && M_y.NewtonMeters == 0d)
        {
            // With cast concrete present, the tie force is recomputed from pointActions alone,
            // leaving out its uncracked-section actions.
            return new CrackedFixedPoint.PureAxial(grout.IsEmpty
                ? N
                : EffectiveActions(N_ext, M_x_ext, M_y_ext, gross.Centroid, pointActions, gross.Centroid).N);
        }

        NeutralAxisLine line = NeutralAxisGeometry.Line(gross, N, M_x, M_y) ?? throw DegenerateGeometryError(M_x, M_y);
        ElasticStrainPlane plane = gross.BuildPlane(N, M_x, M_y);
        // EI_xy can sit near zero while the direct rigidities do not. Its floor is therefore tied
        // to the larger of |EI_xx| and |EI_yy| for the gross section, not to its own size.
        double rigidityScale = RigidityScale(gross);

        // The zone is built once and re-integrated under each new plane. It is disposed when the
        // method returns.
        using var compressionZone = new CrackedCompressionZone(section.ConcreteGeometries, reinforcementGeometries);

        // previous and beforePrevious keep the last two tensors, so the loop can detect both
        // convergence and a two-step oscillation.
        StiffnessTensor? previous = null;
        StiffnessTensor? beforePrevious = null;

        for (int iteration = 1; iteration <= MaxIterations; iteration++)
        {
            StiffnessTensor tensor;
            IReadOnlyList<PrestressPointAction> actions;
            // The cast concrete's cracked-section moments are added to the zone's moments before
            // conversion, and its cracked actions are appended to the point actions.
            if (!grout.IsEmpty)
            {
                (tensor, actions) = WithTheGrout(compressionZone.Integrate(plane), pointActions, grout.InACrackedSectionUnder(plane));
            }
            else
            {
                tensor = compressionZone.Integrate(plane).ToTensor();
                actions = pointActions;
            }

            // Example: N_ext = 100 kN, gross centroid Y = 0.3 m and tensor centroid Y = 0.2 m give
            // mx = M_x_ext − 10 kNm.
            var (n, mx, my) = EffectiveActions(N_ext, M_x_ext, M_y_ext, gross.Centroid, actions, tensor.Centroid);

            // The result keeps the line and plane that produced this tensor; no new line is taken
            // from it.
            if (previous is { } last && TensorsConverged(tensor, last, rigidityScale))
            {
                // These copies pin the line and plane that the deferred split delegate will use.
                var splitAt = line;
                var splitPlane = plane;
                // The pieces are the compressed concrete followed by all reinforcement geometries.
                var pieces = CrackedPieces.SplitWhenRead(() =>
                    SelectCompressionConcrete(section.ConcreteGeometries, splitAt, splitPlane)
                        .Concat(reinforcementGeometries)
                        .ToList());
                return new CrackedFixedPoint.Converged(line, pieces, tensor, n, mx, my, iteration);
            }

            // The tensor matches the one two steps back but not the last one, which means it is
            // alternating. It is replaced by the mean of the two, and the actions are recomputed
            // at the averaged centroid. The next pass then compares against this average.
            if (beforePrevious is { } older && TensorsConverged(tensor, older, rigidityScale))
            {
                tensor = Average(tensor, previous!.Value);
                (n, mx, my) = EffectiveActions(N_ext, M_x_ext, M_y_ext, gross.Centroid, actions, tensor.Centroid);
            }

            // The next line comes from the current, possibly averaged, tensor. If no bending
            // direction exists, the method throws.
            NeutralAxisLine nextLine = NeutralAxisGeometry.Line(tensor, n, mx, my) ?? throw DegenerateGeometryError(mx, my);
            beforePrevious = previous;
            previous = tensor;
            // This plane drives the next integration, and the history shifts by one.
            plane = tensor.BuildPlane(n, mx, my);
            line = nextLine;
        }

        // Reached only after MaxIterations passes without a match.
        throw NonConvergenceError(N_ext, M_x_ext, M_y_ext);
    }

    /// <summary>
    /// The moments are summed before conversion, so the centroid and rigidities describe the
    /// combined zone.
    /// </summary>
    private static (StiffnessTensor, IReadOnlyList<PrestressPointAction>) WithTheGrout(
        ElasticMoments compressionZone,
        IReadOnlyList<PrestressPointAction> pointActions,
        (ElasticMoments, IReadOnlyList<PrestressPointAction>) grout)
    {
        StiffnessTensor tensor = (compressionZone + grout.Item1).ToTensor();
        IReadOnlyList<PrestressPointAction> actions = [.. pointActions, .. grout.Item2];
        return (tensor, actions);
    }

    /// <summary>
    /// External actions given about externalReference are moved to centroid. Each point action is
    /// subtracted from N and its moment about centroid is added. Example: a 500 kN action 0.1 m
    /// below the centroid gives n = N_ext − 500 kN and mx += −50 kNm.
    /// </summary>
    private static (Force N, Torque M_x, Torque M_y) EffectiveActions(
        Force N_ext,
        Torque M_x_ext,
        Torque M_y_ext,
        Point externalReference,
        IReadOnlyList<PrestressPointAction> pointActions,
        Point centroid)
    {
        Force n = N_ext;
        Torque mx = M_x_ext - N_ext * (externalReference.Y - centroid.Y);
        Torque my = M_y_ext - N_ext * (externalReference.X - centroid.X);
        foreach (var action in pointActions)
        {
            n -= action.Force;
            mx += action.Force * (action.Location.Y - centroid.Y);
            my += action.Force * (action.Location.X - centroid.X);
        }
        return (n, mx, my);
    }

    /// <summary>
    /// Tie case with no concrete. The result has a zero angle, a line point and centroid at the
    /// bars' centroid, zero iterations, zero depth and zero moments.
    /// </summary>
    private static SelfConsistentCrackedResult ResolvePureAxial(
        ConcreteSection section,
        List<CPGeom> reinforcementGeoms,
        Force N,
        Func<CrackedPieces, ElasticStrainPlane, Length, StressAnalysisResult> assembleField)
    {
        // Raised for an empty list whatever the sign of N.
        if (reinforcementGeoms.Count == 0)
        {
            throw new AnalysisError(
                "Cracked analysis failed: net axial tension with no reinforcement to carry it once the concrete is fully relieved.",
                null,
                N.Newtons);
        }

        // The stiffness comes from the bars alone, and N is applied with no moment about their
        // centroid.
        StiffnessTensor tensor = ElasticMoments.Sum(reinforcementGeoms).ToTensor();
        ElasticStrainPlane plane = tensor.BuildPlane(N, Torque.Zero, Torque.Zero);
        CrackedPieces pieces = CrackedPieces.Tie(reinforcementGeoms);
        StressAnalysisResult field = assembleField(pieces, plane, Length.Zero);
        return new SelfConsistentCrackedResult(
            Angle.Zero, tensor.Centroid, pieces, tensor.EA, tensor.Centroid,
            tensor.EI_xx, tensor.EI_yy, tensor.EI_xy, field, 0, Length.Zero,
            N, Torque.Zero, Torque.Zero);
    }

    /// <summary>
    /// Each concrete geometry is split along the line. A piece is kept only if the strain at its
    /// centroid is above zero, so pieces whose centroid has exactly zero strain are dropped.
    /// </summary>
    private static List<CPGeom> SelectCompressionConcrete(List<CPGeom> concreteGeometries, NeutralAxisLine line, ElasticStrainPlane referencePlane)
    {
        var compression = new List<CPGeom>();
        foreach (var geometry in concreteGeometries)
        {
            // One split is counted per concrete geometry.
            AnalysisWorkScope.CountSplit();
            var (first, second) = geometry.SplitSection(line.Point, line.Theta);
            AddCompressionPieces(first, referencePlane, compression);
            AddCompressionPieces(second, referencePlane, compression);
        }
        return compression;
    }

    private static void AddCompressionPieces(List<CPGeom> pieces, ElasticStrainPlane plane, List<CPGeom> compression)
    {
        foreach (var piece in pieces)
        {
            if (plane.StrainAt(piece.Centroid.X.Meters, piece.Centroid.Y.Meters) > 0d)
            {
                compression.Add(piece);
            }
        }
    }

    private static SelfConsistentCrackedResult BuildResult(
        ConcreteSection section,
        NeutralAxisLine line,
        CrackedPieces pieces,
        StiffnessTensor tensor,
        Force N,
        Torque M_x,
        Torque M_y,
        int iterations,
        Func<CrackedPieces, ElasticStrainPlane, Length, StressAnalysisResult> assembleField)
    {
        ElasticStrainPlane plane = tensor.BuildPlane(N, M_x, M_y);
        // Only the depth from the returned pair is used.
        Length depth = NeutralAxisGeometry.DepthFromCompressionFace(section, line, plane).Item1;
        StressAnalysisResult field = assembleField(pieces, plane, depth);
        return new SelfConsistentCrackedResult(
            line.Theta, line.Point, pieces, tensor.EA, tensor.Centroid,
            tensor.EI_xx, tensor.EI_yy, tensor.EI_xy, field, iterations, depth,
            N, M_x, M_y);
    }

    /// <summary>
    /// Returns (false, 0) for a known tie. Otherwise it scans the exterior vertices of meshed
    /// concrete for the most compressive stress, taken as −E·strain. Example: E = 30 GPa and strain
    /// 1e-4 give −3 MPa.
    /// </summary>
    private static (bool, double)? CrackedFastSummary(IReadOnlyCollection<CPGeom> concreteGeometries, CrackedPieces pieces, ElasticStrainPlane plane)
    {
        if (pieces.IsKnownTie)
        {
            return (false, 0d);
        }

        bool found = false;
        double minStress = 0d;
        foreach (var geometry in concreteGeometries)
        {
            if (!geometry.Material.IsMeshed || geometry.Material is not Concrete concrete)
            {
                continue;
            }

            double modulus = concrete.ElasticModulus.Pascals;
            CoordinateSequence ring = geometry.Polygon.ExteriorRing.CoordinateSequence;
            // NetTopologySuite rings repeat their first vertex at the end, so the last one is
            // skipped; Max keeps an empty ring at zero.
            int vertexCount = Math.Max(0, ring.Count - 1);
            for (int i = 0; i < vertexCount; i++)
            {
                double strain = plane.StrainAt(ring.GetX(i), ring.GetY(i));
                if (strain > 0d)
                {
                    double stress = -(modulus * strain);
                    if (!found || stress < minStress)
                    {
                        found = true;
                        minStress = stress;
                    }
                }
            }
        }

        // Returns null when no vertex is compressed or the minimum stress is not below −1e-06 Pa.
        // A NaN minimum also gives null.
        if (!found || !(minStress < -1e-06))
        {
            return null;
        }
        return (true, minStress);
    }

    /// <summary>
    /// The concrete comes from the cracked pieces and the bars are lumped; there are no strands,
    /// and all stresses are linear elastic under the converged plane.
    /// </summary>
    private static StressAnalysisResult AssembleReinforcedField(ConcreteSection section, CrackedPieces pieces, ElasticStrainPlane plane, Length neutralAxisDepth)
    {
        return StressFieldAssembler.Assemble(
            () => pieces.Geometries.Where(x => x.Material.IsMeshed && x.Material is Concrete).ToList(),
            section.LumpedReinforcementGeometries,
            Array.Empty<StrandGeometry>(),
            section.ConcreteGeometries,
            StressFieldRules.LinearElastic(new StrainField(plane.StrainAt)),
            section.GetAnalysisSection,
            true,
            neutralAxisDepth,
            CrackedFastSummary(section.ConcreteGeometries, pieces, plane));
    }

    /// <summary>
    /// Two rules are used. Concrete cast after stressing takes the plane strain minus its strain at
    /// stressing, chosen per piece by HoldsTheWholeOf. The fast summary reads plane strain only, so
    /// it is supplied only when there is no such concrete.
    /// </summary>
    private static StressAnalysisResult AssemblePrestressedField(PrestressedSection section, CrackedPieces pieces, ElasticStrainPlane plane, Length neutralAxisDepth)
    {
        ConcreteCastAfterStressing castAfterStressing = section.CastAfterStressing;
        StressFieldRule member = section.LinearElasticStressFieldRule(new StrainField(plane.StrainAt));
        StressFieldRule cast = section.LinearElasticStressFieldRule(new StrainField(
            (x, y) => plane.StrainAt(x, y) - castAfterStressing.StrainAtStressing(x, y)));

        StressAnalysisResult result = StressFieldAssembler.Assemble(
            () => pieces.Geometries.Where(x => x.Material.IsMeshed && x.Material is Concrete).ToList(),
            section.LumpedReinforcementGeometries,
            section.BondedStrandGeometries,
            section.ConcreteGeometries,
            piece => castAfterStressing.HoldsTheWholeOf(piece) ? cast : member,
            section.GetAnalysisSection,
            true,
            neutralAxisDepth,
            castAfterStressing.IsEmpty ? CrackedFastSummary(section.ConcreteGeometries, pieces, plane) : null);

        // When Grout is not empty, only the concrete field is rebuilt, with the cast drawn in; the
        // other parts carry over unchanged.
        if (!section.Grout.IsEmpty)
        {
            result = new StressAnalysisResult(
                result.ConcreteStressField.WithTheCastDrawn(() => section.Grout.DrawnInTheCrackedSectionUnder(new StrainField(plane.StrainAt))),
                result.LumpedReinforcementStresses,
                result.StrandStresses,
                result.NeutralAxisDepth);
        }

        // Unbonded strands take their PrestressStress unchanged, appended after the bonded strand
        // stresses.
        var unbondedStrands = section.UnbondedStrandGeometries;
        if (unbondedStrands.Count == 0)
        {
            return result;
        }

        var strandStresses = result.StrandStresses.GetAll().ToList();
        foreach (var strand in unbondedStrands)
        {
            strandStresses.Add(new ReinforcementStress(strand.Centroid, strand.Material.PrestressStress, strand.Geom));
        }
        return new StressAnalysisResult(
            result.ConcreteStressField,
            result.LumpedReinforcementStresses,
            new ReinforcementStresses(strandStresses),
            result.NeutralAxisDepth);
    }

    /// <summary>
    /// All six components must agree. EA and the direct rigidities use fixed floors, while EI_xy
    /// uses the scaled floor.
    /// </summary>
    private static bool TensorsConverged(StiffnessTensor a, StiffnessTensor b, double rigidityScale)
    {
        return IsClose(a.EA.Newtons, b.EA.Newtons, AxialFloorNewtons)
            && IsClose(a.EI_xx, b.EI_xx, RigidityFloorNewtonMetresSquared)
            && IsClose(a.EI_yy, b.EI_yy, RigidityFloorNewtonMetresSquared)
            && IsClose(a.EI_xy, b.EI_xy, RelativeTolerance * rigidityScale)
            && IsClose(a.Centroid.X.Meters, b.Centroid.X.Meters, CentroidFloorMetres)
            && IsClose(a.Centroid.Y.Meters, b.Centroid.Y.Meters, CentroidFloorMetres);
    }

    /// <summary>
    /// Example: 2.0e7 and 2.0e7 + 0.01 differ by less than the relative bound of 0.02, so they
    /// count as close.
    /// </summary>
    private static bool IsClose(double a, double b, double absoluteFloor)
        => Math.Abs(a - b) <= Math.Max(absoluteFloor, RelativeTolerance * Math.Max(Math.Abs(a), Math.Abs(b)));

    private static double RigidityScale(StiffnessTensor gross)
        => Math.Max(Math.Abs(gross.EI_xx), Math.Abs(gross.EI_yy));

    /// <summary>
    /// Component-wise mean, used to damp the alternation between two tensors.
    /// </summary>
    private static StiffnessTensor Average(StiffnessTensor a, StiffnessTensor b)
    {
        return new StiffnessTensor(
            ((a.EA.Newtons + b.EA.Newtons) / 2d).Newtons(),
            new Point((a.Centroid.X + b.Centroid.X) / 2d, (a.Centroid.Y + b.Centroid.Y) / 2d),
            (a.EI_xx + b.EI_xx) / 2d,
            (a.EI_yy + b.EI_yy) / 2d,
            (a.EI_xy + b.EI_xy) / 2d);
    }

    /// <summary>
    /// The error is logged here and returned, and the caller throws it.
    /// </summary>
    private static AnalysisError DegenerateGeometryError(Torque M_x, Torque M_y)
    {
        string message = $"Cracked analysis failed: the cracked-zone tangent properties produced no bending "
            + $"direction for M_x={M_x.KilonewtonMeters:F2} kNm, M_y={M_y.KilonewtonMeters:F2} kNm "
            + "(a degenerate mid-solve geometry), so no neutral-axis line could be found.";
        AnalysisLog.Error(message, null, null, null);
        return new AnalysisError(message);
    }

    /// <summary>
    /// Only N is passed to the non-convergence log; the moments appear in the message alone.
    /// </summary>
    private static AnalysisError NonConvergenceError(Force N, Torque M_x, Torque M_y)
    {
        string message = $"Cracked analysis failed to converge: the crack-zone iteration did not stabilize within {MaxIterations} iterations for N={N.Kilonewtons:F1} kN, M_x={M_x.KilonewtonMeters:F1} kNm, "
            + $"M_y={M_y.KilonewtonMeters:F1} kNm.";
        AnalysisLog.NonConvergence("SelfConsistentCrackedSolver.Solve", N.Newtons, null, null);
        return new AnalysisError(message, null, N.Newtons);
    }

    /// <summary>
    /// The private constructor lets only the nested records derive, which keeps the outcome set
    /// closed.
    /// </summary>
    private abstract record CrackedFixedPoint
    {
        private CrackedFixedPoint()
        {
        }

        /// <summary>
        /// Holds the line and pieces from the converged pass, its tensor, the actions moved to that
        /// tensor's centroid, and the pass count.
        /// </summary>
        public sealed record Converged(
            NeutralAxisLine Line,
            CrackedPieces Pieces,
            StiffnessTensor Tensor,
            Force N,
            Torque M_x,
            Torque M_y,
            int Iterations) : CrackedFixedPoint;

        /// <summary>
        /// N here is the moment-free axial force that the reinforcement tie must carry.
        /// </summary>
        public sealed record PureAxial(Force N) : CrackedFixedPoint;
    }
}

using ZalroNo.Section.Analysis.Services;
using ZalroNo.Section.DomainObjects.Extensions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using ZalroNo.Section.NumericExtensions;
using MathNet.Numerics.LinearAlgebra;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Union;
using System;
using System.Collections.Generic;
using System.Linq;
using Polygon = NetTopologySuite.Geometries.Polygon;
using Point = ZalroNo.Section.DomainObjects.Geometry.Point;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// The concrete cast after stressing — the grout in the ducts and, where asked for, the topping — meshed into
/// triangles, each carrying the strain it held at stressing.
/// </summary>
internal sealed class ConcreteCastAfterStressing
{
    private const double SliverArea_m2 = 1e-12;

    /// <summary>
    /// Parameters 0.5 ∓ 0.5/√3, about 0.2113 and 0.7887 along a segment of unit length.
    /// </summary>
    private static readonly double[] GaussLegendreTwoPoints = [0.5 - 0.5 / Math.Sqrt( 3 ), 0.5 + 0.5 / Math.Sqrt( 3 )];

    /// <summary>A cast with no concrete at all.</summary>
    public static ConcreteCastAfterStressing None { get; } = new( [], (_, _) => 0, topping: null,
        region: Polygon.Empty );

    private readonly CastTriangle[] _triangles;
    private readonly StrainField? _strainAtStressing;

    /// <summary>The poured topping, where the cast holds one.</summary>
    private readonly Geometry? _topping;

    /// <summary>Everything the cast fills.</summary>
    private readonly Geometry _region;

    private ConcreteCastAfterStressing( CastTriangle[] triangles, StrainField? strainAtStressing,
        Geometry? topping, Geometry region )
    {
        _triangles = triangles;
        _strainAtStressing = strainAtStressing;
        _topping = topping;
        _region = region;
        // The actions are formed once, here, from the triangles.
        ActionsOnTheUncrackedSection = OffsetActions( triangles );
    }

    /// <summary>True when the cast holds no triangles.</summary>
    public bool IsEmpty => _triangles.Length == 0;

    /// <summary>The triangles the cast is meshed into.</summary>
    public IReadOnlyList<CastTriangle> Triangles => _triangles;

    /// <summary>
    /// The concrete's own strain at stressing as axial actions, one per Gauss point of each triangle.
    /// </summary>
    public IReadOnlyList<PrestressPointAction> ActionsOnTheUncrackedSection { get; }

    /// <summary>The concrete's own strain at <paramref name="x_Meters"/>,<paramref name="y_Meters"/> at stressing.</summary>
    public double StrainAtStressing( double x_Meters, double y_Meters )
        => (_strainAtStressing ?? throw new InvalidOperationException(
            "Each concrete of a staged section is held at its own strain, so the cast has no one strain at stressing."
            ))( x_Meters, y_Meters );

    /// <summary>
    /// Whether <paramref name="piece"/> is concrete lying within the cast's topping. Always false when the cast holds
    /// no topping.
    /// </summary>
    public bool HoldsTheWholeOf( ZalroNo.Section.DomainObjects.Geometry.CPGeom piece )
        => _topping is { } topping
            && piece.Material is Concrete
            && topping.Contains( piece.Polygon.InteriorPoint );

    /// <summary>
    /// The cast held by the grout in the section's ducts.
    /// </summary>
    public static ConcreteCastAfterStressing GroutIn( CompoundGeometry section, PrestressAppliedTo appliedTo, StrainField strainAtStressing )
        => In( section, appliedTo, strainAtStressing, withTheTopping: false );

    /// <summary>
    /// The cast held by the grout in the section's ducts and, for a precast member, by the topping poured over it.
    /// </summary>
    public static ConcreteCastAfterStressing GroutAndToppingIn( CompoundGeometry section, PrestressAppliedTo appliedTo, StrainField strainAtStressing )
        => In( section, appliedTo, strainAtStressing, withTheTopping: true );

    private static ConcreteCastAfterStressing In(
        CompoundGeometry section, PrestressAppliedTo appliedTo, StrainField strainAtStressing, bool withTheTopping )
    {
        // Only a precast before its topping honours withTheTopping. A section prestressed as
        // itself has no cast.
        var (ductHoledSection, withTheToppingArg) = appliedTo switch
        {
            PrestressAppliedTo.ThisSection => (null, false),
            PrestressAppliedTo.ThisSectionWithItsDuctsOpen open => (open.DuctHoledSection, false),
            PrestressAppliedTo.ThePrecastBeforeItsTopping precast => (precast.Precast, withTheTopping),
        };
        if (ductHoledSection == null)
        {
            return None;
        }
        List<CPGeom> pouredSideGeometries = ductHoledSection.Geometries.Where( g => g.Material is Concrete ).ToList();
        // The holes in the concrete of the duct-holed section are the ducts. Their overlap with
        // the section's concrete is the grout.
        List<Polygon> pouredConcreteHoleAllowance =
            pouredSideGeometries.SelectMany( g => g.Polygon.Holes.Select(
                hole => g.Polygon.Factory.CreatePolygon( hole ) ) ).ToList();
        // The shells of the precast concrete are unioned with their holes filled. Subtracting this
        // outline from the section then leaves only the topping, not the ducts.
        Geometry? topping = withTheToppingArg && pouredSideGeometries.Count > 0
            ? UnaryUnionOp.Union( [..pouredSideGeometries.Select(g => g.Polygon.Factory.CreatePolygon(g.Polygon.Shell))] )
            : null;
        List<CastTriangle> triangles = [];
        List<Geometry> groutRegions = [];
        List<Geometry> toppingRegions = [];
        foreach (CPGeom geometry in section.Geometries)
        {
            if (geometry.Material is not Concrete concrete)
            {
                continue;
            }
            foreach (Polygon hole in pouredConcreteHoleAllowance)
            {
                AddRegions( hole.Intersection( geometry.Polygon ), concrete, strainAtStressing, triangles, groutRegions );
            }
            if (topping != null)
            {
                AddRegions( geometry.Polygon.Difference( topping ), concrete, strainAtStressing, triangles, toppingRegions );
            }
        }
        if (triangles.Count == 0)
        {
            return None;
        }
        // This union of the topping pieces is what HoldsTheWholeOf tests against.
        Geometry? growth = toppingRegions.Count == 0 ? null : UnaryUnionOp.Union( toppingRegions );
        return new( triangles.ToArray(), strainAtStressing, growth,
            region: UnaryUnionOp.Union( [..groutRegions.Concat( toppingRegions )] ) );
    }

    /// <summary>
    /// A cast of several concretes, each meshed over its own polygon and held at its own strain at stressing.
    /// </summary>
    internal static ConcreteCastAfterStressing OfEachConcrete( IEnumerable<(CPGeom Geometry, StrainField)> concrete )
    {
        List<CastTriangle> triangles = [];
        List<Geometry> regions = [];
        foreach (var (geometry, strainAtStressing) in concrete)
        {
            // Each piece must be concrete, or the cast throws.
            AddRegions( geometry.Polygon, (Concrete)geometry.Material, strainAtStressing, triangles, regions );
        }
        // There is no single strain at stressing, so StrainAtStressing throws for such a cast. The
        // union of no regions is null, hence the empty polygon.
        return new( triangles.ToArray(), strainAtStressing: null, topping: null,
            region: UnaryUnionOp.Union( regions ) ?? Polygon.Empty );
    }

    /// <summary>Meshes every polygon of <paramref name="filled"/> larger than <see cref="SliverArea_m2"/>.</summary>
    private static void AddRegions(
        Geometry filled, Concrete concrete, StrainField strainAtStressing, List<CastTriangle> triangles, List<Geometry> regions )
    {
        for (int i = 0; i < filled.NumGeometries; i++)
        {
            // An overlay can return lines or points, and sliver polygons of 1e-12 m² or less are
            // not meshed.
            if (filled.GetGeometryN( i ) is not Polygon region || region.Area <= SliverArea_m2)
            {
                continue;
            }
            AddTriangles( region, concrete, strainAtStressing, triangles );
            regions.Add( region );
        }
    }

    private static void AddTriangles( Polygon region, Concrete concrete, StrainField strainAtStressing, List<CastTriangle> triangles )
    {
        foreach (var triangle in TriangulationService.TriangulateUnrefined( region.ToTriangleNetPolygon() ).Triangles)
        {
            var v0 = triangle.GetVertex( 0 );
            var v1 = triangle.GetVertex( 1 );
            var v2 = triangle.GetVertex( 2 );
            // This is twice the signed area. Corners are reordered counter-clockwise so that this
            // Jacobian stays positive in GaussPoints and GradientOver. A triangle with zero cross
            // product has no area and is dropped.
            double cross = (v1.X - v0.X) * (v2.Y - v0.Y) - (v2.X - v0.X) * (v1.Y - v0.Y);
            if (cross > 0)
            {
                triangles.Add( new( concrete, v0.X, v0.Y, v1.X, v1.Y, v2.X, v2.Y, strainAtStressing ) );
            }
            else if (cross < 0)
            {
                triangles.Add( new( concrete, v0.X, v0.Y, v2.X, v2.Y, v1.X, v1.Y, strainAtStressing ) );
            }
        }
    }

    private static IReadOnlyList<PrestressPointAction> OffsetActions( CastTriangle[] triangles )
    {
        List<PrestressPointAction> actions = new( 3 * triangles.Length );
        foreach (var triangle in triangles)
        {
            // Each action is E times the strain at stressing times the Gauss weight at that point.
            double elasticModulus = triangle.Material.ElasticModulus.Pascals;
            foreach (var gauss in GaussPoints( triangle.X0, triangle.Y0, triangle.X1, triangle.Y1, triangle.X2, triangle.Y2 ))
            {
                actions.Add( new(
                    Force: UnitsNet.Force.FromNewtons( elasticModulus
                        * triangle.StrainAtStressing( gauss.x, gauss.y ) * gauss.w ),
                    Location: new( gauss.x.Meters(), gauss.y.Meters() ) ) );
            }
        }
        return actions;
    }

    /// <summary>
    /// The axial actions of the cast where, under <paramref name="strain"/> less <paramref name="prestressShare"/> of
    /// the strain at stressing, it lies below its cracking strain.
    /// </summary>
    public IReadOnlyList<PrestressPointAction> ActionsWhereItCrackedUnder( StrainField strain, double prestressShare )
    {
        List<PrestressPointAction> actions = [];
        Span<double> x = stackalloc double[4], y = stackalloc double[4];
        Span<double> here = stackalloc double[4];
        Span<double> clipX = stackalloc double[4], clipY = stackalloc double[4], clipValue = stackalloc double[4];
        foreach (var triangle in _triangles)
        {
            double crackingStrain = CrackingStrainOf( triangle.Material );
            Corners( triangle, x, y );
            for (int i = 0; i < 3; i++)
            {
                // Only prestressShare of the strain at stressing is taken off here, whereas the
                // drawings take off all of it.
                here[i] = strain( x[i], y[i] ) - prestressShare * triangle.StrainAtStressing( x[i], y[i] );
            }
            // A triangle wholly at or above the cracking strain has no cracked part and gives no
            // actions.
            if (Math.Min( here[0], Math.Min( here[1], here[2] ) ) >= crackingStrain)
            {
                continue;
            }
            // This keeps the part below the cracking strain. A triangle cut by one straight line
            // keeps at most four corners, which is why the spans hold four.
            int n = LinearTriangularElement.ClipPolygon( x, y, here, 3, crackingStrain, keepAtOrAbove: false, clipX, clipY, clipValue );
            double elasticModulus = triangle.Material.ElasticModulus.Pascals;
            // A triangle cut by a line stays convex, so fanning from the first corner covers it.
            // With fewer than three corners no sub-triangle is formed.
            for (int i = 1; i + 1 < n; i++)
            {
                foreach (var gauss in GaussPoints( x[0], y[0], x[i], y[i], x[i + 1], y[i + 1] ))
                {
                    double strainHere = strain( gauss.x, gauss.y ) - prestressShare * triangle.StrainAtStressing( gauss.x, gauss.y );
                    actions.Add( new(
                        Force: UnitsNet.Force.FromNewtons( elasticModulus * strainHere * gauss.w ),
                        Location: new( gauss.x.Meters(), gauss.y.Meters() ) ) );
                }
            }
        }
        return actions;
    }

    /// <summary>
    /// The cast's stress field under <paramref name="strain"/>, held down to each concrete's cracking strain.
    /// </summary>
    public CastFieldDrawing DrawnInTheUncrackedSectionUnder( StrainField strain ) =>
        DrawnUnder( strain, lowestStrainHeld: CrackingStrainOf );

    /// <summary>
    /// The cast's stress field under <paramref name="strain"/>, held down to zero strain.
    /// </summary>
    public CastFieldDrawing DrawnInTheCrackedSectionUnder( StrainField strain ) =>
        DrawnUnder( strain, lowestStrainHeld: _ => 0 );

    /// <summary>The stress field over the cast's triangles, held down to <paramref name="lowestStrainHeld"/> per concrete.</summary>
    private CastFieldDrawing DrawnUnder( StrainField strain, Func<Concrete, double> lowestStrainHeld )
    {
        List<FieldTriangle> triangles = new( _triangles.Length );
        bool crackedSomewhere = false;
        Span<double> x = stackalloc double[4], y = stackalloc double[4];
        Span<double> clipped = stackalloc double[4];
        Span<double> clipX = stackalloc double[4], clipY = stackalloc double[4], clipValue = stackalloc double[4];

        foreach (CastTriangle triangle in _triangles)
        {
            double lowest = lowestStrainHeld( triangle.Material );
            Corners( triangle, x, y );
            for (int i = 0; i < 3; i++)
            {
                clipped[i] = strain( x[i], y[i] ) - triangle.StrainAtStressing( x[i], y[i] );
            }
            // The strain is linear over the triangle, so its lowest value lies at a corner.
            crackedSomewhere |= Math.Min( clipped[0], Math.Min( clipped[1], clipped[2] ) ) < lowest;
            int n = LinearTriangularElement.ClipPolygon( x, y, clipped, 3, lowest, keepAtOrAbove: true, clipX, clipY, clipValue );
            double elasticModulus = triangle.Material.ElasticModulus.Pascals;
            for (int i = 1; i + 1 < n; i++)
            {
                // The stress is drawn as −E times the strain. Compression, which is positive
                // strain here, therefore draws negative.
                triangles.Add( new(
                    new FieldVertex( x[0], y[0], -elasticModulus * clipped[0] ),
                    new FieldVertex( x[i], y[i], -elasticModulus * clipped[i] ),
                    new FieldVertex( x[i + 1], y[i + 1], -elasticModulus * clipped[i + 1] ) ) );
            }
        }
        return new( _region, triangles, crackedSomewhere );
    }

    /// <summary>The largest difference between the strains of two planes at the cast's corners.</summary>
    public double LargestStrainDifference( ElasticStrainPlane a, ElasticStrainPlane b )
    {
        // An empty cast gives zero.
        double largest = 0;
        foreach (var triangle in _triangles)
        {
            largest = Math.Max( largest, Math.Abs( a.StrainAt( triangle.X0, triangle.Y0 ) - b.StrainAt( triangle.X0, triangle.Y0 ) ) );
            largest = Math.Max( largest, Math.Abs( a.StrainAt( triangle.X1, triangle.Y1 ) - b.StrainAt( triangle.X1, triangle.Y1 ) ) );
            largest = Math.Max( largest, Math.Abs( a.StrainAt( triangle.X2, triangle.Y2 ) - b.StrainAt( triangle.X2, triangle.Y2 ) ) );
        }
        return largest;
    }

    /// <summary>
    /// The cast's correction to the elastic moments of a cracked section under <paramref name="plane"/>: the area in
    /// compression beyond the strain at stressing less the area in compression under the plane alone, together with
    /// the axial actions of the strain at stressing over the first of them.
    /// </summary>
    public (ElasticMoments Moments, IReadOnlyList<PrestressPointAction> Actions) InACrackedSectionUnder( ElasticStrainPlane plane )
    {
        ElasticMoments moments = default;
        List<PrestressPointAction> actions = new( 3 * _triangles.Length );
        Span<double> x = stackalloc double[4], y = stackalloc double[4];
        Span<double> strain = stackalloc double[4];
        Span<double> clipX = stackalloc double[4], clipY = stackalloc double[4], clipValue = stackalloc double[4];
        foreach (var triangle in _triangles)
        {
            double elasticModulus = triangle.Material.ElasticModulus.Pascals;
            Corners( triangle, x, y );
            for (int i = 0; i < 3; i++)
            {
                strain[i] = plane.StrainAt( x[i], y[i] ) - triangle.StrainAtStressing( x[i], y[i] );
            }
            int n = LinearTriangularElement.ClipPolygon( x, y, strain, 3, 0, keepAtOrAbove: true, clipX, clipY, clipValue );
            // These moments are taken about the triangle's first corner. The same origin is used
            // for the carried area below, so the two can be subtracted before ElasticMoments.Of
            // shifts them back.
            var own = PolygonSecondMoments.RingMoments( x[..n], y[..n], triangle.X0, triangle.Y0 );
            for (int i = 1; i + 1 < n; i++)
            {
                foreach ((double gx, double gy, double gw) in GaussPoints( x[0], y[0], x[i], y[i], x[i + 1], y[i + 1] ))
                {
                    actions.Add( new(
                        Force: UnitsNet.Force.FromNewtons( elasticModulus * triangle.StrainAtStressing( gx, gy ) * gw ),
                        Location: new( gx.Meters(), gy.Meters() ) ) );
                }
            }
            // x and y are laid again from the triangle because the first clip rewrote them in
            // place. The second clip must start from the whole triangle.
            Corners( triangle, x, y );
            for (int i = 0; i < 3; i++)
            {
                strain[i] = plane.StrainAt( x[i], y[i] );
            }
            n = LinearTriangularElement.ClipPolygon( x, y, strain, 3, 0, keepAtOrAbove: true, clipX, clipY, clipValue );
            var carried = PolygonSecondMoments.RingMoments( x[..n], y[..n], triangle.X0, triangle.Y0 );
            // The correction is E times the area compressed beyond the strain at stressing, less
            // the area compressed under the plane alone.
            moments += ElasticMoments.Of( own - carried, elasticModulus, triangle.X0, triangle.Y0 );
        }
        return (moments, actions);
    }

    /// <summary>The corners of the cast's area in compression beyond the strain at stressing under <paramref name="plane"/>.</summary>
    public List<Point> CompressedCorners( ElasticStrainPlane plane )
    {
        List<Point> corners = [];
        Span<double> x = stackalloc double[4], y = stackalloc double[4];
        Span<double> strain = stackalloc double[4];
        Span<double> clipX = stackalloc double[4], clipY = stackalloc double[4], clipValue = stackalloc double[4];
        foreach (var triangle in _triangles)
        {
            Corners( triangle, x, y );
            for (int i = 0; i < 3; i++)
            {
                strain[i] = plane.StrainAt( x[i], y[i] ) - triangle.StrainAtStressing( x[i], y[i] );
            }
            int n = LinearTriangularElement.ClipPolygon( x, y, strain, 3, 0, keepAtOrAbove: true, clipX, clipY, clipValue );
            // Corners on edges shared by two triangles are listed once per triangle.
            for (int i = 0; i < n; i++)
            {
                corners.Add( new( x[i].Meters(), y[i].Meters() ) );
            }
        }
        return corners;
    }

    /// <summary>
    /// The cast's correction to the section forces at the ultimate limit state: the concrete's law read at the strain
    /// beyond the strain at stressing, less the same law read at the plane's own strain.
    /// </summary>
    public SectionForces UltimateCorrection( UltimateAnalysisContext ctx )
    {
        var plane = ctx.Plane;
        SectionForceSumsInBaseUnits sums = default;
        Span<double> aboveZero = stackalloc double[3];
        Span<double> surplus = stackalloc double[3];
        foreach (var triangle in _triangles)
        {
            var law = ctx.ConcreteLaw( triangle.Material.UltimateStressStrainProfile );
            aboveZero[0] = plane.StrainAt( triangle.X0, triangle.Y0 );
            aboveZero[1] = plane.StrainAt( triangle.X1, triangle.Y1 );
            aboveZero[2] = plane.StrainAt( triangle.X2, triangle.Y2 );
            surplus[0] = aboveZero[0] - triangle.StrainAtStressing( triangle.X0, triangle.Y0 );
            surplus[1] = aboveZero[1] - triangle.StrainAtStressing( triangle.X1, triangle.Y1 );
            surplus[2] = aboveZero[2] - triangle.StrainAtStressing( triangle.X2, triangle.Y2 );
            // A rectangular block has a single plateau stress above its threshold. It is added for
            // the strain beyond stressing and taken off for the plane's own strain, each at the
            // centroid of the area at or above the threshold.
            if (law is RectangularStressBlock block)
            {
                AddPlateau( triangle, surplus, block.ThresholdStrain, block.PlateauStress.Pascals, plane, ref sums );
                AddPlateau( triangle, aboveZero, block.ThresholdStrain, -block.PlateauStress.Pascals, plane, ref sums );
            }
            else
            {
                AddKinkBands( triangle, surplus, law, StrainRead.OfTheGrout, plane, ref sums );
                AddKinkBands( triangle, aboveZero, law, StrainRead.OfTheMember, plane, ref sums );
            }
        }
        return sums.Forces;
    }

    /// <summary>
    /// Adds the rectangular block's plateau stress over the part of the triangle at or above <paramref name="threshold"/>.
    /// </summary>
    private static void AddPlateau(
        CastTriangle t, ReadOnlySpan<double> strain, double threshold, double stress_Pascals, UltimateStrainPlane plane, ref SectionForceSumsInBaseUnits sums )
    {
        // If no corner reaches the threshold, the strain is linear over the triangle and so no
        // part of it can reach the threshold.
        if (Math.Max( strain[0], Math.Max( strain[1], strain[2] ) ) < threshold)
        {
            return;
        }
        Span<double> polygonX = stackalloc double[4], polygonY = stackalloc double[4], polygonStrain = stackalloc double[4];
        polygonX[0] = t.X0; polygonY[0] = t.Y0; polygonStrain[0] = strain[0];
        polygonX[1] = t.X1; polygonY[1] = t.Y1; polygonStrain[1] = strain[1];
        polygonX[2] = t.X2; polygonY[2] = t.Y2; polygonStrain[2] = strain[2];
        Span<double> x = stackalloc double[4], y = stackalloc double[4], clipValue = stackalloc double[4];
        int n = LinearTriangularElement.ClipPolygon( polygonX, polygonY, polygonStrain, 3, threshold, keepAtOrAbove: true, x, y, clipValue );
        // Fewer than three corners, or zero area, leaves no area to carry the plateau. It also
        // avoids dividing by A.
        if (n < 3)
        {
            return;
        }
        var moments = PolygonSecondMoments.RingMoments( polygonX[..n], polygonY[..n], t.X0, t.Y0 );
        if (moments.A == 0)
        {
            return;
        }
        // Q_u/A and Q_v/A give the centroid relative to the first corner, so the first corner is
        // added back.
        sums.AddPointForce( stress_Pascals * moments.A, t.X0 + moments.Q_u / moments.A, t.Y0 + moments.Q_v / moments.A,
            plane.CentroidX_Meters, plane.CentroidY_Meters );
    }

    /// <summary>
    /// Adds the law's stress over the triangle band by band between the law's kink strains, integrated at Gauss points.
    /// </summary>
    private void AddKinkBands(
        CastTriangle t, ReadOnlySpan<double> strain, StressStrainProfile law, StrainRead read, UltimateStrainPlane plane,
        ref SectionForceSumsInBaseUnits sums )
    {
        // The correction is the grout's law added less the member's law, so the member's reading
        // enters with a minus sign.
        double sign = read == StrainRead.OfTheGrout ? +1 : -1;
        double lowest = Math.Min( strain[0], Math.Min( strain[1], strain[2] ) ), highest = Math.Max( strain[0], Math.Max( strain[1], strain[2] ) );
        var kinks = law.KinkStrains;
        int i = 0;
        while (i < kinks.Count && kinks[i] <= lowest)
        {
            i++;
        }
        // Each band clips the triangle twice, so up to five corners can arise. The spans hold
        // eight.
        Span<double> xA = stackalloc double[8], yA = stackalloc double[8], strainA = stackalloc double[8];
        Span<double> xB = stackalloc double[8], yB = stackalloc double[8], strainB = stackalloc double[8];
        Span<double> clipValue = stackalloc double[8];
        double clip = double.NegativeInfinity;
        while (true)
        {
            // Only kinks strictly inside the triangle's strain range cut it. The last band is open
            // above and ends the loop. For kinks −0.0001, 0.002 and 0.0035 with strains from
            // 0.0005 to 0.003, the first is skipped, one band lies below 0.002 and one lies above
            // it.
            double next = i < kinks.Count && kinks[i] < highest ? kinks[i] : double.PositiveInfinity;
            int n = 3;
            // The triangle is laid again for every band because each clip rewrites xA, yA and
            // strainA in place.
            xA[0] = t.X0; yA[0] = t.Y0; strainA[0] = strain[0];
            xA[1] = t.X1; yA[1] = t.Y1; strainA[1] = strain[1];
            xA[2] = t.X2; yA[2] = t.Y2; strainA[2] = strain[2];
            // The first band has no lower bound.
            if (clip > double.NegativeInfinity)
            {
                n = LinearTriangularElement.ClipPolygon( xA, yA, strainA, n, clip, keepAtOrAbove: true, xB, yB, clipValue );
            }
            if (next < double.PositiveInfinity)
            {
                n = LinearTriangularElement.ClipPolygon( xA, yA, strainA, n, next, keepAtOrAbove: false, xB, yB, clipValue );
            }
            for (int c = 1; c + 1 < n; c++)
            {
                foreach ((double gx, double gy, double gw) in GaussPoints( xA[0], yA[0], xA[c], yA[c], xA[c + 1], yA[c + 1] ))
                {
                    // The grout reads the strain beyond its strain at stressing, the member the plane's own strain.
                    double stressStrain = read == StrainRead.OfTheGrout ? t.StrainAtStressing( gx, gy ) : 0;
                    sums.AddPointForce( sign * law.StressInPascals( plane.StrainAt( gx, gy ) - stressStrain ) * gw, gx, gy,
                        plane.CentroidX_Meters, plane.CentroidY_Meters );
                }
            }
            if (next == double.PositiveInfinity)
            {
                break;
            }
            clip = next;
            i++;
        }
    }

    /// <summary>
    /// The cast's correction to the section forces and to the moment–curvature tangent: the concrete's law read at the
    /// strain beyond the strain at stressing, less the same law read at the section's own strain, each above the
    /// cracking strain.
    /// </summary>
    public (SectionForces Forces, MomentCurvatureTangent Tangent) MomentCurvatureCorrection( MomentCurvatureContext ctx )
    {
        SectionForceSumsInBaseUnits sums = default;
        MomentCurvatureTangent tangent = MomentCurvatureTangent.Zero;

        foreach (var triangle in _triangles)
        {
            var law = triangle.Material.StressStrainProfile;
            // When the concrete carries no tension, the front sits at zero strain.
            double crackingStrain = ctx.ConcreteCarriesTensionUpToFctm ? CrackingStrainOf( triangle.Material ) : 0;
            tangent += UncrackedShare( triangle, ctx, law, crackingStrain, StrainRead.OfTheGrout, ref sums );
            tangent += UncrackedShare( triangle, ctx, law, crackingStrain, StrainRead.OfTheMember, ref sums );
        }
        return (sums.Forces, tangent);
    }

    private MomentCurvatureTangent UncrackedShare(
        CastTriangle triangle, MomentCurvatureContext ctx, StressStrainProfile law, double crackingStrain, StrainRead read,
        ref SectionForceSumsInBaseUnits sums )
    {
        double sign = read == StrainRead.OfTheGrout ? +1 : -1;
        Span<double> x = stackalloc double[4], y = stackalloc double[4], strain = stackalloc double[4];
        Span<double> clipX = stackalloc double[4], clipY = stackalloc double[4], clipValue = stackalloc double[4];
        Corners( triangle, x, y );
        for (int i = 0; i < 3; i++)
        {
            strain[i] = StrainAt( triangle, ctx, read, x[i], y[i] );
        }
        double s0 = strain[0], s1 = strain[1], s2 = strain[2];
        // A triangle at or below the cracking strain everywhere adds neither force nor tangent.
        if (Math.Max( s0, Math.Max( s1, s2 ) ) <= crackingStrain)
        {
            return MomentCurvatureTangent.Zero;                    // Nothing of the triangle is above the cracking strain.
        }

        // A corner below the cracking strain means the front crosses the triangle. Otherwise the
        // whole triangle is carried unclipped.
        bool hasFront = Math.Min( s0, Math.Min( s1, s2 ) ) < crackingStrain;
        int n = hasFront
            ? LinearTriangularElement.ClipPolygon( x, y, strain, 3, crackingStrain, keepAtOrAbove: true, clipX, clipY, clipValue )
            : 3;
        MomentCurvatureTangent carried = MomentCurvatureTangent.Zero;
        for (int i = 1; i + 1 < n; i++)
        {
            foreach (var gauss in GaussPoints( x[0], y[0], x[i], y[i], x[i + 1], y[i + 1] ))
            {
                double carriedStrain = StrainAt( triangle, ctx, read, gauss.x, gauss.y );
                sums.AddPointForce( sign * law.StressInPascals( carriedStrain ) * gauss.w, gauss.x, gauss.y,
                    ctx.CentroidX_Meters, ctx.CentroidY_Meters );
                carried += MomentCurvatureTangent.AtFibre( sign * law.TangentModulusInPascals( carriedStrain ) * gauss.w,
                    ctx.StrainPerCurvatureAcrossTheta( gauss.x, gauss.y ) );
            }
        }
        if (!hasFront)
        {
            return carried;
        }

        // The grout's front moves with the gradient of its own strains, the member's with the curvature.
        double frontGradient = read == StrainRead.OfTheGrout ? GradientOver( triangle, s0, s1, s2 )
            : Math.Sqrt( ctx.Kappa * ctx.Kappa + ctx.KappaAcrossTheta * ctx.KappaAcrossTheta );
        // The stress at the front over the strain gradient, taken along the front, is the term
        // added because the cracked boundary moves when the curvature changes. The carried part
        // above accounts only for the area that stays on the uncracked side.
        return carried + CrackFrontTangent( triangle, ctx, sign * law.StressInPascals( crackingStrain ), frontGradient,
            crackingStrain, s0, s1, s2 );
    }

    private static double StrainAt( CastTriangle triangle, MomentCurvatureContext ctx, StrainRead read, double x, double y ) =>
        read == StrainRead.OfTheGrout ? ctx.StrainAt( x, y ) - triangle.StrainAtStressing( x, y ) : ctx.StrainAt( x, y );

    private static double GradientOver( CastTriangle t, double s0, double s1, double s2 )
    {
        // The gradient of the linear strain field over the triangle. For corners (0,0), (1,0),
        // (0,1) with strains 0, 0.001 and 0.002, twiceArea is 1, dx is 0.001 and dy is 0.002.
        double twiceArea = (t.X1 - t.X0) * (t.Y2 - t.Y0) - (t.X2 - t.X0) * (t.Y1 - t.Y0);
        double dx = ((s1 - s0) * (t.Y2 - t.Y0) - (s2 - s0) * (t.Y1 - t.Y0)) / twiceArea;
        double dy = ((s2 - s0) * (t.X1 - t.X0) - (s1 - s0) * (t.X2 - t.X0)) / twiceArea;
        return Math.Sqrt( dx * dx + dy * dy );
    }

    /// <summary>
    /// The tangent share of the triangle's crack front: <paramref name="stressAtTheFront"/> over
    /// <paramref name="gradient"/>, spread along the front and integrated with the two-point Gauss–Legendre rule.
    /// </summary>
    private static MomentCurvatureTangent CrackFrontTangent(
        CastTriangle t, MomentCurvatureContext ctx, double stressAtTheFront, double gradient, double crackingStrain, double s0, double s1, double s2 )
    {
        // The negated comparison also turns away a NaN gradient. A front with no stress adds
        // nothing.
        if (!(gradient > 0) || stressAtTheFront == 0)
        {
            return MomentCurvatureTangent.Zero;
        }
        Span<double> fx = stackalloc double[2], fy = stackalloc double[2];
        int found = 0;
        AddFrontCrossing( t.X0, t.Y0, s0, t.X1, t.Y1, s1, crackingStrain, fx, fy, ref found );
        AddFrontCrossing( t.X1, t.Y1, s1, t.X2, t.Y2, s2, crackingStrain, fx, fy, ref found );
        AddFrontCrossing( t.X2, t.Y2, s2, t.X0, t.Y0, s0, crackingStrain, fx, fy, ref found );
        if (found < 2)
        {
            return MomentCurvatureTangent.Zero;
        }
        double frontLength = Math.Sqrt( (fx[1] - fx[0]) * (fx[1] - fx[0]) + (fy[1] - fy[0]) * (fy[1] - fy[0]) );
        // Each of the two Gauss–Legendre points on [0,1] weighs one half, hence the division by 2.
        // With a front stress of 3e6 Pa, a gradient of 0.01 per metre and a front 0.2 m long, each
        // point carries 3e6 / 0.01 × 0.2 / 2 = 3e7.
        double perPoint = stressAtTheFront / gradient * frontLength / 2;
        MomentCurvatureTangent carried = MomentCurvatureTangent.Zero;
        foreach (double parameter in GaussLegendreTwoPoints)
        {
            double px = fx[0] + parameter * (fx[1] - fx[0]);
            double py = fy[0] + parameter * (fy[1] - fy[0]);
            carried += MomentCurvatureTangent.AtFibre( perPoint, ctx.StrainPerCurvatureAcrossTheta( px, py ) );
        }
        return carried;
    }

    /// <summary>The concrete's cracking strain: the strain of its mean tensile strength.</summary>
    private static double CrackingStrainOf( Concrete concrete )
        => -(concrete.MeanTensileStrength / concrete.ElasticModulus);

    private static void Corners( CastTriangle t, Span<double> x, Span<double> y )
    {
        x[0] = t.X0;
        y[0] = t.Y0;
        x[1] = t.X1;
        y[1] = t.Y1;
        x[2] = t.X2;
        y[2] = t.Y2;
    }

    /// <summary>Lays the crossing of the segment <c>(xi,yi)–(xj,yj)</c> (strains <paramref name="si"/>, <paramref name="sj"/>) with <paramref name="crackingStrain"/> into <paramref name="fx"/>, <paramref name="fy"/> at index <paramref name="m"/>, and bumps <paramref name="m"/>; at most two crossings are kept.</summary>
    private static void AddFrontCrossing( double xi, double yi, double si, double xj, double yj, double sj, double crackingStrain,
        Span<double> fx, Span<double> fy, ref int m )
    {
        // Only an edge whose ends lie on opposite sides of the cracking strain is crossed. Then si
        // differs from sj, so the division below is defined and t lies in [0,1).
        if ((si >= crackingStrain) == (sj >= crackingStrain) || m == 2)
        {
            return;
        }
        double t = (crackingStrain - si) / (sj - si);
        fx[m] = xi + t * (xj - xi);
        fy[m] = yi + t * (yj - yi);
        m++;
    }

    private static IEnumerable<(double x, double y, double w)> GaussPoints(
        double x0, double y0, double x1, double y1, double x2, double y2 )
    {
        // Twice the signed area of the triangle, which scales each reference weight into a share
        // of the area.
        double jacobian = (x1 - x0) * (y2 - y0) - (x2 - x0) * (y1 - y0);
        foreach (var gauss in FE_Utils.ThreeGaussPoints)
        {
            double shapeOfNodeZero = 1 - gauss.xi - gauss.eta;
            yield return (shapeOfNodeZero * x0 + gauss.xi * x1 + gauss.eta * x2,
                          shapeOfNodeZero * y0 + gauss.xi * y1 + gauss.eta * y2,
                          gauss.Weight * jacobian);
        }
    }

    /// <summary>Which strain a concrete's law is read at: the grout's strain beyond its strain at stressing, or the member's own strain.</summary>
    private enum StrainRead { OfTheGrout, OfTheMember }
}

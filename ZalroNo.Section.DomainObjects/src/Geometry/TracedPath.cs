using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using ZalroNo.DesignCodes;
using UnitsNet;

namespace ZalroNo.Section.DomainObjects.Geometry;

/// <summary>
/// A walk around a section's boundary, joined by straight runs and by arcs.
/// </summary>
/// <remarks>
/// <para>
/// A corner is a single <see cref="TracedVertex"/>: the place to meet and the bulge of the
/// arc that carries the walk on to the next corner. A path that is not closed ends at its last
/// corner, whose own bulge has no arc to bend.
/// </para>
/// </remarks>
public sealed record TracedPath
{
  // An arc is resolved into chord segments, this many to a whole turn.
  private const int ChordsPerTurn = 128;

  private readonly ImmutableArray<TracedVertex> _corners;

  private readonly bool _isClosed;

  private TracedPath(ImmutableArray<TracedVertex> corners, bool isClosed)
  {
    _corners = corners;
    _isClosed = isClosed;
  }

  public ImmutableArray<TracedVertex> Corners => _corners;

  public bool IsClosed => _isClosed;

  /// <summary>
  /// The smallest rectangle that holds every corner of this path.
  /// </summary>
  public BoundaryBox Bounds => BoundaryBox.Of(Corners.Select(c => c.Position));

  /// <summary>A boundary walked all the way round back to where it began.</summary>
  public static TracedPath Closed( IReadOnlyList<TracedVertex> corners ) => Of(corners, isClosed: true);

  /// <summary>A walk that ends at its last corner.</summary>
  public static TracedPath Open( IReadOnlyList<TracedVertex> corners ) => Of(corners, isClosed: false);

  /// <summary>
  /// An ellipse, traced as a closed polygon with the given number of sides.
  /// </summary>
  public static TracedPath Ellipse( EllipseFrame frame, int sides )
  {
    ArgumentNullException.ThrowIfNull( frame );
    // Fewer than three sides cannot enclose an area.
    ArgumentOutOfRangeException.ThrowIfLessThan( sides, 3 );

    var majorRadius = frame.SemiMajor.Millimeters;
    var minorRadius = SectionFactory.CalculateBarDiameter(
      Area.FromSquareMillimeters( double.Pi * majorRadius * majorRadius ), sides ).Millimeters / ( 2 * majorRadius );

    // Only the first sides points are kept, so the corner count equals the side count and the
    // closing edge comes from IsClosed, not from a repeated point.
    var ring = RegularPolygonRing
      .Closed( 0, 0, minorRadius, sides )
      .Take( sides );
    // Reversing the ring makes the walk run the other way round the ellipse.
    if ( !frame.MinorAxisToTheLeft )
      ring = ring.Reverse();

    var corners = new List<TracedVertex>();
    corners.AddRange( ring.Select(
      unit => new TracedVertex( frame.At( unit.Item1, unit.Item2 ), 0 ) ) );
    return Closed( corners );
  }

  /// <summary>
  /// An arc along an ellipse, resolved at parameters of its own <see cref="EllipseFrame.At"/>.
  /// </summary>
  public static TracedPath EllipticalArc( EllipseFrame frame, double startParameter, double endParameter )
  {
    ArgumentNullException.ThrowIfNull( frame );
    var angleThreaded = endParameter - startParameter;
    // A zero span, or a whole turn or more, brings the end back onto the start. The chord would
    // then have zero length and the division by span would fail.
    if ( angleThreaded == 0 || Math.Abs( angleThreaded ) >= 2 * Math.PI )
      throw new ArgumentException(
        "An elliptical arc runs across more than nothing and less than a whole turn; this one " +
        $"spans {angleThreaded} rad. A whole ellipse is built as one, not as an arc.",
        nameof( endParameter ) );

    // The number of chords grows with the span and is never below two. For example, π/2 rad at 128
    // chords per turn gives (π/2)/(2π/128) = 32 chords and 33 corners, while 0.01 rad gives
    // ceil(0.204) = 1, which is raised to 2.
    var chords = Math.Max( 2, (int) Math.Ceiling( Math.Abs( angleThreaded ) / ( 2 * Math.PI / ChordsPerTurn ) ) );
    // Both ends are included, so there are chords + 1 samples.
    var cos = new double[ chords + 1];
    var sin = new double[ chords + 1];
    for ( var i = 0; i <= chords; i++ )
    {
      var parameter = startParameter + angleThreaded * i / chords;
      cos[ i ] = Math.Cos( parameter );
      sin[ i ] = Math.Sin( parameter );
    }

    var chordX = cos[ chords ] - cos[ 0 ]; double chordY = sin[ chords ] - sin[ 0 ];
    var span = Math.Sqrt( chordX * chordX + chordY * chordY );
    // The axis is the unit vector along the chord, and bar is that vector turned a quarter turn
    // counter-clockwise.
    double axisX = chordX / span, axisY = chordY / span;
    double barX = -axisY, barY = axisX;

    var gapToCircle = ( angleThreaded - Math.Sin( angleThreaded ) ) / ( chords * Math.Sin( angleThreaded / chords ) - Math.Sin( angleThreaded ) );

    var corners = new TracedVertex[ chords + 1];
    for ( var i = 0; i <= chords; i++ )
    {
      var offsetX = cos[ i ] - cos[ 0 ];
      var offsetY = sin[ i ] - sin[ 0 ];
      var alongChord = offsetX * axisX + offsetY * axisY;
      var bulge = ( offsetX * barX + offsetY * barY ) * gapToCircle;
      corners[ i ] = new TracedVertex( frame.At(
        cos[ 0 ] + alongChord * axisX + bulge * barX,
        sin[ 0 ] + alongChord * axisY + bulge * barY ), 0 );
    }

    // The corners all have zero bulge, so Resolve adds no points between them.
    return Open( corners );
  }

  // A ring's last point repeats its first, so the seam is dropped.
  public static TracedPath OfRing( BoundaryRing ring )
  {
    ArgumentNullException.ThrowIfNull( ring );
    var corners = new List<TracedVertex>();
    // With fewer than three ring points, fewer than two corners remain and Of throws.
    corners.AddRange( ring.Points
      .Take( ring.Points.Count - 1 )
      .Select( p => new TracedVertex( p, 0 ) ) );
    return Of( corners, isClosed: true );
  }

  private static TracedPath Of( IReadOnlyList<TracedVertex> corners, bool isClosed )
  {
    ArgumentNullException.ThrowIfNull( corners );
    // Two corners are the least that can form an edge.
    if ( corners.Count < 2 )
      throw new ArgumentException(
        $"A traced path runs between at least two corners; got {corners.Count}.",
        nameof( corners ) );

    // The copy keeps later changes to the caller's list out of this path.
    return new TracedPath( corners.ToArray().ToImmutableArray(), isClosed );
  }

  /// <summary>The same walk with every corner moved by the same offset.</summary>
  public TracedPath Translated( Length dx, Length dy ) => new(
    Corners.Select( c => c with { Position = new Point( c.Position.X + dx, c.Position.Y + dy ) } ).ToArray().ToImmutableArray(),
    IsClosed );

  /// <summary>
  /// The corners in order, with each arc filled out to its chord points; an open
  /// walk ends at its last corner with no arc to bend to.
  /// </summary>
  public IReadOnlyList<Point> Resolve()
  {
    var points = new List<Point>( Corners.Length );
    // An open walk has one edge fewer, so the last corner's bulge is never used. On a closed walk
    // the last edge wraps back to corner zero.
    var edgesToWalk = IsClosed ? Corners.Length : Corners.Length - 1;

    for ( var index = 0; index < Corners.Length; index++ )
    {
      var corner = Corners[ index ];
      points.Add( corner.Position );
      if ( index >= edgesToWalk || corner.Bulge == 0 )
        continue;

      points.AddRange( ArcInterior(
        corner.Position, Corners[ ( index + 1 ) % Corners.Length ].Position, corner.Bulge ) );
    }

    return points;
  }

  /// <summary>
  /// The points of an arc between two corners, in walking order and not including either of
  /// them, so a run shared with its neighbour's arc is not walked twice.
  /// </summary>
  private static List<Point> ArcInterior( Point start, Point end, double bulge )
  {
    var startX = start.X.Millimeters; double startY = start.Y.Millimeters;
    var endX = end.X.Millimeters; var endY = end.Y.Millimeters;
    var dX = endX - startX; var dY = endY - startY;
    var chord = Math.Sqrt( dX * dX + dY * dY );
    // Two corners at the same point give a zero chord, and the radius below would divide by zero.
    if ( chord <= 0 )
      throw new ArgumentException(
        $"An arc needs two distinct corners; the boundary leaves {start} for the same point. " +
        "Remove the repeated corner, or move one of them.",
        nameof( bulge ) );

    // The bulge is the tangent of a quarter of the swept angle, and its sign sets the turn. For
    // example, a bulge of 1 gives π (a half circle) with radius chord/2 and 64 chords.
    var sweptAngle = 4 * Math.Atan( bulge );
    // This follows from chord = 2 · radius · sin(|angle| / 2).
    var radius = chord / ( 2 * Math.Sin( Math.Abs( sweptAngle ) / 2 ) );
    var chords = Math.Max( 2, (int) Math.Ceiling( Math.Abs( sweptAngle ) / ( 2 * Math.PI / ChordsPerTurn ) ) );
    var chordX = dX / chord; var chordY = dY / chord;
    var perpX = -chordY; var perpY = chordX;

    // The centre stands at the chord's middle, offset across it by the radius times the
    // cosine of half the swept angle, on the side given by the sign of the turn.
    var gapY = Math.Sign( sweptAngle ) * radius * Math.Cos( sweptAngle / 2 );
    var gapX = chord / 2;

    var swings = new double[ chords + 1];
    var extents = new double[ chords + 1];
    // Each step turns the start point about the centre, measured in the chord's own frame. Swings
    // are distances along the chord and extents are distances across it.
    for ( var step = 0; step <= chords; step++ )
    {
      var angle = sweptAngle * step / chords;
      var radiusX = 0 - gapX;
      var radiusY = 0 - gapY;
      swings[ step ] = gapX + radiusX * Math.Cos( angle ) - radiusY * Math.Sin( angle );
      extents[ step ] = gapY + radiusX * Math.Sin( angle ) + radiusY * Math.Cos( angle );
    }

    var halfway = sweptAngle - Math.Sin( sweptAngle );
    var gapToCircle = chords * Math.Sin( sweptAngle / chords ) - Math.Sin( sweptAngle );
    var scale = halfway / gapToCircle;

    var interior = new List<Point>( chords - 1 );
    for ( var step = 1; step < chords; step++ )
    {
      var swing = swings[ step ];
      var toMid = extents[ step ] * scale;
      interior.Add( new Point(
        UnitsNet.Length.FromMillimeters( startX + swing * chordX + toMid * perpX ),
        UnitsNet.Length.FromMillimeters( startY + swing * chordY + toMid * perpY ) ) );
    }

    return interior;
  }
}

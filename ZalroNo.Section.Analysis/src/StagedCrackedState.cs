using ZalroNo.Section.DomainObjects.Geometry;
using UnitsNet;
using Coordinate = NetTopologySuite.Geometries.Coordinate;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// The state of a section after it has cracked, staged over the state before cracking. The concrete strain is an elastic
/// strain plane increment minus the stress-free strain of the concrete cell at the queried location. The bar and strand
/// stresses are those of the analysed state, and the strand stresses before cracking are kept alongside them.
/// </summary>
public sealed class StagedCrackedState
{
    private readonly ElasticStrainPlane _increment;
    /// <summary>
    /// Each stress-free field is paired with its own cell, so the cell's geometry alone decides
    /// which field applies at a point.
    /// </summary>
    private readonly IReadOnlyList<(CPGeom Cell, StrainField StressFree)> _concrete;
    private readonly Func<Point, double> _concreteStrainBeforeCracking;

    internal StagedCrackedState(Angle theta,
        Length neutralAxisDepth,
        bool isTieState,
        ElasticStrainPlane increment,
        IReadOnlyList<(CPGeom Cell, StrainField StressFree)> concrete,
        ReinforcementStresses bars,
        ReinforcementStresses strands,
        ReinforcementStresses strandsBeforeCracking,
        Func<Point, double> concreteStrainBeforeCracking)
    {
        Theta = theta;
        NeutralAxisDepth = neutralAxisDepth;
        IsTieState = isTieState;
        _increment = increment;
        _concrete = concrete;
        Bars = bars;
        Strands = strands;
        StrandsBeforeCracking = strandsBeforeCracking;
        _concreteStrainBeforeCracking = concreteStrainBeforeCracking;
    }

    public Angle Theta
    {
        get;
    }

    public Length NeutralAxisDepth
    {
        get;
    }

    public bool IsTieState
    {
        get;
    }

    public ReinforcementStresses Bars
    {
        get;
    }

    public ReinforcementStresses Strands
    {
        get;
    }

    public ReinforcementStresses StrandsBeforeCracking
    {
        get;
    }

    /// <summary>
    /// The concrete shortening at <paramref name="location"/> before cracking: the negated concrete strain of the state
    /// before cracking, owned as a positive shortening.
    /// </summary>
    public double ConcreteShorteningBeforeCrackingAt(Point location) =>
        -_concreteStrainBeforeCracking(location);

    /// <summary>
    /// The concrete strain at <paramref name="location"/>: the strain of the elastic increment at the point less the
    /// stress-free strain of the concrete cell nearest to it.
    /// </summary>
    public double ConcreteStrainAt(Point location)
    {
        var (x, y) = (location.X.Meters, location.Y.Meters);

        // Both strain fields take coordinates in metres, so the increment and the stress-free
        // fields must be defined in metres too.
        return _increment.StrainAt(x, y) - StressFreeOf(location).Invoke(x, y);
    }

    private StrainField StressFreeOf(Point location)
    {
        // The cell containing the point has distance zero, otherwise the nearest cell is taken.
        var at = new Coordinate(location.X.Meters, location.Y.Meters);

        // MinBy returns the first of equally near cells, so a point on an edge shared by two cells
        // takes the cell listed first. An empty cell list throws. Each query scans every cell.
        return _concrete.MinBy(c => c.Cell.Polygon.Distance(c.Cell.Polygon.Factory.CreatePoint(at))).StressFree;
    }
}

using ZalroNo.Section.DomainObjects.Geometry;
using UnitsNet;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// The stresses of a set of reinforcement pieces (bars or strands), one <see cref="ReinforcementStress"/> each.
/// A positive stress is tension.
/// </summary>
public class ReinforcementStresses
{
    private readonly List<ReinforcementStress> _stresses;

    public ReinforcementStresses(IEnumerable<ReinforcementStress> stresses)
    {
        _stresses = [.. stresses];
    }

    /// <summary>A set with no reinforcement in it.</summary>
    public static ReinforcementStresses Empty() => new([]);

    public int Count => _stresses.Count;

    public IReadOnlyList<ReinforcementStress> GetAll() => _stresses;

    /// <summary>The most tensile piece; the first in order wins a tie. An empty set throws.</summary>
    public ReinforcementStress GetMaxStress() => _stresses.MaxBy(s => s.Stress) ?? throw NoStresses();

    /// <summary>The most compressive piece; the first in order wins a tie. An empty set throws.</summary>
    public ReinforcementStress GetMinStress() => _stresses.MinBy(s => s.Stress) ?? throw NoStresses();

    /// <summary>The stress of the piece that stands on <paramref name="geometry"/>; throws where none does.</summary>
    public Pressure GetStress(CPGeom geometry) =>
        (_stresses.Find(s => ReferenceEquals(s.SourceGeometry, geometry))
         ?? throw new InvalidOperationException("No reinforcement stress stands on the given geometry.")).Stress;

    /// <summary>
    /// The piece nearest <paramref name="location"/> if it lies within <paramref name="tolerance"/> of it, else null.
    /// </summary>
    public ReinforcementStress? GetNearestTo(Point location, Length tolerance)
    {
        var nearest = _stresses.MinBy(s => Distance(s.Location, location));
        return nearest is not null && Distance(nearest.Location, location) <= tolerance.Meters ? nearest : null;
    }

    private static double Distance(Point a, Point b) =>
        Math.Sqrt(Math.Pow((a.X - b.X).Meters, 2) + Math.Pow((a.Y - b.Y).Meters, 2));

    private static InvalidOperationException NoStresses() => new("Sequence contains no elements");
}

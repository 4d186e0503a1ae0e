// Stand-in for the Triangle.NET package, which is not served here. Written from its callers only.
using TriangleNet.Geometry;

namespace TriangleNet;

/// <summary>
/// What a mesher is built with: the geometric predicates, the pool its triangles come from and
/// the random source it may draw on.
/// </summary>
public class Configuration
{
    /// <summary>Supplies the predicates; when it gives null, orientation is taken in double-double arithmetic.</summary>
    public Func<IPredicates> Predicates { get; set; } = () => null!;

    /// <summary>Supplies the pool the triangles of one mesh are taken from.</summary>
    public Func<TrianglePool> TrianglePool { get; set; } = () => new TrianglePool();

    /// <summary>Supplies the random source of a mesher.</summary>
    public Func<Random> RandomSource { get; set; } = () => new Random(1);
}

// Stand-in for the ACadSharp package, which is not served here. Written from its callers and the DXF format.
namespace ACadSharp.Tables;

/// <summary>An entry of the line type table.</summary>
public class LineType
{
    internal static readonly LineType ByLayer = new("ByLayer", []);
    internal static readonly LineType ByBlock = new("ByBlock", []);
    internal static readonly LineType Continuous = new("Continuous", []);

    internal LineType(string name, IReadOnlyList<Segment> segments)
    {
        Name = name;
        Segments = segments;
    }

    public string Name { get; }

    /// <summary>The dashes, gaps and dots of the pattern; none for a continuous line.</summary>
    public IReadOnlyList<Segment> Segments { get; }

    /// <summary>One element of the pattern: a dash (positive length), a gap (negative) or a dot (zero).</summary>
    public class Segment
    {
        internal Segment(double length) => Length = length;

        public double Length { get; }
    }
}

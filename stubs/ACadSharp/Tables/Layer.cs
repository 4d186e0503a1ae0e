// Stand-in for the ACadSharp package, which is not served here. Written from its callers and the DXF format.
namespace ACadSharp.Tables;

/// <summary>An entry of the layer table.</summary>
public class Layer
{
    /// <summary>Layer 0, which every drawing has; new entities are drawn on it.</summary>
    internal static readonly Layer Default = new("0", LineType.Continuous);

    internal Layer(string name, LineType lineType)
    {
        Name = name;
        LineType = lineType;
    }

    public string Name { get; }

    /// <summary>The line type entities drawn ByLayer on this layer take.</summary>
    public LineType LineType { get; internal set; }
}

// Stand-in for the ACadSharp package, which is not served here. Written from its callers and the DXF format.
using CSMath;

namespace ACadSharp.Blocks;

/// <summary>The BLOCK entity that opens a block's definition.</summary>
public class Block
{
    internal Block(string name) => Name = name;

    internal string Name { get; }

    /// <summary>The point of the block that a reference puts at its insertion point.</summary>
    public XYZ BasePoint { get; internal set; }
}

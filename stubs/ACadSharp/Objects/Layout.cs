// Stand-in for the ACadSharp package, which is not served here. Written from its callers and the DXF format.
using ACadSharp.Tables;

namespace ACadSharp.Objects;

/// <summary>A layout: the model layout or a paper sheet, with the block its entities are in.</summary>
public class Layout
{
    internal const string ModelLayoutName = "Model";

    internal Layout(string name, BlockRecord? associatedBlock)
    {
        Name = name;
        AssociatedBlock = associatedBlock;
    }

    public string Name { get; }

    /// <summary>The block holding the layout's entities; null when the drawing names none.</summary>
    public BlockRecord? AssociatedBlock { get; }

    /// <summary>Whether this is a paper sheet rather than the model layout.</summary>
    public bool IsPaperSpace => AssociatedBlock is { } block
        ? !block.IsModelSpace
        : !Name.Equals(ModelLayoutName, StringComparison.OrdinalIgnoreCase);
}

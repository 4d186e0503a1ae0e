// Stand-in for the ACadSharp package, which is not served here. Written from its callers and the DXF format.
using ACadSharp.Entities;
using ACadSharp.Objects.Collections;
using ACadSharp.Tables;

namespace ACadSharp;

/// <summary>A drawing as read: its header, layers, layouts and the entities of model space.</summary>
public class CadDocument
{
    internal CadDocument(CadHeader header, IReadOnlyList<Layer> layers, BlockRecord modelSpace, LayoutCollection layouts)
    {
        Header = header;
        Layers = layers;
        Entities = modelSpace.Entities;
        Layouts = layouts;
    }

    public CadHeader Header { get; }

    /// <summary>The layer table, in the drawing's order.</summary>
    public IReadOnlyList<Layer> Layers { get; }

    /// <summary>The entities of model space, in the drawing's order.</summary>
    public IReadOnlyList<Entity> Entities { get; }

    public LayoutCollection Layouts { get; }
}

// Stand-in for the ACadSharp package, which is not served here. Written from its callers and the DXF format.
using ACadSharp.Blocks;
using ACadSharp.Entities;

namespace ACadSharp.Tables;

/// <summary>A block: model space, a paper space, or a definition block references place.</summary>
public class BlockRecord
{
    internal const string ModelSpaceName = "*Model_Space";
    internal const string PaperSpaceName = "*Paper_Space";

    internal BlockRecord(string name)
    {
        Name = name;
        BlockEntity = new Block(name);
    }

    public string Name { get; }

    /// <summary>The block's own BLOCK entity, which carries its base point.</summary>
    public Block BlockEntity { get; }

    /// <summary>The entities the block is drawn with, in the drawing's order.</summary>
    public IReadOnlyList<Entity> Entities => EntityList;

    internal List<Entity> EntityList { get; } = [];

    internal bool IsModelSpace =>
        Name.Equals(ModelSpaceName, StringComparison.OrdinalIgnoreCase)
        || Name.Equals("$MODEL_SPACE", StringComparison.OrdinalIgnoreCase);

    internal bool IsPaperSpace =>
        Name.StartsWith(PaperSpaceName, StringComparison.OrdinalIgnoreCase)
        || Name.Equals("$PAPER_SPACE", StringComparison.OrdinalIgnoreCase);
}

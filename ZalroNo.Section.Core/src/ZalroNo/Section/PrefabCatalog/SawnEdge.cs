namespace ZalroNo.Section.PrefabCatalog;

/// <summary>The edge of a slab the saw takes the width off.</summary>
public enum SawnEdge
{
    Left,
    Right,
}

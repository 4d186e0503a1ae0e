namespace ZalroNo.Section.PrefabCatalog;

/// <summary>What sawing a slab to width did to a strand or bar.</summary>
public enum SawnStrandFate
{
    /// <summary>On the plank the cut keeps.</summary>
    Kept,

    /// <summary>Wholly in the offcut.</summary>
    InOffcut,

    /// <summary>Across the saw line.</summary>
    SawnThrough,
}

namespace ZalroNo.Section.Core.State;

/// <summary>
/// What a slab layer's position is held by when the section changes: its cover to the nearer
/// face, or its depth as given.
/// </summary>
public enum SlabLayerAnchor
{
    Depth,
    Cover,
}

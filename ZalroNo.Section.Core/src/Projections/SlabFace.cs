namespace ZalroNo.Section.Core.Projections;

/// <summary>The face of a slab strip a layer is nearer to.</summary>
public enum SlabFace
{
    Bottom,
    Top,
}

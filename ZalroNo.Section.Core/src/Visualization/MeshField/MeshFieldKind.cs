namespace ZalroNo.Section.Core.Visualization.MeshField;

/// <summary>The quantity the mesh is shaded by, or none.</summary>
public enum MeshFieldKind
{
    None,
    Stress,
    Strain,
}

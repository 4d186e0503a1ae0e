namespace ZalroNo.Section.Core.Visualization.StrainForce;

/// <summary>The hatch a diagram region is filled with.</summary>
public enum DiagramHatch
{
    Diagonal,
    Horizontal,
}

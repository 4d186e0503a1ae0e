namespace ZalroNo.Section.Core.Visualization;

/// <summary>The dash pattern of a stroke.</summary>
public enum SectionLineStyle
{
    Solid,
    Dashed,
}

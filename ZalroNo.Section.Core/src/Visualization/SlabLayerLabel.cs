/*
 * Formats a slab layer label: diameter 12 and spacing 150.5 give Ø12 s150.5.
 */
namespace ZalroNo.Section.Core.Visualization;
public static class SlabLayerLabel
{
    public static string For(double diameter_mm, double spacing_mm)
        => $"Ø{diameter_mm:0.##} s{spacing_mm:0.##}";
}

using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Visualization;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The prestressing strands' summary line: the <c>+</c>-joined layer labels of a smeared slab layout followed by the force, or the strand count and the force otherwise.
/// </summary>
public static class StrandInfoLine
{
    /// <returns>
    /// Empty when there is no strand layout.
    /// </returns>
    public static string For(PrestressingState prestress)
    {
        // With no strands there is nothing to summarise, so no force is shown.
        if (prestress.Layout.IsEmpty)
        {
            return string.Empty;
        }

        string force = $"P = {prestress.PrestressForce_kN:F0} kN";
        // A smeared layout lists each layer's diameter and spacing. Otherwise the strand count is
        // used, with "strand" for one and "strands" for any other number.
        return prestress.Layout is SmearedSlabStrands smeared
            ? string.Join(" + ", smeared.Layers.Select(l => SlabLayerLabel.For(l.Diameter_mm, l.Spacing_mm))) + ", " + force
            : $"{prestress.StrandCount} " + (prestress.StrandCount == 1 ? "strand, " : "strands, ") + force;
    }
}

using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.Analysis;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2;

/// <summary>
/// The minimum cover to a member face for crack-control, EN&#160;1992-1-1 &#167;7.3.4: the
/// smallest clear cover over the given <c>(depth, bar diameter)</c> members, each member's
/// clear cover being its depth minus half its diameter. Pure, stateless.
/// </summary>
public static class CrackSpacingCover
{
    /// <summary><c>min(depth − &#8960; /&#160;2)</c>.</summary>
    public static double Of(IEnumerable<(double Depth, double Diameter)> members) =>
        members.Min(m => m.Depth - m.Diameter / 2);

    /// <summary>
    /// The bars' crack-control cover measured in <paramref name="face"/>'s frame, via the
    /// face's depth of each bar centroid (<see cref="TensionFace.DepthOf"/>), in millimetres.
    /// </summary>
    public static double Of(IEnumerable<RebarGeometry> bars, TensionFace face, Angle theta) =>
        Of(bars.Select(bar =>
                (face.DepthOf(bar.Centroid, theta).Millimeters, bar.Diameter.Millimeters)));
}

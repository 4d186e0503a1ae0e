/*
 * Holds a reading of a link cage: its rectangle, outer cover, outer leg and bar diameter. The
 * rectangle is also exposed as a LinkCageOutline.
 */
using System.Diagnostics.CodeAnalysis;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public sealed record LinkCageReading(double Left, double Bottom, double Width, double Height,
    Length OuterCover, OuterLinkLeg OuterLeg, Length Diameter)
{
    /// <summary>The cage outline.</summary>
    public LinkCageOutline Outline => new(Left, Bottom, Width, Height);
}

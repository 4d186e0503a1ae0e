/*
 * Draws an X mark from one SVG path of two crossing diagonals, which is parsed once and shared by
 * every instance.
 */
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using SkiaSharp;

namespace ZalroNo.Section.WPF.Charts;

/// <summary>
/// X mark path geometry.
/// </summary>
public sealed class XMarkGeometry : BaseSVGPathGeometry
{
    static readonly SKPath Path = SKPath.ParseSvgPathData("M3,3L21,21M21,3L3,21");

    public XMarkGeometry() : base(Path)
    {
    }
}

using System.Windows.Media.Media3D;
using ZalroNo.Section.Core.Visualization;

namespace ZalroNo.Section.WPF.Views.Charts;

/// <summary>The scene's bounds as the WPF box a 3D viewport zooms to.</summary>
internal static class RenderBounds3DExtensions
{
    public static Rect3D ToRect3D(this RenderBounds3D bounds) =>
        new(bounds.MinX, bounds.MinY, bounds.MinZ, bounds.SizeX, bounds.SizeY, bounds.SizeZ);
}

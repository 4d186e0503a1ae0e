using System.Windows.Media;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// One contour band, its geometry built upstream of the thread hop bearing
/// frozen brushes.
/// </summary>
/// <param name="Data">The band's merged area, clipped at the washout envelope.</param>
/// <param name="Fill">The band's own action colour.</param>
/// <param name="RangeLabel">The band's range text.</param>
public sealed record MeshFieldBandVisual(Geometry Data, Brush Fill, string RangeLabel);

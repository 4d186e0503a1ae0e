namespace BeamEC2.WPF.Controls.Skia;

/// <summary>
/// Placement of the arrows drawn side by side at one support.
/// </summary>
internal static class LoadLabel
{
    /// <summary>
    /// Horizontal shift of each of two arrows from the support's centre: half an arrow head
    /// (ArrowDx), so the two heads meet at the centre instead of overlapping.
    /// </summary>
    public const float OffsetX = 5f;
}

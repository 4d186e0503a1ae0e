namespace ZalroNo.Section.WPF.Charts;
public static class MathAxisExtensions
{
    /// <summary>
    /// Restores the axis to its automatically fitted limits.
    /// </summary>
    public static void ResetZoom(this MathAxis axis)
    {
        // Null limits let the axis fall back to its data bounds.
        axis.MinLimit = null; axis.MaxLimit = null;
    }
}

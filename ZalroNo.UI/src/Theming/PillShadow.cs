namespace ZalroNo.UI.Theming;

/// <summary>
/// Desktop-drop-shadow values shared by the title-bar caption pills and the
/// arrow window watermark — the pill's
/// <see cref="System.Windows.Media.Effects.DropShadowEffect"/> and the
/// watermark's <c>DesktopDropShadow</c> use the same shadow, so neither
/// surface invents its own.
/// </summary>
public readonly record struct PillShadow(double BlurRadius, double ShadowDepth, double Opacity)
{
    /// <summary>The <c>DropShadowEffect.BlurRadius</c> shared by every pill and the watermark.</summary>
    public double BlurRadius { get; init; } = BlurRadius;

    /// <summary>The <c>DropShadowEffect.ShadowDepth</c> (drop offset) shared by every pill and the watermark.</summary>
    public double ShadowDepth { get; init; } = ShadowDepth;

    /// <summary>The <c>DropShadowEffect.Opacity</c> shared by every pill and the watermark.</summary>
    public double Opacity { get; init; } = Opacity;
}

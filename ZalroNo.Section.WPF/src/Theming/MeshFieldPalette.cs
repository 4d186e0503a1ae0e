using System.Windows.Media;

namespace ZalroNo.Section.WPF.Theming;

/// <summary>
/// The principal-stress field's divergent ramp.
/// </summary>
/// <remarks>
/// Nine stops at equal spacing, running from a cool blue through a neutral
/// grey at the middle to a deep red.
/// </remarks>
public static class MeshFieldPalette
{
    /// <summary>
    /// Positions must ascend from 0 to 1, because the lookup takes the first stop at or above the
    /// position.
    /// </summary>
    static readonly (double Position, Color Colour)[] Stops =
    [
        (0.000, Color.FromRgb(0x3B, 0x4C, 0xC0)), // at the most negative reference, #3B4CC0
        (0.125, Color.FromRgb(0x62, 0x82, 0xEA)), // #6282EA
        (0.250, Color.FromRgb(0x8D, 0xB0, 0xFE)), // #8DB0FE
        (0.375, Color.FromRgb(0xB8, 0xD0, 0xF9)), // #B8D0F9
        (0.500, Color.FromRgb(0xDD, 0xDD, 0xDD)), // a neutral at zero, #DDDDDD
        (0.625, Color.FromRgb(0xF5, 0xC4, 0xAD)), // #F5C4AD
        (0.750, Color.FromRgb(0xF4, 0x9A, 0x7B)), // #F49A7B
        (0.875, Color.FromRgb(0xDE, 0x60, 0x4D)), // #DE604D
        (1.000, Color.FromRgb(0xB4, 0x04, 0x26)), // at the most positive reference - deep red
    ];

    /// <summary>
    /// The colour at <paramref name="position"/> along the ramp, clamped to
    /// the ends - values beyond the references saturate rather than wrap.
    /// </summary>
    public static Color ColourAt(double position)
    {
        position = Math.Clamp(position, 0.0, 1.0);

        for (int i = 1; i < Stops.Length; i++)
        {
            // A position exactly on a stop takes the lower segment with t = 1, giving that stop's
            // colour. For example, 0.5 gives #DDDDDD. Position 0.0625 gives t = 0.5 and RGB (78,
            // 103, 213). The red 78.5 rounds to even.
            if (!(position > Stops[i].Position))
            {
                var (low, lowColour) = Stops[i - 1];
                var (high, highColour) = Stops[i];
                double span = high - low;
                // The guard keeps two stops at the same position from dividing by zero.
                double t = span <= 0 ? 0.0 : (position - low) / span;

                return Color.FromRgb(
                    Mix(lowColour.R, highColour.R, t),
                    Mix(lowColour.G, highColour.G, t),
                    Mix(lowColour.B, highColour.B, t));
            }
        }

        return Stops[^1].Colour;
    }

    public static SolidColorBrush BrushAt(double position)
    {
        var brush = new SolidColorBrush(ColourAt(position));
        // A frozen brush is immutable and can be used from other threads. Each call returns a new
        // one.
        brush.Freeze();
        return brush;
    }

    /// <summary>
    /// With t in 0..1 the result stays between from and to, so the byte cast cannot overflow.
    /// </summary>
    static byte Mix(byte from, byte to, double t) =>
        (byte)Math.Round(from + ((to - from) * t));
}

using System;
using System.Windows;
using System.Windows.Media;

namespace ZalroNo.UI.Theming;

internal static class SystemAccentShades
{
    // The "dark vs. light text on a fill" threshold, as an HSV value 0-100.
    const double DarkTextAboveBrightness = 80;

    /// <summary>
    /// A saturation within ±0.01 percentage points is rendered as pure grey.
    /// </summary>
    const float Tolerance = 0.01f;

    /// <summary>
    /// Overwrites every key it sets in r and creates new brushes on each call.
    /// </summary>
    public static void Publish(ResourceDictionary r, Color accent, ApplicationTheme theme)
    {
        // The base accent, shaded into its Primary/Secondary/Tertiary variants. In light mode the
        // ramp darkens toward readability on white (the "-10 / -25 / -40" set); in dark mode it
        // lightens and loses some saturation toward readability on the dark surfaces (the "17 / 17 /
        // 17" set).
        Color p, s, t;
        if (theme == ApplicationTheme.Dark)
        {
            p = Shade(accent, brightness: 17, saturation: -30);
            s = Shade(accent, brightness: 17, saturation: -45);
            t = Shade(accent, brightness: 17, saturation: -65);
        }
        else
        {
            p = Shade(accent, brightness: -10);
            s = Shade(accent, brightness: -25);
            t = Shade(accent, brightness: -40);
        }
        // Text colour follows the Secondary shade, because it is the fill in dark mode. For
        // example, a Secondary value of 90 gives black text and 60 gives white.
        byte on = Brightness(s) > DarkTextAboveBrightness ? (byte)0x00 : (byte)0xFF;
        r["TextOnAccentFillColorPrimary"] = Color.FromArgb(255, on, on, on);
        r["TextOnAccentFillColorSecondary"] = Color.FromArgb(128, on, on, on);
        // The disabled alpha is 0x77 over black text and 0x87 over white text.
        r["TextOnAccentFillColorDisabled"] = Color.FromArgb(on == 0x00 ? (byte)0x77 : (byte)0x87, on, on, on);
        // With black text this alpha is 0, so the colour is fully transparent.
        r["TextOnAccentFillColorSelectedText"] = Color.FromArgb(on == 0x00 ? (byte)0x00 : (byte)0xFF, on, on, on);
        r["AccentTextFillColorDisabled"] = Color.FromArgb(0x5D, on, on, on);

        r["SystemAccentColor"] = accent;
        r["SystemAccentColorPrimary"] = p;
        r["SystemAccentColorSecondary"] = s;
        r["SystemAccentColorTertiary"] = t;
        r["SystemAccentBrush"] = new SolidColorBrush(accent);
        r["SystemFillColorAttentionBrush"] = new SolidColorBrush(s);
        r["AccentTextFillColorPrimaryBrush"] = new SolidColorBrush(s);
        r["AccentTextFillColorSecondaryBrush"] = new SolidColorBrush(t);
        r["AccentTextFillColorTertiaryBrush"] = new SolidColorBrush(p);
        r["AccentFillColorSelectedTextBackgroundBrush"] = new SolidColorBrush(accent);

        // The default fill and its layered surfaces (control backgrounds): Primary in light mode,
        // Secondary in dark (a softer tone against the dark surfaces). Secondary/Tertiary pair with
        // opacities for the pressed/disabled shades.
        var fill = theme == ApplicationTheme.Dark ? s : p;
        r["AccentFillColorDefault"] = fill;
        r["AccentFillColorDefaultBrush"] = new SolidColorBrush(fill);
        // 0xE5 = 229 ≈ 0.9 × 255 and 0xCC = 204 = 0.8 × 255, so each colour's alpha matches its
        // brush's Opacity.
        r["AccentFillColorSecondary"] = Color.FromArgb(0xE5, fill.R, fill.G, fill.B);
        r["AccentFillColorSecondaryBrush"] = new SolidColorBrush(fill) { Opacity = 0.9 };
        r["AccentFillColorTertiary"] = Color.FromArgb(0xCC, fill.R, fill.G, fill.B);
        r["AccentFillColorTertiaryBrush"] = new SolidColorBrush(fill) { Opacity = 0.8 };
    }

    /// <summary>
    /// Derive a color in the same HSV family as <paramref name="color"/> — its hue held, its
    /// value/saturation moved by the given percentage points.
    /// </summary>
    internal static Color Shade(Color color, float brightness, float saturation = 0)
    {
        // Both channels are clamped to 0-100. For example, a value of 50 becomes 40, 25 and 10 in
        // light mode, and a saturation of 80 becomes 50, 35 and 15 in dark mode.
        var (hue, sat, value) = ToHsv(color);
        var (r, g, b) = FromHsv(hue, Math.Clamp(sat + saturation, 0, 100), Math.Clamp(value + brightness, 0, 100));
        return Color.FromArgb(color.A, ToByte(r), ToByte(g), ToByte(b));
    }

    /// <summary>HSV value 0-100 — used to decide the text color on the accent fill.</summary>
    static double Brightness(Color color) => ToHsv(color).Value;

    /// <summary>Hue in [0,360), saturation and value in [0,100] — the usual HSV hexcone.</summary>
    static (float Hue, float Saturation, float Value) ToHsv(Color color)
    {
        int r = color.R, g = color.G, b = color.B;
        int max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b));
        float delta = (max - min) / 255f;
        // Black returns early, so the saturation division below never divides by zero.
        if (max <= 0) return (0, 0, 0);
        float saturation = delta / (max / 255f);
        float value = max / 255f;
        // Greys have no hue, so hue is reported as 0.
        if (delta <= 0) return (0, saturation * 100f, value * 100f);

        float hue = max == r ? (g - b) / 255f / delta
                  : max == g ? 2f + (b - r) / 255f / delta
                             : 4f + (r - g) / 255f / delta;
        if (hue < 0) hue += 360f;

        return (hue * 60f, saturation * 100f, value * 100f);
    }

    /// <summary>Inverse of <see cref="ToHsv"/>; hue in [0,360), saturation and value in [0,100].</summary>
    static (int R, int G, int B) FromHsv(float hue, float saturation, float brightness)
    {
        // Rounds half up, e.g. 0.5 × 255 + 0.5 = 128.
        static int Channel(float value) => (int)(value * 255 + 0.5f);
        if (saturation <= Tolerance && saturation >= -Tolerance)
        {
            // Grey path, e.g. a brightness of 50 gives channel 128.
            int c = (int)(brightness / 100f * 255 + 0.5f);
            return (c, c, c);
        }
        hue /= 360f;
        brightness /= 100f;
        saturation /= 100f;

        // Only the fractional turn is kept, so any hue, including values of 360 or more, maps into
        // sextants 0-5.
        float colorIndex = (hue - (float)Math.Floor(hue)) * 6f; // 0-6
        float sectorFraction = colorIndex - (float)Math.Floor(colorIndex);
        float p = brightness * (1f - saturation);
        float q = brightness * (1f - saturation * sectorFraction);
        float t = brightness * (1f - saturation * (1f - sectorFraction));

        return ((int)colorIndex) switch
        {
            0 => (Channel(brightness), Channel(t), Channel(p)),
            1 => (Channel(q), Channel(brightness), Channel(p)),
            2 => (Channel(p), Channel(brightness), Channel(t)),
            3 => (Channel(p), Channel(q), Channel(brightness)),
            4 => (Channel(t), Channel(p), Channel(brightness)),
            5 => (Channel(brightness), Channel(p), Channel(q)),
            _ => (0, 0, 0),
        };
    }

    /// <summary>
    /// Guards against a channel slightly outside 0-255.
    /// </summary>
    static byte ToByte(int value) => (byte)Math.Clamp(value, 0, 255);
}

using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Wpf.Ui.Appearance;
using Wpf.Ui.Controls;

namespace ZalroNo.UI;

/// <summary>
/// Applies the ZalroNo brand on top of the Wpf.Ui dark/light themes.
/// Must be called once at startup after Application resources are loaded.
/// </summary>
public static class ZalroNoTheme
{
    /// <summary>
    /// Lazy loads each logo only on first request and then reuses the same frozen image across
    /// theme switches.
    /// </summary>
    private static readonly Lazy<BitmapImage> CompanyLogoBlack = new(() => LoadCompanyLogo("CompanyLogo_Black.png"));
    private static readonly Lazy<BitmapImage> CompanyLogoWhite = new(() => LoadCompanyLogo("CompanyLogo_White.png"));

    /// <summary>
    /// A mark lifted off its surface: the mark colour laid over the surface colour by the mark's own
    /// alpha, as one frozen brush. Over a transparent surface it is the mark itself.
    /// </summary>
    public static SolidColorBrush MarkedLift(Color surface, Color mark)
    {
        double a = mark.A / 255.0;
        byte Over(byte s, byte m) => (byte)Math.Round(m * a + s * (1 - a));
        var lifted = Color.FromArgb((byte)Math.Round(mark.A + surface.A * (1 - a)),
            Over(surface.R, mark.R), Over(surface.G, mark.G), Over(surface.B, mark.B));
        var brush = new SolidColorBrush(lifted);
        brush.Freeze();
        return brush;
    }

    /// <summary>
    /// Applies the theme and patches all accent-dependent resources.
    /// </summary>
    public static void ApplyTheme(ApplicationTheme theme)
    {
        // Accent updating is switched off here because the brand accent is applied by hand right
        // after; the overrides must run after Apply, since Apply reloads the theme dictionaries
        // and would replace keys written before it.
        ApplicationThemeManager.Apply(
            theme,
            WindowBackdropType.Mica,
            updateAccent: false
        );
        ApplyCustomOverrides(theme);
    }

    /// <summary>
    /// Called on every theme change; each key is overwritten, so switching back and forth leaves no
    /// stale values.
    /// </summary>
    private static void ApplyCustomOverrides(ApplicationTheme theme)
    {
        // Tell Wpf.Ui about our accent so any remaining internal dependencies resolve.
        ApplicationAccentColorManager.Apply(BrandColors.Primary, theme, updateAccent: false, updateAppearance: false);

        // Replace every accent brush directly, including SystemAccentBrush and all
        // keys that depend on it.
        ApplyAccentColor(BrandColors.Primary, theme);
        // Neutral overrides run after the accent pass, so a key set in both places keeps the
        // neutral value.
        ApplyNeutralOverrides(theme);
        ApplyCompanyLogo(theme);
    }

    /// <summary>
    /// Sets the company logo resource to the variant that contrasts with the active
    /// surface — black logo on light surfaces, white logo otherwise. Bound by
    /// the company-logo Image in StartPage. Reads from cached <see cref="BitmapImage"/>s
    /// that are loaded once on first use.
    /// </summary>
    private static void ApplyCompanyLogo(ApplicationTheme theme)
    {
        // Any theme other than Light, including a high-contrast or unknown value, gets the white
        // logo.
        Application.Current.Resources["ZalroNoCompanyLogoSource"] = theme == ApplicationTheme.Light
            ? CompanyLogoBlack.Value
            : CompanyLogoWhite.Value;
    }

    /// <summary>
    /// Loads a logo PNG from the Assets/ folder into a frozen BitmapImage.
    /// </summary>
    private static BitmapImage LoadCompanyLogo(string filename)
    {
        var image = new BitmapImage();
        image.BeginInit();
        // The pack URI resolves inside the ZalroNo.UI assembly, so the PNG has to be built into
        // it as a resource under Assets.
        image.UriSource = new Uri($"pack://application:,,,/ZalroNo.UI;component/Assets/{filename}");
        // Load fully into memory so the source can be released after init without
        // leaving the <Image> bound to a torn-down stream.
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.EndInit();
        image.Freeze();
        return image;
    }

    private static void ApplyAccentColor(Color accentColor, ApplicationTheme theme)
    {
        SolidColorBrush BrandBrush(double opacity = 1.0) => Frozen(accentColor, opacity);

        // One instance per state is shared by all the control keys below, so every control shows
        // the same shade in a given state.
        var b = BrandBrush();
        var hover = BrandBrush(0.9);
        var pressed = BrandBrush(0.8);
        var disabled = BrandBrush(0.4);
        var onAccent = Frozen(Colors.White);
        var onAccentSecondary = Frozen(Colors.White, 0.7);

        var r = Application.Current.Resources;

        // ── Core accent resources ──
        r["SystemAccentBrush"]       = b;
        r["AccentFillColorDefaultBrush"]   = b;
        r["AccentFillColorSecondaryBrush"] = hover;
        r["AccentFillColorTertiaryBrush"]  = pressed;
        r["AccentFillColorDisabledBrush"]  = disabled;

        // ── AccentButtonStyle ─────────────────
        r["AccentButtonBackground"]                 = b;
        r["AccentButtonBackgroundPointerOver"]      = hover;
        r["AccentButtonBackgroundPressed"]          = pressed;
        r["AccentButtonBackgroundDisabled"]         = disabled;
        r["AccentButtonForeground"]                 = onAccent;
        r["AccentButtonForegroundPointerOver"]      = onAccent;
        r["AccentButtonForegroundPressed"]          = onAccentSecondary;
        r["AccentButtonForegroundDisabled"]         = onAccentSecondary;

        // ── RadioButtonAccentStyle ─────────────────────────────────────────────
        r["RadioButtonOuterEllipseCheckedStroke"]          = b;
        r["RadioButtonOuterEllipseCheckedStrokePointerOver"] = hover;
        r["RadioButtonOuterEllipseCheckedStrokePressed"]   = pressed;
        r["RadioButtonOuterEllipseCheckedStrokeDisabled"]  = disabled;
        r["RadioButtonCheckGlyphFill"]                     = onAccent;
        r["RadioButtonCheckGlyphFillPointerOver"]          = onAccent;
        r["RadioButtonCheckGlyphFillPressed"]              = onAccent;
        r["RadioButtonCheckGlyphFillDisabled"]             = onAccentSecondary;

        // ── CheckBoxAccentStyle ───────────────────────────────────────────────
        r["CheckBoxCheckBackgroundFillChecked"]              = b;
        r["CheckBoxCheckBackgroundFillCheckedPointerOver"]   = hover;
        r["CheckBoxCheckBackgroundFillCheckedPressed"]       = pressed;
        r["CheckBoxCheckBackgroundFillCheckedDisabled"]      = disabled;
        r["CheckBoxCheckGlyphForeground"]                    = onAccent;

        // ── ToggleSwitchAccentStyle ───────────────────────────────────────────
        r["ToggleSwitchFillOn"]               = b;
        r["ToggleSwitchFillOnPointerOver"]    = hover;
        r["ToggleSwitchFillOnPressed"]        = pressed;
        r["ToggleSwitchFillOnDisabled"]       = disabled;
        r["ToggleSwitchStrokeOn"]             = b;
        r["ToggleSwitchStrokeOnPointerOver"]  = hover;
        r["ToggleSwitchStrokeOnPressed"]      = pressed;
        r["ToggleSwitchStrokeOnDisabled"]     = disabled;

        // ── SliderAccentStyle (WinUI) ─────────────────────────────────────────
        r["SliderThumbBackground"]            = b;
        r["SliderThumbBackgroundPointerOver"] = hover;
        r["SliderThumbBackgroundPressed"]     = pressed;
        r["SliderThumbBackgroundDisabled"]    = disabled;
        r["SliderTrackValueFill"]             = b;
        r["SliderTrackValueFillPointerOver"]  = hover;
        r["SliderTrackValueFillPressed"]      = pressed;
        r["SliderTrackValueFillDisabled"]     = disabled;

        // ── ProgressBar / ProgressRing ────────────────────────────────────────
        r["ProgressBarForeground"]            = b;
        r["ProgressRingForegroundThemeBrush"] = b;

        // ── TextBox focus ─────────────────────────────────────────────────────
        r["TextControlFocusedBorderBrush"]    = b;

        // ── ListViewItem ──────────────────────────────────────────────────────
        r["ListViewItemBackgroundSelected"]          = pressed;
        r["ListViewItemBackgroundSelectedPointerOver"] = hover;
        r["ListViewItemPillFillBrush"]               = b;

        // ── HyperlinkButton ───────────────────────────────────────────────────
        r["HyperlinkButtonForeground"]         = b;
        r["HyperlinkButtonForegroundPointerOver"] = hover;
        r["HyperlinkButtonForegroundPressed"]  = pressed;

        // ── Text on accent ────────────────────────────────────────────────────
        r["TextOnAccentFillColorPrimaryBrush"]   = onAccent;
        r["TextOnAccentFillColorSecondaryBrush"] = onAccentSecondary;

        // ── ToggleButton (TabBar) ─────────────────────────────────────────────
        r["ToggleButtonBackgroundChecked"]         = b;
        r["ToggleButtonBackgroundCheckedPointerOver"] = hover;
        r["ToggleButtonBackgroundCheckedPressed"]  = pressed;
        r["ToggleButtonBackgroundCheckedDisabled"] = disabled;
        r["ToggleButtonForegroundChecked"]         = onAccent;
        r["ToggleButtonForegroundCheckedPointerOver"] = onAccent;
        r["ToggleButtonForegroundCheckedPressed"]  = onAccent;
        r["ToggleButtonForegroundCheckedDisabled"] = onAccentSecondary;

        // ── ComboBox selection ────────────────────────────────────────────────
        r["ComboBoxItemBackgroundSelected"] = pressed;
        r["ComboBoxItemForegroundSelected"] = onAccent;
        r["ComboBoxItemPillFillBrush"]      = b;

        // ── List selection (WPF shared resources used by ListView / DataGrid) ─
        r[SystemColors.HighlightBrushKey]     = b;
        r[SystemColors.HighlightTextBrushKey] = onAccent;
    }

    /// <summary>
    /// Overrides neutral/background resources with the light or dark palette.
    /// These keys are not accent-derived, so we patch them on the Application level.
    /// </summary>
    private static void ApplyNeutralOverrides(ApplicationTheme theme)
    {
        var r = Application.Current.Resources;

        // Set ContentControlThemeFontFamily at app level so every control
        // (TextBox, ListView, ComboBox, DataGrid, etc.) inherits Inter.
        if (r["InterFontFamily"] is System.Windows.Media.FontFamily interFamily)
            r["ContentControlThemeFontFamily"] = interFamily;

        if (theme == ApplicationTheme.Light)
        {
            // ZalroNo "Clean Industrial" — Light
            SetBrush(r, "ApplicationBackgroundBrush",       "#F4F2F6");  // canvas
            SetBrush(r, "CardBackgroundFillColorDefaultBrush", "#FFFFFF"); // Panel: pure white working layer
            SetBrush(r, "CardBackgroundFillColorSecondaryBrush", "#F9F7FA"); // grid table body — between canvas and panel
            SetBrush(r, "TextFillColorPrimaryBrush",        "#18161A");  // Text Main: near-black quartz
            SetBrush(r, "TextFillColorSecondaryBrush",      "#57535B");  // Text Muted: steel violet-gray
            SetBrush(r, "TextFillColorTertiaryBrush",       "#8E8A92");  // between secondary and disabled
            // Kept opaque so disabled text stays readable on panels instead of showing what lies
            // behind them.
            SetBrush(r, "TextFillColorDisabledBrush",       "#B8B5B8");  // darker than panel (#FFFFFF), never transparent
            SetBrush(r, "ControlStrokeColorDefaultBrush",   "#DDD9E0");  // Border Main: violet-gray hairline
            SetBrush(r, "ControlStrokeColorSecondaryBrush", "#EBE8ED");  // Border Soft: subtle separator
            SetBrush(r, "DividerStrokeColorDefaultBrush",   "#EBE8ED");  // Border Soft: subtle row lines
            SetBrush(r, "TextControlBorderBrush",           "#DDD9E0");  // input field hairline
            SetBrush(r, "SubtleFillColorSecondaryBrush",    "#E8E7E8");
            SetBrush(r, "SubtleFillColorTertiaryBrush",     "#E4E1E4");
            SetBrush(r, "InfoPopupCardFillBrush",           "#F4F3F5");  // hover cards
            SetBrush(r, "ControlFillColorDefaultBrush",     "#F9F8F9");  // field / setting card fill
            // Eight-digit hex is ARGB, so the first pair is alpha: 0x0F is 15 of 255, about 6%
            // purple over the surface.
            SetBrush(r, "BrandPrimarySubtleBrush",          "#0F800080");  // tinted purple for selected rows
            SetBrush(r, "NavBackgroundBrush",               "#F7F5F9");  // nav rail bg: between canvas and panel
            SetBrush(r, "BrandPrimaryTextBrush",            "#6B006B");   // identity text/icons
            SetBrush(r, "BrandSelectedFillBrush",           "#E6CCE6");   // settled purple fill for selected surfaces
            SetBrush(r, "BrandSelectedTextBrush",           "#6B006B");   // text on selected fills
            SetBrush(r, "EC2BadgeAccentForegroundBrush",    "#9A6000");   // muted amber
            // Alpha 0x12 is 18 of 255, about 7%; the border at 0x2E is 46 of 255, about 18%.
            SetBrush(r, "EC2BadgeAccentSubtleBrush",        "#12B46E00"); // 7% amber tint
            SetBrush(r, "EC2BadgeAccentBorderBrush",        "#2EB46E00"); // 18% amber border
            SetBrush(r, "SegmentTrackBackgroundBrush",      "#F0EEF0");   // segmented control track
            SetBrush(r, "SegmentTrackBorderBrush",          "#E0DEE0");   // violet-gray hairline
            SetBrush(r, "SegmentPillBackgroundBrush",       "#FFFFFF");   // active pill: pure white
            // Alpha 0x0F over black gives a border of about 6% ink.
            SetBrush(r, "SegmentPillBorderBrush",           "#0F000000"); // 6% ink hairline
            SetBrush(r, "SegmentSeparatorBrush",            "#E0DEE0");
            // The shadow is stronger in dark mode (blur 8, depth 2, opacity 0.4) than here because
            // a faint shadow vanishes against a dark track.
            r["SegmentPillShadowEffect"] = FrozenShadow(blurRadius: 4, shadowDepth: 1, opacity: 0.12);
            r["BodyFontWeight"]      = FontWeights.Normal;
            r["HeadingFontWeight"]   = FontWeights.SemiBold;
        }
        else
        {
            // ZalroNo "Clean Industrial" — Dark
            SetBrush(r, "ApplicationBackgroundBrush",       "#141316");  // canvas: warm-violet quartz
            SetBrush(r, "CardBackgroundFillColorDefaultBrush", "#1C1A1F"); // Panel: warm slate working layer
            SetBrush(r, "CardBackgroundFillColorSecondaryBrush", "#201E24"); // grid header/sub-area
            SetBrush(r, "TextFillColorPrimaryBrush",        "#F0EDF2");  // Text Main: warm white
            SetBrush(r, "TextFillColorSecondaryBrush",      "#B0ACB4");  // Text Muted: warm silver
            SetBrush(r, "TextFillColorTertiaryBrush",       "#7A7680");  // between secondary and disabled
            // Kept opaque for the same reason as in light mode; it must stay lighter than the dark
            // panel to show at all.
            SetBrush(r, "TextFillColorDisabledBrush",       "#504C54");  // lighter than panel (#1C1A1F), never transparent
            SetBrush(r, "ControlStrokeColorDefaultBrush",   "#2E2A33");  // Border Main: warm violet hairline
            SetBrush(r, "ControlStrokeColorSecondaryBrush", "#252228");  // Border Soft: subtle separator
            SetBrush(r, "DividerStrokeColorDefaultBrush",   "#252228");  // Border Soft: subtle row lines
            SetBrush(r, "TextControlBorderBrush",           "#2E2A33");  // input field hairline
            SetBrush(r, "SubtleFillColorSecondaryBrush",    "#27252A");  // warmer than panel (#1C1A1F)
            SetBrush(r, "SubtleFillColorTertiaryBrush",     "#2C2A2F");
            SetBrush(r, "InfoPopupCardFillBrush",           "#27252A");  // hover cards
            SetBrush(r, "ControlFillColorDefaultBrush",     "#1C1A1F");  // field / setting card fill
            // Alpha 0x24 is 36 of 255, about 14%, more than the light palette's 6% so the tint
            // stays visible on dark panels.
            SetBrush(r, "BrandPrimarySubtleBrush",          "#24800080");  // 14% strong purple — dark needs more tint
            SetBrush(r, "NavBackgroundBrush",               "#18161B");  // nav rail bg: between canvas and panel
            SetBrush(r, "BrandPrimaryTextBrush",            "#C888C8");   // identity text/icons
            SetBrush(r, "BrandSelectedFillBrush",           "#24800080"); // 14% purple fill for selected surfaces
            SetBrush(r, "BrandSelectedTextBrush",           "#EDEDEE");   // text on selected fill
            SetBrush(r, "EC2BadgeAccentForegroundBrush",    "#D8A040");   // warm amber
            // Alpha 0x1A is 26 of 255, about 10%; the border at 0x38 is 56 of 255, about 22%.
            SetBrush(r, "EC2BadgeAccentSubtleBrush",        "#1AB46E00"); // 10% amber tint
            SetBrush(r, "EC2BadgeAccentBorderBrush",        "#38B46E00"); // 22% amber border
            SetBrush(r, "SegmentTrackBackgroundBrush",      "#201E24");   // segmented control track: sunken
            SetBrush(r, "SegmentTrackBorderBrush",          "#2E2A33");   // warm violet hairline
            SetBrush(r, "SegmentPillBackgroundBrush",       "#2C2A30");   // active pill: floating above track
            // Alpha 0x19 is 25 of 255, about 10% white, which lifts the pill edge off the dark
            // track.
            SetBrush(r, "SegmentPillBorderBrush",           "#19FFFFFF"); // 10% ink lift line
            SetBrush(r, "SegmentSeparatorBrush",            "#2E2A33");
            r["SegmentPillShadowEffect"] = FrozenShadow(blurRadius: 8, shadowDepth: 2, opacity: 0.4);
            r["BodyFontWeight"]      = FontWeights.Normal;
            r["HeadingFontWeight"]   = FontWeights.SemiBold;
        }
    }

    private static SolidColorBrush Frozen(Color color, double opacity = 1.0)
    {
        // Opacity is set on the brush, not on the colour's alpha, so the Color value itself stays
        // fully opaque.
        var brush = new SolidColorBrush(color) { Opacity = opacity };
        // Frozen brushes are read-only and may be shared across threads and every control that
        // uses the key.
        brush.Freeze();
        return brush;
    }

    /// <summary>Sets a frozen SolidColorBrush resource from a hex color string.</summary>
    private static void SetBrush(ResourceDictionary resources, string key, string hex)
    {
        // A malformed hex string throws here, so each colour literal above must parse as #RRGGBB
        // or #AARRGGBB.
        var color = (Color)ColorConverter.ConvertFromString(hex)!;
        var brush = new SolidColorBrush(color);
        brush.Freeze();
        resources[key] = brush;
    }

    /// <summary>Builds a frozen DropShadowEffect used on the sliding segmented-control pill.</summary>
    private static System.Windows.Media.Effects.DropShadowEffect FrozenShadow(double blurRadius, double shadowDepth, double opacity)
    {
        // A direction of 270 degrees points the offset straight down, so the pill appears lit from
        // above.
        var effect = new System.Windows.Media.Effects.DropShadowEffect
        {
            BlurRadius  = blurRadius,
            ShadowDepth = shadowDepth,
            Opacity     = opacity,
            Direction   = 270,
            Color       = Colors.Black,
        };
        effect.Freeze();
        return effect;
    }
}

using System.Windows;
using System.Windows.Media;
using ZalroNo.Section.WPF.Theming;
using ZalroNo.UI;

using Colors = System.Windows.Media.Colors;

namespace ZalroNo.Section.WPF.Themes;

/// <summary>
/// Domain- and status-specific color resources and the theme switcher that
/// publishes them for the light or dark scheme.
/// </summary>
public static class DomainColors
{
    // Curve-area translucency, by scheme.
    private const byte CurveAreaAlphaLight = 20;
    private const byte CurveAreaAlphaDark = 36;

    // The filled meter's safe-side contrast against its resting track, and
    // the luminance step of the warning fill beyond the safe status tone.
    private const double MeterContrast = 3.1;
    private const double MeterBandGap = 1.3;

    // The failing row wash over the card plate, by scheme.
    private const double VerdictTintLight = 0.06;
    private const double VerdictTintDark = 0.10;

    // The Eta near-limit caution's target luminance on dark.
    private const double EtaNearLimitDarkLuminance = 0.42;

    // The filled meter's resting track: the fill tone at this share over
    // the card plate.
    private const double MeterMutedTint = 0.5;

    /// <summary>
    /// Writes the scheme's accent, chart, section, status and control colors
    /// into the application resources.
    /// </summary>
    public static void ApplyTheme(bool isDark)
    {
        // Every Token read below requires the light or dark surface-token dictionaries to be
        // merged into these resources first. Token throws otherwise.
        ResourceDictionary resources = Application.Current.Resources;

        // 1a. Accent-derived marks.
        AccentRamp.Apply(isDark);
        // AccentRamp.Current is read only after AccentRamp.Apply has set it for this scheme. All
        // accent-derived brushes depend on that order.
        resources["SelectionMarkBrush"] = Freeze(AccentRamp.Current.Stroke);

        // Checkbox fill ladder.
        resources["CheckFillBrush"] = Freeze(isDark
            ? AccentRamp.Current.Stroke
            : AccentRamp.Current.Mark);
        resources["CheckFillHoverBrush"] = Freeze(isDark
            ? AccentRamp.Current.AccentText
            : AccentRamp.Current.MarkHover);

        // The crack-defect marker.
        resources["CrackMarkBrush"] = Freeze(AccentRamp.Current.Stroke);

        // The section editor's resting-state node dot.
        resources["BrandRestingMarkFillBrush"] = ZalroNoTheme.MarkedLift(Colors.Transparent, Token(resources, "ControlStrokeColorDefaultBrush"));

        // The failing member's hatched body wash.
        resources["ElevationFailHatchBrush"] = Freeze(Colors.White);

        // Translucent curve-area fill over the primary text tone.
        resources["CurveAreaFillBrush"] = Freeze(WithAlpha(Token(resources, "TextFillColorPrimaryBrush"), isDark ? CurveAreaAlphaDark : CurveAreaAlphaLight));

        // 1b. Load-type colors
        // Light mode uses deeper variants for contrast on light backgrounds.
        resources["LoadPermanentBrush"] = Freeze(isDark ? Color.FromRgb(197, 192, 182) : Color.FromRgb(87, 83, 74));         // Stone / Deep Charcoal
        resources["LoadImposedBrush"] = Freeze(isDark ? Color.FromRgb(101, 201, 190) : Color.FromRgb(8, 117, 112));           // Light Teal / Darker Teal
        resources["LoadConstructionBrush"] = Freeze(isDark ? Color.FromRgb(205, 169, 143) : Color.FromRgb(128, 91, 68));      // Muted Caramel / Dark Brown
        resources["LoadCustomBrush"] = Freeze(isDark ? Color.FromRgb(155, 204, 219) : Color.FromRgb(39, 127, 156));           // Light Blue / Steel Blue

        // 1c. Chart line colors
        Color momentLine = isDark ? Color.FromRgb(110, 161, 245) : Color.FromRgb(37, 99, 201);
        Color shearLine = isDark ? Color.FromRgb(167, 139, 250) : Color.FromRgb(124, 58, 237);
        Color envelopeLine = isDark ? Interaction3DPalette.CapacityOnDark : Interaction3DPalette.Capacity;
        Color demandLine = isDark ? Color.FromRgb(137, 184, 240) : Color.FromRgb(44, 88, 144);
        Color capacityLine = isDark ? Color.FromRgb(231, 188, 121) : Color.FromRgb(140, 80, 21);

        resources["MomentCurveBrush"] = Freeze(momentLine);
        resources["MomentAreaBrush"] = Freeze(WithAlpha(momentLine, isDark ? (byte)70 : (byte)48));
        resources["ShearCurveBrush"] = Freeze(shearLine);

        // One alpha shared by the member moment, member shear and envelope areas, so the three
        // member fills stay equally translucent.
        byte memberEdgeAlpha = isDark ? (byte)96 : (byte)76;

        resources["MemberMomentAreaBrush"] = Freeze(WithAlpha(momentLine, memberEdgeAlpha));
        resources["MemberShearAreaBrush"] = Freeze(WithAlpha(shearLine, memberEdgeAlpha));
        resources["EnvelopeCurveBrush"] = Freeze(envelopeLine);
        resources["EnvelopeAreaBrush"] = Freeze(WithAlpha(envelopeLine, memberEdgeAlpha));
        resources["ForceCurveBrush"] = Freeze(demandLine);
        resources["ForceAreaBrush"] = Freeze(WithAlpha(demandLine, isDark ? (byte)48 : (byte)36));
        resources["CapacityCurveBrush"] = Freeze(capacityLine);

        // 1d. Cross-section chart strokes/fills (ConcreteStressStrainChart)
        Color conc = isDark
            ? Color.FromRgb(131, 180, 223)   // Sky Blue
            : Color.FromRgb(53, 104, 151);   // Deep Blue
        resources["ConcreteStressCurveBrush"] = Freeze(conc);
        resources["ConcreteStressAreaBrush"] = Freeze(WithAlpha(conc, isDark ? (byte)70 : (byte)48));

        Color reinf = isDark
            ? Color.FromRgb(131, 180, 223)   // Sky Blue
            : Color.FromRgb(53, 104, 151);   // Deep Blue
        resources["ReinforcementStressCurveBrush"] = Freeze(reinf);
        resources["ReinforcementStressAreaBrush"] = Freeze(WithAlpha(reinf, isDark ? (byte)70 : (byte)48));

        // 1e. Section editor domain colors.
        resources["SectionFillBrush"] = Freeze(isDark
            ? "#ADAAA4"
            : "#C8C4BD");
        // The section outline stays black in both schemes.
        resources["SectionStrokeBrush"] = Freeze("#000000");
        resources["ToppingFillBrush"] = Freeze(isDark
            ? "#949089"
            : "#D9D9D9");
        // Void hatch: white on dark, black on light.
        resources["SectionVoidGlyphBrush"] = Freeze(isDark
            ? "#FFFFFF"
            : "#000000");
        resources["MeshExcludedConcreteBrush"] = Freeze("#9E9E9E"); // (158,158,158)

        // Slab-strip ribbon's element-edge hairlines.
        resources["SlabStripEdgeBrush"] = Freeze(isDark ? "#6E6E6E" : "#000000");

        // Set-aside boundaries, one scheme-keyed pair.
        resources["RefusedBoundaryBrush"] = Freeze(isDark ? "#6A6A6A" : "#8C8C8C");

        // 1f. Reinforcement bar colors — scheme-agnostic engineering constants
        resources["BarFillBrush"] = Freeze(Color.FromRgb(31, 79, 208));   // #1F4FD0

        // Section-dimension labels, diagram dimensions and visualization
        // dimension strings share one accent per scheme.
        Color dimensionAccent = isDark
            ? Color.FromRgb(193, 147, 78)
            : Color.FromRgb(138, 95, 30);
        // The same Color feeds four keys: both dimension brushes here and the diagram's dimension
        // line and text below.
        resources["SectionDimensionBrush"] = Freeze(dimensionAccent);
        resources["VisualizationDimensionBrush"] = Freeze(dimensionAccent);

        // Bar marker callout: a lighter blue on dark, the bar fill on light.
        resources["BarLabelTextBrush"] = Freeze(isDark
            ? Color.FromRgb(143, 176, 255)
            : resources["BarFillBrush"] is SolidColorBrush bar ? bar.Color : Color.FromRgb(31, 79, 208));

        // Stirrup callout: green family (dark #5FCB8A / light #177A40).
        resources["StirrupLabelTextBrush"] = Freeze(isDark
            ? Color.FromRgb(95, 203, 138)
            : Color.FromRgb(23, 122, 64));

        // Strand callout: warm ochre family.
        resources["StrandLabelTextBrush"] = Freeze(isDark ? "#FFD700" : "#A0730C");

        // Duct callout: neutral gray.
        resources["DuctLabelTextBrush"] = Freeze(isDark ? "#A8A8A8" : "#5E5E5E");

        // Preview component: subtle tile grid and compression zone
        resources["PreviewGridLineBrush"] = Freeze(isDark
            ? Color.FromArgb(0x0A, 0xFF, 0xFF, 0xFF)
            : Color.FromArgb(0x09, 0x00, 0x00, 0x00));

        // Eight-digit hex is #AARRGGBB. The leading 0x50 gives both compression-zone fills about
        // 31% opacity.
        resources["CompressionZoneFillBrush"] = Freeze(isDark ? "#50669ACC" : "#50CCE5FF");
        resources["CompressionZoneHatchBrush"] = Freeze("#003399"); // (0,51,153)

        // Engineering cross-section diagram (SectionStressStrainDiagram.xaml)
        resources["DimensionLineStroke"] = Freeze(dimensionAccent);
        resources["DimensionTextBrush"] = Freeze(dimensionAccent);
        // These values mix six-digit opaque colors with eight-digit translucent ones, where the
        // first byte is alpha.
        resources["DiagramStrainFillBrush"] = Freeze(isDark ? "#40A0A0A0" : "#30606060");
        resources["DiagramCompressionForceBrush"] = Freeze(isDark ? "#66BBFF" : "#003399");
        resources["DiagramTensionForceBrush"] = Freeze(isDark ? "#FF6666" : "#CC0000");
        resources["DiagramStressBlockUltimateBrush"] = Freeze(isDark ? "#40FFB366" : "#25FFB366");
        resources["DiagramStressBlockServiceBrush"] = Freeze(isDark ? "#4099CCFF" : "#2599CCFF");

        // Analysis panel stage indicators
        resources["StageIBackground"] = Freeze(isDark ? "#1B3B20" : "#E8F5E9");
        resources["StageIForeground"] = Freeze(isDark ? "#66BB6A" : "#2E7D32");
        resources["StageIIBackground"] = Freeze(isDark ? "#3B2D1B" : "#FFF3E0");
        resources["StageIIForeground"] = Freeze(isDark ? "#FF9800" : "#E65100");
        resources["StageIIIBackground"] = Freeze(isDark ? "#3B1B1E" : "#FFEBEE");
        resources["StageIIIForeground"] = Freeze(isDark ? "#EF5350" : "#C62828");

        // 2. Semantic status colors from the utilization palette of this scheme.
        UtilizationPalette.Apply(isDark);
        // Read only after UtilizationPalette.Apply, so the status tones match this scheme.
        UtilizationPalette.StatusColors status = UtilizationPalette.Current;
        // 38/255 is about 15% opacity on dark, and 26/255 about 10% on light. This alpha is shared
        // by every subtle status background.
        byte subtleAlpha = (byte)(isDark ? 38 : 26);
        // These four keys hold Color values, not brushes.
        resources["SuccessColor"] = status.Safe;
        resources["WarningColor"] = status.Warning;
        resources["ErrorColor"] = status.Failure;
        resources["InfoColor"] = status.Info;

        // Each status brush is created once and stored under several keys, so those keys share one
        // frozen instance.
        SolidColorBrush safeBrush = Freeze(status.Safe);
        SolidColorBrush warningBrush = Freeze(status.Warning);
        SolidColorBrush failureBrush = Freeze(status.Failure);

        resources["UtilizationNeutralBrush"] = Freeze(UtilizationPalette.Neutral);

        // Code-status brushes share the utilization status brushes.
        resources["SuccessBrush"] = resources["UtilizationSafeBrush"] = safeBrush;
        // Like the success pair above, each chained assignment stores the same brush instance
        // under both keys.
        resources["WarningBrush"] = resources["UtilizationWarningBrush"] = warningBrush;
        resources["ErrorBrush"] = resources["UtilizationFailureBrush"] = failureBrush;

        resources["InfoBrush"] = Freeze(status.Info);

        // The filled meter pair: the safe-side fill keeps MeterContrast
        // against the track token; the warning fill keeps its hue and takes
        // the MeterBandGap step beyond the safe status luminance.
        double trackLuminance = Luminance(Token(resources, "SubtleFillColorTertiaryBrush"));
        // Solves the contrast ratio (Lf+0.05)/(Lt+0.05)=3.1 for Lf: lighter than the track on
        // dark, darker on light. A light track of 0.9 gives 0.95/3.1-0.05 ≈ 0.256. A dark track of
        // 0.02 gives 3.1·0.07-0.05 = 0.167.
        double safeFillLuminance = isDark
            ? MeterContrast * (trackLuminance + 0.05) - 0.05
            : (trackLuminance + 0.05) / MeterContrast - 0.05;

        double safeStatusLuminance = Luminance(status.Safe);
        // The warning fill's target sits a 1.3 ratio below the safe status luminance on dark and
        // above it on light. A safe luminance of 0.3 gives 0.35/1.3-0.05 ≈ 0.219 on dark and
        // 1.3·0.35-0.05 = 0.405 on light.
        Color warningFillColor = HueHeld(
            status.Warning,
            isDark
                ? (safeStatusLuminance + 0.05) / MeterBandGap - 0.05
                : MeterBandGap * (safeStatusLuminance + 0.05) - 0.05);

        resources["MeterSafeFillBrush"] = safeBrush;
        resources["MeterWarningFillBrush"] = Freeze(warningFillColor);

        // The resting tracks: each fill tone at MeterMutedTint over the card plate.
        Color restingPlate = Token(resources, "CardBackgroundFillColorDefaultBrush");
        // A 0.5 share lands halfway per channel: a plate channel of 240 and a fill channel of 40
        // give 140.
        resources["MeterSafeMutedFillBrush"] = Freeze(Blend(restingPlate, status.Safe, MeterMutedTint));
        resources["MeterWarningMutedFillBrush"] = Freeze(Blend(restingPlate, warningFillColor, MeterMutedTint));

        // Eta near-limit caution: hue held, luminance walked to its target.
        resources["EtaNearLimitBrush"] = Freeze(isDark
            ? HueHeld(status.Warning, EtaNearLimitDarkLuminance)
            : HueHeld(status.Warning, safeFillLuminance, chromaShare: 0.85));

        // 3. Semantic backgrounds for status indicators
        resources["SuccessColorLight"] = WithAlpha(status.Safe, subtleAlpha);
        resources["WarningColorLight"] = WithAlpha(status.Warning, subtleAlpha);
        resources["ErrorColorLight"] = WithAlpha(status.Failure, subtleAlpha);
        resources["InfoColorLight"] = WithAlpha(status.Info, subtleAlpha);

        // Transparent status backgrounds for text and inline badges (low opacity)
        resources["SuccessSubtleBrush"] = Freeze(WithAlpha(status.Safe, subtleAlpha));
        resources["WarningSubtleBrush"] = Freeze(WithAlpha(status.Warning, subtleAlpha));
        resources["ErrorSubtleBrush"] = Freeze(WithAlpha(status.Failure, subtleAlpha));
        resources["InfoSubtleBrush"] = Freeze(WithAlpha(status.Info, subtleAlpha));

        // A failing member's row wash over the card plate.
        Color verdictPlate = Token(resources, "CardBackgroundFillColorDefaultBrush");
        // Only 6% (light) or 10% (dark) of the failure tone reaches the plate. A plate channel of
        // 255 and a failure channel of 200 give round(0.06·200+0.94·255) = 252 on light.
        resources["VerdictFailTintBrush"] = Freeze(Blend(verdictPlate, status.Failure, isDark ? VerdictTintDark : VerdictTintLight));

        // Status text: the status hues in dark; deeper tones in light.
        resources["SuccessTextBrush"] = isDark
            ? safeBrush
            : Freeze(Color.FromRgb(0x14, 0x6E, 0x14));   // #146E14 (deep green)
        resources["WarningTextBrush"] = isDark
            ? warningBrush
            : Freeze(Color.FromRgb(0x8A, 0x5A, 0x05));   // #8A5A05 (deep gold)
        // Unlike success and warning text, error text never reuses the status brush. Both schemes
        // use fixed tones.
        resources["ErrorTextBrush"] = Freeze(isDark
            ? Color.FromRgb(0xFF, 0x86, 0x7E)   // #FF867E
            : Color.FromRgb(0xB9, 0x00, 0x1E)); // #B9001E (deep coral)

        // The failure mark for a failing member's cells.
        resources["FailMarkBrush"] = isDark
            ? Freeze(Color.FromRgb(0xFF, 0x3E, 0x44))
            : failureBrush;

        // 4. Fusion theme color overrides
        resources["SystemFillColorSuccessBrush"] = safeBrush;
        resources["SystemFillColorCautionBrush"] = warningBrush;
        resources["SystemFillColorCriticalBrush"] = failureBrush;
        // The entries from here to the limit-state block read brushes back from the dictionary, so
        // they must stay after those brushes are assigned. Moved earlier, they would pick up the
        // previous scheme's brush on a re-apply.
        resources["SystemFillColorAttentionBrush"] = resources["InfoBrush"];

        // Subtle background brushes existing code references
        resources["SystemFillColorSuccessBackgroundBrush"] = resources["SuccessSubtleBrush"];
        resources["SystemFillColorCautionBackgroundBrush"] = resources["WarningSubtleBrush"];
        resources["SystemFillColorCriticalBackgroundBrush"] = resources["ErrorSubtleBrush"];
        resources["SystemFillColorAttentionBackgroundBrush"] = resources["InfoSubtleBrush"];

        // 5. Workflow status colors (visualization limit states)
        resources["LimitStateUlsBrush"] = failureBrush;
        resources["LimitStateSlsBrush"] = resources["InfoBrush"]; // Info Blue (semantic)
        resources["LimitStateAccBrush"] = Freeze("#FF8C00");       // Amber Orange
        resources["LimitStateEquBrush"] = Freeze("#B5851B");       // Gold
        resources["LimitStateNeutralBrush"] = resources["UtilizationNeutralBrush"];

        // Load type tints
        resources["LoadTypePermanentBrush"] = Freeze("#6B7280");
        resources["LoadTypeVariableBrush"] = Freeze("#3B82F6");
        resources["LoadTypeWindBrush"] = Freeze("#06B6D4");
        resources["LoadTypeSnowBrush"] = Freeze("#8B5CF6");
        resources["LoadTypeTemperatureBrush"] = Freeze("#F59E0B");
        resources["LoadTypeAccidentalBrush"] = Freeze("#EF4444");
        resources["LoadTypeNeutralBrush"] = Freeze("#808080");
        // DataGrid alternating rows
        resources["DataGridAlternatingRowBrush"] = Freeze(isDark
            ? Color.FromArgb(0x07, 0xFF, 0xFF, 0xFF)   // ~3% white
            : Color.FromArgb(0x03, 0x00, 0x00, 0x00));  // ~1% black

        // Set-aside row plate: one step past the alternating-row fill.
        resources["RowSetAsideFillBrush"] = Freeze(isDark
            ? Color.FromArgb(0x0D, 0xFF, 0xFF, 0xFF)   // ~5% white
            : Color.FromArgb(0x0A, 0x00, 0x00, 0x00)); // ~4% black

        // Text box and combo box backgrounds and borders.
        Color controlFill = Token(resources, "ControlFillColorDefaultBrush");
        // The focused fill comes from a different surface token per scheme.
        Color focusedFill = Token(resources, isDark ? "CardBackgroundFillColorSecondaryBrush" : "CardBackgroundFillColorDefaultBrush");
        // The combo box hover fill is the channel midpoint between its resting fill and its
        // focused fill.
        Color comboPointerOver = Blend(controlFill, focusedFill, 0.5);
        resources["TextControlBackground"] = Freeze(Token(resources, "SubtleFillColorTertiaryBrush"));
        resources["TextControlBackgroundPointerOver"] = Freeze(Token(resources, "SubtleFillColorSecondaryBrush"));
        resources["TextControlBackgroundFocused"] = Freeze(focusedFill);
        resources["ComboBoxBackground"] = Freeze(controlFill);
        resources["ComboBoxBackgroundPointerOver"] = Freeze(comboPointerOver);
        resources["ComboBoxBackgroundFocused"] = Freeze(focusedFill);
        // The static Brushes members are already frozen, so this needs no Freeze.
        resources["TextControlFocusedBorderBrush"] = Brushes.Transparent;
        resources["TextControlElevationBorderBrush"] = Freeze(Token(resources, "TextControlBorderBrush"));
        resources["TextControlBorderBrushPointerOver"] = Freeze(Token(resources, "TextFillColorPrimaryBrush"));

        // Combo box item states.
        resources["ComboBoxItemBackgroundSelected"] = Freeze(
            Token(resources, "SubtleFillColorSecondaryBrush"));
        resources["ComboBoxItemForegroundHighlighted"] = Freeze(
            Token(resources, "TextFillColorPrimaryBrush"));
        resources["ComboBoxItemBackgroundChecked"] = Freeze(
            Token(resources, "ComboBoxDropDownItemSelectedBrush"));
        resources["ComboBoxItemForegroundSelected"] = Freeze(AccentRamp.Current.SelectedText);
        resources["ComboBoxItemPillFillBrush"] = Freeze(
            AccentRamp.Current.Stroke);

        // Text boxes draw no accent border.
        resources["TextBoxAccentBorderThemeThickness"] = new Thickness(0);
    }

    /// <summary>
    /// Reads a token brush from the merged surface-token dictionaries as its Color.
    /// </summary>
    private static Color Token(ResourceDictionary res, string key)
    {
        // The indexer also searches merged dictionaries. A missing key or a non-solid brush both
        // end in the exception.
        if (res[key] is not SolidColorBrush brush)
        {
            throw new System.InvalidOperationException(
                $"{key} is not published as a SolidColorBrush. DomainColors reads it from Themes/SurfaceTokens.Light.xaml and SurfaceTokens.Dark.xaml, which must be merged before DomainColors.ApplyTheme runs.");
        }
        return brush.Color;
    }

    private static SolidColorBrush Freeze(string hex)
    {
        // ColorConverter accepts #RRGGBB and #AARRGGBB and throws on an unparsable string. The
        // brush is frozen so several keys and threads can share it.
        SolidColorBrush brush = new((Color)ColorConverter.ConvertFromString(hex));
        brush.Freeze();
        return brush;
    }

    private static SolidColorBrush Freeze(Color color)
    {
        SolidColorBrush brush = new(color);
        brush.Freeze();
        return brush;
    }

    /// <summary>
    /// Clamping first keeps out-of-gamut OKLab results inside a byte. A linear 0.5 encodes to about
    /// 0.7354, and ×255 rounds to 188.
    /// </summary>
    private static byte Encoded(double linear)
    {
        double clamped = System.Math.Clamp(linear, 0, 1);
        double encoded = clamped <= 0.0031308
            ? 12.92 * clamped
            : 1.055 * System.Math.Pow(clamped, 1.0 / 2.4) - 0.055;
        return (byte)System.Math.Round(encoded * 255.0);
    }

    /// <summary>
    /// Relative luminance of the opaque channels. Alpha is ignored, white gives 1 and black gives
    /// 0.
    /// </summary>
    private static double Luminance(Color color)
        => 0.2126 * Linear(color.R) + 0.7152 * Linear(color.G) + 0.0722 * Linear(color.B);

    // OKLab of a color's own opaque channels, and the inverse back to a Color.
    private static (double L, double A, double B) OkLab(Color color)
    {
        // Alpha is ignored, so a translucent color is treated as its opaque RGB.
        double r = Linear(color.R), g = Linear(color.G), b = Linear(color.B);
        double l = System.Math.Cbrt(0.4122214708 * r + 0.5363325363 * g + 0.0514459929 * b);
        double m = System.Math.Cbrt(0.2119034982 * r + 0.6806995451 * g + 0.1073969566 * b);
        double s = System.Math.Cbrt(0.0883024619 * r + 0.2817188376 * g + 0.6299787005 * b);
        return (
            0.2104542553 * l + 0.7936177850 * m - 0.0040720468 * s,
            1.9779984951 * l - 2.4285922050 * m + 0.4505937099 * s,
            0.0259040371 * l + 0.7827717662 * m - 0.8086757660 * s);
    }

    private static Color FromOkLab(double lightness, double a, double b)
    {
        // The result is always opaque. Channels outside the sRGB gamut are clipped one by one in
        // Encoded, which can shift hue slightly.
        double l = System.Math.Pow(lightness + 0.3963377774 * a + 0.2158037573 * b, 3);
        double m = System.Math.Pow(lightness - 0.1055613458 * a - 0.0638541728 * b, 3);
        double s = System.Math.Pow(lightness - 0.0894841775 * a - 1.2914855480 * b, 3);
        return Color.FromRgb(
            Encoded(4.0767416621 * l - 3.3077115913 * m + 0.2309699292 * s),
            Encoded(-1.2684380046 * l + 2.6097574011 * m - 0.3413193965 * s),
            Encoded(-0.0041960863 * l - 0.7034186147 * m + 1.7076147010 * s));
    }

    /// <summary>
    /// Keeps the status color's OKLab hue (with a share of its chroma) and
    /// bisects the OKLab lightness until the relative luminance reaches the target.
    /// </summary>
    private static Color HueHeld(Color status, double target, double chromaShare = 1.0)
    {
        // The status color's own lightness is discarded. Only its a/b direction and scaled chroma
        // carry over.
        var (_, a, b) = OkLab(status);
        double chroma = System.Math.Sqrt(a * a + b * b) * chromaShare;
        double hue = System.Math.Atan2(b, a);

        double low = 0, high = 1;
        // Always overwritten, since the loop runs 40 times.
        Color pinned = status;
        // Forty halvings narrow the lightness interval to 2^-40. The result is the last midpoint,
        // not an exact hit on the target.
        for (int i = 0; i < 40; i++)
        {
            double mid = (low + high) / 2;
            pinned = FromOkLab(mid, chroma * System.Math.Cos(hue), chroma * System.Math.Sin(hue));
            // Bisection assumes luminance rises with OKLab lightness at fixed a and b. A target
            // below the reachable range drives the lightness to 0, and one above it drives it to
            // 1.
            if (Luminance(pinned) < target)
            {
                low = mid;
            }
            else
            {
                high = mid;
            }
        }
        return pinned;
    }

    private static double Linear(byte channel)
    {
        double normalized = channel / 255.0;
        // sRGB decoding: channel 128 gives 0.502, which linearizes to about 0.216.
        return normalized <= 0.04045
            ? normalized / 12.92
            : System.Math.Pow((normalized + 0.055) / 1.055, 2.4);
    }

    /// <summary>
    /// The color's own alpha is replaced, not multiplied.
    /// </summary>
    private static Color WithAlpha(Color color, byte alpha) => Color.FromArgb(alpha, color.R, color.G, color.B);

    /// <summary>
    /// Straight alpha composite of a foreground flattened onto its backdrop,
    /// where <paramref name="alpha"/> is the foreground's own coverage (0-1).
    /// </summary>
    private static Color Blend(Color bg, Color fg, double alpha)
    {
        // Alpha is not clamped, and both inputs' own alpha is ignored. The result is opaque. With
        // alpha 0.5, a background of 200 and a foreground of 100 give 150.
        double inverse = 1.0 - alpha;
        return Color.FromRgb(
            (byte)System.Math.Round(alpha * fg.R + inverse * bg.R),
            (byte)System.Math.Round(alpha * fg.G + inverse * bg.G),
            (byte)System.Math.Round(alpha * fg.B + inverse * bg.B));
    }
}

/// <summary>
/// Marks a field as a key declared in the given view or theme dictionary.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Field)]
public sealed class DeclaredInViewAttribute : System.Attribute
{
    public DeclaredInViewAttribute(System.Type view) => View = view;

    /// <summary>
    /// The view or theme dictionary the key is declared in.
    /// </summary>
    public System.Type View { get; }
}

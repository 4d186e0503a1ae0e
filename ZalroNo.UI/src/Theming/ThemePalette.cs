/*
 * Builds the app's fixed light and dark color palettes from hex literals and returns one per
 * theme. The literals are parsed once, when the static Instrument instance is first built, so a
 * string ColorConverter rejects throws during type initialization. Eight-digit literals put alpha
 * first, which makes the severity backgrounds, chip borders and shadows translucent over whatever
 * sits beneath them. Several roles repeat a value within a mode, such as BorderIdle and FgIdle or
 * BorderDefault and BorderDevice, yet stay separate literals, so editing one leaves its twin
 * unchanged.
 */
using System.Windows.Media;

namespace ZalroNo.UI.Theming;

/// <summary>
/// App's per-theme palette: two self-contained, resolved literal bundles. Each bundle's surface tones,
/// text and severity colors are hard-set literals of the shared Instrument identity — nothing extracted
/// from the system theme, so each mode's palette is fully independent of the other and of the host's
/// own mode.
/// </summary>
public sealed record ThemePalette (ThemeRoles Light, ThemeRoles Dark)
{
    /// <summary>
    /// ColorConverter returns a boxed object, which is unboxed here to Color; for example #1AD13438
    /// gives alpha 0x1A, 26 of 255 or about 10%, over red D1, green 34, blue 38.
    /// </summary>
    static Color Hex(string value) => (Color)ColorConverter.ConvertFromString(value);

    /// <summary>
    /// The shared Instrument identity tuned per theme.
    /// </summary>
    public static ThemePalette Instrument { get; } = new(
        Light: new(
            BgDefault: Hex("#F4F2F6"),         BgDeviceBody: Hex("#FFFFFF"),    BgDeviceFace: Hex("#F9F7FA"),
            FgDefault: Hex("#18161A"),         FgPinLabel: Hex("#57535B"),      FgHyperlink: Hex("#736C77"),
            FgDisabled: Hex("#B8B5B8"),        BorderDefault: Hex("#DDD9E0"),   BorderHover: Hex("#EBE8ED"),
            BorderSelected: Hex("#EBE8ED"),    BorderDevice: Hex("#DDD9E0"),    Shadow: Hex("#33000000"),

            BorderTab: Hex("#E8E7E8"),         BorderSplit: Hex("#E4E1E4"),     SplitSpacer: Hex("#F9F8F9"),
            BorderChip: Hex("#0F000000"),      BgOccupied: Hex("#FFFFFF"),      FgSelected: Hex("#F7F5F9"),

            FgCaution: Hex("#9A6000"),         BgCaution: Hex("#12B46E00"),     BorderCaution: Hex("#2EB46E00"),
            FgAccom: Hex("#107C10"),           BgAccom: Hex("#1A107C10"),
            FgRestriction: Hex("#FFB900"),     BgRestriction: Hex("#1AFFB900"),
            FgWarning: Hex("#FF8C00"),         BgWarning: Hex("#1AFF8C00"),     BorderWarning: Hex("#8A5A05"),
            FgError: Hex("#D13438"),           BgError: Hex("#1AD13438"),
            FgInfo: Hex("#0078D4"),            BgInfo: Hex("#1A0078D4"),
            FgEdited: Hex("#0F7B0F"),          BgEdited: Hex("#9D5D00"),        BorderEdited: Hex("#B3565A"),
            BgEditedChip: Hex("#14B3565A"),
            BorderStub: Hex("#DDDADF"),        BgStubFill: Hex("#EFEDF0"),      BgOccupiedError: Hex("#29D13438"),

            BorderIdle: Hex("#E0DEE0"),        FgIdle: Hex("#E0DEE0"),
            Pill: new(BlurRadius: 4, ShadowDepth: 1, Opacity: 0.12)
        ),
        Dark: new(
            BgDefault: Hex("#141316"),         BgDeviceBody: Hex("#1C1A1F"),    BgDeviceFace: Hex("#201E24"),
            FgDefault: Hex("#F0EDF2"),         FgPinLabel: Hex("#B0ACB4"),      FgHyperlink: Hex("#8E8792"),
            FgDisabled: Hex("#504C54"),        BorderDefault: Hex("#2E2A33"),   BorderHover: Hex("#252228"),
            BorderSelected: Hex("#252228"),    BorderDevice: Hex("#2E2A33"),    Shadow: Hex("#33FFFFFF"),

            BorderTab: Hex("#2C2A2F"),         BorderSplit: Hex("#302E33"),     SplitSpacer: Hex("#1C1A1F"),
            BorderChip: Hex("#0BFFFFFF"),      BgOccupied: Hex("#27252A"),      FgSelected: Hex("#18161B"),

            FgCaution: Hex("#D8A040"),         BgCaution: Hex("#1AB46E00"),     BorderCaution: Hex("#38B46E00"),
            FgAccom: Hex("#6CCB5F"),           BgAccom: Hex("#266CCB5F"),
            FgRestriction: Hex("#FFCC33"),     BgRestriction: Hex("#26FFCC33"),
            FgWarning: Hex("#FFA640"),         BgWarning: Hex("#26FFA640"),     BorderWarning: Hex("#FFA640"),
            FgError: Hex("#FF7578"),           BgError: Hex("#26FF7578"),
            FgInfo: Hex("#5CA9E8"),            BgInfo: Hex("#265CA9E8"),
            FgEdited: Hex("#6CCB5F"),          BgEdited: Hex("#FCE100"),        BorderEdited: Hex("#D98F92"),
            BgEditedChip: Hex("#1FD98F92"),
            BorderStub: Hex("#3A373E"),        BgStubFill: Hex("#252328"),      BgOccupiedError: Hex("#3DFF7578"),

            BorderIdle: Hex("#2E2A33"),        FgIdle: Hex("#2E2A33"),
            Pill: new(BlurRadius: 8, ShadowDepth: 2, Opacity: 0.4)
        )
    );

    /// <summary>
    /// Every value other than Dark, not only Light, resolves to the Light bundle; ProductAccent.For
    /// uses the same rule, so both palettes switch together.
    /// </summary>
    public ThemeRoles For(ApplicationTheme theme) => theme == ApplicationTheme.Dark ? Dark : Light;
}

/*
 * Flattens a set of theme colors into string-keyed resource entries: reflection walks the record's
 * public Color properties and yields each one under its property name plus "Brush", then the
 * segment pill shadow is appended under its own name plus "Effect".
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace ZalroNo.UI.Theming;

/// <summary>
/// The neutral-role → WPF DynamicResource key contract. Every color role is exposed as a
/// resource entry keyed by its name plus "Brush", and consumers resolve it via DynamicResource.
/// </summary>
public sealed record ThemeRoles(
    Color ApplicationBackground,
    Color CardBackgroundFillColorDefault,
    Color CardBackgroundFillColorSecondary,
    Color TextFillColorPrimary,
    Color TextFillColorSecondary,
    Color TextFillColorTertiary,
    Color TextFillColorDisabled,
    Color ControlStrokeColorDefault,
    Color ControlStrokeColorSecondary,
    Color DividerStrokeColorDefault,
    Color TextControlBorder,
    Color SurfaceStrokeOnTint,
    Color SubtleFillColorSecondary,
    Color SubtleFillColorTertiary,
    Color ControlFillColorDefault,
    Color ControlAltFillColorTertiary,
    Color InfoPopupCardFill,
    Color NavBackground,
    Color EC2BadgeAccentForeground,
    Color EC2BadgeAccentSubtle,
    Color EC2BadgeAccentBorder,
    Color Success,
    Color SuccessSubtle,
    Color Amber,
    Color AmberSubtle,
    Color Warning,
    Color WarningSubtle,
    Color WarningText,
    Color Error,
    Color ErrorSubtle,
    Color Info,
    Color InfoSubtle,
    Color SystemFillColorSuccess,
    Color SystemFillColorCaution,
    Color Destructive,
    Color DestructiveSubtle,
    Color ButtonFillHover,
    Color ButtonFillPressed,
    Color ErrorFillHover,
    Color SegmentTrackBorder,
    Color SegmentSeparator,
    PillShadow SegmentPillShadow)
{
    /// <summary>
    /// Entries are yielded lazily, so reflection reruns on each enumeration; adding a Color
    /// parameter to the record adds an entry with no other change.
    /// </summary>
    internal IEnumerable<KeyValuePair<string, object>> ResourceEntries()
    {
        foreach (var property in typeof(ThemeRoles).GetProperties())
        {
            // The value stored is the Color itself, not a brush; properties of other types, such
            // as the shadow, are skipped here.
            if (property.PropertyType == typeof(Color))
                yield return new(property.Name + "Brush",
                    (Color)property.GetValue(this)!);
        }

        // Emitted last and separately because the type check above excludes it, giving the key
        // "SegmentPillShadowEffect".
        yield return new(nameof(SegmentPillShadow) + "Effect", SegmentPillShadow);
    }
}

/*
 * Declares the full set of per-mode colors the UI reads, from surfaces and text through borders to
 * severity and edit-state pairs, plus one pill shadow.
 */
using System.Windows.Media;


namespace ZalroNo.UI.Theming;

/// <summary>
/// As a positional record it compares by value over all 41 colors and the shadow; ThemePalette
/// names every argument, so reordering here does not swap its colors, though any new parameter
/// needs a value in both bundles.
/// </summary>
public sealed record ThemeRoles (Color BgDefault, Color BgDeviceBody, Color BgDeviceFace,
                                 Color FgDefault, Color FgPinLabel, Color FgHyperlink, Color FgDisabled,
                                 Color BorderDefault, Color BorderHover, Color BorderSelected, Color BorderDevice, Color Shadow,
                                 Color BorderTab, Color BorderSplit, Color SplitSpacer,
                                 Color BorderChip, Color BgOccupied, Color FgSelected,
                                 Color FgCaution, Color BgCaution, Color BorderCaution,
                                 Color FgAccom, Color BgAccom,
                                 Color FgRestriction, Color BgRestriction,
                                 Color FgWarning, Color BgWarning, Color BorderWarning,
                                 Color FgError, Color BgError,
                                 Color FgInfo, Color BgInfo,
                                 Color FgEdited, Color BgEdited, Color BorderEdited, Color BgEditedChip,
                                 Color BorderStub, Color BgStubFill, Color BgOccupiedError,
                                 Color BorderIdle, Color FgIdle,
                                 PillShadow Pill);

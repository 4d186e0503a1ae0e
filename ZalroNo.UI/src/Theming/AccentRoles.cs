/*
 * Bundles eight accent colors for one theme mode, covering mark states, text, stroke, selection
 * and tint.
 */
using System.Windows.Media;

namespace ZalroNo.UI.Theming;

public sealed record AccentRoles (Color Mark, Color MarkHover, Color MarkPressed,
                                  Color AccentText, Color Stroke,
                                  Color SelectedFill, Color SelectedText, Color Tint);

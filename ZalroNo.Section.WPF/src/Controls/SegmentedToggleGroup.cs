using System.Windows.Controls;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// Holds the alternative forms of one choice (a segmented switch and its folded drop-down) in one line: each form
/// decides its own visibility, so the group shows whichever is in force.
/// </summary>
public sealed class SegmentedToggleGroup : StackPanel
{
}

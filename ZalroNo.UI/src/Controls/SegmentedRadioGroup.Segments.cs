using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZalroNo.UI.Controls;

// The radio button a SegmentedRadioGroup hosts in place of a plain RadioButton, so the segment's
// Automation peer can carry availability and a group-scoped identity.
internal sealed class SegmentRadioButton : RadioButton
{
    private readonly SegmentedRadioGroup _group;

    public SegmentRadioButton(SegmentedRadioGroup group) => _group = group;

    /// <summary>
    /// The group is handed to the peer so that it can derive ids and act as the selection
    /// container.
    /// </summary>
    protected override AutomationPeer OnCreateAutomationPeer() => new SegmentAutomationPeer(this, _group);
}

// The group's segments in tree order, found by walking the visual tree.
internal static class SegmentedRadioGroupTree
{
    public static IEnumerable<RadioButton> Segments(this SegmentedRadioGroup group)
    {
        // Depth-first: children are pushed in reverse so they pop in order.
        var pending = new Stack<DependencyObject>();
        pending.Push(group);
        while (pending.Count > 0)
        {
            var node = pending.Pop();
            // Only SegmentRadioButton counts; a plain RadioButton in the tree is walked through
            // and never reported.
            if (node is SegmentRadioButton segment)
            {
                yield return segment;
                // A segment's own subtree is not searched, so a segment nested inside another
                // segment is not reported.
                continue;
            }
            for (var i = VisualTreeHelper.GetChildrenCount(node) - 1; i >= 0; i--)
                pending.Push(VisualTreeHelper.GetChild(node, i));
        }
    }
}

namespace ZalroNo.Agent;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Media3D;

/// <summary>One node of a walk, with what the way down makes it.</summary>
public sealed record Visited(DependencyObject Element, string? Menu, bool Shown);

/// <summary>
/// What the window is made of, by walking the parts a window is made of.
///
/// A menu lives outside the window: a Popup is its own tree, and the visual tree does not descend
/// into it. The walk reaches its content where it meets the Popup itself.
/// </summary>
public static class ElementTree
{
    public static IEnumerable<Visited> Walk(DependencyObject root)
    {
        // Reference equality keeps distinct elements apart even when one overrides Equals. An
        // element can be both a visual and a logical child, so without this set it would be
        // yielded twice.
        var seen = new HashSet<DependencyObject>(ReferenceEqualityComparer.Instance);
        var stack = new Stack<Visited>();
        stack.Push(new Visited(root, null, Shown(root)));

        while (stack.Count > 0)
        {
            var visited = stack.Pop();
            // An element pushed twice before it is popped is yielded only once.
            if (!seen.Add(visited.Element)) continue;

            // The walk is lazy, so a caller that stops at its first match ends it there.
            yield return visited;

            // A child keeps its own logical parent. The parent an opened Popup names as its own child
            // is its target, and claiming that one would let a parent claim it back and walk a cycle.
            var children = Children(visited.Element).ToList();
            // Children are pushed in reverse so that they pop in their own order, depth first.
            for (var i = children.Count - 1; i >= 0; i--)
            {
                var child = children[i];
                if (!seen.Contains(child)) stack.Push(Next(visited, child));
            }
        }
    }

    static Visited Next(Visited parent, DependencyObject child)
    {
        // A closed Popup's content was never laid out: it is measured here, and what lies under it
        // belongs to the menu the Popup is named for.
        if (parent.Element is Popup { IsOpen: false } closed)
        {
            // This runs layout only when the child's measure is invalid.
            Realize(child);
            // IsVisible is false for content that was never rendered, so Visibility decides
            // instead.
            return new Visited(child, Name(closed), parent.Shown && Explicit(child));
        }

        // A Popup is not in its parent's visual tree, and is a window of its own. Its placement target
        // is the parent to ask whether anything opened it: whether anything is on screen.
        if (child is Popup popup)
        {
            // A Popup without a placement target counts as anchored.
            return new Visited(child, parent.Menu, parent.Shown && Anchored(popup));
        }

        // Under a menu, an element counts as shown when it was made visible, not by what the layout
        // system concludes about it.
        if (parent.Menu is not null)
        {
            return new Visited(child, parent.Menu, parent.Shown && Explicit(child));
        }

        // A node is shown only while every node on the way down to it was shown.
        return new Visited(child, null, parent.Shown && Shown(child));
    }

    /// <summary>
    /// Nodes that are not UIElements count as shown, so their state comes from the parent alone.
    /// </summary>
    static bool Shown(DependencyObject element) => element is not UIElement uiElement || uiElement.IsVisible;

    static bool Anchored(Popup popup) => popup.PlacementTarget is not { } target || target.IsVisible;

    /// <summary>Whether an element has been made visible, rather than the layout honouring its size.</summary>
    static bool Explicit(DependencyObject element) => element is not UIElement e || e.Visibility == Visibility.Visible;

    /// <summary>A Popup names what it is opened from: a file menu, a combo box's dropdown.</summary>
    static string Name(Popup popup)
    {
        if (!string.IsNullOrEmpty(popup.Name)) return popup.Name!;
        if (popup.PlacementTarget is FrameworkElement target && !string.IsNullOrEmpty(target.Name)) return target.Name!;
        // This fallback is used when neither the Popup nor its target has a name.
        return "menu";
    }

    static void Realize(DependencyObject element)
    {
        if (element is UIElement e && !e.IsMeasureValid)
        {
            // An infinite size lets the content take its desired size; 120×40 is arranged as
            // Rect(0, 0, 120, 40).
            e.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            e.Arrange(new Rect(e.DesiredSize));
            e.UpdateLayout();
        }
    }

    /// <summary>
    /// What a node holds: its visual children, a Popup's Child, and those of its logical children
    /// that are visuals.
    /// </summary>
    static IEnumerable<DependencyObject> Children(DependencyObject element)
    {
        if (element is Visual or Visual3D)
        {
            var count = VisualTreeHelper.GetChildrenCount(element);
            for (var i = 0; i < count; i++) yield return VisualTreeHelper.GetChild(element, i);
        }

        // A Popup's Child is not among its visual children, so it is taken from the Popup itself.
        if (element is Popup popupNode && popupNode.Child is { } content) yield return content;

        if (element is FrameworkElement or FrameworkContentElement)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(element).OfType<DependencyObject>())
            {
                // Logical children that are not visuals are left out. Ones that are also visual
                // children are dropped by the walk's seen set.
                if (child is Visual) yield return child;
            }
        }
    }

    /// <summary>
    /// One step up: the visual parent, or the logical one where there is none.
    /// </summary>
    public static DependencyObject? ParentOf(DependencyObject node)
    {
        // A node that is not a visual has no visual parent, so it goes straight to its logical
        // parent.
        var parent = node is Visual or Visual3D ? VisualTreeHelper.GetParent(node) : null;
        return parent ?? LogicalTreeHelper.GetParent(node);
    }

    /// <summary>
    /// What an element says.
    ///
    /// A container's text is what its children say, joined: that is how a card's message is the words
    /// it contains rather than the card, and how an element read back still means what someone wrote.
    /// </summary>
    public static string TextOf(DependencyObject element)
    {
        if (element is TextBlock block) return Collapse(TextOfBlock(block));
        if (element is TextBox box) return Collapse(box.Text);
        // String content is read directly. Any other content goes through the walk.
        if (element is ContentControl { Content: string s }) return Collapse(s);

        var parts = new List<string>();
        foreach (var visited in Walk(element))
        {
            // A block is read when its own Visibility is Visible, whatever its ancestors'
            // visibility is.
            if (visited.Element is TextBlock b && b.Visibility == Visibility.Visible)
            {
                var text = TextOfBlock(b);
                if (text.Length > 0) parts.Add(Collapse(text));
            }
        }

        // Repeated pieces are kept once, in first order: "OK", "Cancel", "OK" becomes "OK Cancel".
        return string.Join(" ", parts.Distinct());
    }

    /// <summary>
    /// What is on it: the text of a block's inlines when it has any, else its own Text.
    /// </summary>
    public static string TextOfBlock(TextBlock block) => block.Inlines.Count > 0
        ? new TextRange(block.ContentStart, block.ContentEnd).Text
        : block.Text;

    /// <summary>
    /// A null separator splits on any whitespace: "a \n  b" becomes "a b", and all-whitespace text
    /// becomes empty.
    /// </summary>
    public static string Collapse(string text) => string.Join(' ', text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
}

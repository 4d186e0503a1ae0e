using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZalroNo.UI.Controls;

/// Provides automation peers for <see cref="NumberField" /> controls.
public sealed class NumberFieldAutomationPeer : TextBoxAutomationPeer
{
    /// Initializes a new instance of the <see cref="NumberFieldAutomationPeer" /> class.
    /// <param name="owner">The owner.</param>
    public NumberFieldAutomationPeer(NumberField owner)
        : base(owner)
    {
    }

    /// <summary>
    /// The constructor only takes a NumberField, so this cast holds.
    /// </summary>
    private NumberField Field => (NumberField)Owner;

    /// <summary>
    ///     Called by GetClassName that gets a human readable name that, in addition to
    ///     AutomationControlType, differentiates the control represented by this
    ///     AutomationPeer.
    /// </summary>
    protected override string GetClassNameCore()
    {
        return "NumberField";
    }

    /// Gets the accessible name: the field's own, else its label, else its placeholder.
    protected override string GetNameCore()
    {
        var native = base.GetNameCore();
        if (!string.IsNullOrEmpty(native)) return native;

        // The neighbour search in GetLabeledByCore also supplies the name when nothing is set on
        // the field.
        var labelName = GetLabeledByCore()?.GetName();
        if (!string.IsNullOrEmpty(labelName)) return labelName;

        // Fall back to the placeholder.
        return Field.PlaceholderText ?? string.Empty;
    }

    /// The field's own label, else the nearest visible neighbour with text
    /// before the field in its row.
    protected override AutomationPeer? GetLabeledByCore()
    {
        var labelled = base.GetLabeledByCore();
        if (labelled is not null) return labelled;

        var label = NumberFieldNeighbours.Find(Field, NumberFieldNeighbours.Side.Before);
        return label is null ? null : UIElementAutomationPeer.CreatePeerForElement(label);
    }

    /// Gets the accessible help text: the field's own, else a unit label read as part
    /// of the same value.
    protected override string GetHelpTextCore()
    {
        var native = base.GetHelpTextCore();
        if (!string.IsNullOrEmpty(native)) return native;

        var unit = NumberFieldNeighbours.Find(Field, NumberFieldNeighbours.Side.After);
        // A unit label such as "mm" after the field becomes its help text.
        return unit is null ? string.Empty : NumberFieldNeighbours.TextOf(unit) ?? string.Empty;
    }

    /// <summary>Called by GetItemStatus that returns the control's current status.</summary>
    /// <return>
    ///     The accessible status of the control represented by this AutomationPeer, or
    ///     <see cref="F:System.String.Empty" /> when there is none.
    /// </return>
    protected override string GetItemStatusCore()
    {
        var native = base.GetItemStatusCore();
        if (!string.IsNullOrEmpty(native)) return native;

        // The clamp note, while it shows.
        return Field.ClampNote ?? string.Empty;
    }
}

/// <summary>
///     Finds the visible neighbours with text beside a field in its panel.
/// </summary>
internal static class NumberFieldNeighbours
{
    public enum Side
    {
        Before,
        After
    }

    public static FrameworkElement? Find(NumberField field, Side side)
    {
        // The field can sit inside single-child wrappers; stepping up through them
        // reaches the panel its neighbours are part of.
        FrameworkElement subject = field;
        while (true)
        {
            var parent = VisualTreeHelper.GetParent(subject);
            if (parent is null or Panel) break;
            // A wrapper with several children, or a parent that is not a FrameworkElement, ends
            // the search with no neighbour rather than looking past it.
            if (parent is not FrameworkElement wrapper || CountChildren(parent) != 1) return null;
            subject = wrapper;
        }

        // An unmeasured subject has no geometry to compare against.
        if (VisualTreeHelper.GetParent(subject) is not Panel panel || subject.ActualWidth <= 0) return null;

        FrameworkElement? neighbour = null;
        var gap = double.PositiveInfinity;

        foreach (UIElement element in panel.Children)
        {
            if (ReferenceEquals(element, subject)) continue;
            if (element is not FrameworkElement candidate ||
                candidate.Visibility != Visibility.Visible ||
                candidate.ActualWidth <= 0) continue;

            // Bounds are taken in the subject's coordinates, where it spans 0 to ActualWidth and 0
            // to ActualHeight.
            var bounds = candidate.TransformToVisual(subject).TransformBounds(new Rect(candidate.RenderSize));
            // Only elements overlapping the subject vertically share its row.
            if (bounds.Top >= subject.ActualHeight || bounds.Bottom <= 0) continue;

            var across = side == Side.Before
                ? -bounds.Right
                : bounds.Left - subject.ActualWidth;
            // Across is the gap on the wanted side: a label whose right edge is 8 left of the
            // field gives 8. Overlaps beyond half a pixel are skipped, and on a tie the earlier
            // child wins.
            if (across < -0.5 || across >= gap) continue;

            neighbour = candidate;
            gap = across;
        }

        // Only the nearest element is tested for text, so a nearer element without text hides a
        // labelled one further off.
        if (neighbour is null || string.IsNullOrWhiteSpace(TextOf(neighbour))) return null;

        // A unit label after the field must sit right beside it.
        if (side == Side.After && gap > NumberField.AdjacentLabelReach) return null;
        return neighbour;
    }

    public static string? TextOf(FrameworkElement element)
    {
        return element switch
        {
            TextBlock textBlock => string.IsNullOrEmpty(textBlock.Text) ? InlineText(textBlock.Inlines) : textBlock.Text,
            Label { Content: string text } => text,
            Label { Content: TextBlock textBlock } => textBlock.Text,
            AccessText accessText => accessText.Text,
            _ => null
        };
    }

    private static string InlineText(System.Windows.Documents.InlineCollection inlines)
    {
        return string.Concat(inlines.Select(inline => inline switch
        {
            System.Windows.Documents.Run run => run.Text,
            System.Windows.Documents.Span span => InlineText(span.Inlines),
            _ => string.Empty
        }));
    }

    private static int CountChildren(DependencyObject parent)
    {
        return VisualTreeHelper.GetChildrenCount(parent);
    }
}

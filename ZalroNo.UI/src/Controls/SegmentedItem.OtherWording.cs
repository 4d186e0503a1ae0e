/*
 * An immutable record describing one segment option, with its label, optional content, value
 * string and enabled flag.
 */
using System.Windows.Markup;

namespace ZalroNo.UI.Controls;

[ContentProperty(nameof(Content))]
public record SegmentedItem
{
    public string Label { get; init; } = "";

    public object? Content { get; init; }

    public string Value { get; init; } = "";

    public bool IsEnabled { get; init; } = true;
}

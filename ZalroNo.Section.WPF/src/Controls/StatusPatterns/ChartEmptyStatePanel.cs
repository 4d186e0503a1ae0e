/*
 * Lookless control that carries a chart's empty-state heading and subtitle as two string
 * dependency properties, both null until a style, binding or caller sets them; the control draws
 * nothing itself.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZalroNo.Section.WPF.Controls.StatusPatterns;

/// <summary>A chart's empty state — heading and subtitle.</summary>
public sealed class ChartEmptyStatePanel : Control
{
    public static readonly DependencyProperty HeadingProperty = DependencyProperty.Register(
        nameof(Heading), typeof(string), typeof(ChartEmptyStatePanel), new PropertyMetadata(null));

    public static readonly DependencyProperty SubtitleProperty = DependencyProperty.Register(
        nameof(Subtitle), typeof(string), typeof(ChartEmptyStatePanel), new PropertyMetadata(null));

    public string Heading
    {
        // A null value casts to a null string, so an unset heading reads back as null rather than
        // throwing.
        get => (string)GetValue(HeadingProperty);
        set => SetValue(HeadingProperty, value);
    }

    public string Subtitle
    {
        get => (string)GetValue(SubtitleProperty);
        set => SetValue(SubtitleProperty, value);
    }
}

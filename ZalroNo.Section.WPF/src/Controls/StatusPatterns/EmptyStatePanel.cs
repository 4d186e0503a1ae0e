/*
 * Lookless control for a table with no rows yet: two string dependency properties hold the heading
 * and the description, and two object-typed ones hold a primary and a secondary action. All four
 * start as null, so a template or binding decides what each shows and whether it appears at all.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZalroNo.Section.WPF.Controls.StatusPatterns;

/// <summary>A table waiting for its first content — heading, description and its actions.</summary>
public sealed class EmptyStatePanel : Control
{
    public static readonly DependencyProperty HeadingProperty = DependencyProperty.Register(
        nameof(Heading), typeof(string), typeof(EmptyStatePanel), new PropertyMetadata(null));

    public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(
        nameof(Description), typeof(string), typeof(EmptyStatePanel), new PropertyMetadata(null));

    /// <summary>
    /// Typed as object, so an action can be a button, a string or a view model; the getter returns
    /// it with no cast.
    /// </summary>
    public static readonly DependencyProperty PrimaryActionProperty = DependencyProperty.Register(
        nameof(PrimaryAction), typeof(object), typeof(EmptyStatePanel), new PropertyMetadata(null));

    public static readonly DependencyProperty SecondaryActionProperty = DependencyProperty.Register(
        nameof(SecondaryAction), typeof(object), typeof(EmptyStatePanel), new PropertyMetadata(null));

    public string Heading
    {
        get => (string)GetValue(HeadingProperty);
        set => SetValue(HeadingProperty, value);
    }

    public string Description
    {
        get => (string)GetValue(DescriptionProperty);
        set => SetValue(DescriptionProperty, value);
    }

    public object PrimaryAction
    {
        // No cast is needed here, unlike the string properties, so any value set is handed back
        // unchanged.
        get => GetValue(PrimaryActionProperty);
        set => SetValue(PrimaryActionProperty, value);
    }

    public object SecondaryAction
    {
        get => GetValue(SecondaryActionProperty);
        set => SetValue(SecondaryActionProperty, value);
    }
}

/*
 * Defines a lookless content container whose visuals come entirely from a theme style, exposing
 * title, subtitle and two extra content slots for that template to place. The code holds no logic
 * beyond declaring these properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZalroNo.UI.Controls;

public class InfoPopupContainer : ContentControl
{
    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(
            nameof(Title),
            typeof(string),
            typeof(InfoPopupContainer),
            new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty SubtitleProperty =
        DependencyProperty.Register(
            nameof(Subtitle),
            typeof(string),
            typeof(InfoPopupContainer),
            new PropertyMetadata(string.Empty));

    /// <summary>
    /// This property and HeaderActions below are untyped object slots that default to null. The
    /// template decides how any value placed in them is shown.
    /// </summary>
    public static readonly DependencyProperty TitleSuffixContentProperty =
        DependencyProperty.Register(
            nameof(TitleSuffixContent),
            typeof(object),
            typeof(InfoPopupContainer),
            new PropertyMetadata((object?)null));

    public static readonly DependencyProperty HeaderActionsProperty =
        DependencyProperty.Register(
            nameof(HeaderActions),
            typeof(object),
            typeof(InfoPopupContainer),
            new PropertyMetadata((object?)null));

    static InfoPopupContainer()
    {
        // Pointing the default style key at this type makes WPF look up a theme style keyed by
        // InfoPopupContainer instead of using the ContentControl style. Without such a style, the
        // control has no template beyond that of ContentControl.
        DefaultStyleKeyProperty.OverrideMetadata(
            typeof(InfoPopupContainer),
            new FrameworkPropertyMetadata(typeof(InfoPopupContainer)));
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string Subtitle
    {
        get => (string)GetValue(SubtitleProperty);
        set => SetValue(SubtitleProperty, value);
    }

    public object? TitleSuffixContent
    {
        get => GetValue(TitleSuffixContentProperty);
        set => SetValue(TitleSuffixContentProperty, value);
    }

    public object? HeaderActions
    {
        get => GetValue(HeaderActionsProperty);
        set => SetValue(HeaderActionsProperty, value);
    }
}

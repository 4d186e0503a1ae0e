using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ZalroNo.Section.Core.ViewModels.PrecastElement;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

public static class CanvasRuns
{
    /// <summary>
    /// The attached property may only be set on a TextBlock. Any other target fails the cast.
    /// </summary>
    public static readonly DependencyProperty TextProperty = DependencyProperty.RegisterAttached(
        "Text", typeof(string), typeof(CanvasRuns), new((d, e) => Fill((TextBlock)d, e.NewValue as string)));

    public static string GetText(TextBlock block) => (string)block.GetValue(TextProperty);

    public static void SetText(TextBlock block, string value) => block.SetValue(TextProperty, value);

    /// <summary>Replaces the block's inlines with <paramref name="text"/>'s runs – from <see cref="TextProperty"/> and <see cref="Follow"/> alike, so a binding reaching the attached property or the block's own Text falls somewhere.</summary>
    public static void Fill(TextBlock block, string? text)
    {
        block.InvalidateMeasure();
        block.Inlines.Clear();

        // Null or empty text leaves the block with no inlines at all.
        if (string.IsNullOrEmpty(text))
            return;

        foreach (TextPart segment in MemberDrawingType.Runs(text))
        {
            var run = new Run(segment.Text);

            // A resource reference keeps the font tracking the resource when it changes. It also
            // sets a local value, which Follow relies on.
            run.SetResourceReference(TextElement.FontFamilyProperty, segment.IsCode ? "FigureFontFamily" : "InterFontFamily");
            block.Inlines.Add(run);
        }
    }

    /// <summary>Marks a block whose own Text is already followed by <see cref="Follow"/>. The runs are refilled whenever the block holds at most one inline that is not a run set by <see cref="Fill"/>.</summary>
    private static readonly DependencyProperty FollowsProperty = DependencyProperty.RegisterAttached(
        "Follows", typeof(bool), typeof(CanvasRuns), new(false));

    public static void Follow(TextBlock block)
    {
        // Guards against attaching a second value-changed handler to the same block.
        if ((bool)block.GetValue(FollowsProperty))
            return;

        block.SetValue(FollowsProperty, true);

        var descriptor = DependencyPropertyDescriptor.FromProperty(TextBlock.TextProperty, typeof(TextBlock));
        EventHandler handler = (_, _) =>
                                    {
                                        // Setting Text leaves one run with no local font, so it
                                        // gets refilled. A single run from Fill carries a font
                                        // reference and is left alone, as is any block with
                                        // several inlines.
                                        if (block.Inlines.Count <= 1
                                         && (block.Inlines.FirstInline is not Run { } run
                                          || run.ReadLocalValue(TextElement.FontFamilyProperty) == DependencyProperty.UnsetValue))
                                            Fill(block, block.Text);
                                    };
        descriptor.AddValueChanged(block, handler);

        // The descriptor holds the block strongly, so the handler is attached only while the block is loaded.
        block.Unloaded += (_, _) => descriptor.RemoveValueChanged(block, handler);
        block.Loaded += (_, _) =>
        {
            descriptor.RemoveValueChanged(block, handler);
            descriptor.AddValueChanged(block, handler);
            handler(block, EventArgs.Empty);
        };

        // Fills once now for text that was set before Follow was called.
        Fill(block, block.Text);
    }
}

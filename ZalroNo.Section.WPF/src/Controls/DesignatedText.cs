/*
 * Builds a TextBlock's inlines from a list of text parts set through an attached property. Each
 * time the property changes, the old inlines are removed and one Run is made per part. Parts
 * flagged as code get a separate font family.
 */
using System.Collections.Immutable;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using ZalroNo.Section.Core.ViewModels.PrecastElement;

namespace ZalroNo.Section.WPF.Controls;

public static class DesignatedText
{
    /// <summary>
    /// The default is an empty array rather than a default ImmutableArray, so an unset property
    /// yields no inlines.
    /// </summary>
    public static readonly DependencyProperty PartsProperty =
        DependencyProperty.RegisterAttached(
            "Parts",
            typeof(ImmutableArray<TextPart>),
            typeof(DesignatedText),
            new PropertyMetadata(ImmutableArray<TextPart>.Empty, OnPartsChanged));

    public static ImmutableArray<TextPart> GetParts(DependencyObject element)
        => (ImmutableArray<TextPart>)element.GetValue(PartsProperty);

    public static void SetParts(DependencyObject element, ImmutableArray<TextPart> value)
        => element.SetValue(PartsProperty, value);

    private static void OnPartsChanged(DependencyObject element, DependencyPropertyChangedEventArgs change)
    {
        // The property has no effect on anything other than a TextBlock.
        if (element is not TextBlock block || change.NewValue is not ImmutableArray<TextPart> parts)
        {
            return;
        }

        block.Inlines.Clear();
        // A default ImmutableArray has no backing array and cannot be enumerated. It is therefore
        // treated like an empty list once the old inlines are gone.
        if (parts.IsDefault)
        {
            return;
        }

        foreach (TextPart part in parts)
        {
            var run = new Run(part.Text);
            if (part.IsCode)
            {
                // The font is set as a resource reference rather than a fixed value, so the Run
                // follows a later change of the FigureFontFamily resource.
                run.SetResourceReference(TextElement.FontFamilyProperty, "FigureFontFamily");
            }
            block.Inlines.Add(run);
        }
    }
}

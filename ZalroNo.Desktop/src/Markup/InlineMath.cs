using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ZalroNo.Desktop.Markdown;

namespace ZalroNo.Desktop.Markup;

/// <summary>
/// Attached text for a <see cref="TextBlock"/> that may embed <c>$…$</c> inline math: setting it replaces the
/// block's inlines with one run per <see cref="InlineMathParser"/> segment — math slanted, sub- and superscripts
/// smaller and off the baseline, plain text as it is.
/// </summary>
public static class InlineMath
{
    /// <summary>Scripts are set at this fraction of the block's font size.</summary>
    private const double ScriptScale = 0.8;

    public static readonly DependencyProperty TextProperty = DependencyProperty.RegisterAttached(
        "Text", typeof(string), typeof(InlineMath), new PropertyMetadata(null, OnTextChanged));

    public static string? GetText(TextBlock element) => (string?)element.GetValue(TextProperty);

    public static void SetText(TextBlock element, string? value) => element.SetValue(TextProperty, value);

    private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not TextBlock block) return;
        block.Inlines.Clear();
        foreach (var segment in InlineMathParser.Parse(e.NewValue as string))
        {
            var run = new Run(segment.Text);
            if (segment.Math && segment.Style == LatexInlineStyle.Normal) run.FontStyle = FontStyles.Italic;
            if (segment.Style != LatexInlineStyle.Normal)
            {
                run.FontSize = block.FontSize * ScriptScale;
                run.BaselineAlignment = segment.Style == LatexInlineStyle.Subscript
                    ? BaselineAlignment.Subscript
                    : BaselineAlignment.Superscript;
            }
            block.Inlines.Add(run);
        }
    }
}

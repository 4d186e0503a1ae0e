using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// Turns a TextBlock's text into one inline per character so the letters can be spaced. The label
/// keeps only the inlines, not the string it was given.
/// </summary>
public static class LetterSpacing
{
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.RegisterAttached("Value", typeof(double), typeof(LetterSpacing),
            new PropertyMetadata(0.0, OnValueChanged));

    /// <summary>
    /// When set, the text is put into micro-label case (<see cref="MicroLabelCase"/>) before it is
    /// letter-spaced; the string the label was given stays as written.
    /// </summary>
    public static readonly DependencyProperty UppercaseProperty =
        DependencyProperty.RegisterAttached("Uppercase", typeof(bool), typeof(LetterSpacing),
            new PropertyMetadata(false));

    public static double GetValue(DependencyObject obj) => (double)obj.GetValue(ValueProperty);
    public static void SetValue(DependencyObject obj, double value) => obj.SetValue(ValueProperty, value);

    public static bool GetUppercase(DependencyObject obj) => (bool)obj.GetValue(UppercaseProperty);
    public static void SetUppercase(DependencyObject obj, bool value) => obj.SetValue(UppercaseProperty, value);

    private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not TextBlock tb) return;
        double spacing = (double)e.NewValue;
        // A spacing within 0.001 of zero counts as none, and the text is left as it is.
        if (Math.Abs(spacing) < 0.001) return;

        // The text can still be empty when Value is set, for example when it is assigned later in
        // markup or by a template. In that case the spacing waits for Loaded.
        if (string.IsNullOrEmpty(tb.Text))
        {
            tb.Loaded += ApplyWhenLoaded;
            return;
        }

        Apply(tb, spacing);
    }

    /// <summary>
    /// Writes literal text into a letter-spaced TextBlock: the inlines are cleared first, the text
    /// is set, and the recorded spacing is applied again.
    /// </summary>
    public static void RewriteText(TextBlock tb, string text)
    {
        // Clears the letters left by an earlier Apply so that the new text starts from a plain
        // TextBlock.
        tb.Inlines.Clear();
        tb.Text = text;
        double spacing = GetValue(tb);
        if (Math.Abs(spacing) >= 0.001 && !string.IsNullOrEmpty(text))
            Apply(tb, spacing);
    }

    private static void ApplyWhenLoaded(object sender, RoutedEventArgs e)
    {
        var tb = (TextBlock)sender;
        // Unsubscribes first so the spacing is applied only once per deferral.
        tb.Loaded -= ApplyWhenLoaded;
        double spacing = GetValue(tb);
        if (Math.Abs(spacing) >= 0.001 && !string.IsNullOrEmpty(tb.Text))
            Apply(tb, spacing);
    }

    /// <summary>
    /// True when <c>Text</c> is a value this element owns — set directly, or set by the parent
    /// template of a ContentPresenter — as against an expression such as a binding, which must
    /// not be replaced by the spaced inlines.
    /// </summary>
    private static bool TextIsALiteralThisElementOwns(TextBlock tb)
    {
        var source = DependencyPropertyHelper.GetValueSource(tb, TextBlock.TextProperty);
        if (source.IsExpression) return false;                // a binding, however inactive
        return source.BaseValueSource == BaseValueSource.Local
               || (source.BaseValueSource == BaseValueSource.ParentTemplate
                   && tb.TemplatedParent is System.Windows.Controls.ContentPresenter);
    }

    /// <summary>
    /// Replaces the text with one inline per character. A positive spacing puts a spacer of that
    /// width between the characters; otherwise every character is its own TextBlock whose right
    /// margin carries the spacing, with Foreground, FontSize and FontWeight bound to the label.
    /// </summary>
    private static void Apply(TextBlock tb, double spacing)
    {
        // Leave a bound text alone.
        if (!TextIsALiteralThisElementOwns(tb)) return;

        // Uppercase has no change callback and is read only here, so it must be set before the
        // spacing is applied.
        var source = GetUppercase(tb) ? MicroLabelCase.Of(tb.Text) : tb.Text;
        // Clears the literal so the string does not show next to the spaced letters.
        tb.Text = null;
        tb.Inlines.Clear();
        for (int i = 0; i < source.Length; i++)
        {
            // Negative spacing goes to the margin branch, where a negative right margin pulls the
            // letters together.
            if (spacing > 0)
            {
                tb.Inlines.Add(new Run(source[i].ToString()));
                // There is no spacer after the last character. For example, "ABC" at 2 gets two
                // gaps of 2 and no trailing gap.
                if (i < source.Length - 1)
                {
                    // A height of zero keeps the spacer from changing the line height.
                    var gap = new Border { Width = spacing, Height = 0 };
                    tb.Inlines.Add(new InlineUIContainer(gap) { BaselineAlignment = BaselineAlignment.Center });
                }
            }
            else
            {
                // Bound rather than copied, so the letters follow later changes to the label.
                var letter = new TextBlock
                {
                    Text = source[i].ToString(),
                    Margin = i < source.Length - 1 ? new Thickness(0, 0, spacing, 0) : new Thickness(0),
                };
                letter.SetBinding(TextBlock.ForegroundProperty, new Binding("Foreground") { Source = tb });
                letter.SetBinding(TextBlock.FontSizeProperty, new Binding("FontSize") { Source = tb });
                letter.SetBinding(TextBlock.FontWeightProperty, new Binding("FontWeight") { Source = tb });
                tb.Inlines.Add(new InlineUIContainer(letter) { BaselineAlignment = BaselineAlignment.TextBottom });
            }
        }
    }
}

using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using ZalroNo.UI.Controls;

namespace ZalroNo.Section.WPF.Controls.StatusPatterns;

/// <summary>
/// A note: one status line in the document flow. <see cref="Text"/> is authored text,
/// <see cref="LiteralText"/> carries a value as it stands, <see cref="Fails"/> marks a failing value and
/// <see cref="Trailing"/> holds trailing content. Empty strings are coerced to null.
/// </summary>
/// <remarks>
/// <see cref="LinkPhrase"/> is the drill-in: a phrase inside the authored text is turned into a
/// <see cref="Hyperlink"/> bound to <see cref="LinkCommand"/>. When no run of the text holds the phrase,
/// the text shows unlinked.
/// </remarks>
public sealed class Note : Control
{
    public static readonly DependencyProperty SeverityProperty = DependencyProperty.Register(
        nameof(Severity), typeof(StatusSeverity), typeof(Note),
        new FrameworkPropertyMetadata(StatusSeverity.Info));

    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
        nameof(Text), typeof(string), typeof(Note),
        new FrameworkPropertyMetadata(null, null, CoerceEmptyToNull));

    public static readonly DependencyProperty LiteralTextProperty = DependencyProperty.Register(
        nameof(LiteralText), typeof(string), typeof(Note),
        new FrameworkPropertyMetadata(null, null, CoerceEmptyToNull));

    public static readonly DependencyProperty TrailingProperty = DependencyProperty.Register(
        nameof(Trailing), typeof(object), typeof(Note),
        new FrameworkPropertyMetadata());

    public static readonly DependencyProperty FailsProperty = DependencyProperty.Register(
        nameof(Fails), typeof(bool), typeof(Note),
        new FrameworkPropertyMetadata(false));

    public static readonly DependencyProperty LinkPhraseProperty = DependencyProperty.Register(
        nameof(LinkPhrase), typeof(string), typeof(Note),
        new FrameworkPropertyMetadata(null, null, CoerceEmptyToNull));

    public static readonly DependencyProperty LinkStyleProperty = DependencyProperty.Register(
        nameof(LinkStyle), typeof(Style), typeof(Note),
        new FrameworkPropertyMetadata());

    public static readonly DependencyProperty LinkCommandProperty = DependencyProperty.Register(
        nameof(LinkCommand), typeof(ICommand), typeof(Note),
        new FrameworkPropertyMetadata());

    public static readonly DependencyProperty LinkCommandParameterProperty = DependencyProperty.Register(
        nameof(LinkCommandParameter), typeof(object), typeof(Note),
        new FrameworkPropertyMetadata());

    private static object? CoerceEmptyToNull(DependencyObject d, object? value) =>
        value is string text && text.Length == 0 ? null : value;

    public StatusSeverity Severity
    {
        get => (StatusSeverity)GetValue(SeverityProperty);
        set => SetValue(SeverityProperty, value);
    }

    public string? Text
    {
        get => (string?)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public string? LiteralText
    {
        get => (string?)GetValue(LiteralTextProperty);
        set => SetValue(LiteralTextProperty, value);
    }

    public object? Trailing
    {
        get => GetValue(TrailingProperty);
        set => SetValue(TrailingProperty, value);
    }

    public bool Fails
    {
        get => (bool)GetValue(FailsProperty);
        set => SetValue(FailsProperty, value);
    }

    public string? LinkPhrase
    {
        get => (string?)GetValue(LinkPhraseProperty);
        set => SetValue(LinkPhraseProperty, value);
    }

    public Style? LinkStyle
    {
        get => (Style?)GetValue(LinkStyleProperty);
        set => SetValue(LinkStyleProperty, value);
    }

    public ICommand? LinkCommand
    {
        get => (ICommand?)GetValue(LinkCommandProperty);
        set => SetValue(LinkCommandProperty, value);
    }

    public object? LinkCommandParameter
    {
        get => GetValue(LinkCommandParameterProperty);
        set => SetValue(LinkCommandParameterProperty, value);
    }

    /// <summary>
    /// GetTemplateChild finds nothing until the template is applied, so the phrase is linked again
    /// here. Changes made before that point link nothing.
    /// </summary>
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        LinkThePhrase();
    }

    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        // Only Text and LinkPhrase re-run the splice. Changes to LinkStyle, LinkCommand and
        // LinkCommandParameter reach the link through its bindings.
        if (e.Property == TextProperty || e.Property == LinkPhraseProperty)
        {
            LinkThePhrase();
        }
    }

    /// <summary>
    /// Splices a <see cref="Hyperlink"/> around <see cref="LinkPhrase"/> inside the run of the templated
    /// text that contains it. Does nothing when the text already holds a link or no run contains the phrase.
    /// </summary>
    private void LinkThePhrase()
    {
        string? phrase = LinkPhrase;
        // A null phrase skips the template lookup. A missing "AuthoredText", or one that isn't a
        // TextBlock, also ends the splice.
        var text = phrase is null
            ? null
            : GetTemplateChild("AuthoredText") as TextBlock;
        // An existing Hyperlink stops the splice, so repeated calls leave at most one link.
        if (text is null || text.Inlines.OfType<Hyperlink>().Any())
        {
            return;
        }

        // Only the first run holding the phrase is used, and the match is ordinal and
        // case-sensitive. A phrase split across two runs is never found.
        Run? run = text.Inlines.OfType<Run>().FirstOrDefault(run => run.Text.Contains(phrase, StringComparison.Ordinal));
        if (run is null)
        {
            return;
        }

        // Only the first occurrence is linked. Later occurrences in the same run stay plain.
        int caret = run.Text.IndexOf(phrase, StringComparison.Ordinal);
        var link = new Hyperlink(new Run(phrase));
        // The bindings use this control as their source, so the link follows later style and
        // command changes without being rebuilt.
        link.SetBinding(StyleProperty, new Binding(nameof(LinkStyle)) { Source = this });
        link.SetBinding(Hyperlink.CommandProperty, new Binding(nameof(LinkCommand)) { Source = this });
        link.SetBinding(Hyperlink.CommandParameterProperty, new Binding(nameof(LinkCommandParameter)) { Source = this });

        // The link takes the font size of the hosting text.
        link.SetBinding(TextElement.FontSizeProperty, new Binding(nameof(TextBlock.FontSize)) { Source = text });

        // The link gets its own automation id and is named by the phrase itself.
        AutomationProperties.SetAutomationId(link, "NoteLink");
        AutomationProperties.SetName(link, phrase);

        // The tail is taken before the run is shortened. Example: "See the 3 warnings below" with
        // phrase "3 warnings" gives caret 8, head "See the ", link "3 warnings" and tail " below".
        var tail = new Run(run.Text.Substring(caret + phrase.Length));
        // The link goes in first and the tail goes in after it, keeping the order head, link,
        // tail.
        text.Inlines.InsertAfter(run, link);
        text.Inlines.InsertAfter(link, tail);
        // Truncating last keeps the tail text available above. A phrase at the start leaves an
        // empty head run.
        run.Text = run.Text.Substring(0, caret);
    }
}

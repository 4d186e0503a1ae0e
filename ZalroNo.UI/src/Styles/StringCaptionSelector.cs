using System.Windows;
using System.Windows.Controls;

namespace ZalroNo.UI.Styles;

/// <summary>
/// Selects the <see cref="Caption"/> label template when a pill's content
/// (<c>PillButton.ButtonContent</c>, which surfaces to the template as the
/// button's <c>{TemplateBinding Content}</c>) is a string label, and null
/// otherwise — a null template falls through to the style's ContentPresenter
/// setters. Lives on ComponentResources (Ochre.xaml) and is bound per pill to
/// the pill's ButtonContent, so the SAME selector drives every title-bar
/// caption button across app shells.
///
/// <para>The two alternatives render by DATA TYPE — a string renders its
/// monospace <see cref="Caption"/> label, a null content (the
/// <c>ButtonFactory</c> glyph buttons never set ButtonContent) leaves the
/// presenter to its default setters, so every glyph caption renders
/// unchanged. A future third kind (an ImageSource caption) only extends
/// <see cref="SelectTemplate(object, DependencyObject)"/>'s ladder.</para>
/// </summary>
public sealed class StringCaptionSelector : DataTemplateSelector
{
    /// <summary>
    /// The monospace <c>'LOGS | NONE | ERRORS'</c> label template for a
    /// string content — null falls through to the style's
    /// ContentPresenter setters so a non-string caption keeps the prior
    /// behaviour. Set in Ochre.xaml <c>ComponentResources</c>.
    /// </summary>
    public DataTemplate? Caption { get; set; }

    /// <summary>
    /// DATA-TYPE switch — a <see cref="string"/> content selects its
    /// <see cref="Caption"/> label template, else null (the presenter default).
    /// The <paramref name="item"/> is the pill's <c>{TemplateBinding ButtonContent}</c>.
    /// </summary>
    public override DataTemplate? SelectTemplate(object item, DependencyObject container)
        => item is string ? Caption : null;
}

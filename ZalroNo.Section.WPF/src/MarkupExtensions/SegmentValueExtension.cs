using System.Windows.Markup;

namespace ZalroNo.Section.WPF.MarkupExtensions;

/// <summary>
/// The name of an enum member given through <c>{x:Static}</c>, for use as a string value in XAML.
/// </summary>
[MarkupExtensionReturnType(typeof(string))]
public sealed class SegmentValueExtension(object member) : MarkupExtension
{
    [ConstructorArgument("member")]
    public object Member { get; } = member;

    /// <summary>
    /// Only an enum is accepted. Null or any other value fails when the XAML loads, not later when
    /// it is used.
    /// </summary>
    public override object ProvideValue(IServiceProvider serviceProvider) => Member switch
    {
        Enum value => value.ToString(),
        _ => throw new InvalidOperationException($"SegmentValue takes an enum member through {{x:Static}}, not the {Member?.GetType().Name ?? "null"} '{Member}'.")
    };
}

using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace ZalroNo.UI.Controls;

/// <summary>
/// A check box whose text is its <see cref="Label"/>. With <see cref="IsLabelHidden"/> the text is not drawn but
/// still names the box for assistive technology.
/// </summary>
public class Checkbox : CheckBox
{
    public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
        nameof(Label), typeof(string), typeof(Checkbox), new PropertyMetadata(null, (d, _) => ((Checkbox)d).ShowLabel()));

    public static readonly DependencyProperty IsLabelHiddenProperty = DependencyProperty.Register(
        nameof(IsLabelHidden), typeof(bool), typeof(Checkbox), new PropertyMetadata(false, (d, _) => ((Checkbox)d).ShowLabel()));

    public string? Label
    {
        get => (string?)GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
    }

    public bool IsLabelHidden
    {
        get => (bool)GetValue(IsLabelHiddenProperty);
        set => SetValue(IsLabelHiddenProperty, value);
    }

    private void ShowLabel()
    {
        Content = IsLabelHidden ? null : Label;
        AutomationProperties.SetName(this, Label ?? string.Empty);
    }
}

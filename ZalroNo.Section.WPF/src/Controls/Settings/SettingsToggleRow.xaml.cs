using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace ZalroNo.Section.WPF.Controls.Settings;

/// <summary>
/// One settings row: a label, a description and a switch, and nothing else. The copy is given
/// from outside, so each host owns its own wording.
/// </summary>
public partial class SettingsToggleRow : UserControl
{
    /// <summary>
    /// Label and Description default to an empty string, not null, so the bound TextBlocks show
    /// nothing.
    /// </summary>
    public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
        nameof(Label),
        typeof(string),
        typeof(SettingsToggleRow),
        new PropertyMetadata(""));

    public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(
        nameof(Description),
        typeof(string),
        typeof(SettingsToggleRow),
        new PropertyMetadata(""));

    /// <summary>
    /// The switch's accessible name, given separately from the label.
    /// </summary>
    public static readonly DependencyProperty SwitchNameProperty = DependencyProperty.Register(
        nameof(SwitchName),
        typeof(string),
        typeof(SettingsToggleRow),
        new PropertyMetadata("", new PropertyChangedCallback((row, changed) =>
        {
            // The inner switch carries the name, since it is what takes focus.
            if (((SettingsToggleRow)row).Switch is { } toggle)
                AutomationProperties.SetName(toggle, (string)changed.NewValue);
        })));

    /// <summary>
    /// A host binding IsChecked writes the switch state back without asking for TwoWay. The inner
    /// ToggleButton's binding is also TwoWay.
    /// </summary>
    public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
        nameof(IsChecked),
        typeof(bool),
        typeof(SettingsToggleRow),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public SettingsToggleRow()
    {
        // The XAML bindings find this row as their UserControl ancestor, and that includes derived
        // rows.
        InitializeComponent();
    }

    public string Label
    {
        get => (string)GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
    }

    public string Description
    {
        get => (string)GetValue(DescriptionProperty);
        set => SetValue(DescriptionProperty, value);
    }

    /// <summary>
    /// The name goes on the inner ToggleButton, not on the row. The callback runs only on a change, so
    /// leaving the default "" never sets an automation name.
    /// </summary>
    public string SwitchName
    {
        get => (string)GetValue(SwitchNameProperty);
        set => SetValue(SwitchNameProperty, value);
    }

    public bool IsChecked
    {
        get => (bool)GetValue(IsCheckedProperty);
        set => SetValue(IsCheckedProperty, value);
    }
}

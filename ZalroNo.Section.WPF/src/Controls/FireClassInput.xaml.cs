using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ZalroNo.Section.Core.ViewModels;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// Fire-class entry: the Fire design toggle and the fire-class options.
/// </summary>
public partial class FireClassInput : UserControl
{
    /// <summary>
    /// Registered without metadata, so the default is null and a change runs no callback here.
    /// </summary>
    public static readonly DependencyProperty LabelStyleProperty =
        DependencyProperty.Register(nameof(LabelStyle), typeof(Style), typeof(FireClassInput));

    /// <remarks>Null for a host that never sets a label style.</remarks>
    public Style? LabelStyle
    {
        get => (Style?)GetValue(LabelStyleProperty);
        set => SetValue(LabelStyleProperty, value);
    }

    public FireClassInput()
    {
        InitializeComponent();
    }
}

/*
 * A user control whose layout comes from its XAML, adding one bool dependency property, true
 * unless set.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

public partial class NotCheckedFold : UserControl
{
    /// <summary>
    /// InitializeComponent loads the XAML, so its named parts exist only after this call.
    /// </summary>
    public NotCheckedFold() => InitializeComponent();

    /// <summary>Whether the fold carries its own heading (on by default).</summary>
    public bool HeadsItself { get => (bool)GetValue( HeadsItselfProperty ); set => SetValue( HeadsItselfProperty, value ); }
    /// <summary>
    /// Plain PropertyMetadata sets no layout or render flag, so a change shows only through
    /// bindings on it.
    /// </summary>
    public static readonly DependencyProperty HeadsItselfProperty = DependencyProperty.Register( nameof( HeadsItself ), typeof( bool ), typeof( NotCheckedFold ), new PropertyMetadata( true ) );
}

using System.Windows;
using System.Windows.Controls;
using ZalroNo.Section.Core.ViewModels.PrecastElement;
using ZalroNo.Section.WPF.Helpers;
using ReactiveUI;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

/// <summary>
/// The transport menu of one member: the transport switch and its dynamic factor.
/// </summary>
public partial class MemberTransportMenu : UserControl
{
    /// <summary>
    /// The constructor only loads the markup; it binds nothing itself.
    /// </summary>
    public MemberTransportMenu()
    {
        InitializeComponent();
    }
}

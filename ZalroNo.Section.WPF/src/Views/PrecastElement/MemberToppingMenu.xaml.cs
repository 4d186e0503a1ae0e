/*
 * Hands a member tab's topping editor to the topping rows each time the data context changes.
 */
using System.Windows;
using System.Windows.Controls;
using ZalroNo.Section.Core.ViewModels.PrecastElement;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.WPF.Helpers;
using ReactiveUI;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

/// <summary>
/// The cast-in-situ topping of one member, bound to its topping editor.
/// </summary>
public partial class MemberToppingMenu : UserControl
{
    public MemberToppingMenu()
    {
        InitializeComponent();
        DataContextChanged += BindTopping;
    }

    private void BindTopping(object sender, DependencyPropertyChangedEventArgs e)
    {
        // A context that is not a member tab sets the rows' view model to null.
        ToppingRows.ViewModel = (DataContext as MemberTabViewModel)?.ToppingEditor;
        // The under-cast chip gets the whole member tab as its context rather than the topping
        // editor; if it is not a FrameworkElement it is left as it is.
        if (ToppingRows.UnderCastToggle is FrameworkElement chip)
            chip.DataContext = DataContext;
    }
}

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ZalroNo.Section.Core.ViewModels.Results;

namespace ZalroNo.Section.WPF.Views.Results.DesignCheckRow;

/// <summary>
/// One check's row in the results list, shown for the row view model it is given as data context. Its
/// <see cref="RowRoot"/> takes the keyboard focus, so a closed detail panel can hand the focus back to the row.
/// </summary>
public sealed class DesignCheckRowView : UserControl
{
    public DesignCheckRowView()
    {
        var name = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        name.SetBinding(TextBlock.TextProperty, new Binding(nameof(DesignCheckRowViewModel.CheckType)));
        RowRoot = new Border { Focusable = true, Padding = new Thickness(8, 4, 8, 4), Child = name };
        Content = RowRoot;
    }

    /// <summary>The focusable frame of the row.</summary>
    public Border RowRoot { get; }
}

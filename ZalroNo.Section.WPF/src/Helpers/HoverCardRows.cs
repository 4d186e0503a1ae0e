using System.Windows;
using System.Windows.Controls;
using ZalroNo.Desktop.Markup;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Fills a hover card's grid from text lines of the form "label|value|unit": one row a line, the label (which may
/// carry inline math) on the left, the value right-aligned, the unit after it. A line without separators is a
/// label alone.
/// </summary>
public static class HoverCardRows
{
    public static void Set(Grid grid, IEnumerable<string> lines)
    {
        grid.Children.Clear();
        grid.RowDefinitions.Clear();
        grid.ColumnDefinitions.Clear();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        int row = 0;
        foreach (var line in lines)
        {
            var parts = line.Split('|');
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var label = new TextBlock { Margin = new Thickness(0, 1, 12, 1) };
            InlineMath.SetText(label, parts[0]);
            Add(grid, label, row, 0);
            if (parts.Length > 1)
                Add(grid, new TextBlock { Text = parts[1], TextAlignment = TextAlignment.Right, Margin = new Thickness(0, 1, 4, 1) }, row, 1);
            if (parts.Length > 2)
                Add(grid, new TextBlock { Text = parts[2], Margin = new Thickness(0, 1, 0, 1) }, row, 2);
            row++;
        }
    }

    private static void Add(Grid grid, UIElement element, int row, int column)
    {
        Grid.SetRow(element, row);
        Grid.SetColumn(element, column);
        grid.Children.Add(element);
    }
}

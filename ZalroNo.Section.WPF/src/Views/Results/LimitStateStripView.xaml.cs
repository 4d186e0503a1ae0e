/*
 * Rearranges a strip of cells whenever the control resizes or its item list changes, so the cells
 * sit beside a lead column when wide enough and otherwise move to a second row spanning both
 * columns.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace ZalroNo.Section.WPF.Views.Results;

public partial class LimitStateStripView : UserControl
{
    private const double CellMinWidth = 120;

    public LimitStateStripView()
    {
        InitializeComponent();
        SizeChanged += (_, _) => Restack();
        ((INotifyCollectionChanged)Cells.Items).CollectionChanged += (_, _) => Restack();
    }

    private void Restack()
    {
        var count = Cells.Items.Count;
        // With no items the layout stays wide and the division is skipped; e.g. width 500, lead
        // 140, four cells gives 90 per cell, below 120, so it stacks.
        var narrow = count > 0
            && (Frame.ActualWidth - LeadColumn.Width.Value) / count < CellMinWidth;

        LeadBlock.Visibility = narrow ? Visibility.Collapsed : Visibility.Visible;
        LeadLine.Visibility = narrow ? Visibility.Visible : Visibility.Collapsed;

        Grid.SetRow(Cells, narrow ? 1 : 0);
        Grid.SetColumn(Cells, narrow ? 0 : 1);
        Grid.SetColumnSpan(Cells, narrow ? 2 : 1);
        Cells.Margin = narrow ? new Thickness(-1, 0, 0, 0) : new Thickness(0);
    }
}

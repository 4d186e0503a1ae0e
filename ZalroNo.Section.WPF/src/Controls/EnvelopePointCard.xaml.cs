using System.Windows.Controls;
using ZalroNo.Section.Core.Projections;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>The card over a hovered point of a study's envelope - its rows,
/// with a stage badge when a stage is given.</summary>
public partial class EnvelopePointCard : UserControl
{
    public EnvelopePointCard() => InitializeComponent();

    /// <summary>A point without a stage - the badge is hidden.</summary>
    public void Show(IReadOnlyList<EnvelopeHoverRow> rows) => Show(null, rows);

    /// <summary>Shows the stage in the badge; null hides the badge.</summary>
    public void Show(string? stage, IReadOnlyList<EnvelopeHoverRow> rows)
    {
        // Hiding leaves the previous stage text in the badge; it only comes back with a new text.
        if (stage is null)
            StageBadge.Visibility = System.Windows.Visibility.Collapsed;
        else
        {
            StageBadge.Text = stage;
            StageBadge.Visibility = System.Windows.Visibility.Visible;
        }
        ShowRows(rows);
    }

    /// <summary>
    /// Rows are compared one by one with their own equality, so a new list holding equal rows also
    /// keeps the current items.
    /// </summary>
    private void ShowRows(IReadOnlyList<EnvelopeHoverRow> rows)
    {
        // An unchanged row set is not assigned again, so the repeater keeps its items.
        if (RowsHost.ItemsSource is IReadOnlyList<EnvelopeHoverRow> current &&
            System.Linq.Enumerable.SequenceEqual(current, rows))
            return;
        RowsHost.ItemsSource = rows;
    }
}

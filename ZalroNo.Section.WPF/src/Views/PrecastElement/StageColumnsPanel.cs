using System.Windows;
using System.Windows.Controls.Primitives;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

/// <summary>A one-row uniform grid whose child at <see cref="HiddenColumn"/> is collapsed, its sibling
/// columns claiming the row.</summary>
public sealed class StageColumnsPanel : UniformGrid
{
    public StageColumnsPanel()
    {
        // One row makes the column count follow the visible children, so collapsing one widens the
        // rest.
        Rows = 1;
    }

    /// <summary>The column the panel suppresses: its child is Collapsed, its sibling columns claiming the
    /// row. -1 shows every column.</summary>
    public int HiddenColumn
    {
        get => (int)GetValue(HiddenColumnProperty);
        set => SetValue(HiddenColumnProperty, value);
    }

    public static readonly DependencyProperty HiddenColumnProperty =
        DependencyProperty.Register(nameof(HiddenColumn), typeof(int), typeof(StageColumnsPanel),
            new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.AffectsMeasure));

    protected override Size MeasureOverride(Size constraint)
    {
        // Visibility is fixed before the base measure so it counts only the shown columns. The
        // panel owns every child's Visibility, overriding any set elsewhere.
        ShowColumns();
        return base.MeasureOverride(constraint);
    }

    private void ShowColumns()
    {
        for (int i = 0; i < InternalChildren.Count; i++)
        {
            // An index outside the children, -1 included, hides none.
            var wanted = i == HiddenColumn ? Visibility.Collapsed : Visibility.Visible;
            var child = InternalChildren[i];
            // Written only on change, so an unchanged child causes no further layout invalidation.
            if (child is not null && child.Visibility != wanted)
                child.Visibility = wanted;
        }
    }
}

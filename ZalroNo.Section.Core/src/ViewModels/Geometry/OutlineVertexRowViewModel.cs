using ReactiveUI;

namespace ZalroNo.Section.Core.ViewModels.Geometry;

/// <summary>
/// One corner of the outline, as a row of the coordinate table.
/// </summary>
public sealed class OutlineVertexRowViewModel : ReactiveObject
{
    private readonly CoordinateTableViewModel _owner;
    private int _number;
    private double? _x_mm;
    private double? _y_mm;

    internal OutlineVertexRowViewModel(CoordinateTableViewModel owner, int number, OutlineCorner corner)
    {
        _owner = owner;
        _number = number;
        _x_mm = corner.X_mm;
        _y_mm = corner.Y_mm;
    }

    /// <summary>
    /// Rows number 1..N in order.
    /// </summary>
    public int Number
    {
        get => _number;
        internal set => this.RaiseAndSetIfChanged(ref _number, value);
    }

    /// <summary>X (mm); null until the user has gone around to it.</summary>
    public double? X_mm
    {
        get => _x_mm;
        set
        {
            // The owner hears only of a real change, so typing the same value again does not
            // re-run the table.
            if (Show(ref _x_mm, value, nameof(X_mm)))
            {
                _owner.RowStated(this);
            }
        }
    }

    /// <summary>Y (mm); null until the user has gone around to it.</summary>
    public double? Y_mm
    {
        get => _y_mm;
        set
        {
            if (Show(ref _y_mm, value, nameof(Y_mm)))
            {
                _owner.RowStated(this);
            }
        }
    }

    /// <summary>The corner as it stands, half-stated or not.</summary>
    public OutlineCorner Corner => new(X_mm: _x_mm, Y_mm: _y_mm);

    /// <summary>Show a ring value back, without saying it again.</summary>
    internal void Restate(OutlineCorner corner)
    {
        // Bindings still see the change, but RowStated is never called, so showing a ring's values
        // back cannot feed into the owner again.
        Show(ref _x_mm, corner.X_mm, nameof(X_mm));
        Show(ref _y_mm, corner.Y_mm, nameof(Y_mm));
    }

    private bool Show(ref double? cell, double? value, string propertyName)
    {
        // Two nulls count as equal. Null against a number counts as a change.
        if (Nullable.Equals(cell, value))
        {
            return false;
        }

        // Changing is raised before the field is written and Changed after it, so listeners see
        // the old value and then the new one.
        this.RaisePropertyChanging(propertyName);
        cell = value;
        this.RaisePropertyChanged(propertyName);
        return true;
    }
}

using ReactiveUI;

namespace ZalroNo.Section.Core.ViewModels.Geometry.Import;

/// <summary>
///     A layer named in a drawing that was read: its name, whether what's on it is read from the drawing
///     (<see cref="IsIncluded" />), and a note on what it holds (<see cref="Detail" />).
/// </summary>
public sealed class ImportLayer(string name, bool isIncluded) : ReactiveObject
{
    private bool _isIncluded = isIncluded;
    /// <summary>
    /// The layer's name as the drawing gives it.
    /// </summary>
    public string Name { get; } = name;

    /// <summary>
    ///     A note on what the layer holds; empty unless set.
    /// </summary>
    public string Detail { get; init; } = "";

    /// <summary>
    ///     Whether what's drawn on the layer is read into the drawing.
    /// </summary>
    public bool IsIncluded
    {
        get => _isIncluded;
        // Notifies only when the value actually changes; setting the same value raises nothing.
        set => this.RaiseAndSetIfChanged(ref _isIncluded, value);
    }
}

using ReactiveUI;

namespace ZalroNo.Section.Core.ViewModels.Geometry;

/// <summary>
///     One row of the geometry editor's hole list: the hole's place in the section
///     and a plain description of what is stated inside it.
/// </summary>
public sealed class HoleRowViewModel : ReactiveObject
{
    private int _number;
    private string _description;

    internal HoleRowViewModel(int number, string description)
    {
        _number = number;
        _description = description;
    }

    /// <summary>
    ///     The hole's place in the section's hole list, 1-based.
    /// </summary>
    public int Number { get => _number; internal set => this.RaiseAndSetIfChanged(ref _number, value); }

    /// <summary>
    /// Changes only through Restate; the setter is private.
    /// </summary>
    public string Description { get => _description; private set => this.RaiseAndSetIfChanged(ref _description, value); }

    /// <summary>
    /// Each setter raises a change only when its value differs, so restating an unchanged row
    /// notifies nothing.
    /// </summary>
    internal void Restate(int number, string description)
    {
        Number = number;
        Description = description;
    }
}

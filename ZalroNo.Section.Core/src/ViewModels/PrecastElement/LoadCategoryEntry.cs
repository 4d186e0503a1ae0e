using ReactiveUI;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>One kind of load in the drawing's load list, with its loads.</summary>
public sealed record LoadCategoryEntry(string Label, IReadOnlyList<LoadRow> Loads);

/// <summary>One load in the drawing's load list, ticked while it is drawn.</summary>
public sealed class LoadRow(string label) : ReactiveObject
{
    private bool _isChecked;

    public string Label { get; } = label;

    public bool IsChecked
    {
        get => _isChecked;
        set => this.RaiseAndSetIfChanged(ref _isChecked, value);
    }
}

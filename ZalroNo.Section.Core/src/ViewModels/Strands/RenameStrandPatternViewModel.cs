using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Section.Core.SectionPicker;
using ZalroNo.Section.Core.StrandPatterns;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Disposable = System.Reactive.Disposables.Disposable;

namespace ZalroNo.Section.Core.ViewModels.Strands;

/// <summary>
/// The rename-an-arrangement panel. Opening it prefills the saved pattern's
/// current name; Rename rewrites the entry in place and raises
/// <see cref="Renamed"/> on every non-empty name, whether or not the library
/// could persist it, and a failed save is reported by a toast. Cancel only
/// closes the panel.
/// </summary>
public partial class RenameStrandPatternViewModel : ReactiveObject, IDisposable
{
    private readonly StrandPatternLibraryService _library;
    private readonly IToastService _toastService;
    private readonly CompositeDisposable _subscriptions = new();
    private readonly Subject<Guid> _renamed = new();

    private Guid _patternId;

    [Reactive] private bool _isOpen;
    [Reactive] private string _name = "";
    [Reactive] private string _title = "";

    [ObservableAsProperty] private bool _canRename;

    private readonly ObservableAsPropertyHelper<bool>? _canRenameHelper;

    public RenameStrandPatternViewModel(StrandPatternLibraryService library, IToastService toastService)
    {
        _library = library;
        _toastService = toastService;

        _subscriptions.Add(_renamed);

        _canRenameHelper = this.WhenAnyValue(static x => x.Name)
            .Select(static name => !string.IsNullOrWhiteSpace(name))
            .ToProperty(this, static x => x.CanRename)
            .DisposeWith(_subscriptions);
    }

    // ---- Entry point ----

    /// <summary>
    /// Hand the panel the saved card to be renamed; opening it prefills the
    /// current name and the title.
    /// </summary>
    public void Open(SavedStrandPattern pattern)
    {
        ArgumentNullException.ThrowIfNull(pattern);

        // The id stays after the panel closes, so a later Rename targets the last opened pattern.
        _patternId = pattern.Id;
        Name = pattern.Name;
        // The title is built once from the name at opening and does not follow edits to Name.
        Title = SectionPickerCopy.RenameStrandPatternTitle(pattern.Name);
        IsOpen = true;
    }

    // ---- Events ----

    /// <summary>
    /// Raised once per Rename with the pattern's id, whether the name changed
    /// or not and whether the library could save it or not.
    /// </summary>
    public IObservable<Guid> Renamed => _renamed;

    private IObservable<bool> WhenCanRename => this.WhenAnyValue(static x => x.CanRename);

    // ---- Commands ----

    [ReactiveCommand(CanExecute = nameof(WhenCanRename))]
    private void Rename()
    {
        // CanRename has already rejected names that are empty or only whitespace, so the trimmed
        // name is never empty.
        var name = Name.Trim();
        var renamed = _library.Rename(_patternId, name);

        // The panel closes and Renamed fires whatever the library returned. The toast comes only
        // afterwards, so listeners refresh even when the rename was not persisted.
        IsOpen = false;
        _renamed.OnNext(_patternId);

        if (!renamed)
        {
            _toastService.Show(
                "The new name could not be saved to your library. It will read as before when ZalroNo restarts.",
                ToastType.Error);
        }
    }

    [ReactiveCommand]
    private void Cancel() => IsOpen = false;

    public void Dispose()
    {
        _subscriptions.Dispose();

        GC.SuppressFinalize(this);
    }
}

using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.SectionPicker;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.StrandPatterns;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Disposable = System.Reactive.Disposables.Disposable;

namespace ZalroNo.Section.Core.ViewModels.Strands;

/// <summary>
/// The save-an-arrangement panel: records a prestress layout taken from a
/// section as a named pattern in the strand library, with an optional note,
/// the section's designation and height and the date the panel opened.
/// Save is gated on a non-empty name; Save and Cancel both close the panel
/// and reset the name, the note and the pending layout. A failed save is
/// reported by a toast.
/// </summary>
public partial class SaveStrandPatternViewModel : ReactiveObject, IDisposable
{
    private readonly StrandPatternLibraryService _library;
    private readonly IToastService _toastService;
    private readonly Func<DateOnly> _today;
    private readonly CompositeDisposable _subscriptions = new();
    private readonly Subject<SavedStrandPattern> _saved = new();

    private PrestressLayout? _layout;
    private GeometryState? _section;
    private DateOnly _openedOn;

    [Reactive] private bool _isOpen;
    [Reactive] private string _name = "";
    [Reactive] private string _note = "";
    [Reactive] private string _recordsLine = "";
    [Reactive] private string? _dropsThePublishedClaim;

    [ObservableAsProperty] private bool _canSave;

    private readonly ObservableAsPropertyHelper<bool>? _canSaveHelper;

    public SaveStrandPatternViewModel(
        StrandPatternLibraryService library,
        IToastService toastService,
        Func<DateOnly>? today = null)
    {
        _library = library;
        _toastService = toastService;
        // Without an injected clock, the local calendar date is used.
        _today = today ?? (() => DateOnly.FromDateTime(DateTime.Now));

        _subscriptions.Add(_saved);

        _canSaveHelper = this.WhenAnyValue(static x => x.Name)
            .Select(static name => !string.IsNullOrWhiteSpace(name))
            .ToProperty(this, static x => x.CanSave)
            .DisposeWith(_subscriptions);
    }

    // ---- Entry point ----

    /// <summary>
    /// The layout to save, the section it was taken from, and the published
    /// citation that, when present, prefills the note and raises the warning
    /// that saving drops it.
    /// </summary>
    public void Open(PrestressLayout layout, GeometryState section, string? publishedCitation)
    {
        ArgumentNullException.ThrowIfNull(layout);
        ArgumentNullException.ThrowIfNull(section);

        _layout = layout;
        _section = section;

        var designation = StrandPatternBand.SectionDesignation(section);
        // The date is taken when the panel opens, so SavedOn records the opening day even if Save
        // happens after midnight.
        _openedOn = _today();

        Name = "";
        // Only the first NoteLengthLimit characters of the citation are kept. A 620-character
        // citation prefills the first 500. Name is cleared on every Open.
        Note = publishedCitation is { } claim ? claim[..Math.Min(claim.Length, NoteLengthLimit)] : "";
        RecordsLine = SectionPickerCopy.SaveStrandPatternRecords(designation, _openedOn);

        // Any non-null citation raises the warning, including an empty one, which leaves the note
        // empty.
        DropsThePublishedClaim = publishedCitation is null
            ? null
            : "Saved, these strands become yours: the section stops citing the producer's pattern.";

        IsOpen = true;
    }

    // ---- Events ----

    public IObservable<SavedStrandPattern> Saved => _saved;

    /// <summary>
    /// The most characters of a published citation that prefill the note.
    /// </summary>
    public static int NoteLengthLimit => 500;

    private IObservable<bool> WhenCanSave => this.WhenAnyValue(static x => x.CanSave);

    // ---- Commands ----

    [ReactiveCommand(CanExecute = nameof(WhenCanSave))]
    private void Save()
    {
        var layout = _layout;
        var section = _section;

        // After Save, Cancel, or before any Open, the layout is null. Save then does nothing: it
        // raises no event and shows no toast.
        if (layout is null || section is null)
        {
            return;
        }

        var pattern = new SavedStrandPattern
        {
            Id = Guid.NewGuid(),
            Name = Name.Trim(),
            Note = string.IsNullOrWhiteSpace(Note) ? null : Note.Trim(),
            SavedFromSection = StrandPatternBand.SectionDesignation(section),
            SavedFromSectionHeight_mm = section.OverallHeight,
            SavedOn = _openedOn,
            Layout = layout,
        };

        var saved = _library.Save(pattern);

        // Saved fires with the pattern before Reset. The pattern already holds copies of the name
        // and note strings, so clearing the fields does not alter what listeners receive. It fires
        // whether or not the library saved it.
        IsOpen = false;
        _saved.OnNext(pattern);
        Reset();

        if (!saved)
        {
            _toastService.Show(
                "The configuration could not be saved to your library. It will be gone when ZalroNo restarts.",
                ToastType.Error);
        }
    }

    [ReactiveCommand]
    private void Cancel()
    {
        IsOpen = false;
        Reset();
    }

    /// <summary>
    /// RecordsLine and the warning are not cleared here. Open always overwrites both.
    /// </summary>
    private void Reset()
    {
        Name = "";
        Note = "";
        _layout = null;
        _section = null;
    }

    public void Dispose()
    {
        _subscriptions.Dispose();

        GC.SuppressFinalize(this);
    }
}

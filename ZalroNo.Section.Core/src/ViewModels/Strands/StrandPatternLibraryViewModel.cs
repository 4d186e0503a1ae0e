using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Persistence;
using ZalroNo.Section.Core.SectionPicker;
using ZalroNo.Section.Core.Services.Import;
using ZalroNo.Section.Core.StrandPatterns;

namespace ZalroNo.Section.Core.ViewModels.Strands;

/// <summary>
/// The library section — how this host keeps, loads, and applies strand patterns. The
/// browser UI lives in <see cref="StrandConfigurationsViewModel"/>; this view model owns
/// the storage service, the save-pattern flow, and the save/open dialogs.
///
/// Two seams keep each host down to what's actually different about its storage:
/// <list type="bullet">
///   <item><see cref="StrandPatternLibraryService"/> picks the file location per host.</item>
///   <item><see cref="IStrandPatternHost"/> reads and writes the host's actual strand
///   pattern.</item>
/// </list>
/// </summary>
public sealed class StrandPatternLibraryViewModel : IDisposable
{
    private readonly StrandPatternLibraryService _library;
    private readonly StrandPatternUsageService? _usage;
    private readonly IToastService _toasts;
    private readonly IDisposable _applied;

    public StrandPatternLibraryViewModel(
        IStrandPatternHost host,
        StrandPatternLibraryService library,
        IFileDialogService? fileDialogs,
        IToastService toasts,
        StrandPatternUsageService? usage,
        IScheduler mainScheduler)
    {
        // fileDialogs and usage may be null; the other dependencies are required.
        ArgumentNullException.ThrowIfNull(host);
        _library = library ?? throw new ArgumentNullException(nameof(library));
        ArgumentNullException.ThrowIfNull(toasts);
        ArgumentNullException.ThrowIfNull(mainScheduler);
        _usage = usage;
        StrandConfigurationToasts configurationToasts = new StrandConfigurationToasts(toasts);
        // Delete and Restore report through the same StrandConfigurationToasts wrapper the editors
        // use.
        _toasts = configurationToasts;
        var save = new SaveStrandPatternViewModel(library, configurationToasts, null);
        var rename = new RenameStrandPatternViewModel(library, configurationToasts);

        Configurations = new StrandConfigurationsViewModel(host, library, save, rename, fileDialogs, new SectionDrawingReader(),
            configurationToasts, Delete, mainScheduler);

        // Both the host update and the usage count run on mainScheduler, whatever thread Imported
        // fires on.
        _applied = Configurations.Imported
            .ObserveOn(mainScheduler)
            .Subscribe((StrandPatternSubset subset) =>
            {
                host.ApplySavedPattern(subset);
                // Counted only after ApplySavedPattern returns, so an apply that throws isn't
                // counted; with no usage service nothing is counted.
                _usage?.Record(subset.Pattern.Id);
            });
    }

    /// <summary>Convenience constructor — uses a <see cref="StrandPatternServices"/> bundle.</summary>
    public StrandPatternLibraryViewModel(
        IStrandPatternHost host,
        StrandPatternServices services,
        IScheduler mainScheduler)
        : this(
            host,
            (services ?? throw new ArgumentNullException(nameof(services))).Library,
            services.Files,
            services.Toasts,
            services.Usage,
            mainScheduler)
    { }

    /// <summary>The Configurations section — the pattern browser and its editors.</summary>
    public StrandConfigurationsViewModel Configurations { get; }

    /// <summary>
    /// Deletes <paramref name="pattern"/> and confirms with an Undo. Undo submits a
    /// **copy** with a fresh id: an id is the key the store sees, and reusing the old one
    /// would overwrite whatever now occupies that slot.
    /// </summary>
    private void Delete(SavedStrandPattern pattern)
    {
        bool deleted = _library.Delete(pattern.Id);
        // Runs whether or not the delete was saved, so the count is dropped either way; a restored
        // copy starts uncounted under its new id.
        _usage?.Forget(pattern.Id);

        // The Undo action is offered even when the delete failed; only the toast type changes.
        _toasts.Show(
            SectionPickerCopy.StrandPatternDeleted(pattern.Name),
            new ToastAction("Undo", () => Restore(pattern)),
            deleted ? ToastType.Success : ToastType.Error);

        // A failed delete also says that the change wasn't saved.
        if (!deleted)
        {
            _toasts.Show(
                "The deletion could not be saved to your library. The configuration will be back when ZalroNo restarts.",
                ToastType.Error);
        }
    }

    private void Restore(SavedStrandPattern deleted)
    {
        // The copy keeps every other field, including the original SavedOn, which the success
        // toast then shows.
        var restored = deleted with { Id = Guid.NewGuid() };
        if (!_library.Save(restored))
        {
            _toasts.Show(
                "The configuration could not be saved to your library. It will be gone when ZalroNo restarts.",
                ToastType.Error);

            // No success toast when the save fails.
            return;
        }

        // The toast says what the library now holds, under the fresh id.
        _toasts.Show(SectionPickerCopy.StrandPatternAsSaved(restored.Name, restored.SavedOn), ToastType.Success);
    }

    public void Dispose()
    {
        // The subscription goes first so no import is applied while Configurations is being torn
        // down.
        _applied.Dispose();
        Configurations.Dispose();
    }
}

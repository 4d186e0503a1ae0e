using ZalroNo.Desktop.Notifications;
using ZalroNo.Persistence;
using ZalroNo.Section.Core.StrandPatterns;

namespace ZalroNo.Section.Core.ViewModels.Strands;

/// <summary>
/// The pieces a host hands the pattern library — where patterns are kept, who owns
/// save/open dialogs, how results are reported, and how usage is counted. Grouping them
/// keeps one view model from taking a constructor parameter per concern.
/// </summary>
/// <param name="Library">Where the host keeps its saved patterns.</param>
/// <param name="Files">The platform's save/open dialogs. Null → host doesn't use files.</param>
/// <param name="Toasts">Where success and failure results are reported.</param>
/// <param name="Usage">How often each pattern is applied. Null → applications go uncounted.</param>
public sealed record StrandPatternServices(
    StrandPatternLibraryService Library,
    IFileDialogService? Files,
    IToastService Toasts,
    StrandPatternUsageService? Usage);

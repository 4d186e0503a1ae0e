using System.Reactive.Linq;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Reactive streams over app settings.
/// </summary>
public static class AppSettingsStreams
{
    /// <summary>
    /// Distinct strand-detailing values over the service's Changed stream, starting with
    /// the current value; unrelated preference changes are filtered out.
    /// </summary>
    public static IObservable<StrandDetailing> StrandDetailingChanges(this IAppSettingsService settings) =>
        Observable.Defer(() =>
            settings.Changed
                .Select(_ => settings.StrandDetailing)
                .StartWith(settings.StrandDetailing))
        .DistinctUntilChanged();
}

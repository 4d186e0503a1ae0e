using ZalroNo.Section.WPF.Theming;
using ZalroNo.UI.Charts.Theming;
using ZalroNo.UI.Theming;
using Microsoft.Extensions.Hosting;
using ReactiveMarbles.Extensions.Hosting.ReactiveUI;
using Splat;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Boots a Section host's ReactiveUI wiring on a default generic host: the
/// Splat-to-<c>Microsoft.Extensions.DependencyInjection</c> bridge, the chart
/// theme service that follows the application theme, and the Section's
/// property-change observer.
/// </summary>
/// <remarks>
/// It does not apply any app skin or application-resource merge -- those are
/// host policy.
/// </remarks>
public static class SecondaryHostReactiveUiBootstrap
{
    /// <summary>
    /// Wires Splat onto a default host builder, installs the chart theme
    /// service, and registers the property observer. Returns the
    /// registered <see cref="ISectionChartTheme"/> so a host needing the
    /// instance does not have to read it back out of Splat.
    /// </summary>
    public static ISectionChartTheme Configure()
    {
        // Runs first, so the registrations below land on the resolver this wiring installs. The
        // built host itself is not kept.
        Host.CreateDefaultBuilder().ConfigureSplatForMicrosoftDependencyResolver().Build();

        // The chart theme service follows the application theme manager and is
        // registered under both the Section interface and the shared chart interface.
        ISectionChartTheme chartThemeService = new SectionChartTheme(
            new ZalroNo.UI.Charts.Theming.ChartThemeService(() => ApplicationThemeManager.GetAppTheme() == ApplicationTheme.Dark));
        // The same instance is registered under both service types, so either one resolves to one
        // object. The observer below is registered with a factory, so each resolve creates a new
        // one.
        Locator.CurrentMutable.RegisterConstant(chartThemeService);
        Locator.CurrentMutable.RegisterConstant<IChartThemeService>(chartThemeService);

        // The Section's property-change observer.
        Locator.CurrentMutable.Register(
            () => new Core.Services.SilentPOCOObservableForProperty(),
            typeof(ReactiveUI.ICreatesObservableForProperty));

        // This is the same instance Splat hands out.
        return chartThemeService;
    }
}

using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Extensions.DependencyInjection;
using ModelContextProtocol.Server;
using ReactiveUI;
using Splat;
using ZalroNo.Agent;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.WPF.ViewModels;

namespace ZalroNo.Section.WPF.Services;

/// <summary>
/// ZalroNo Section as the agent host drives it (agent mode, <c>--mcp</c>, Debug builds only):
/// inputs are addressed from the page shown, the main window, the docked calculation and the
/// precast element window when it is open; the readings are the design checks of the section.
/// </summary>
public sealed class SectionAgentApp(Func<IScreen> shell, Func<object?> precastWindow, IDesignCheckRunProvider runs) : IAgentApp
{
    public string Name => "ZalroNo Section";

    public string Instructions =>
        "ZalroNo Section: cross-section analysis and Eurocode 2 design of concrete sections. " +
        "Open a page by pressing its entry in the navigation (Geometry, Concrete, Steel, Reinforcement, Forces, Results, Design, ...). " +
        "Input paths start at page (the page shown), shell (the main window), results (the docked calculation) " +
        "or precast (the precast element window, when open). The readings are the design checks: status and utilisation of each.";

    /// <summary>The session's folder: renders go under it.</summary>
    public string WorkFolder { get; } = Path.Combine(Path.GetTempPath(), "ZalroNo Section agent",
        DateTime.Now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture));

    public IEnumerable<KeyValuePair<string, object>> Roots()
    {
        var screen = shell();
        // The page first, so what it shows is addressed from it rather than through the router.
        if (screen.Router.GetCurrentViewModel() is { } page)
            yield return new("page", page);
        yield return new("shell", screen);
        if (screen is MainWindowViewModel main)
            yield return new("results", main.DockedResults);
        if (precastWindow() is { } precast)
            yield return new("precast", precast);
    }

    /// <summary>Each check of the last completed run: its status and utilisation; a failed run says why.</summary>
    public IReadOnlyDictionary<string, string> Readings()
    {
        var readings = new Dictionary<string, string>();
        var current = runs.Current;
        if (current.Error is { } error)
            readings["calculation"] = "failed: " + error;
        foreach (var row in current.Ghost?.Results ?? [])
            readings.TryAdd(row.DisplayName, row.Utilization switch
            {
                RowUtilization.Measured measured => string.Create(CultureInfo.InvariantCulture, $"{row.Status}, utilisation {measured.Ratio:0.000}"),
                RowUtilization.Unbounded => $"{row.Status}, utilisation unbounded",
                _ => row.Status.ToString(),
            });
        return readings;
    }

    /// <summary>The readings as they stand (changes gives only what changed since its last call).</summary>
    public IEnumerable<McpServerTool> Tools(AgentHost host) =>
        [AgentHost.Tool("readings", "The design checks as they stand: status and utilisation of each.",
            () => AgentHost.Cap(string.Join("\n", Readings().Select(r => $"{r.Key} = {r.Value}"))), readOnly: true)];

    /// <summary>
    /// Serves the agent host over standard input and <paramref name="output"/> (the standard output
    /// <see cref="AgentHost.TakeStandardOutput"/> took); the program closes when the session ends.
    /// </summary>
    public static void Serve(IServiceProvider services, Dispatcher dispatcher, Stream output)
    {
        // The host reads what the views bound from ReactiveUI's binding hook, so it goes in before any view binds.
        AppLocator.CurrentMutable.RegisterConstant<IPropertyBindingHook>(ReactiveBindings.Instance);
        var app = new SectionAgentApp(
            services.GetRequiredService<MainWindowViewModel>,
            () => services.GetRequiredService<PrecastElementWindowService>().OpenWindow?.ViewModel,
            services.GetRequiredService<IDesignCheckRunProvider>());
        _ = new AgentHost(app, dispatcher).Serve(Console.OpenStandardInput(), output,
            () => dispatcher.InvokeAsync(() => Application.Current.Shutdown()));
    }
}

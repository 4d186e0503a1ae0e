using System.Linq;

using ZalroNo.Section.Core.SelfCheck;
using ZalroNo.Telemetry;

using Microsoft.Extensions.Logging;

using Serilog;

namespace ZalroNo.Section.WPF.Services;

/// <summary>
/// Runs the update self-check command this process was launched with and returns the exit code
/// together with the report it ended with. The update service it builds is the product's own,
/// over the feed URL the command carries.
/// </summary>
internal static class UpdateSelfCheckHost
{
    /// <summary>
    /// A parsed request runs the check; anything else is refused with its error text.
    /// </summary>
    internal static (int ExitCode, UpdateSelfCheckReport? Report) Run(UpdateSelfCheckCommand command) =>
        command.Match(Run, Refuse);

    /// <summary>
    /// An argv that names no job is the caller's fault, not a missing check.
    /// </summary>
    private static (int ExitCode, UpdateSelfCheckReport? Report) Refuse(string error)
    {
        Serilog.Log.Error("Update self-check refused: {Error}", error);
        Serilog.Log.CloseAndFlush();
        // Exit code 2 and no report; the log is flushed because the process ends here.
        return (2, null);
    }

    private static (int ExitCode, UpdateSelfCheckReport? Report) Run(UpdateSelfCheckRequest request)
    {
        UpdateSelfCheckReport? answer = null;
        using var loggerFactory = Microsoft.Extensions.Logging.LoggerFactory.Create(builder => builder.AddSerilog());
        using var telemetry = new NullTelemetryService();
        try {
            // The tuple is built left to right, so answer is read only after GetResult, once the
            // callback has run. Task.Run keeps the check's continuations off this thread, which
            // GetResult blocks.
            return (
                System.Threading.Tasks.Task.Run(() =>
                        UpdateSelfCheck.RunAsync(request, Update.VersionHelper.GetCurrentVersion(), feedUrl =>
                            new Update.UpdateService(new Update.UpdateOptions { UpdateUrl = feedUrl },
                                new Update.UpdateChannelSource(),
                                AlwaysConfirms.Instance,
                                telemetry,
                                loggerFactory.CreateLogger<Update.UpdateService>()),
                            delivered => {
                                // Kept so the finally block can tell a failing answer from none.
                                answer = delivered;
                                UpdateSelfCheck.WriteReport(request.ReportPath, delivered);
                            }))
                    .GetAwaiter().GetResult(),
                answer);
        } finally {
            // A failing answer keeps the log beside the report.
            if (answer is not null && !answer.Ok) {
                CopyLogBeside(request.ReportPath);
            }
            // A job that walks the window closes the log itself when the walk ends.
            if (!WindowTreeSelfCheck.Walks(request)) {
                Serilog.Log.CloseAndFlush();
            }
        }
    }

    internal static void CopyLogBeside(string reportPath)
    {
        try {
            // Newest perf log by last write time; MaxBy gives null on an empty folder, and a
            // missing folder throws into the catch.
            var log = System.IO.Directory.EnumerateFiles(
                    System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "ZalroNo", "Logs"),
                    "perf-*.log")
                .MaxBy(System.IO.File.GetLastWriteTimeUtc);
            if (log is not null) {
                // For report.json this writes report.app.log, replacing any earlier copy.
                System.IO.File.Copy(log, System.IO.Path.ChangeExtension(reportPath, ".app.log"), overwrite: true);
            }
        } catch (System.Exception ex) {
            Serilog.Log.Warning(ex, "The self-check log could not be copied beside {ReportPath}", reportPath);
        }
    }

    /// <summary>
    /// No one is present to answer during a self-check, so a restart is always approved.
    /// </summary>
    private sealed class AlwaysConfirms : Update.IRestartConfirmation
    {
        internal static readonly AlwaysConfirms Instance = new();

        public System.Threading.Tasks.Task<bool> ConfirmRestartAsync() =>
            System.Threading.Tasks.Task.FromResult(true);
    }
}

/*
 * Forwards Velopack's log calls to the static Serilog logger. It translates each level and
 * prefixes each message with [Velopack].
 */
namespace ZalroNo.Section.WPF.Services;

/// <summary>
/// Writes Velopack's own log lines to Serilog.
/// </summary>
internal sealed class VelopackSerilogLogger : Velopack.Logging.IVelopackLogger
{
    /// <summary>
    /// The message is passed as a property value, not as the template, so braces in Velopack's text
    /// are not read as placeholders.
    /// </summary>
    public void Log(Velopack.Logging.VelopackLogLevel logLevel, string message, System.Exception exception) =>
        Serilog.Log.Write(Level(logLevel), exception, "[Velopack] {Message}", message);

    /// <summary>
    /// Levels map by name, except Trace, which becomes Verbose, and Critical, which becomes Fatal.
    /// </summary>
    private static Serilog.Events.LogEventLevel Level(Velopack.Logging.VelopackLogLevel logLevel) => logLevel switch {
        Velopack.Logging.VelopackLogLevel.Trace => Serilog.Events.LogEventLevel.Verbose,
        Velopack.Logging.VelopackLogLevel.Debug => Serilog.Events.LogEventLevel.Debug,
        Velopack.Logging.VelopackLogLevel.Information => Serilog.Events.LogEventLevel.Information,
        Velopack.Logging.VelopackLogLevel.Warning => Serilog.Events.LogEventLevel.Warning,
        Velopack.Logging.VelopackLogLevel.Error => Serilog.Events.LogEventLevel.Error,
        Velopack.Logging.VelopackLogLevel.Critical => Serilog.Events.LogEventLevel.Fatal,
    };
}

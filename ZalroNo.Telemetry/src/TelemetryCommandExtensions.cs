using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace ZalroNo.Telemetry;

/// <summary>
/// Extension methods for tracking command execution with timing and failure status.
/// 
/// These extensions provide a one-liner that wraps any Action/Func with automatic
/// command tracking — timing, failure detection, and command name capture.
/// 
/// Usage:
///   telemetry.ExecuteTracked(() => DoWork(), "CommandName", "ViewModel");
///   
/// Or with async:
///   telemetry.ExecuteTrackedAsync(() => DoWorkAsync(), "CommandName", nameof(MyViewModel));
/// </summary>
public static class TelemetryCommandExtensions
{
    /// <summary>
    /// Wraps a synchronous action with command tracking.
    /// Measures duration and detects exceptions.
    /// </summary>
    public static void ExecuteTracked(
        this ITelemetryService telemetry,
        Action action,
        string commandName,
        string viewModel)
    {
        // The stopwatch starts before the action runs, so the time includes any exception
        // unwinding inside it.
        var sw = Stopwatch.StartNew();
        bool succeeded = true;
        try
        {
            action();
        }
        catch
        {
            // The flag is cleared only on the catch path; an action that returns normally always
            // reports success.
            succeeded = false;
            // A bare rethrow keeps the original stack trace, so tracking never swallows or
            // replaces the caller's exception.
            throw;
        }
        finally
        {
            sw.Stop();
            // Runs on both paths, so every call yields exactly one command event; if TrackCommand
            // itself throws, that replaces any exception from the action.
            telemetry.TrackCommand(commandName, viewModel, succeeded, sw.Elapsed);
        }
    }

    /// <summary>
    /// Wraps a synchronous function with command tracking and returns its result.
    /// </summary>
    public static TResult ExecuteTracked<TResult>(
        this ITelemetryService telemetry,
        Func<TResult> func,
        string commandName,
        string viewModel)
    {
        var sw = Stopwatch.StartNew();
        bool succeeded = true;
        try
        {
            // The result is returned after the finally block, so the event is sent before the
            // caller sees the value.
            return func();
        }
        catch
        {
            succeeded = false;
            throw;
        }
        finally
        {
            sw.Stop();
            telemetry.TrackCommand(commandName, viewModel, succeeded, sw.Elapsed);
        }
    }

    /// <summary>
    /// Wraps an async function with command tracking. Awaits the task.
    /// </summary>
    public static async Task ExecuteTrackedAsync(
        this ITelemetryService telemetry,
        Func<Task> func,
        string commandName,
        string viewModel)
    {
        var sw = Stopwatch.StartNew();
        bool succeeded = true;
        try
        {
            // Awaiting inside the try means faults of the returned task are caught, not only
            // exceptions thrown while creating it.
            await func();
        }
        catch
        {
            succeeded = false;
            throw;
        }
        finally
        {
            sw.Stop();
            // The elapsed time covers the whole await, including any time spent waiting for the
            // task to finish.
            telemetry.TrackCommand(commandName, viewModel, succeeded, sw.Elapsed);
        }
    }

    /// <summary>
    /// Wraps an async function with command tracking and returns its result.
    /// </summary>
    public static async Task<TResult> ExecuteTrackedAsync<TResult>(
        this ITelemetryService telemetry,
        Func<Task<TResult>> func,
        string commandName,
        string viewModel)
    {
        var sw = Stopwatch.StartNew();
        bool succeeded = true;
        try
        {
            // Awaiting before returning makes a faulted or cancelled task report succeeded as
            // false.
            return await func();
        }
        catch
        {
            succeeded = false;
            throw;
        }
        finally
        {
            sw.Stop();
            telemetry.TrackCommand(commandName, viewModel, succeeded, sw.Elapsed);
        }
    }
}

/*
 * Base class for view models that builds ReactiveUI commands. Each command wraps a delegate with
 * start and end log entries and a telemetry-tracked call named after the command and the concrete
 * view model type. The synchronous overloads run the delegate inside Observable.Start on the given
 * scheduler, or on the task pool if none is given. The task-returning overload uses CreateFromTask
 * and defaults to the main-thread scheduler. Every factory subscribes the command's
 * ThrownExceptions to HandleErrorAsync, so failures are routed to that handler.
 */
using ZalroNo.Telemetry;
using System.Reactive.Concurrency;
using static BeamEC2.WPF.CommonInteractions;

namespace BeamEC2.WPF.ViewModels;

public abstract class ViewModelBase : ReactiveObject, IViewModelBase
{
    protected readonly ITelemetryService Telemetry;

    protected ViewModelBase(
        string title = "",
        ITelemetryService telemetry = null)
    {
        Title = title;
        // When no telemetry service is passed, the shared AppBootstrapper instance is used, so
        // derived classes can call this constructor with only a title.
        Telemetry = telemetry ?? AppBootstrapper.Telemetry;
    }

    public string Title { get; protected set; }

    public ReactiveCommand<Unit, Unit> CreateObservableCommand(
        Action command,
        string commandName,
        IObservable<bool> canExecute = null,
        IScheduler scheduler = null)
    {
        var observableCommand = ReactiveCommand.CreateFromObservable(
            () => Observable.Start(() =>
            {
                Log.Information("--INVOKING COMMAND--: " + commandName);

                // GetType().Name returns the runtime subclass name, so tracking records the
                // concrete view model even though this code lives in the base class.
                Telemetry.ExecuteTracked(command, commandName, GetType().Name);

                Log.Information("--INVOKED COMMAND--: " + commandName);
            }, scheduler ?? RxSchedulers.TaskpoolScheduler),
            canExecute);

        // Exceptions from the delegate surface on ThrownExceptions, and this subscription hands
        // each one to HandleErrorAsync. The lambda is async, so Subscribe does not wait for the
        // handling to finish.
        observableCommand
            .ThrownExceptions
            .Subscribe(async x => await HandleErrorAsync(x));

        return observableCommand;
    }

    public ReactiveCommand<Unit, TResult> CreateObservableCommandWithResult<TResult>(
        Func<TResult> command,
        string commandName,
        IObservable<bool> canExecute = null,
        IScheduler scheduler = null)
    {
        var observableCommand = ReactiveCommand.CreateFromObservable(
            () => Observable.Start(() =>
            {
                Log.Information("--INVOKING COMMAND--: " + commandName);

                var result = Telemetry.ExecuteTracked(command, commandName, GetType().Name);

                Log.Information("--INVOKED COMMAND--: " + commandName);

                return result;
            }, scheduler ?? RxSchedulers.TaskpoolScheduler),
            canExecute);

        observableCommand
            .ThrownExceptions
            .Subscribe(async x => await HandleErrorAsync(x));

        return observableCommand;
    }

    public ReactiveCommand<Unit, TResult> CreateObservableCommandWithResult<TResult>(
        Func<Task<TResult>> command,
        string commandName,
        IObservable<bool> canExecute = null,
        IScheduler scheduler = null)
    {
        // Unlike the synchronous overloads, the default scheduler here is the main thread. It is
        // passed as the command's output scheduler rather than being used to run the delegate.
        var observableCommand = ReactiveCommand.CreateFromTask(
            async () =>
            {
                Log.Information("--INVOKING COMMAND--: " + commandName);

                var result = await Telemetry.ExecuteTrackedAsync(
                    command,
                    commandName,
                    GetType().Name);

                Log.Information("--INVOKED COMMAND--: " + commandName);

                return result;
            },
            canExecute,
            scheduler ?? RxSchedulers.MainThreadScheduler);

        observableCommand
            .ThrownExceptions
            .Subscribe(async x => await HandleErrorAsync(x));

        return observableCommand;
    }

    public ReactiveCommand<TParam, Unit> CreateObservableCommand<TParam>(
        Action<TParam> command,
        string commandName,
        IObservable<bool> canExecute = null,
        IScheduler scheduler = null)
    {
        var observableCommand = ReactiveCommand.CreateFromObservable<TParam, Unit>(
            param => Observable.Start(() =>
            {
                Log.Information("--INVOKING COMMAND--: " + commandName);

                // The parameter is captured in a closure, so the same parameterless ExecuteTracked
                // call used by the Action overload can track it.
                Telemetry.ExecuteTracked(() => command(param), commandName, GetType().Name);

                Log.Information("--INVOKED COMMAND--: " + commandName);
            }, scheduler ?? RxSchedulers.TaskpoolScheduler),
            canExecute);

        observableCommand
            .ThrownExceptions
            .Subscribe(async x => await HandleErrorAsync(x));

        return observableCommand;
    }
}

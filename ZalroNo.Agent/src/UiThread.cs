/*
 * Runs reads and actions on a WPF dispatcher and reports each outcome as text. Act runs the action
 * while Settle polls the busy check; the two results decide whether the answer is the action's own
 * result, a still-busy note or an open-dialog note. Exceptions are never thrown to the caller;
 * Failed turns them into text.
 */
using System.Reflection;
using System.Windows.Threading;
namespace ZalroNo.Agent;
public sealed class UiThread(Dispatcher dispatcher, Func<bool> busy, Func<string> openDialog)
{
    static readonly TimeSpan QuietFor = TimeSpan.FromMilliseconds(400), SettleLimit = TimeSpan.FromSeconds(60);
    static readonly string StillBusy = $"not finished: the app was still busy {SettleLimit.TotalSeconds:0} s after the call; read it again before the next act";
    public const string StillOpen = "done; a dialog is open: read it with text and answer it with press";
    public Dispatcher Dispatcher { get; } = dispatcher;
    public static void Pump()
    {
        // Each frame ends once a Background-priority callback runs, so queued higher-priority work
        // runs first; three rounds also let work queued by that work run.
        for (var gave = 0; gave < 3; gave++)
        {
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, () => frame.Continue = false);
            Dispatcher.PushFrame(frame);
        }
    }
    public async Task<string> Read(Func<string> read)
    {
        try { return await Dispatcher.InvokeAsync(read, DispatcherPriority.Normal); }
        catch (Exception failure) { return Failed(failure); }
    }
    public async Task<string> Act(Func<string> act)
    {
        var acting = Dispatcher.InvokeAsync(act, DispatcherPriority.Normal).Task;
        var settled = Settle();
        await Task.WhenAny(acting, settled);
        // If the action has not returned, waiting for settling gives it up to the settle limit
        // before deciding.
        if (!acting.IsCompleted) await settled;
        if (!acting.IsCompleted)
        {
            var shown = await Dialog();
            // Settling while the action still runs means the dispatcher is pumping a nested loop,
            // as a modal dialog does.
            return shown is not null ? "not finished: " + shown : await settled ? StillOpen : StillBusy;
        }
        try
        {
            var result = await acting;
            var quiet = await Settle();
            var shown = await Dialog();
            // A null from the dialog check means no dialog is open.
            return shown is not null ? "not finished: " + shown + "\nthe call itself answered: " + (result ?? "done")
                : quiet ? result ?? "done" : StillBusy + "\nthe call itself answered: " + (result ?? "done");
        }
        catch (Exception failure) { return Failed(failure); }
    }
    async Task<string?> Dialog()
    {
        try { return await Dispatcher.InvokeAsync(openDialog, DispatcherPriority.Normal); }
        catch (Exception problem) { return "a dialog may be open; reading it failed: " + Failed(problem); }
    }
    /// <summary>
    /// True once the busy check reads false for 400 ms in a row, polled every 50 ms; false after 60
    /// s or when the ApplicationIdle query gets no answer in the time left.
    /// </summary>
    public async Task<bool> Settle()
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        var quietSince = clock.Elapsed;
        while (clock.Elapsed < SettleLimit)
        {
            await Task.Delay(50);
            var asked = Dispatcher.InvokeAsync(() => !busy(), DispatcherPriority.ApplicationIdle);
            var left = SettleLimit - clock.Elapsed;
            if (left <= TimeSpan.Zero || await Task.WhenAny(asked.Task, Task.Delay(left)) != asked.Task)
            {
                asked.Abort();
                return false;
            }
            if (!await asked.Task) quietSince = clock.Elapsed;
            else if (clock.Elapsed - quietSince >= QuietFor) return true;
        }
        return false;
    }
    static string Failed(Exception failure)
    {
        // Reflection wraps the real exception, so its inner one is reported, with up to four stack
        // lines.
        var cause = failure is TargetInvocationException { InnerException: { } inner } ? inner : failure;
        var place = (cause.StackTrace ?? "").Split('\n').Take(4).Select(line => line.Trim());
        return $"failed: {cause.GetType().Name}: {cause.Message}\n{string.Join("\n", place)}";
    }
}

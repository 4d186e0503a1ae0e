/*
 * Serves an MCP endpoint over two streams and implements the built-in session tools against the
 * application's windows and view models. Every tool body goes through Ui: reads through Ui.Read
 * and actions through Ui.Act, where Ui is built from the dispatcher, the Busy check and a
 * description of any open dialog. Inputs and buttons are looked up in a Catalog built from one
 * window's elements and the view-model roots the app reports. When no window is named, a lookup
 * that fails on the front window falls back to all shown windows. The host keeps the last change
 * snapshot and a render counter across calls, so the results of changes and the default render
 * file names depend on call order.
 */
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Microsoft.Extensions.Logging.Abstractions;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace ZalroNo.Agent;

/// <summary>The agent tools of one application: serves an MCP endpoint and marshals every UI touch onto the UI thread.</summary>
public sealed partial class AgentHost
{
    /// <summary>Characters returned per reading, at most: window dumps run to tens of thousands of characters.</summary>
    public const int Limit = 6000;

    /// <summary>
    /// Supplies the server name, the instructions, the extra tools, the view-model roots, the
    /// readings and the work folder.
    /// </summary>
    readonly IAgentApp _app;
    /// <summary>
    /// The snapshot taken by the previous changes call, null until the first call.
    /// </summary>
    ChangeState? _last;
    /// <summary>
    /// Numbers the default render files; it is incremented before use, so the first file is 01.
    /// </summary>
    int _renders;

    public AgentHost(IAgentApp app, Dispatcher dispatcher)
    {
        _app = app;
        // The lambda calls Dialog() each time Ui invokes it, not once here, so it sees whichever
        // dialog is open at that moment.
        Ui = new(dispatcher, Busy, () => Dialog()?.Describe());
    }

    /// <summary>The UI-thread marshal for the reads and actions of a session.</summary>
    public UiThread Ui { get; }

    /// <summary>The dialog open now, null when none shows.</summary>
    public static OpenDialog? Dialog() => Dialogs.Find(new ObjectPaths([]));

    /// <summary>Moves stdout to stderr so nothing but protocol traffic goes out, and returns the pipe.</summary>
    public static Stream TakeStandardOutput()
    {
        // The real stdout stream is opened before Console.Out is redirected, so the returned
        // stream still reaches the pipe.
        var stream = Console.OpenStandardOutput();
        Console.SetOut(Console.Error);
        return stream;
    }

    /// <summary>Serves the endpoint over the given streams until it stops, then calls ended.</summary>
    public Task Serve(Stream input, Stream output, Action ended) => Task.Run(async () =>
    {
        try
        {
            // If the entry assembly has no version, the server reports "0". A tool with a missing
            // default makes Tool throw while this collection is built, inside the task, and ended
            // still runs from the finally block.
            var options = new McpServerOptions
            {
                ServerInfo = new Implementation { Name = _app.Name, Version = Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "0" },
                ServerInstructions = _app.Instructions,
                ToolCollection = [.. Tools(), .. _app.Tools(this)]
            };
            var transport = new StreamServerTransport(input, output, _app.Name, NullLoggerFactory.Instance);
            await using var server = McpServer.Create(transport, options, NullLoggerFactory.Instance);
            // The await using disposes the server once RunAsync returns, before the finally block
            // calls ended.
            await server.RunAsync();
        }
        finally { ended(); }
    });

    /// <summary>One tool: its description and body; readOnly marks what changes nothing, so the client asks to run the others.</summary>
    public static McpServerTool Tool(string name, string description, Delegate body, bool readOnly = false)
    {
        // An optional parameter without a default marks the MCP schema required, and every call must then pass it:
        // name it a default like every other, where null asks for whatever the call would ask when left out.
        var nullability = new NullabilityInfoContext();
        // Collects the parameters that are Nullable<T> or nullable references and have no default.
        // For example, `string? window` written without `= null` is listed, while a plain bool or
        // string parameter is never checked.
        var unresolved = body.Method.GetParameters()
            .Where(p => !p.HasDefaultValue
                && (Nullable.GetUnderlyingType(p.ParameterType) is not null || nullability.Create(p).WriteState == NullabilityState.Nullable))
            .Select(p => p.Name!).ToList();
        if (unresolved.Count > 0)
            throw new ArgumentException($"Tool {name}: optional parameter(s) {string.Join(", ", unresolved)} have no default, so the MCP schema marks them required and a call without them fails. Write `= null`.", nameof(body));
        // Destructive is always false; only ReadOnly varies between tools.
        return McpServerTool.Create(body, new McpServerToolCreateOptions
        {
            Name = name,
            Description = description,
            ReadOnly = readOnly,
            Destructive = false
        });
    }

    /// <summary>The text capped: window dumps run to tens of thousands of characters.</summary>
    public static string Cap(string text, int? limit = null)
    {
        // With the default cap, a 7000-character text comes back as its first 6000 characters plus
        // a note reading "cut at 6000 of 7000 characters".
        var cap = limit ?? Limit;
        return text.Length <= cap ? text : $"{text[..cap]}\n... cut at {cap} of {text.Length} characters; pass a larger limit or a filter";
    }

    /// <summary>The window named (by title or type, most recently opened), null when none matches.</summary>
    public Window? Window(string? title) => WindowsShown().LastOrDefault(w => title is null
        || w.Title.Contains(title, StringComparison.OrdinalIgnoreCase)
        || w.GetType().Name.Contains(title, StringComparison.OrdinalIgnoreCase));

    /// <summary>The visible windows of the process, in opening order.</summary>
    public static IReadOnlyList<Window> WindowsShown() => [.. Application.Current.Windows.OfType<Window>().Where(w => w.IsVisible)];

    /// <summary>The view-model roots inputs and actions are addressed from.</summary>
    public ObjectPaths Paths() => new(_app.Roots());

    /// <summary>The addressable catalog of a window.</summary>
    public Catalog Catalog(string? window) => ZalroNo.Agent.Catalog.Of(Window(window) is { } w ? new ElementScope<DependencyObject>(w) : [], Paths());

    /// <summary>Whether any root reports a command in flight.</summary>
    bool Busy() => _app.Roots().Any(root => root.Value.GetType().GetProperty("IsInFlight", BindingFlags.Instance | BindingFlags.Public)?.GetValue(root.Value) is true);

    /// <summary>Photographs a scroller's whole content: one PNG per screenful, top to bottom, and puts its scroll back; the paths, one per line.</summary>
    static string Screenfuls(ScrollViewer scroller, string path)
    {
        // The starting offset is saved so the scroll can be put back after the last screenful.
        var start = scroller.VerticalOffset;
        var files = new List<string>();
        // Each pass moves down one viewport height. UpdateLayout applies the scroll before the
        // snapshot is taken.
        for (var top = 0d; ; top += scroller.ViewportHeight)
        {
            scroller.ScrollToVerticalOffset(top);
            scroller.UpdateLayout();
            // For a path ending in shot.png the files are shot-01.png, shot-02.png and so on; the
            // path itself is never written.
            var file = Path.Combine(Path.GetDirectoryName(path)!, $"{Path.GetFileNameWithoutExtension(path)}-{files.Count + 1:00}.png");
            var (w, h) = Snapshot.Png(scroller, file);
            files.Add($"{file} {w}x{h}");
            // Stops once the viewport's bottom reaches the extent, within half a pixel. Example:
            // extent 1000, viewport 400; the tops are 0, 400 and 800, WPF clamps 800 to 600, and
            // 600 + 400 ends the loop with three files, the last overlapping the second.
            if (scroller.VerticalOffset + scroller.ViewportHeight >= scroller.ExtentHeight - 0.5) break;
        }
        scroller.ScrollToVerticalOffset(start);
        scroller.UpdateLayout();
        return string.Join("\n", files);
    }

    /// <summary>The text shown in a window, empty when no window matches.</summary>
    IReadOnlyList<string> ShownIn(string? window, string? menu) => Window(window) is { } w ? Snapshot.ShownText(w, menu) : [];

    /// <summary>
    /// When both strings parse as invariant numbers they are compared as doubles, so "9.60" matches
    /// "9.6". Otherwise the comparison falls back to Labels.Matches.
    /// </summary>
    static bool SameValue(string shown, string typed) => double.TryParse(shown, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var a)
        && double.TryParse(typed, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var b) ? a == b : Labels.Matches(shown, typed);

    Input? InputAt(string path, string? window)
    {
        // Matches the path case-insensitively in the named or front window. The search over all
        // shown windows runs only when no window was named.
        var input = Catalog(window).Inputs.FirstOrDefault(i => string.Equals(i.Path, path, StringComparison.OrdinalIgnoreCase));
        return input ?? (window is not null ? null : ZalroNo.Agent.Catalog.Of(WindowsShown(), Paths()).Inputs
            .FirstOrDefault(i => string.Equals(i.Path, path, StringComparison.OrdinalIgnoreCase)));
    }

    static List<Pressable> Buttons(IReadOnlyList<Pressable> actions, string button)
    {
        // Buttons are matched in three tiers, and the first tier that finds any wins: exact path
        // ignoring case, then the same command called with a matching argument or label, then the
        // shown label.
        var named = actions.Where(a => string.Equals(a.Path, button, StringComparison.OrdinalIgnoreCase)).ToList();
        // A call matches a call of the same command whose argument or label matches the wanted argument.
        if (named.Count == 0 && Called(button) is { } wanted)
            named = actions.Where(a => Called(a.Path) is { } called && string.Equals(called.command, wanted.command, StringComparison.OrdinalIgnoreCase)
                && (Labels.Matches(called.label, wanted.label) || Labels.Matches(a.Label, wanted.label))).ToList();
        // Every match is returned; PressButton treats more than one as ambiguous and presses none.
        return named.Count > 0 ? named : [.. actions.Where(a => Labels.Matches(a.Label, button))];
    }

    // A call's path in the binding shape: Name(), Name("text").
    static (string command, string label)? Called(string path)
    {
        // Example: `Select("Steel")` gives ("Select", "Steel") and `Run()` gives ("Run", ""). Text
        // without a parenthesis, or starting with one, gives null.
        var open = path.IndexOf('(');
        if (open <= 0 || !path.EndsWith(')')) return null;
        var argument = path[(open + 1)..^1].Trim();
        if (argument.Length >= 2 && argument[0] == '"' && argument[^1] == '"') argument = argument[1..^1];
        return (path[..open], argument);
    }

    /// <summary>The element of a window by its x:Name, automation name, or bound input path.</summary>
    FrameworkElement? Find(Window window, string element)
    {
        // An element that is shown wins at once. The first hidden match is kept only as a
        // fallback.
        FrameworkElement? collapsed = null;
        foreach (var visited in ElementTree.Walk(window))
            if (visited.Element is FrameworkElement f && (f.Name == element || AutomationProperties.GetName(f) == element || AutomationProperties.GetAutomationId(f) == element))
            {
                if (visited.Shown) return f;
                collapsed ??= f;
            }
        if (collapsed is not null) return collapsed;
        // This input-path comparison is case-sensitive, unlike the one in InputAt.
        var input = ZalroNo.Agent.Catalog.Of(new ElementScope<DependencyObject>(window), Paths()).Inputs.FirstOrDefault(i => i.Path == element);
        return input is null ? null : InputElement(window, input);
    }

    /// <summary>
    /// Reads a public Control property by reflection. The result is null when the input's runtime
    /// type has no such property or its value is not a FrameworkElement.
    /// </summary>
    static FrameworkElement? InputElement(Window window, Input input) => input.GetType().GetProperty("Control")?.GetValue(input) as FrameworkElement;

    /// <summary>
    /// Filtering ignores case and checks both path and label; a null filter keeps everything.
    /// </summary>
    static bool Wanted(string path, string label, string? filter) => filter is null
        || path.Contains(filter, StringComparison.OrdinalIgnoreCase) || label.Contains(filter, StringComparison.OrdinalIgnoreCase);

    static string Slug(string text)
    {
        // Letters and digits are lowercased and every other character becomes a dash before the
        // ends are trimmed, so "Beam Design 2" gives "beam-design-2". The result is cut to 40
        // characters, and "view" is used when nothing is left.
        var cleaned = new string([.. text.Select(c => char.IsLetterOrDigit(c) ? char.ToLowerInvariant(c) : '-')]).Trim('-');
        return string.IsNullOrEmpty(cleaned) ? "view" : cleaned[..Math.Min(40, cleaned.Length)];
    }

    Task<string> ListInputs([Description("Only lines containing this text (path or label).")] string? filter = null,
        [Description("Window title or type to read instead of the front window.")] string? window = null,
        [Description("Also list the buttons the engineer can press.")] bool? buttons = null,
        [Description("Characters to return at most.")] int? limit = null)
        => Ui.Read(() =>
        {
            var catalog = Catalog(window);
            var lines = new StringBuilder();
            foreach (var input in catalog.Inputs)
                if (Wanted(input.Path, input.Label, filter)) lines.AppendLine(input.Line());
            // Buttons are listed only when buttons is true; null and false both skip them.
            if (buttons == true)
            {
                lines.AppendLine("buttons:");
                foreach (var action in catalog.Actions)
                    if (Wanted(action.Path, action.Label, filter)) lines.AppendLine(action.Line());
            }
            // The count covers every distinct unaddressed entry, but only the first twelve are
            // printed.
            var hidden = catalog.Unaddressed.Where(u => filter is null || u.Contains(filter, StringComparison.OrdinalIgnoreCase)).Distinct().ToList();
            if (hidden.Count > 0)
                lines.AppendLine($"not addressable ({hidden.Count}, bound to no view-model path): {string.Join(" | ", hidden.Take(12))}");
            return Cap(lines.Length == 0 ? "no inputs match" : lines.ToString(), limit);
        });

    Task<string> SetInputs([Description("Path to value, e.g. {\"member.LengthValue\": \"9.6\"}.")] Dictionary<string, string> values,
        [Description("Window title or type, when not the front window.")] string? window = null)
        => Ui.Act(() =>
        {
            var result = new StringBuilder();
            foreach (var (path, value) in values)
            {
                // Pump runs before each lookup and again after each Set, so every catalog here is
                // rebuilt after the previous change has been pumped.
                UiThread.Pump();
                var input = InputAt(path, window);
                if (input is null) { result.AppendLine($"no input at {path}"); continue; }
                // The menu text is captured before setting so that lines which appear afterwards
                // can be reported as "+". Except compares as sets, so lines that only move or
                // repeat are not reported.
                var menusBefore = ShownIn(window, input.Menu);
                // A non-null result is a rejection message. It is reported, read-back is skipped
                // for that path, and the remaining paths still run.
                var rejected = input.Set(value);
                if (rejected is not null) { result.AppendLine($"{path}: {rejected}"); continue; }
                UiThread.Pump();
                var shown = InputAt(path, window)?.Value;
                // If the input can no longer be found, the value is reported as set. Typing "9.6"
                // that reads back "10" gives "typed 9.6, reads back 10".
                result.AppendLine(shown is null || SameValue(shown, value) ? $"{path} = {value}" : $"{path}: typed {value}, reads back {shown}");
                foreach (var appeared in ShownIn(window, input.Menu).Except(menusBefore))
                    result.AppendLine($"+ {appeared}");
            }
            return result.ToString().TrimEnd();
        });

    Task<string> PressButton([Description("Button path or label.")] string button,
        [Description("Window title or type, when not the front window.")] string? window = null)
        => Ui.Act(() =>
        {
            // The search order is: the named or front window, the same window again after a Pump,
            // all shown windows when none is named, and finally native dialogs.
            var matches = Buttons(Catalog(window).Actions, button);
            if (matches.Count == 0) { UiThread.Pump(); matches = Buttons(Catalog(window).Actions, button); }
            if (matches.Count == 0 && window is null)
                matches = Buttons(ZalroNo.Agent.Catalog.Of(WindowsShown(), Paths()).Actions, button);
            if (matches.Count == 0 && NativeDialogs.Press(button) is { } spoken) return spoken;
            // A null result from Press counts as success and yields "pressed" with the label; any
            // other text is returned as it stands.
            return matches.Count == 1 ? matches[0].Press() ?? $"pressed {matches[0].Label}"
                : matches.Count == 0 ? $"no button '{button}'"
                : $"'{button}' names {matches.Count} buttons: {string.Join(" | ", matches.Select(m => m.Path))}";
        });

    Task<string> ReadText([Description("Only lines containing this text.")] string? filter = null,
        [Description("A menu's name as inputs reports it (in X), to read inside it.")] string? menu = null,
        [Description("Window title or type.")] string? window = null, [Description("Characters to return at most.")] int? limit = null)
        => Ui.Read(() =>
        {
            if (Window(window) is not { } w) return "no such window";
            var shown = Snapshot.ShownText(w, menu).Where(l => filter is null || l.Contains(filter, StringComparison.OrdinalIgnoreCase));
            // The title header counts toward the cap.
            return Cap($"[{w.Title}]\n" + string.Join("\n", shown), limit);
        });

    Task<string> ReadChanges([Description("Window title or type.")] string? window = null, [Description("Characters to return at most.")] int? limit = null)
        => Ui.Read(() =>
        {
            // The text snapshot is the window's whole shown text with no menu, alongside the app's
            // readings.
            var now = new ChangeState(Catalog(window).Inputs.ToDictionary(i => i.Path, i => i.Value),
                _app.Readings(), Window(window) is { } w ? Snapshot.ShownText(w) : []);
            // The snapshot is swapped in before comparing, so the next call compares against this
            // one. The first call only reports counts.
            var before = _last; _last = now;
            return Cap(before is null ? $"baseline: {now.Inputs.Count} inputs, {now.Readings.Count} readings, {now.Text.Count} text lines" : now.Since(before), limit);
        });

    sealed record ChangeState(IReadOnlyDictionary<string, string> Inputs, IReadOnlyDictionary<string, string> Readings, IReadOnlyList<string> Text)
    {
        public string Since(ChangeState before)
        {
            var lines = new StringBuilder();
            Diff("input", before.Inputs, Inputs, lines);
            Diff("reading", before.Readings, Readings, lines);
            // Text is compared as sets: reordered lines produce no output, and a repeated new line
            // is printed once.
            var had = before.Text.ToHashSet(); var has = Text.ToHashSet();
            foreach (var line in Text.Where(l => !had.Contains(l)).Distinct()) lines.AppendLine("+ " + line);
            foreach (var line in before.Text.Where(l => !has.Contains(l)).Distinct()) lines.AppendLine("- " + line);
            return lines.Length == 0 ? "no change" : lines.ToString().TrimEnd();
        }

        /// <summary>
        /// Keys that are new print "(new)" and changed keys print "old -&gt; new". When more than
        /// three keys are gone, only a count and three names are printed, e.g. "inputs no longer
        /// shown (5): a, b, c, ...".
        /// </summary>
        static void Diff(string kind, IReadOnlyDictionary<string, string> before, IReadOnlyDictionary<string, string> after, StringBuilder lines)
        {
            foreach (var (key, value) in after)
                if (!before.TryGetValue(key, out var was)) lines.AppendLine($"{kind} {key}: (new) {value}");
                else if (was != value) lines.AppendLine($"{kind} {key}: {was} -> {value}");
            var gone = before.Keys.Where(k => !after.ContainsKey(k)).ToList();
            if (gone.Count > 3) lines.AppendLine($"{kind}s no longer shown ({gone.Count}): {string.Join(", ", gone.Take(3))}, ...");
            else foreach (var key in gone) lines.AppendLine($"{kind} {key}: gone");
        }
    }

    Task<string> RenderPng([Description("Window title or type.")] string? window = null,
        [Description("Crop to one element: its x:Name, automation name, or an input path. A scroller renders one file per screenful, top to bottom, and is put back where it was.")] string? element = null,
        [Description("PNG path to write; a file in the session folder when left out.")] string? file = null)
        => Ui.Read(() =>
        {
            if (Window(window) is not { } w) return "no such window";
            FrameworkElement target = w;
            if (element is not null)
            {
                if (Find(w, element) is not { } found) return $"no element '{element}' on {w.Title}";
                // A Popup is replaced by its FrameworkElement child, which is what then gets
                // rendered.
                if (found is Popup { Child: FrameworkElement child }) found = child;
                // The element is refused only when both hold: IsVisible is false and Visibility is
                // not Visible. An element marked Visible under a hidden parent therefore still
                // passes.
                if (!found.IsVisible && found.Visibility != Visibility.Visible)
                    return $"'{element}' is on {w.Title} but not shown now ({found.Visibility})";
                target = found;
            }
            // The counter advances only when no file is given. For example, the third default
            // render gives WorkFolder/renders/03-<slug>.png.
            var path = file ?? Path.Combine(_app.WorkFolder, "renders", $"{++_renders:00}-{Slug(element ?? w.Title)}.png");
            // A scroller with zero viewport height is rendered as one image, so Screenfuls never
            // runs a loop that cannot advance.
            if (target is ScrollViewer scroller && scroller.ViewportHeight > 0) return Screenfuls(scroller, path);
            var (width, height) = Snapshot.Png(target, path);
            return $"{path} {width}x{height}";
        });
}

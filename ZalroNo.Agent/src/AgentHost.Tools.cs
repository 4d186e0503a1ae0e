/*
 * Declares the six built-in session tools as MCP tool definitions, which Serve puts ahead of the
 * application's own tools in the server's tool collection. Each entry pairs a name and the
 * description the client reads with a method of this host. Only inputs, text and changes are
 * flagged read-only; set, press and render are not.
 */
using ModelContextProtocol.Server;

namespace ZalroNo.Agent;

public sealed partial class AgentHost
{
    /// <summary>The session tools: <c>inputs</c>, <c>set</c>, <c>press</c>, <c>text</c>, <c>changes</c>, <c>render</c>.</summary>
    IEnumerable<McpServerTool> Tools()
    {
        yield return Tool("inputs", "The inputs the engineer can set on the front window (or the named one): path, label as shown, value, unit, kind, choices, enabled, and the menu an input sits in. Paths come from the view models the window binds to.", ListInputs, readOnly: true);
        // Several paths can go in one call; they are applied one at a time in the order the
        // dictionary yields them.
        yield return Tool("set", "Set one or several inputs by path, as the engineer would type or pick them; then waits for the window to settle. Values are text: numbers with a dot, a choice by its shown text, true/false, empty to clear.", SetInputs);
        yield return Tool("press", "Press a button by its path or its shown label (see inputs with buttons=true); then waits for the window to settle.", PressButton);
        yield return Tool("text", "The text the engineer sees on the front window (or the named one), top to bottom, one line per text element; with menu, the text inside that menu as it shows when opened.", ReadText, readOnly: true);
        // The baseline lives in the host, so each call compares with the previous changes call of
        // the session, even when that call read a different window.
        yield return Tool("changes", "What changed since the previous call: inputs (old -> new), results and readings, and text lines that appeared (+) or went (-). The first call takes the baseline.", ReadChanges, readOnly: true);
        // Not flagged read-only, because it writes files.
        yield return Tool("render", "Render the front window, a named window, or one element of it to a PNG file. Returns the file path and size, never the image.", RenderPng);
    }
}

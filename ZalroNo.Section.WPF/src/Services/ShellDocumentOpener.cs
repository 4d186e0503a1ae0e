using System.Diagnostics;
using ZalroNo.Section.Core.Services;

namespace ZalroNo.Section.WPF.Services;

/// <summary>Opens a help document in whatever application the shell prefers for its type.</summary>
public sealed class ShellDocumentOpener : IDocumentOpener
{
    /// <summary>
    /// UseShellExecute defaults to false on .NET, which cannot open documents.
    /// </summary>
    public void Open(string path) => Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
}

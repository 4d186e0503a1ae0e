using System.IO;

namespace ZalroNo.Section.Core.Services;

// The fact of what opening the theory manual found — kept apart from the act of opening
// it, so the missing-file branch is decided and tested without a window being opened
// against a document.
public abstract record TheoryManualOutcome
{
    // The document opened, having been shown to the user.
    public sealed record Opened(string Path) : TheoryManualOutcome;

    // There was no theory manual to open. The path is carried so the message says which
    // file was expected — a user pointed at a path can tell a missing folder from a file.
    public sealed record Missing(string ExpectedPath) : TheoryManualOutcome;

    // The file was there and the operating system would not open it. Distinct from
    // Missing, which names a different situation and a different remedy.
    public sealed record CouldNotOpen(string Path, Exception Cause) : TheoryManualOutcome;
}

// What to tell the user when the theory manual was not shown — the title on the
// notification and the words under it, in one place so a test can assert on words rather
// than geometry, and so a missing copy is reported the same way wherever it is found.
public sealed record TheoryManualFailure(string Title, string Message, string Details);

// Opens the theory manual — the PDF that works every step of every check, which this
// released version ought to carry in itself.
//
// The opening is behind IDocumentOpener so that the logic about which file is expected
// and what a failure means can be tested without opening a real window against a
// document.
public sealed class TheoryManualLauncher
{
    /// <summary>
    /// The full path built from this name and the resource folder is what a Missing outcome
    /// reports, so the user sees exactly where the file was looked for.
    /// </summary>
    public const string FileName = "ZalroNo-Section-Theory-Manual.pdf";

    // The folder, below the application's own directory, that holds the manual.
    private const string ResourceFolder = "Resources";

    private readonly IDocumentOpener _opener;
    private readonly string _baseDirectory;

    public TheoryManualLauncher(IDocumentOpener opener, string? baseDirectory = null)
    {
        _opener = opener;
        // A null directory falls back to the running application's folder. Tests pass their own
        // directory so the existence check looks somewhere they control.
        _baseDirectory = baseDirectory ?? AppContext.BaseDirectory;
    }

    // Where the manual is looked for — in the resource folder beside the executable, as
    // the release ships it. A property rather than a constant because it depends on the
    // directory the application is running from, and the screen names the path when it
    // reports a missing file.
    public string ExpectedPath => Path.Combine(_baseDirectory, ResourceFolder, FileName);

    public TheoryManualOutcome Open()
    {
        // Read once so that the path checked, the path opened and the path reported are the same
        // string.
        var path = ExpectedPath;
        // Checked before the opener runs, so an absent file is reported as Missing rather than as
        // whatever the opener would throw. A file removed between this check and the open still
        // ends up in CouldNotOpen.
        if (!File.Exists(path))
            return new TheoryManualOutcome.Missing(path);

        try
        {
            _opener.Open(path);
            return new TheoryManualOutcome.Opened(path);
        }
        catch (Exception ex)
        {
            // An opener failure is returned as a value rather than thrown, and the caller words it
            // through TheoryManualFailure.
            return new TheoryManualOutcome.CouldNotOpen(path, ex);
        }
    }
}

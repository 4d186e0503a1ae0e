namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Turns a lookup outcome into what the dialog shows. The wording for each case
/// lives here (rather than at the open call) so a test can hold it still.
///
/// Deliberately platform-free: <see cref="TheoryManual.Lookup"/> and this
/// mapping are the testable part, <see cref="TheoryManual.TryOpen"/> is the
/// thin, untested part.
/// </summary>
public static class TheoryManualCopy
{
    /// <summary>
    /// Opened maps to null, meaning no dialog is shown. For CouldNotOpen the detail is the path,
    /// then a blank line, then the cause's message. A null or any other outcome reaches the last
    /// arm and throws.
    /// </summary>
    public static TheoryManualFailure? For(TheoryManualOutcome outcome) => outcome switch
    {
        TheoryManualOutcome.Opened => null,

        TheoryManualOutcome.Missing missing => new TheoryManualFailure(
            Title: "Theory Manual not found",
            Message: "The Theory Manual is missing from this installation. "
                   + "Reinstalling ZalroNo Section will restore it.",
            Details: missing.ExpectedPath),

        TheoryManualOutcome.CouldNotOpen open => new TheoryManualFailure(
            Title: "Could not open the Theory Manual",
            Message: "Windows could not open the manual. This usually means no PDF reader is installed. "
                   + "The file is at the location below and can be opened manually.",
            Details: open.Path + Environment.NewLine + Environment.NewLine + open.Cause.Message),

        _ => throw new ArgumentOutOfRangeException(nameof(outcome), outcome, "Unhandled outcome."),
    };
}

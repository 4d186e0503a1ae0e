using ZalroNo.Telemetry;

namespace ZalroNo.Section.Materials.Services.PersistedLibraries;

/// <summary>
/// States what a save of a user library can only say: that the write came back, or that
/// it can have failed unheard, and that last becomes a visible fact rather than a log
/// line nobody reads. A save that is not heard go into the file shows the grade gone in
/// the session and present in the next, with nothing between those two anywhere a user
/// is told of; the cost of refusing such a write is a Save that visibly does nothing,
/// while the cost of not knowing is exactly that.
///
/// It is a class, so one fault is reported once for the length of its world however many
/// overlapping operations or controllers rest on it.
/// </summary>
public sealed class LibrarySaveLanding
{
    private readonly string _path;
    private readonly ITelemetryService? _telemetry;
    /// <summary>
    /// Never cleared, so only the first unheard save of this instance is ever reported, even after
    /// a later save lands and another fails.
    /// </summary>
    private bool _reported;

    /// <summary>
    /// Names the file a save is aimed at; the faulting flow writes this line in
    /// <c>LibraryRefusalReport</c>, in every voice.
    /// </summary>
    public LibrarySaveLanding(string path, ITelemetryService? telemetry)
    {
        _path = path;
        _telemetry = telemetry;
    }

    /// <summary>
    /// True once a save did not go into the file, until the next save does. The consumer
    /// that offers a Save (the editor window) freezes that control while this stands, so a
    /// command that can only say what this says is unreachable rather than explained.
    /// Only ever raised by <see cref="Record"/>, which files the visible report and the
    /// telemetry fault together; every write of the file therefore answers here.
    /// </summary>
    public bool SavesAreNotLanding { get; private set; }

    /// <summary>
    /// Records a write's own result for the path it was aimed at and returns it
    /// unchanged, so a flow keeps testing the same boolean it asked for. False is
    /// reported once, the first time, in the app's own voice and on the telemetry
    /// channel; every later false passes through quietly, since repeating the same fact
    /// in every session buries it until it is ignored the way an unexplained toast is.
    /// True after a false clears the mark.
    /// </summary>
    public bool Record(bool landed, bool attempted = true)
    {
        // The flag follows every result, attempted or not. Only the report below is limited to
        // once.
        SavesAreNotLanding = !landed;
        // A result passed with attempted false raises the flag but never reports, and it does not
        // use up the one report.
        if (!landed && attempted && !_reported)
        {
            // Set before the report goes out, so a report that throws is not tried again on the
            // next failure.
            _reported = true;
            LibraryRefusalReport.ReportSaveNotLanded(_path, _telemetry);
        }
        return landed;
    }
}

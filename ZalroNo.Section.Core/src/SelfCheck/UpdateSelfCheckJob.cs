/*
 * Models the self-check job as a closed set of four record cases, each carrying at most one
 * string. Callers dispatch through Match by passing one handler per case. Each case calls only its
 * own handler, with its payload, and ignores the others, so adding a case means changing every
 * Match signature and override. Step gives each case a fixed label.
 */
namespace ZalroNo.Section.Core.SelfCheck;

/// <summary>
/// <c>--update-self-check</c>'de hangi yolun deneneceği. Kapalı dal tipi;
/// her Match çağrısı her kolu vermek zorundadır.
/// </summary>
public abstract record UpdateSelfCheckJob
{
    /// <summary>
    /// The private constructor limits derivation to the nested records, so no outside type can add
    /// a fifth case.
    /// </summary>
    private UpdateSelfCheckJob()
    {
    }

    /// <summary>
    /// Fixed label per case; ApplyUpdateFrom uses "check" rather than a name matching its type.
    /// </summary>
    public abstract string Step { get; }

    /// <summary>
    /// The chosen handler's result is returned directly; no handler is null-checked, and only one
    /// is ever invoked.
    /// </summary>
    public abstract TResult Match<TResult>(
        Func<TResult> reportVersion,
        Func<string, TResult> saveProject,
        Func<string, TResult> openProject,
        Func<string, TResult> applyUpdateFrom);

    public sealed record ReportVersion : UpdateSelfCheckJob
    {
        public override string Step => "version";

        public override TResult Match<TResult>(
            Func<TResult> reportVersion,
            Func<string, TResult> saveProject,
            Func<string, TResult> openProject,
            Func<string, TResult> applyUpdateFrom)
            => reportVersion();
    }

    public sealed record SaveProject(string Path) : UpdateSelfCheckJob
    {
        public override string Step => "save-project";

        public override TResult Match<TResult>(
            Func<TResult> reportVersion,
            Func<string, TResult> saveProject,
            Func<string, TResult> openProject,
            Func<string, TResult> applyUpdateFrom)
            => saveProject(Path);
    }

    public sealed record OpenProject(string Path) : UpdateSelfCheckJob
    {
        public override string Step => "open-project";

        public override TResult Match<TResult>(
            Func<TResult> reportVersion,
            Func<string, TResult> saveProject,
            Func<string, TResult> openProject,
            Func<string, TResult> applyUpdateFrom)
            => openProject(Path);
    }

    public sealed record ApplyUpdateFrom(string FeedUrl) : UpdateSelfCheckJob
    {
        public override string Step => "check";

        public override TResult Match<TResult>(
            Func<TResult> reportVersion,
            Func<string, TResult> saveProject,
            Func<string, TResult> openProject,
            Func<string, TResult> applyUpdateFrom)
            => applyUpdateFrom(FeedUrl);
    }
}

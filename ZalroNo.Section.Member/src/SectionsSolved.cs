using System;
using System.Threading;

namespace ZalroNo.Section.Member;

/// <summary>
/// What a run of sections reports as it works through them: <c>Done</c> of <c>Total</c>.
/// </summary>
public readonly record struct SectionsSolved(int Done, int Total)
{
    /// <summary>Thrown away - the progress to give a run that was not asked how it was getting on.</summary>
    public static IProgress<SectionsSolved> Ignored { get; } = new Ignoring();

    private sealed class Ignoring : IProgress<SectionsSolved>
    { public void Report(SectionsSolved value) { } }
}

/// <summary>
/// Counts the sections of one run as they are solved, and reports the count as a
/// <see cref="SectionsSolved"/>.
/// </summary>
/// <remarks>
/// The total is known before the first section is solved, so the report never begins on “0 of 0”;
/// it begins on “0 of those there are”.
/// </remarks>
internal sealed class SectionTally
{
    private readonly IProgress<SectionsSolved> solved;
    /// <summary>
    /// Both counts are changed from several threads, so they are only touched through Interlocked
    /// and Volatile.
    /// </summary>
    private int _done;
    private int _total;

    public SectionTally(IProgress<SectionsSolved> solved, int total)
    {
        this.solved = solved;
        _total = total;
    }

    /// <summary>The run, put in the shape it is shown in, before any of its sections is solved.</summary>
    public void Begin() => solved.Report(new SectionsSolved(0, _total));

    /// <summary>Other sections joined the work.</summary>
    public void Add(int more)
    {
        // Adding nothing reports nothing, so the last count is not sent again.
        if (more == 0) return;

        // The total Interlocked.Add returns is the one this call made, even when other threads add
        // at the same moment.
        int total = Interlocked.Add(ref _total, more);
        solved.Report(new SectionsSolved(Volatile.Read(in _done), total));
    }

    /// <summary>One section away.</summary>
    public void SolvedOne() =>
        solved.Report(new SectionsSolved(Interlocked.Increment(ref _done), Volatile.Read(in _total)));
}

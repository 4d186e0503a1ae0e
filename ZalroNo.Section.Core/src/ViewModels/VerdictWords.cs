namespace ZalroNo.Section.Core.ViewModels;

/// <summary>The verdict's only words: PASSES / FAILS / NOT RUN, and the count of the run's
/// checks in the subtitle.</summary>
public static class VerdictWords
{
    /// <summary>
    /// Tally examples: (5, 0) gives "5 of 5 checks pass", (1, 1) "1 check fails", (5, 1) "1 of 5
    /// checks fails", (5, 2) "2 of 5 checks fail".
    /// </summary>
    public const string Passes = "PASSES";
    public const string Fails = "FAILS";
    public const string NotRun = "NOT RUN";

    /// <summary>The verdict subtitle's tally: the run's own count of checks, and of the ones
    /// failing.</summary>
    public static string Tally(int checks, int failing) => failing switch
    {
        0 => checks == 1 ? "1 check passes" : $"{checks} of {checks} checks pass",
        _ when checks == 1 => "1 check fails",
        1 => $"1 of {checks} checks fails",
        _ => $"{failing} of {checks} checks fail",
    };
}

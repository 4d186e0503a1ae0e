namespace ZalroNo.Section.Core.Models.Design;

/// <summary>
/// Where a design run stands: searching a generation, or verifying a round's finalists.
/// </summary>
public abstract record DesignProgress
{
    private DesignProgress()
    {
    }

    /// <summary>The round the run is in.</summary>
    public required int Round { get; init; }

    public T Match<T>(Func<Searching, T> searching, Func<Verifying, T> verifying) => this switch
    {
        Searching s => searching(s),
        Verifying v => verifying(v),
    };

    /// <summary>The search is at this generation, with this many candidates evaluated.</summary>
    public sealed record Searching : DesignProgress
    {
        public required int Generation { get; init; }

        public required int Evaluated { get; init; }
    }

    /// <summary>Done of the round's Total finalists are verified.</summary>
    public sealed record Verifying : DesignProgress
    {
        public required int Done { get; init; }

        public required int Total { get; init; }
    }
}

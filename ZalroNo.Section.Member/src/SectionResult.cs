namespace ZalroNo.Section.Member;

/// <summary>
/// One station's results across the stages: the station abscissa plus, per stage, the section
/// outcome (the geometry built from the state and the two checks). Any later stage or step
/// extends this record rather than deriving it afresh.
/// </summary>
/// <typeparam name="TState">The section-state type the stage's `-based compute is run at the
/// outcome step — the parity point; both comparison producers store it, and
/// equality of two reports holds when the `Standard`- and `ZalroNoSteel21`-stamped records are
/// equal.</typeparam>
public sealed record SectionResult<TState>(double X_m, PerStage<StageOutcome<TState>> Stages)
{
    /// <summary>Holds the station abscissa X in metres from the drive start (the fallback thinned array,
    /// in order).</summary>
    public double X_m { get; init; } = X_m;

    /// <summary>Holds, per stage, the section outcome — the (1, 2, 3) table.</summary>
    public PerStage<StageOutcome<TState>> Stages { get; init; } = Stages;
}

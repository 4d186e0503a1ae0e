namespace ZalroNo.Section.Member;

/// <summary>A stretch of the construction stages, its two ends in the stages' order; a load states
/// one where it acts.</summary>
public sealed record StageWindow
{
    /// <summary>Refuses a reversed stretch, and a stage the order has no place for, since a load acts
    /// over the stages one after another.</summary>
    public StageWindow(Stage start, Stage end)
    {
        // A branch stage has no place in the order the window compares in, so neither end may be
        // one. Covers still accepts a branch by mapping it to the stage it ages as.
        if (Stages.IsABranch(start) || Stages.IsABranch(end))
        {
            throw new ArgumentException(
                $"A load acts over the stages one after another; {Stages.Name(Stage.Transport)} carries the loads acting in {Stages.Name(Stage.Storage)}, so a load starts or ends there.");
        }

        // Start equal to End is allowed as a one-stage window; the order is the Stage values' own.
        if (end < start)
        {
            throw new ArgumentException($"A load cannot end in {Stages.Name(end)} before it starts in {Stages.Name(start)}.");
        }

        Start = start;
        End = end;
    }

    /// <summary>From a stage onward, for good.</summary>
    public static StageWindow StartingIn(Stage start) => new(start, Stage.FinalLong);

    /// <summary>The stage the window opens on.</summary>
    public Stage Start { get; }

    /// <summary>The stage the window closes on.</summary>
    public Stage End { get; }

    /// <summary>Whether the stage lies within the window; a branch stage counts as the stage it
    /// ages as.</summary>
    public bool Covers(Stage stage) => Stages.IsABranch(stage)
        ? Covers(Stages.AgesAs(stage))
        : Start <= stage && stage <= End;
}

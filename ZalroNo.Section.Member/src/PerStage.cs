namespace ZalroNo.Section.Member;

/// <summary>
/// A six-slot per-load-stage container. Each slot holds a value of the
/// caller's chosen type, and every slot must be set at construction.
/// </summary>
public sealed record PerStage<T>
{
    public required T Transfer
    {
        get;
        init;
    }
    public required T Storage
    {
        get;
        init;
    }
    public required T Transport
    {
        get;
        init;
    }
    public required T Erection
    {
        get;
        init;
    }
    public required T FinalShort
    {
        get;
        init;
    }
    public required T FinalLong
    {
        get;
        init;
    }

    /// <summary>
    /// A stage value outside these six named members matches no arm, so the indexer throws
    /// SwitchExpressionException instead of returning a default.
    /// </summary>
    public T this[Stage stage] => stage switch
    {
        Stage.Transfer => Transfer,
        Stage.Storage => Storage,
        Stage.Transport => Transport,
        Stage.Erection => Erection,
        Stage.FinalShort => FinalShort,
        Stage.FinalLong => FinalLong
    };
}

/// <summary>
/// Of calls valueIn exactly once per stage, in order from Transfer to FinalLong. If any call
/// throws, no PerStage is produced.
/// </summary>
public static class PerStage
{
    /// <summary>Construct a PerStage by invoking valueIn for each stage.</summary>
    public static PerStage<T> Of<T>(System.Func<Stage, T> valueIn) =>
        new()
        {
            Transfer = valueIn(Stage.Transfer),
            Storage = valueIn(Stage.Storage),
            Transport = valueIn(Stage.Transport),
            Erection = valueIn(Stage.Erection),
            FinalShort = valueIn(Stage.FinalShort),
            FinalLong = valueIn(Stage.FinalLong)
        };
}

using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// How dry the air around the member is: relative humidity, as a fraction — 0.5 means
/// 50 percent.
/// </summary>
/// <remarks>
/// One value may be stated for each stage, and Transport shares the one of Storage. What
/// a stage is not given is <i>inherited</i> from an earlier stage that had one
/// (<see cref="InheritedAt"/>) — or from the project's.
/// </remarks>
public sealed record StageHumidity
{
    /// <summary>
    /// A project that has said nothing.
    /// </summary>
    public static StageHumidity NotEntered { get; } = new();

    /// <summary>
    /// Only the five stored fields are set; Transport has none and reads Storage's value, so it
    /// gets the same fraction too.
    /// </summary>
    public static StageHumidity Everywhere(double fraction) => new()
    {
        TransferFraction = fraction,
        StorageFraction = fraction,
        ErectionFraction = fraction,
        FinalShortFraction = fraction,
        FinalLongFraction = fraction
    };

    /// <summary>
    /// Null means the stage was not stated here, and its value is then inherited. No range is
    /// checked, so 0.5 stands for 50 percent.
    /// </summary>
    public double? TransferFraction { get; init; }

    /// <summary>
    /// This one field serves both Storage and Transport.
    /// </summary>
    public double? StorageFraction { get; init; }

    public double? ErectionFraction { get; init; }

    public double? FinalShortFraction { get; init; }

    public double? FinalLongFraction { get; init; }

    /// <summary>
    /// With no default arm, a Stage value not listed here throws SwitchExpressionException.
    /// </summary>
    public double? At(Stage stage) => stage switch
    {
        Stage.Transfer => TransferFraction,
        Stage.Storage or Stage.Transport => StorageFraction,
        Stage.Erection => ErectionFraction,
        Stage.FinalShort => FinalShortFraction,
        Stage.FinalLong => FinalLongFraction
    };

    /// <summary>
    /// Transport is refused rather than written through to Storage, so a caller cannot change
    /// Storage without asking for it.
    /// </summary>
    public StageHumidity With(Stage stage, double? fraction) => stage switch
    {
        Stage.Transfer => this with { TransferFraction = fraction },
        Stage.Storage => this with { StorageFraction = fraction },
        Stage.Transport => throw new ArgumentOutOfRangeException(nameof(stage), stage,
            "Transport takes no time of its own, so it creeps and shrinks as Storage does."),
        Stage.Erection => this with { ErectionFraction = fraction },
        Stage.FinalShort => this with { FinalShortFraction = fraction },
        Stage.FinalLong => this with { FinalLongFraction = fraction }
    };

    /// <summary>
    /// What is stated for the nearest of the stages before the one a stage ages as,
    /// working back down the chain.
    /// </summary>
    public double? CarriedInto(Stage stage) =>
        Before(stage).Select(At).FirstOrDefault(fraction => fraction.HasValue);

    /// <summary>
    /// Each stage's humidity — stated here, or carried from the project; <c>null</c> where
    /// neither has one.
    /// </summary>
    public PerStage<double?> Over(StageHumidity project) =>
        PerStage.Of<double?>(stage => InheritedAt(stage, project)?.Fraction);

    /// <summary>
    /// What a stage is carried from (or taken from the project), as a value with its
    /// origin.
    /// </summary>
    public InheritedHumidity? InheritedAt(Stage stage, StageHumidity project) =>
        Stages.OnTheChain.TakeWhile(earlier => earlier != stage.AgesAs())
            .Append(stage.AgesAs())
            .Reverse()
            .Select(earlier =>
            {
                // Stages come nearest first, and at each stage this object's own value is tried
                // before the project's. So a project value at the asked stage beats an own value
                // stated earlier. For example, an own Transfer of 0.6 and a project Erection of
                // 0.8 give 0.8 at Erection.
                if (At(earlier) is { } own)
                {
                    return new InheritedHumidity(own, earlier, FromProject: false);
                }

                // If neither has a value, null is returned, and the search moves on to the next
                // earlier stage.
                return project.At(earlier) is { } carried
                    ? new InheritedHumidity(carried, earlier, FromProject: true)
                    : null;
            })
            .FirstOrDefault(found => found is not null);

    /// <summary>
    /// The stages on the chain before the one a stage ages as, nearest first.
    /// </summary>
    private static IEnumerable<Stage> Before(Stage stage) =>
        Stages.OnTheChain.TakeWhile(earlier => earlier != stage.AgesAs()).Reverse();
}

/// <summary>
/// A stage's humidity together with where it came from.
/// </summary>
public sealed record InheritedHumidity(
    double Fraction,
    Stage From,
    bool FromProject);

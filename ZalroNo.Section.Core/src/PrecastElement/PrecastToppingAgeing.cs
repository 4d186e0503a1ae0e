using ZalroNo.Section.Member;
using System.Text.Json.Serialization;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// The topping's ageing at the two stages it carries: <see cref="Stage.FinalShort"/> and
/// <see cref="Stage.FinalLong"/>.
/// </summary>
public sealed record PrecastToppingAgeing
{
    /// <summary>
    /// Only FinalShort and FinalLong hold ageing. At and With throw for any other stage, so a
    /// caller should check Takes first.
    /// </summary>
    private readonly StageAgeingEntry finalShort;
    /// <summary>
    /// IsComplete needs both Phi and EpsCs_permille in each entry, so a single missing value at
    /// either stage makes the whole ageing incomplete. It is JsonIgnore'd, so it is worked out each
    /// time rather than stored.
    /// </summary>
    private readonly StageAgeingEntry finalLong;

    /// <summary>The ageing at <see cref="Stage.FinalShort"/>.</summary>
    public required StageAgeingEntry FinalShort { get => finalShort; init => finalShort = value; }

    /// <summary>The ageing at <see cref="Stage.FinalLong"/>.</summary>
    public required StageAgeingEntry FinalLong { get => finalLong; init => finalLong = value; }

    /// <summary>
    /// No ageing entered at either stage.
    /// </summary>
    public static PrecastToppingAgeing None { get; } = new()
    {
        FinalShort = StageAgeingEntry.None,
        FinalLong = StageAgeingEntry.None,
    };

    /// <summary>The ageing the topping is checked at at <paramref name="stage"/>.</summary>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="stage"/> is a stage before the topping is poured, which has no ageing to give.
    /// </exception>
    public StageAgeingEntry At(Stage stage) => stage switch
    {
        Stage.FinalShort => FinalShort,
        Stage.FinalLong => FinalLong,
        _ => throw new ArgumentOutOfRangeException(nameof(stage), stage, "The topping ages from final short."),
    };

    /// <summary>Copy of the ageing with the entry at <paramref name="stage"/> changed.</summary>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="stage"/> is a stage before the topping is poured, which has no ageing to give.
    /// </exception>
    public PrecastToppingAgeing With(Stage stage, StageAgeingEntry entry) => stage switch
    {
        Stage.FinalShort => this with { FinalShort = entry },
        Stage.FinalLong => this with { FinalLong = entry },
        _ => throw new ArgumentOutOfRangeException(nameof(stage), stage, "The topping ages from final short."),
    };

    /// <summary>Whether <paramref name="stage"/> has any ageing to give.</summary>
    public static bool Takes(Stage stage) => stage is Stage.FinalShort or Stage.FinalLong;

    /// <summary>Whether both columns are entered.</summary>
    [JsonIgnore]
    public bool IsComplete => FinalShort is { Phi: not null, EpsCs_permille: not null }
        && FinalLong is { Phi: not null, EpsCs_permille: not null };

    /// <summary>The topping's ageing, for the design.</summary>
    internal TypedToppingAgeing ToAgeing() => new(FinalShort.ToAgeing(), FinalLong.ToAgeing());
}

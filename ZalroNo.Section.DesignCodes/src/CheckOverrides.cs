using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.DesignCodes;

/// <summary>
/// Typed user-override intents attached to a design check.
/// </summary>
public sealed record CheckOverrides
{
    /// <summary>
    /// Gets the default overrides.
    /// </summary>
    public static readonly CheckOverrides Default = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="CheckOverrides"/> record.
    /// </summary>
    public CheckOverrides()
    {
        // Setting this in the constructor still lets an object initializer or with-expression
        // replace it. Both acknowledgments keep their type's default value, and the static Default
        // instance is built through this path too.
        EvaluatedCombination = EvaluatedCombinationSetting.Default;
    }

    /// <summary>
    /// Gets or inits the evaluated combination setting.
    /// </summary>
    public EvaluatedCombinationSetting EvaluatedCombination { get; init; }

    /// <summary>
    /// Gets or inits the acknowledgment for the unconservative situation.
    /// </summary>
    public AcknowledgedSituation UnconservativeAck { get; init; }

    /// <summary>
    /// Gets or inits the acknowledgment for the fallback transition situation.
    /// </summary>
    public AcknowledgedSituation FallbackTransitionAck { get; init; }
}

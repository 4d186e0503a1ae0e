using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core;

/// <summary>
/// The two instants a design check evaluates a section at: the start or the end of a stage.
/// </summary>
public abstract record CheckedInstant
{
    private CheckedInstant() { }

    /// <summary>
    /// Every stage but InService is checked at its start. A stage in neither arm throws at run
    /// time.
    /// </summary>
    public static CheckedInstant Of(Stage stage)
        => stage switch
        {
            Stage.Transfer or Stage.FinalShort or Stage.Storage or Stage.Transport or Stage.Erection => new StageStart(),
            Stage.FinalLong => new StageEnd()
        };

    public sealed record StageStart : CheckedInstant;

    public sealed record StageEnd : CheckedInstant;
}

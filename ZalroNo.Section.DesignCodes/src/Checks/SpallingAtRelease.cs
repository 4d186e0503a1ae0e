namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>
/// Whether the spalling at release check was run here or left to the producer. It names WHO CHECKED IT, not a code being switched on.
/// </summary>
public abstract record SpallingAtRelease
{
    /// <summary>
    /// The private constructor limits the hierarchy to Checked and LeftToTheProducer, so a match on
    /// those two is exhaustive.
    /// </summary>
    private SpallingAtRelease() { }

    /// <summary>
    /// Checked here.
    /// </summary>
    public sealed record Checked() : SpallingAtRelease;

    /// <summary>
    /// Checked elsewhere, or not at all.
    /// </summary>
    public sealed record LeftToTheProducer() : SpallingAtRelease;

    /// <summary><see cref="Checked"/> when the check ran, otherwise <see cref="LeftToTheProducer"/>.</summary>
    public static SpallingAtRelease Of(bool check) => check ? new Checked() : new LeftToTheProducer();
}

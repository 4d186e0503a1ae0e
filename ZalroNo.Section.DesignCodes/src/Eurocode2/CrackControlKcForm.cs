namespace ZalroNo.Section.DesignCodes.Eurocode2;

/// <summary>
/// Represents the distribution of the effective area into web and flange sub-areas.
/// </summary>
/// <remarks>
/// Two forms are distinguished:
/// <see cref="Web"/> — the web portion of the effective area governs;
/// <see cref="Flange"/> — the flange governs, with a <c>LeverRatio</c> that splits the effective area.
/// </remarks>
public abstract record CrackControlKcForm
{
    /// <summary>
    /// Private so that only the nested Web and Flange records can derive from this type. Code
    /// matching on a form can therefore treat those two cases as the complete set, with no outside
    /// subclasses.
    /// </summary>
    private CrackControlKcForm() { }

    /// <summary>
    /// Short stress-zone labels for log and debug messages: "web", "fl".
    /// </summary>
    internal abstract string Label { get; }

    /// <summary>
    /// Web governs: only the web portion of the effective area is in the tension zone.
    /// </summary>
    public sealed record Web : CrackControlKcForm { internal override string Label => "web"; }

    /// <summary>
    /// Flange governs: LeverRatio is used to split the effective area
    /// between the tension and compression sides.
    /// </summary>
    public sealed record Flange(double LeverRatio) : CrackControlKcForm { internal override string Label => "fl"; }
}

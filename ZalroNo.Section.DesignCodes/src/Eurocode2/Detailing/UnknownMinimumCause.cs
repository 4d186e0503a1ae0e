namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

/// <summary>
/// The closed set of causes that leave the 9.2.1.1 minimum area unknown, each with a full sentence and a
/// short phrase.
/// </summary>
public abstract record UnknownMinimumCause
{
    /// <summary>
    /// The private constructor closes the set to the nested records, and each fixes its own text.
    /// Both strings use $...$ math markup, and the fragment ends with a full stop.
    /// </summary>
    private UnknownMinimumCause(string sentence, string fragment)
    {
        Sentence = sentence;
        Fragment = fragment;
    }

    public string Sentence { get; }

    public string Fragment { get; }

    public sealed record NoMomentResistanceAtAxialLoad() : UnknownMinimumCause(
        "$N_{Ed}$ exceeds the section's axial capacity, so there is no $M_{Rd}$ at this load.",
        "$N_{Ed}$ exceeds the section's axial capacity.");

    public sealed record BendingSolveNotConverged() : UnknownMinimumCause(
        "The ULS bending solve did not converge at this load, so $M_{Rd}$ is unknown.",
        "the ULS bending solve did not converge at this load.");

    public sealed record NoBarOnTensionFace() : UnknownMinimumCause(
        "No bar lies on the face this combination puts in tension, so there is no effective depth for $A_{s,min}$.",
        "no bar lies on the face this combination puts in tension.");
}

using ZalroNo.Section.DesignCodes.Fire;

namespace ZalroNo.Section.Member;

/// <summary>
/// Represents fire-resistance requirements that apply to a member.
/// </summary>
public abstract record MemberFire
{
    /// <summary>
    /// The private constructor lets only the nested records derive from MemberFire, so every
    /// instance is either NotRequired or Classed, and handling those two cases covers all values.
    /// </summary>
    private MemberFire() { }

    /// <summary>
    /// Indicates that no fire-resistance rating is required for the member.
    /// </summary>
    public sealed record NotRequired : MemberFire;

    /// <summary>
    /// Defines a fire-resistance rating using a <see cref="FireClass"/> and optional <see cref="BeamFireExposure"/>.
    /// </summary>
    /// <param name="Class">The required <see cref="FireClass"/>.</param>
    /// <param name="Exposure">
    /// The exposure level when the member acts as a beam. May be omitted.
    /// </param>
    public sealed record Classed(
        FireClass Class,
        BeamFireExposure? Exposure = null
    ) : MemberFire;
}

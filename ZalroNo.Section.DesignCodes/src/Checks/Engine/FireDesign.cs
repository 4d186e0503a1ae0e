using ZalroNo.Section.DesignCodes.Fire;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>
/// The fire resistance check's own design input: whether (and at what fire-safety
/// class) the member is checked at all.
/// </summary>
public abstract record FireDesign
{
    /// <summary>
    /// Private so only Off, NoClass and Classed can derive; NoClass is a case distinct from Off, so
    /// matches must handle both.
    /// </summary>
    private FireDesign() { }

    /// <summary>No fire resistance check.</summary>
    public sealed record Off : FireDesign;

    /// <summary>
    /// No fire-resistance class is designed or can be classified for the member.
    /// </summary>
    public sealed record NoClass : FireDesign;

    /// <summary>
    /// Check at <see cref="Chosen"/>.
    /// </summary>
    public sealed record Classed(FireClass Chosen) : FireDesign;
}

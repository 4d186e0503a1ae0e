using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>Where a governing section lies; the one fact printed once across rows only when every row governs at the same place.</summary>
public abstract record GoverningPlace
{
    /// <summary>
    /// The private constructor keeps the cases closed to the two nested records.
    /// </summary>
    private GoverningPlace() { }

    public sealed record AtSection(Stage Stage, double X_m) : GoverningPlace;
    public sealed record OncePerMember : GoverningPlace;
}

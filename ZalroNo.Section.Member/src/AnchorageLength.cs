namespace ZalroNo.Section.Member;

/// <summary>
/// The basic development length of a strand layer: the <see cref="Stated"/> length,
/// or <see cref="OnTheMembersPrestress"/> where the prestress is carried on the members rather than in the bond.
/// </summary>
public abstract record AnchorageLength
{
    /// <summary>
    /// The private constructor limits the cases to the two nested records.
    /// </summary>
    private AnchorageLength()
    {
    }

    /// <summary>The basic development length as stated, in metres.</summary>
    public sealed record Stated(double Lbpd_m) : AnchorageLength;

    /// <summary>The prestress is carried on the members rather than in the bond: there is no basic development length.</summary>
    public sealed record OnTheMembersPrestress : AnchorageLength;
}

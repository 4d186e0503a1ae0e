namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

/// <summary>
/// The element's attitude in space, which decides how its reinforcement layers stack
/// and whether they hold the lapped share.
/// </summary>
public abstract record MemberOrientation
{
    /// <summary>
    /// The nested records hold no fields, so under record equality any new instance equals these
    /// shared ones.
    /// </summary>
    public static readonly MemberOrientation Horizontal = new HorizontalMember();
    public static readonly MemberOrientation Vertical = new VerticalMember();
    public static readonly MemberOrientation Unknown = new UnknownOrientation();

    /// <summary>
    /// The private constructor limits subtypes to the three nested records, which is why the
    /// switches below need no default arm.
    /// </summary>
    private MemberOrientation()
    {
    }

    /// <summary>True for a horizontal member, whose layers stack horizontally.</summary>
    public bool StacksHorizontalLayers => this switch
    {
        HorizontalMember => true,
        VerticalMember or UnknownOrientation => false,
    };

    /// <summary>True for a horizontal member or one of unknown orientation.</summary>
    public bool HoldsLappedShareInLayers => this switch
    {
        HorizontalMember or UnknownOrientation => true,
        VerticalMember => false,
    };

    public sealed record HorizontalMember : MemberOrientation;

    public sealed record VerticalMember : MemberOrientation;

    public sealed record UnknownOrientation : MemberOrientation;
}

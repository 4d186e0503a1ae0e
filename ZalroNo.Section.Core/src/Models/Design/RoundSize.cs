namespace ZalroNo.Section.Core.Models.Design;

/// <summary>
/// How many designs a round verifies. Always at least one; a default value holds no size.
/// </summary>
public readonly record struct RoundSize
{
    /// <summary>
    /// A default struct leaves this at zero, which CanHold rejects. That is how Designs tells an
    /// unset value from a real size.
    /// </summary>
    private readonly int _designs;

    public RoundSize( int designs )
    {
        if ( !CanHold( designs ) )
            throw new ArgumentOutOfRangeException( nameof( designs ), designs, "A round verifies at least one design." );

        _designs = designs;
    }

    /// <summary>The number of designs; throws for a default value that was never given one.</summary>
    public int Designs => CanHold( _designs )
        ? _designs
        : throw new InvalidOperationException( "A default RoundSize is no round: N was never given." );

    /// <summary>Whether <paramref name="designs"/> is a valid round size.</summary>
    public static bool CanHold( int designs ) => designs > 0;

    /// <summary>
    /// A bare int converts here, so a zero or negative literal throws at the conversion.
    /// </summary>
    public static implicit operator RoundSize( int designs ) => new( designs );
}

namespace ZalroNo.Section.Core.Models.Design;

/// <summary>
/// Where a design round's rate sheet draws its components' prices from.
///
/// When <see cref="Line"/> is supplied it is the one line every slot is priced from. When
/// <see cref="Line"/> is null each family reads its own line: reinforcement slots read
/// <see cref="Reinforcement"/>, all others read <see cref="Concrete"/>.
/// </summary>
/// <param name="Line">A catalog line shared by every slot, or <see langword="null"/> to defer to
/// <see cref="Reinforcement"/> and <see cref="Concrete"/>.</param>
/// <param name="Reinforcement">The line reinforcement slots are priced from.</param>
/// <param name="Concrete">The line the remaining slots are priced from.</param>
public sealed record RatesSources(string Line, string Reinforcement, string Concrete)
{
    /// <summary>One line prices every slot.</summary>
    public static RatesSources Shared( string line ) => new( line, null, null );

    /// <summary>Each family reads its own line.</summary>
    public static RatesSources PerRow( string reinforcement, string concrete ) => new( null, reinforcement, concrete );

    /// <summary>The family line <paramref name="slot"/> reads: <see cref="Reinforcement"/> for reinforcement
    /// slots, otherwise <see cref="Concrete"/>.</summary>
    public string For( DesignRateSlot slot ) => RankingRatesCopy.IsReinforcement( slot ) ? Reinforcement : Concrete;
}

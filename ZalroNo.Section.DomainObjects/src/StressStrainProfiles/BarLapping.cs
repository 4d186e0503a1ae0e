using UnitsNet;

using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DomainObjects.StressStrainProfiles;

/// <summary>
/// Describes whether a bar is anchored only at its end (<see cref="NotLapped"/>) or also
/// overlapped with another bar over a known length (<see cref="Lapped"/>). A lapped bar
/// develops its stress over the lap length instead of the anchorage length.
/// </summary>
public abstract record BarLapping
{
    /// <summary>
    /// The private constructor limits the derived types to the two nested records below.
    /// </summary>
    private BarLapping() { }

    /// <summary>
    /// Development length the bar must provide to reach its required stress, given the
    /// already-resolved anchorage length.
    /// </summary>
    public abstract CalcValue<Length> DevelopmentLength(CalcValue<Length> anchorageLength);

    public sealed record NotLapped : BarLapping
    {
        public override CalcValue<Length> DevelopmentLength(CalcValue<Length> anchorageLength)
            => anchorageLength;
    }

    public sealed record Lapped(CalcValue<Length> LapLength) : BarLapping
    {
        /// <summary>
        /// The anchorage length is ignored; a lapped bar always develops over its lap length.
        /// </summary>
        public override CalcValue<Length> DevelopmentLength(CalcValue<Length> anchorageLength)
            => LapLength;
    }
}

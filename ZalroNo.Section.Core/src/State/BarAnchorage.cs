/*
 * Models a bar's anchorage as a closed choice between full anchorage and partial anchorage, where
 * partial anchorage carries a non-negative anchored length checked at construction.
 */
using System;
using UnitsNet;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// Anchorage condition of a reinforcement bar at the section.
/// </summary>
public abstract record BarAnchorage
{
    /// <summary>
    /// The private constructor lets only the two nested records derive, so no other anchorage case
    /// can exist.
    /// </summary>
    private BarAnchorage()
    {
    }

    public sealed record FullyAnchored : BarAnchorage;

    public sealed record PartlyAnchored : BarAnchorage
    {
        public PartlyAnchored(Length anchoredLength)
        {
            if (anchoredLength < Length.Zero)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(anchoredLength),
                    anchoredLength,
                    "A bar's anchored length is the distance from the section to its end, zero or more.");
            }

            AnchoredLength = anchoredLength;
        }

        public Length AnchoredLength { get; }
    }
}

/*
 * Groups eccentric beam loads under one spreading rule. The second constructor wraps a single load
 * and its eccentricity as a one-piece array.
 */
using System.Collections.Immutable;
using ZalroNo.Section.Member.Statics;

namespace ZalroNo.Section.Member;

internal sealed record SlabLoad(ImmutableArray<EccentricLoad> Pieces, Spreading Spreading)
{
    public SlabLoad(BeamLoad load, double eccentricity_m, Spreading spreading) : this(
        [new EccentricLoad(load, eccentricity_m)],
        spreading)
    {
    }
}

using System;
using System.Diagnostics;

namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

/// <summary>The floor applied to the depth of the tensile reinforcement used in the EC2 Eq. 7.101 effective-tension-area depth d − 2.5·(h − d), which can otherwise collapse when cover h − d is large relative to d (an effective area of zero, a zero minimum reinforcement area, an over-stated crack width).</summary>
/// <remarks>
/// This is modelled on a National-Annex profile rather than always applied, so that one member can hold several profiles whose bases differ.
/// </remarks>
public abstract record EffectiveTensionDepthFloor
{
    /// <summary>
    /// The private constructor closes the hierarchy to the nested cases, which is what lets Match
    /// treat any other subtype as unreachable.
    /// </summary>
    private EffectiveTensionDepthFloor()
    {
    }

    public sealed record None : EffectiveTensionDepthFloor
    {
        private None()
        {
        }

        /// <summary>
        /// None has no state, so one shared instance serves every profile that applies no floor.
        /// </summary>
        public static None Instance { get; } = new();
    }

    /// <summary>
    /// Citation carries the reference for the floor so it can be reported with the result.
    /// </summary>
    public sealed record PastSteel(string Citation) : EffectiveTensionDepthFloor;

    /// <summary>
    /// Callers must supply a handler for every case, so adding a case here makes each call site
    /// fail to compile until it is handled.
    /// </summary>
    public T Match<T>(Func<None, T> none, Func<PastSteel, T> pastSteel) => this switch
    {
        None n => none(n),
        PastSteel p => pastSteel(p),
        _ => throw new UnreachableException()
    };
}

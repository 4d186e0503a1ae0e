/*
 * Holds the durability cover either as a modelled length with a reference or as a reason it is not
 * modelled.
 */
using UnitsNet;

namespace ZalroNo.DesignCodes.Eurocode2.Durability;

public abstract record CoverDurability
{
    /// <summary>
    /// Private, so only the two nested records can derive and these two cases stay closed.
    /// </summary>
    private CoverDurability() { }

    public sealed record Modelled(Length CMinDur, string Reference) : CoverDurability;
    public sealed record NotModelled(string Reason) : CoverDurability;
}

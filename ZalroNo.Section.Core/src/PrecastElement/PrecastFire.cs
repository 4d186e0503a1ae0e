using System.Text.Json.Serialization;
using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// The producer's fire choice for one precast member. The producer only says whether a fire
/// rating applies, and which class and exposure it has. It maps onto the member-side
/// <see cref="MemberFire"/>.
/// </summary>
[JsonDerivedType(typeof(NotRequired), "notRequired")]
[JsonDerivedType(typeof(Classed),     "classed")]
public abstract record PrecastFire
{
    /// <summary>Bridge to the core's fire kind; exhaustively sealed by the two types below.</summary>
    public abstract MemberFire ToMemberFire();

    /// <summary>
    /// Only the nested records can derive, so NotRequired and Classed are the whole set and every
    /// fire choice has a ToMemberFire mapping.
    /// </summary>
    private PrecastFire()
    {
    }

    /// <summary>No fire rating.</summary>
    public sealed record NotRequired : PrecastFire
    {
        public override MemberFire ToMemberFire() => new MemberFire.NotRequired();
    }

    /// <summary>
    /// A fire rating given by its class and an optional exposure, passed on unchanged to
    /// <see cref="MemberFire.Classed"/>.
    /// </summary>
    public sealed record Classed(FireClass Class, BeamFireExposure? Exposure = null) : PrecastFire
    {
        /// <summary>
        /// Exposure is passed as given, so a null exposure stays null on the member side.
        /// </summary>
        public override MemberFire ToMemberFire() => new MemberFire.Classed(Class, Exposure);
    }
}

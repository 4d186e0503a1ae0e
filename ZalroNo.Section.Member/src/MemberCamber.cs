using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.Member;

/// <summary>
/// Camber of a member with its per-cause breakdown.
/// </summary>
/// <param name="Total">Total camber.</param>
/// <param name="Parts">Per-cause breakdown.</param>
public sealed record MemberCamber(
    CalcValue<Length> Total,
    CamberByCause Parts)
{
    /// <summary>
    /// Band classification derived from this camber (see <see cref="CamberRange"/>).
    /// </summary>
    public CamberRange Range => CamberRange.Of(this);
}

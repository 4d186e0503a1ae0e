using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Prestress;

/// <summary>
///   The outcome of a chord's peak force: either a capped force, or past its resistance.
/// </summary>
internal abstract record PeakChord
{
    /// <summary>
    /// The private constructor limits the outcomes to Capped and PastItsResistance.
    /// </summary>
    private PeakChord()
    {
    }

    /// <summary>
    ///   The chord's peak force, capped — see <see cref="PastItsResistance"/> for where
    ///   the chord ran past its resistance instead.
    /// </summary>
    /// <param name="Force">
    ///   The chord's peak force.
    /// </param>
    public sealed record Capped(Expr Force) : PeakChord;

    /// <summary>
    ///   The chord ran past its resistance, so no force is computed.
    /// </summary>
    public sealed record PastItsResistance : PeakChord;
}

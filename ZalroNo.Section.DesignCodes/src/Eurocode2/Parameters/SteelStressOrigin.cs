/*
 * Tags where a steel stress comes from: a bare number, a bar point on a cracked-section walk, or
 * long-term stiffness.
 */
using static ZalroNo.Section.DesignCodes.Eurocode2.SLS.ConcreteStiffness;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Parameters;

public abstract record SteelStressOrigin
{
    /// <summary>
    /// The private constructor means only the nested records can derive, so this set of cases stays
    /// closed.
    /// </summary>
    private SteelStressOrigin()
    {
    }

    public sealed record NumberOnly : SteelStressOrigin;

    public sealed record OnTheCrackedSection(CrackedSectionWalk Walk, Point Bar) : SteelStressOrigin;

    public sealed record OnTheLongTermSection(LongTerm Stiffness) : SteelStressOrigin;
}

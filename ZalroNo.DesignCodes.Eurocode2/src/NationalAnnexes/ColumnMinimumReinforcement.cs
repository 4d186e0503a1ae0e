using System.Diagnostics;

namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

// EN 1992-1-1:2004 clause 9.5.2(2) sets the longitudinal-bar minimum of a column as a
// nationally determined parameter. A national annex gives it in one of two forms:
//
//   AxialOrArea:  max(AxialFactor·N_Ed / f_yd, AreaFactor·A_c)
//   AreaOnly:     AreaFactor·A_c, with no axial term
public abstract record ColumnMinimumReinforcement
{
    /// <summary>
    /// A private constructor limits subclasses to the nested records, keeping the set of forms
    /// closed.
    /// </summary>
    private ColumnMinimumReinforcement()
    {
    }

    /// <summary>
    /// Forces the caller to handle both forms, so an area-only annex never picks up an axial term.
    /// </summary>
    public T Match<T>(Func<AxialOrArea, T> axialOrArea, Func<AreaOnly, T> areaOnly) => this switch
    {
        AxialOrArea axial => axialOrArea(axial),
        AreaOnly area => areaOnly(area),
        _ => throw new UnreachableException(),
    };

    /// The larger of an axial term and an area term.
    public sealed record AxialOrArea(double AxialFactor, double AreaFactor)
        : ColumnMinimumReinforcement;

    /// A flat area term with no axial term, and the clause it is cited from.
    public sealed record AreaOnly(double AreaFactor, string Citation)
        : ColumnMinimumReinforcement;
}

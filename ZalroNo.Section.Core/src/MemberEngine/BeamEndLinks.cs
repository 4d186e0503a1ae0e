/*
 * Finds the links placed from one end of a member, counts how many from that end are needed to
 * reach a required area, and reports their lowest grade and summed area as report variables.
 */
using System.Collections.Immutable;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.Member;
using UnitsNet;

namespace ZalroNo.Section.Core.MemberEngine;

internal static class BeamEndLinks
{
    /// <summary>
    /// The link spacing at each position x_m comes from the StirrupsY value of the section template
    /// built at that position.
    /// </summary>
    public static ImmutableArray<PlacedLink> FromEnd(
        ZalroNo.Section.Member.MemberDefinition member,
        Func<double, SectionCheckInput> templateAt,
        bool left) =>
        member.LinksFromEnd(left, x_m => templateAt(x_m).Project.StirrupsY.Value);

    /// <summary>
    /// Adds link areas in order from the end and returns how many were taken when the running total
    /// first met the requirement. For example, with 50 mm² links and 120 mm² required, the totals
    /// are 0, 50 and 100, then 150 after three links, so the result is 3. A requirement of zero or
    /// less gives 0. If all links together fall short, the result is the full count.
    /// </summary>
    public static int Carrying(ImmutableArray<PlacedLink> links, double required_mm2)
    {
        var acc = 0.0;
        for (var i = 0; i < links.Length; i++)
        {
            if (acc >= required_mm2)
                return i;
            acc += links[i].Cage.A_sw.SquareMillimeters;
        }
        return links.Length;
    }

    /// <summary>
    /// Gives the lowest characteristic link strength, or null when there are no links.
    /// </summary>
    public static Pressure? Grade(IEnumerable<PlacedLink> links) =>
        links.Select(l => (Pressure?)l.Cage.F_ywk).Min();

    public static Var Placed(IEnumerable<PlacedLink> links, string label) =>
        Placed(links, label, new SymbolDef("A", "sw,prov", useMathrm: false));

    public static Var Placed(IEnumerable<PlacedLink> links, string label, SymbolDef symbol) =>
        Expr.Var(symbol, links.Sum(l => l.Cage.A_sw.SquareMillimeters), "mm²") with { Label = label };
}

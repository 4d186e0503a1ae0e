/*
 * Builds the release prestress of a cut section as report steps. Each strand's force is its area
 * times its stress at release, looked up by tendon id. From the strands left after filtering, it
 * works out the total force and the height of the resultant.
 */
using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.Core.MemberEngine;

internal sealed record BeamReleasePrestress(
    IReadOnlyList<BeamReleasePrestress.Strand> Strands,
    StepExpr Force,
    StepExpr Centroid)
{
    public sealed record Strand(StepExpr Force, Var Height, CalcValue<UnitsNet.Pressure> Stress);

    public static BeamReleasePrestress? Read(CutSection section, SectionPrestress prestress)
    {
        // Duplicate tendon ids make ToDictionary throw. A strand whose id has no entry makes the
        // lookup throw.
        var released = prestress.TendonLosses.ToDictionary(tendon => tendon.TendonId, tendon => tendon.Losses.SigmaPm0);
        var strands = section.Strands.Strands.Select((strand, index) =>
        {
            // Labels number the strands by their place before filtering, so a dropped strand
            // leaves a gap in the numbering.
            var labelSuffix = (index + 1).ToString();
            var area = Expr.Var(new SymbolDef("A", "p," + labelSuffix, useMathrm: false), strand.A_p_strand_mm2, "mm²")
                with { Label = "strand area" };
            var height = Expr.Var(new SymbolDef("y", "p," + labelSuffix, useMathrm: false), strand.Y, "mm")
                with { Label = "strand height above the soffit" };
            var stress = released[strand.Id];
            var force = Expr.Step(new SymbolDef("P", "i," + labelSuffix, useMathrm: false), area * stress.Expr,
                "Prestressing force in one strand at release", UnitConversion.Newtons_to_kN);
            return new Strand(force, height, stress);
        }).Where(strand => strand.Stress.Value.Megapascals > 0.0).ToArray();

        // Returning null here keeps Resultant from calling Aggregate on an empty list, which would
        // throw.
        if (strands.Length == 0)
            return null;

        var (totalForce, centroid) = Resultant(strands, SymbolDef.Natural("P_i"), SymbolDef.Natural("y_p"),
            "Total prestressing force at release", "Height of the prestressing resultant");

        return new BeamReleasePrestress(strands, totalForce, centroid);
    }

    /// <summary>
    /// The resultant height is the sum of force times height, divided by the total force. Strands
    /// of 100 kN at 50 mm and 100 kN at 150 mm give 200 kN at 100 mm.
    /// </summary>
    public static (StepExpr Force, StepExpr Centroid) Resultant(
        IReadOnlyList<Strand> strands,
        SymbolDef forceSymbol,
        SymbolDef centroidSymbol,
        string forceDescription,
        string centroidDescription)
    {
        var totalForce = Expr.Step(forceSymbol, strands.Select<Strand, Expr>(strand => strand.Force).Aggregate((a, b) => a + b),
            forceDescription, UnitConversion.Kilonewtons);
        var centroid = Expr.Step(centroidSymbol,
            strands.Select(strand => strand.Force * strand.Height).Aggregate((a, b) => a + b) / totalForce,
            centroidDescription, UnitConversion.Millimeters);

        return (totalForce, centroid);
    }
}

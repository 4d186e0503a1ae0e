/*
 * Builds the calculation steps that report the effective tension area A_c,eff, pairing each
 * concrete area with the depth step of the band it lies in. A single band is reported either in
 * mm² with a chain of leaves, or from the uncracked zero-stress line in per-metre units without
 * one. For two reinforced faces, FaceBandArea carries each band, and their terms are summed into
 * one expression. Each step is tagged with the same description, EC2 clause and an explanation
 * text from EffectiveTensionAreaCopy.
 */
using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>One tension band with its effective concrete area and depth.</summary>
public sealed record FaceBandArea(TensionBand Band, Area Area, EffectiveTensionDepth Depth);

/// <summary>
/// All public builders return a step named A_c,eff with the symbol A_c and the reference EC2
/// 7.3.2(3).
/// </summary>
public static class EffectiveTensionAreaExprs
{
    private static readonly SymbolDef ConcreteArea = new("A_{\\mathrm{c}}");
    private const string Description = "Effective tension area";
    private const string Reference = "EC2 7.3.2(3)";

    /// <summary>The single-band case: the concrete of one tension face's band, in mm².</summary>
    public static StepExpr InTensionFaceBand(Area area, EffectiveTensionDepth depth, ChainLeaves chain) =>
        OneTensionFaceBand(area, depth.Step(chain, new BandSymbols.OneBand()),
            "mm²", UnitConversion.SquareMillimeters);

    /// <summary>The single band measured from the uncracked zero-stress line.</summary>
    public static StepExpr AtUncrackedLine(Area area, EffectiveTensionDepth depth,
        Length crackedFrameDepth, PerMetreUnits units) =>
        OneTensionFaceBand(area, depth.Step(ChainLeaves.None,
                new BandSymbols.AtUncrackedLine(crackedFrameDepth)),
            units.AreaLabel, units.Area);

    /// <summary>
    /// Both single-band builders pass through here, so the reference and the explanation are set in
    /// one place. The area value is always passed in mm², alongside the label and unit conversion
    /// the caller supplies.
    /// </summary>
    private static StepExpr OneTensionFaceBand(Area area, StepExpr depth, string areaLabel,
        UnitConversion unit) =>
        Expr.Step("A_c,eff", new MeasuredAtExpr(ConcreteArea, depth, area.SquareMillimeters, areaLabel),
            Description, unit) with { EurocodeRef = Reference, Explanation = EffectiveTensionAreaCopy.ConcreteInTensionFaceBand };

    /// <summary>One band per reinforced face, summed term by term.</summary>
    public static StepExpr InEachFaceBand(IReadOnlyList<FaceBandArea> bands, PerMetreUnits units)
    {
        // Aggregate without a seed has nothing to start from on an empty list, so an empty list is
        // rejected with a clearer message first.
        if (bands.Count == 0)
            throw new System.ArgumentException(
                "A member in through tension with steel holds a band at one face at least.", nameof(bands));

        // Each band's depth is labelled by whether its face is the top local fibre, and the terms
        // are joined with the Expr + operator in list order; one band gives a single term.
        Expr terms = bands.Select(band => (Expr)new MeasuredAtExpr(ConcreteArea,
                band.Depth.Step(ChainLeaves.None, new BandSymbols.AtFace(band.Band.Face.IsTopLocalFibre)),
                band.Area.SquareMillimeters, units.AreaLabel))
            .Aggregate((sumSoFar, next) => sumSoFar + next);

        return Expr.Step("A_c,eff", terms, Description, units.Area) with
        {
            EurocodeRef = Reference,
            Explanation = EffectiveTensionAreaCopy.ConcreteInEachFaceBand,
        };
    }
}

/*
 * Builds the left and right ledge-bearing reaction arms from the web width, each ledge projection
 * and optional user setbacks. The constructor wraps the web width as one expression variable and
 * passes it to Arm once per side. Arm returns null when a side has no bearing; otherwise it checks
 * the setback and builds the step a = b_w/2 + e. A side without a bearing ends up with a null
 * reaction and a default setback expression.
 */
using System;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.Member;

/// <summary>The left and right ledge-bearing reaction arms and their bearing setbacks.</summary>
public sealed record LedgeBearings
{
    private readonly LedgeSlabSpans slabSpans;
    /// <summary>
    /// Null when the left side has no bearing; the same holds for right.
    /// </summary>
    private readonly CalcValue<Length>? left;
    private readonly CalcValue<Length>? right;
    private readonly Expr leftSetback;
    private readonly Expr rightSetback;

    public LedgeBearings(double webWidth_mm, double leftProjection_mm, double rightProjection_mm,
        LedgeBearingSetbacks? setbacks, LedgeSlabSpans slabSpans)
    {
        this.slabSpans = slabSpans;
        // One shared variable, so both reaction steps refer to the same b_w symbol.
        var bWidth = Expr.Var("b_w", Length.FromMillimeters(webWidth_mm), LengthUnit.Millimeter) with
        {
            Label = "web width",
        };
        var leftArm = Arm(SymbolDef.Natural("e_l"), SymbolDef.Natural("a_l"), bWidth,
            leftProjection_mm, setbacks?.Left_mm);
        var rightArm = Arm(SymbolDef.Natural("e_r"), SymbolDef.Natural("a_r"), bWidth,
            rightProjection_mm, setbacks?.Right_mm);
        left = leftArm?.reaction;
        right = rightArm?.reaction;
        // A default Expr stands in when this side has no bearing, matching the null reaction.
        leftSetback = leftArm?.setback ?? default;
        rightSetback = rightArm?.setback ?? default;
    }

    public LedgeSlabSpans SlabSpans => slabSpans;
    public CalcValue<Length>? Left => left;
    public CalcValue<Length>? Right => right;
    public Expr LeftSetback => leftSetback;
    public Expr RightSetback => rightSetback;

    /// <summary>The reaction arm; <c>a = b_w/2 + e</c>, with user setback e.</summary>
    private static (CalcValue<Length> reaction, Expr setback)? Arm(
        SymbolDef setbackSymbol, SymbolDef armSymbol,
        Expr width, double projection_mm, double? setback_mm)
    {
        // No ledge projection and no setback means no bearing.
        if (projection_mm == 0 && setback_mm is null)
        {
            return null;
        }

        // With no user setback the bearing sits at mid-ledge: a 100 mm projection gives e = 50 mm.
        var setback = setback_mm ?? projection_mm / 2.0;
        // The setback must lie from 0 to the projection inclusive, and the projection must be
        // positive, so a setback given with zero projection also throws.
        if (!(projection_mm > 0 && setback >= 0 && setback <= projection_mm))
        {
            throw new ArgumentException(
                "The bearing centre lies outside the ledge. Enter a setback within the ledge projection.");
        }
        var setbackExpression = Expr.Var(setbackSymbol, Length.FromMillimeters(setback),
            LengthUnit.Millimeter) with
        {
            Label = "bearing setback from web face",
        };
        // For example, b_w = 200 mm and e = 50 mm give a = 100 + 50 = 150 mm.
        var reaction = Expr.Step(armSymbol, width / 2.0 + setbackExpression,
            "Ledge reaction arm to the web centreline",
            UnitConversion.Millimeters).AsCalcValue<Length>();
        return (reaction, setbackExpression);
    }
}

/*
 * Models a slab strip as a rectangular section fixed at 1000 mm wide, where only the height can
 * vary. Get_h0 computes the notional size h0 = 2·Ac/u and returns the value with symbolic and
 * substituted LaTeX through Calculation.Success. It returns an error Calculation instead when the
 * exposed perimeter is zero.
 */
using System;
using System.Runtime.Serialization;
using JsonConstructor = Newtonsoft.Json.JsonConstructorAttribute;
using UnitsNet;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using BeamEC2.Core.Reporting;

namespace BeamEC2.Core.Domain.Geometry.CrossSection;

public class SlabStripSection : RectangularSection
{
    [DataMember]
    public string SectionType { get; } = nameof(SlabStripSection);

    [JsonConstructor]
    public SlabStripSection(Length height)
        : base(1000.Millimeters(), height) { }

    /// <summary>
    /// Returns a new section; an unset height keeps the current Height, and the width stays 1000
    /// mm.
    /// </summary>
    public SlabStripSection UpdateWith(Optional<Length> height = default) => new(
        height: height.GetValue(Height)
        );

    public static SlabStripSection Default { get; } = new(300.Millimeters());

    public Calculation<Length> Get_h0(DryingExposed dryingExposed)
    {
        // Exposed perimeter u for each drying case. For example, 1000 mm wide by 300 mm high gives
        // 2600 mm four-sided, 2000 mm two-sided and 1000 mm one-sided.
        Length UArea = dryingExposed switch
        {
            DryingExposed.FourSided => 2 * (WebWidth + Height),
            DryingExposed.TwoSided => 2 * WebWidth,
            DryingExposed.UpperSide => WebWidth,
            DryingExposed.LowerSide => WebWidth,
            _ => throw new ArgumentOutOfRangeException(nameof(dryingExposed), dryingExposed, null)
        };
        // Guards the division below; a zero perimeter yields an error result with value zero
        // instead of dividing.
        if (UArea.AboutEqual(Length.Zero))
            return Calculation<Length>.Error(Length.Zero, "Cannot calculate h0 when Perimeter is zero.");

        Length h0 = 2 * Area / UArea;

        string symbol = "h" + $"0".Sub();
        string latex = @"2 \cdot \frac{ A" + $"c".Sub() + @" }{ u }";

        string substitutedLatex = @"2 \cdot \frac{ " +
            Area.ToUnitValue().ToLaTeX()
            +
            @" }{ " +
            UArea.ToUnitValue().ToLaTeX()
            +
            @" }";

        return Calculation<Length>.Success(
            value: h0,
            symbol: symbol,
            symbolicExpression: latex,
            numericExpression: substitutedLatex,
            x => x.ToUnitValue()
        );
    }
}

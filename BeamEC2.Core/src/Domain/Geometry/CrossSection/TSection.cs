/*
 * Models an immutable T-shaped cross-section on top of the rectangular web section. The
 * constructor stores the flange dimensions and flags, derives area, self weight and second moment
 * of area, and then builds the upper and lower edge tension calculation objects from the finished
 * instance. UpdateWith returns a new section, so derived values are recomputed each time. Get_h0
 * turns the area and a drying perimeter into a notional size with LaTeX text.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using Weingartner.Json.Migration;

namespace BeamEC2.Core.Domain.Geometry.CrossSection;

[DataContract]
[Migratable("1332365548")]
public class TSection : RectangularSection
{
    [DataMember]
    [field: DataMember]
    public string SectionType { get; } = "TSection";

    [JsonConstructor]
    public TSection(Length webWidth,
                    Length height,
                    Length flangeThickness,
                    Length flangeWidth,
                    bool limitFlangeToEffectiveWidth = false,
                    bool excludeFlangeFromSelfWeight = false) : base(webWidth, height)
    {
        FlangeThickness = flangeThickness;
        FlangeWidth = flangeWidth;
        LimitFlangeToEffectiveWidth = limitFlangeToEffectiveWidth;
        ExcludeFlangeFromSelfWeight = excludeFlangeFromSelfWeight;

        // Flange plus the web below it; for Default this is 1.0·0.2 + 0.3·0.4 = 0.32 m².
        Area = flangeWidth * flangeThickness + webWidth * (height - flangeThickness);

        // With the flag set, only the full-height web rectangle counts: Default gives 0.3·0.6 =
        // 0.18 m² and 4.5 kN/m instead of 25·0.32 = 8 kN/m.
        var selfWeightArea = excludeFlangeFromSelfWeight ? webWidth * height : Area;
        SelfWeight = (25 * selfWeightArea.SquareMeters).KilonewtonsPerMeter();

        // Area moment of inertia about the centroid: b·h3 / 12 of flange and web plus their parallel axis terms
        double bf = FlangeWidth.Meters, tf = FlangeThickness.Meters, bw = WebWidth.Meters, hw = Height.Meters - tf;
        // Centroid depth measured from the top of the flange; for Default, (0.02 +
        // 0.3·0.4·0.4)/0.32 = 0.2125 m.
        var yc = (bf * tf * tf / 2 + bw * hw * (tf + hw / 2)) / (bf * tf + bw * hw);
        // This reads the properties assigned above, so those assignments must come first. For
        // Default the four terms are 0.000667 + 0.002531 + 0.0016 + 0.004219 ≈ 0.009017 m⁴.
        SecondMomentOfArea = AreaMomentOfInertia.FromMetersToTheFourth(bf * Math.Pow(tf, 3) / 12 + bf * tf * Math.Pow(yc - tf / 2, 2)
                                                                     + bw * Math.Pow(hw, 3) / 12 + bw * hw * Math.Pow(tf + hw / 2 - yc, 2));

        // Created last, after every derived value above is set, and given this instance.
        UpperEdgeTensionCalculations = new TSectionUpperEdgeTensionCalculations(this);
        LowerEdgeTensionCalculations = new TSectionLowerEdgeTensionCalculations(this);
    }

    /// <summary>
    /// An Optional left at default keeps the current value, and this instance is not changed.
    /// </summary>
    public TSection UpdateWith(Optional<Length> webWidth = default,
                               Optional<Length> height = default,
                               Optional<Length> flangeThickness = default,
                               Optional<Length> flangeWidth = default,
                               Optional<bool> limitFlangeToEffectiveWidth = default,
                               Optional<bool> excludeFlangeFromSelfWeight = default)
    {
        return new TSection(webWidth.GetValue(WebWidth),
                            height.GetValue(Height),
                            flangeThickness.GetValue(FlangeThickness),
                            flangeWidth.GetValue(FlangeWidth),
                            limitFlangeToEffectiveWidth.GetValue(LimitFlangeToEffectiveWidth),
                            excludeFlangeFromSelfWeight.GetValue(ExcludeFlangeFromSelfWeight));
    }

    [DataMember]
    [field: DataMember]
    public Length FlangeThickness { get; }

    [DataMember]
    [field: DataMember]
    public Length FlangeWidth { get; }

    [DataMember]
    [field: DataMember]
    public bool LimitFlangeToEffectiveWidth { get; }

    [DataMember]
    [field: DataMember]
    public bool ExcludeFlangeFromSelfWeight { get; }

    public Calculation<Length> Get_h0(DryingExposed dryingExposed)
    {
        var bw = Height - FlangeThickness; // Web height
        // For Default, FourSided gives 2·(1.0 + 0.6) = 3.2 m and UpperSide gives 1.0 m; an
        // undefined enum value throws.
        var u = dryingExposed switch
        {
            DryingExposed.FourSided => 2 * (FlangeWidth + Height),
            DryingExposed.TwoSided  => 2 * (FlangeWidth + bw),
            DryingExposed.UpperSide => FlangeWidth,
            DryingExposed.LowerSide => FlangeWidth + 2 * bw,
            _                       => throw new ArgumentOutOfRangeException(nameof(dryingExposed), dryingExposed, null)
        }; // Perimeter exposed to drying

        // Returns an error result instead of dividing by a zero perimeter.
        if (u.AboutEqual(Length.Zero)) return Calculation<Length>.Error(Length.Zero, "Cannot calculate h0 when Perimeter is zero.");

        var target = $"h{"0".Sub()}";
        var formula = $"2 \\cdot \\frac{{ A{"c".Sub()} }}{{ u }}";
        var numeric = $@"2 \cdot \frac{{ {Area.ToUnitValue().ToLaTeX(false)} }}{{ {u.ToUnitValue().ToLaTeX(false)} }}";
        // The value is 2·Ac/u, so Default with FourSided gives 2·0.32/3.2 = 0.2 m.
        return Calculation<Length>.Success(2 * Area / u, target, formula, numeric, l => l.ToUnitValue());
    }

    /// <summary>
    /// A 300 × 600 mm web with a 1000 mm wide, 200 mm thick flange, with both flags false.
    /// </summary>
    public static TSection Default { get; } = new(300.Millimeters(),
                                                  600.Millimeters(),
                                                  200.Millimeters(),
                                                  1000.Millimeters());
}

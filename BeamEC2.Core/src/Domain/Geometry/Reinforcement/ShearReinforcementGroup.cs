/*
 * Describes a stirrup group with a fixed spacing along one beam stretch. The constructor derives
 * the bar count, shear area and shear area per length from the inherited Length and BarArea.
 * UpdateWith rebuilds through that constructor, so these values stay in step with any changed
 * input. GetSteelWeight multiplies the count by one stirrup's weight, taken from section and cover
 * dimensions.
 */
using System;
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Interfaces.CrossSection;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Core.Material.Concrete.ReinforcementQuality;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using Serilog;
using UnitsNet;
using UnitsNet.Units;
using Weingartner.Json.Migration;

namespace BeamEC2.Core.Domain.Geometry.Reinforcement;

[DataContract]
[Migratable("-1710717692")]
public class ShearReinforcementGroup : ReinforcementGroupBase
{
    /// <summary>
    /// This constructor is used for deserialization and takes no id, so each group read from JSON
    /// gets a new Guid.
    /// </summary>
    [JsonConstructor]
    ShearReinforcementGroup(Length spacing,
        Length diameter,
        Length x0,
        Length x1,
        IReinforcementQuality reinforcementQuality) :
            this(Guid.NewGuid(), spacing, diameter, x0, x1, reinforcementQuality)
    {
    }

    public ShearReinforcementGroup(Guid id,
        Length spacing,
        Length diameter,
        Length x0,
        Length x1,
        IReinforcementQuality reinforcementQuality) 
            : base(id, diameter, x0, x1, reinforcementQuality)
    {
        Spacing = spacing;
        // Rounding up gives a partial spacing its own bar: 1000 mm at 150 mm spacing is 6.67,
        // giving 7.
        NumberOfBars = (int) Math.Ceiling(Length / Spacing);
        // Two bar cross-sections count per stirrup. With 10 mm bars at 200 mm spacing this is 157
        // mm², and ShearAreaPerLength is 0.785 mm.
        ShearArea = 2 * BarArea;
        ShearAreaPerLength = ShearArea / Spacing;
    }

    public ShearReinforcementGroup UpdateWith(
        Optional<Guid> id = default,
        Optional<Length> spacing = default,
        Optional<Length> diameter = default,
        Optional<Length> x0 = default,
        Optional<Length> x1 = default,
        Optional<IReinforcementQuality> reinforcementQuality = default
    ) => new ShearReinforcementGroup(
        id.GetValue(Id),
        spacing.GetValue(Spacing),
        diameter.GetValue(Diameter),
        x0.GetValue(X0),
        x1.GetValue(X1),
        reinforcementQuality.GetValue(ReinforcementQuality)
    );

    [DataMember]
    public Length Spacing { get; }

    public int NumberOfBars { get;  }
    

    public Area ShearArea { get; }

    public Length ShearAreaPerLength { get; }

    public Mass GetSteelWeight(IConcreteSection section, ConcreteMaterial concrete)
    {
        var actualTransverseReinforcementLength = section.WebWidth
                                                  - 2 * concrete.Side_ActualCover
                                                  - Diameter;

        var actualLongitudinalReinforcementLength = section.Height
                                                    - concrete.LowerEdgeReinforcementLayoutParameters.ActualCover
                                                    - concrete.UpperEdgeReinforcementLayoutParameters.ActualCover
                                                    - Diameter;

        // One stirrup is bar area times the perimeter of the inner rectangle. For a 300×500 mm
        // section with 30 mm side cover, 40 mm top and bottom cover and 10 mm bars, the sides are
        // 230 and 410 mm and the perimeter is 1280 mm. At 7850 kg/m³ each stirrup weighs about
        // 0.79 kg.
        var barVolume = BarArea * (2 * actualTransverseReinforcementLength + 2 * actualLongitudinalReinforcementLength);

        return NumberOfBars * barVolume * 7850.KilogramsPerCubicMeter();
    }

    public override string ToString()
    {
        return $"ShearGroup X0={X0.Millimeters}, X1={X1.Millimeters} id={Id}";
    }
}

using System.Text.Json.Serialization;

using UnitsNet.Units;

namespace ZalroNo.Section.DomainObjects.Expressions;

/// <summary>
///   Preferred units for displaying section quantities.
/// </summary>
public record UnitPreferences {
   /// <summary>
   ///   Gets the preferred unit for displaying area.
   /// </summary>
   public UnitsNet.Units.AreaUnit Area {
      get;
      // Init-only, so a preference set is fixed once built. Variants come from `with` expressions.
      init;
   } = AreaUnit.SquareMillimeter;

   /// <summary>
   ///   Gets the preferred unit for displaying length.
   /// </summary>
   public UnitsNet.Units.LengthUnit Length {
      get;
      init;
   } = LengthUnit.Millimeter;

   /// <summary>
   ///   Gets the preferred unit for displaying volume.
   /// </summary>
   public UnitsNet.Units.VolumeUnit Volume {
      get;
      init;
   } = VolumeUnit.CubicMillimeter;

   /// <summary>
   ///   Gets the preferred unit for displaying area moment of inertia.
   /// </summary>
   public UnitsNet.Units.AreaMomentOfInertiaUnit AreaMomentOfInertia {
      get;
      init;
   } = AreaMomentOfInertiaUnit.MillimeterToTheFourth;

   /// <summary>
   ///   Gets the preferred unit for displaying pressure or stress.
   /// </summary>
   public UnitsNet.Units.PressureUnit Pressure {
      get;
      init;
   } = PressureUnit.Megapascal;

   /// <summary>
   ///   Gets the preferred unit for displaying a force.
   /// </summary>
   public UnitsNet.Units.ForceUnit Force {
      get;
      init;
   } = ForceUnit.Kilonewton;

   /// <summary>
   ///   Gets the preferred unit for displaying a torque.
   /// </summary>
   public UnitsNet.Units.TorqueUnit Torque {
      get;
      init;
   } = TorqueUnit.KilonewtonMeter;

   /// <summary>
   ///   Gets the preferred unit for displaying an angle.
   /// </summary>
   public UnitsNet.Units.AngleUnit Angle {
      get;
      init;
   } = AngleUnit.Degree;

   /// <summary>
   /// Gets the default UnitPreferences.
   /// </summary>
   public static UnitPreferences Default => new();

   /// <summary>
   /// Each access builds a new record, and equality is by value, so two SI instances compare equal.
   /// Every property must be listed here, since any that is left out keeps its millimetre,
   /// kilonewton or degree default. For example, 1 m² shows as 1,000,000 mm² under Default but as 1
   /// under SI.
   /// </summary>
   public static UnitPreferences SI => new() {
      Area = AreaUnit.SquareMeter,
      Length = LengthUnit.Meter,
      Volume = VolumeUnit.CubicMeter,
      AreaMomentOfInertia = AreaMomentOfInertiaUnit.MeterToTheFourth,
      Pressure = PressureUnit.Pascal,
      Force = ForceUnit.Newton,
      Torque = TorqueUnit.NewtonMeter,
      Angle = AngleUnit.Radian,
   };
}

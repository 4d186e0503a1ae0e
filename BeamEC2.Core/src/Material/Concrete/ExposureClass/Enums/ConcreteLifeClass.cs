/*
 * Life classes L20, L50 and L100, used by IExposureClassRule for cover, crack safety and crack
 * width.
 */
using System.ComponentModel;
using BeamEC2.Utilities.Helpers;

namespace BeamEC2.Core.Material.Concrete.ExposureClass.Enums;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum ConcreteLifeClass
{
    L20,
    L50,
    L100
}

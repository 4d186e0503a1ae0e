/*
 * Six structural classes, S1 to S6, each listed without a description.
 */
using System.ComponentModel;
using BeamEC2.Utilities.Helpers;

namespace BeamEC2.Core.Material.Concrete.ExposureClass.Enums;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum StructuralClass
{
    S1,
    S2,
    S3,
    S4,
    S5,
    S6
}

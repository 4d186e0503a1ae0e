/*
 * States which faces of a cross-section are exposed to drying, the input to
 * IConcreteSection.Get_h0, with descriptions naming the sides.
 */
using System.ComponentModel;
using BeamEC2.Utilities.Helpers;

namespace BeamEC2.Core.Domain.Geometry.CrossSection;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum DryingExposed
{
    [Description("All four sides")]
    FourSided,
    [Description("Two sides (Upper and Lower)")]
    TwoSided,
    [Description("One side (Upper)")]
    UpperSide,
    [Description("One side (Lower)")]
    LowerSide,
}

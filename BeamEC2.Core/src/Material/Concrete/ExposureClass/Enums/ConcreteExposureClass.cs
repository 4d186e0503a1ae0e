/*
 * Exposure classes X0, XC1–XC4, XD1–XD3 and XS1–XS3, each described by its environment. The class
 * goes to INationalAnnex.c_min_dur and w_max together with the exposure class input parameters.
 */
using System.ComponentModel;
using BeamEC2.Utilities.Helpers;

namespace BeamEC2.Core.Material.Concrete.ExposureClass.Enums;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum ConcreteExposureClass
{
    [Description("X0, Very dry")]
    X0,

    [Description("XC1, Dry or permanently wet")]
    XC1,

    [Description("XC2, Wet, rarely dry")]
    XC2,

    [Description("XC3, Moderate humidity")]
    XC3,

    [Description("XC4, Cyclic wet and dry")]
    XC4,

    [Description("XD1, Moderate humidity")]
    XD1,

    [Description("XD2, Wet, rarely dry")]
    XD2,

    [Description("XD3, Cyclic wet and dry")]
    XD3,

    [Description("XS1, Exposed to airborne salt but not in direct contact with sea water")]
    XS1,

    [Description("XS2, Permanently submerged")]
    XS2,

    [Description("XS3, Tidal, splash and spray zones")]
    XS3
}

/*
 * Three security classes, each described with its gamma factor, turned into a factor by
 * INationalAnnex.GetSecurityClassFactor.
 */
using System.ComponentModel;
using BeamEC2.Utilities.Helpers;

namespace BeamEC2.Core.Design;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum SecurityClass
{
    [Description("1, gamma=0.83")]
    One,

    [Description("2, gamma=0.91")]
    Two,

    [Description("3, gamma=1.00")]
    Three
}

/*
 * Cement classes slow, normal and rapid, each described with its one-letter code.
 */
using System.ComponentModel;
using BeamEC2.Utilities.Helpers;

namespace BeamEC2.Core.Material.Concrete.CreepShrinkage;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum CementClass
{
    [Description("S - Slow")]
    Slow,
    [Description("N - Normal")]
    Normal,
    [Description("R - Rapid")]
    Rapid
}

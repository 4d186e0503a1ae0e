/*
 * How long a load case acts: permanent, variable free action or variable fixed action, each with a
 * display description.
 */
using System.ComponentModel;
using BeamEC2.Utilities.Helpers;

namespace BeamEC2.Core.Domain.Enums;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum LoadCaseDuration
{
    [Description("Permanent")]
    Permanent,

    [Description("Variable, Free Action")]
    VariableFree,

    [Description("Variable, Fixed Action")]
    VariableBound
}

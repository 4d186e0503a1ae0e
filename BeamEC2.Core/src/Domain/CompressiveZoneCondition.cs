/*
 * Two limits on the compressive zone depth ratio x/d, 0.45 and 0.617, as given in the
 * descriptions.
 */
using System.ComponentModel;
using BeamEC2.Utilities.Helpers;

namespace BeamEC2.Core.Domain;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum CompressiveZoneCondition
{
    [Description("x/d ≤ 0.45")]
    _045,

    [Description("x/d ≤ 0.617")]
    _0617,
}

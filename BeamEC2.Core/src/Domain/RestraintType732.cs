/*
 * Two restraint kinds, end and edge restraint, each with a display description.
 */
using System.ComponentModel;
using BeamEC2.Utilities.Helpers;

namespace BeamEC2.Core.Domain;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum RestraintType732
{
    [Description("End Restraint")]
    EndRestraint,

    [Description("Edge Restraint")]
    EdgeRestraint,
}

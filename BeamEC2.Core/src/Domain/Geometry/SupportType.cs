/*
 * Support conditions: simple, fixed, hinge, free or spring, each with a Description attribute
 * giving its display text.
 */
using System.ComponentModel;

namespace BeamEC2.Core.Domain.Geometry;

#pragma warning disable CS1591
public enum SupportType
{
    [Description("Simple")]
    Simple,

    [Description("Fixed")]
    Fixed,

    [Description("Hinge")]
    Hinge,

    [Description("Free")]
    Free,

    [Description("Spring")]
    Spring
}
#pragma warning restore CS1591

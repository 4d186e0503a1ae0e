/*
 * Load case categories for live, snow, wind and accidental loads, each with a display description.
 */
using System.ComponentModel;
using BeamEC2.Utilities.Helpers;

namespace BeamEC2.Core.Domain.Enums;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum LoadCaseType
{
    [Description("Live load, cat. A")]
    Liveload_A,

    [Description("Live load, cat. B")]
    Liveload_B,

    [Description("Live load, cat. C")]
    Liveload_C,

    [Description("Live load, cat. D")]
    Liveload_D,

    [Description("Live load, cat. E")]
    Liveload_E,

    [Description("Live load, cat. F")]
    Liveload_F,

    [Description("Live load, cat. G")]
    Liveload_G,

    [Description("Live load, cat. H")]
    Liveload_H,

    /// <summary>
    /// The three snow members are bands of the characteristic snow load sₖ: 3.0 and above, from 2.0
    /// to below 3.0, and from 1.0 to below 2.0 kN/m².
    /// </summary>
    [Description("Snow load, sₖ ≥ 3.0 kN/m²")]
    Snowload_over3,

    [Description("Snow load, 2.0 ≤ sₖ < 3.0 kN/m²")]
    Snowload_under3,

    [Description("Snow load, 1.0 ≤ sₖ < 2.0 kN/m²")]
    Snowload_under2,

    [Description("Wind load")]
    Windload,

    [Description("Accidental load")]
    AccidentalLoad,

    /// <summary>
    /// According to its description, Custom leaves the ψ factors to be entered in the load
    /// combinations instead of being taken from a category.
    /// </summary>
    [Description("Custom (ψ in Load Combinations)")]
    Custom
}

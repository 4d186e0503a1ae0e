/*
 * Two-valued choice, described as Korrosionskänslig and Föga Korrosionskänslig, that
 * IExposureClassRule.GetMaximumCrackWidth takes together with the life class.
 */
using System.ComponentModel;
using BeamEC2.Utilities.Helpers;

namespace BeamEC2.Core.Material.Concrete.ExposureClass.Enums;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum Korrosionskanslig
{
    [Description("Korrosionskänslig")]
    Kanslig,
    [Description("Föga Korrosionskänslig")]
    FogaKanslig
}

/*
 * Clinker share of at least or less than 80 %, an input to IExposureClassRule.c_min_dur.
 */
using System.ComponentModel;
using BeamEC2.Utilities.Helpers;

namespace BeamEC2.Core.Material.Concrete.ExposureClass.Enums
{
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum PCKlinker
    {
        [Description("At least 80%")]
        Atleast80,
        [Description("Less than 80%")]
        LessThan80
    }
}

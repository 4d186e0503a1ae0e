/*
 * Two enums list concrete climate reference classes. Each member carries a Description text, and
 * each enum is bound to EnumDescriptionTypeConverter for type conversion.
 */
using BeamEC2.Utilities.Helpers;
using System.ComponentModel;

namespace BeamEC2.Model.CO2
{
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum BoverketsKlimatdatabas
    {
        /// <summary>
        /// The explicit 0 makes the next two members 1 and 2 by implicit numbering, so inserting a
        /// member here shifts Custom's value.
        /// </summary>
        [Description("Fabriksbetong, husbyggnad")]
        FabriksbetongHusbyggnad = 0,
        [Description("Fabriksbetong, husbyggnad klimatförbättrad")]
        FabriksbetongHusbyggnadKlimatforbattrad,

        [Description("Projektspecifikt värde")]
        Custom
    }

    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum Lavkarbonklasse
    {
        /// <summary>
        /// Each value equals the number in its label, for example Lavkarbon30 = 30. The reference
        /// class is 0 and Custom is 100.
        /// </summary>
        [Description("Bransjereferanse 2022")]
        Bransjereferanse = 0,
        [Description("Lavkarbon 10")]
        Lavkarbon10 = 10,
        [Description("Lavkarbon 20")]
        Lavkarbon20 = 20,
        [Description("Lavkarbon 30")]
        Lavkarbon30 = 30,
        [Description("Lavkarbon 40")]
        Lavkarbon40 = 40,
        [Description("Lavkarbon 50")]
        Lavkarbon50 = 50,
        [Description("Lavkarbon 60")]
        Lavkarbon60 = 60,
        [Description("Lavkarbon 70")]
        Lavkarbon70 = 70,
        [Description("Lavkarbon 80")]
        Lavkarbon80 = 80,
        [Description("Lavkarbon 90")]
        Lavkarbon90 = 90,
        [Description("Custom")]
        Custom = 100,
    }
}

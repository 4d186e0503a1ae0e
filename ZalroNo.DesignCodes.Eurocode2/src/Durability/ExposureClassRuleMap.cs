/*
 * Looks up the rule object for an exposure class in a fixed table that is built once. Each of the
 * eleven listed classes maps to a single shared instance, so every caller for a class gets the
 * same rule object.
 */
using ZalroNo.DesignCodes.Eurocode2.Durability.ExposureClassRules;

namespace ZalroNo.DesignCodes.Eurocode2.Durability;

public static class ExposureClassRuleMap
{
    private static readonly Dictionary<ExposureClass, IExposureClassRule> Rules = new()
    {
        [ExposureClass.X0]  = new ExposureClassX0Rule(),
        [ExposureClass.XC1] = new ExposureClassXC1Rule(),
        [ExposureClass.XC2] = new ExposureClassXC2Rule(),
        [ExposureClass.XC3] = new ExposureClassXC3Rule(),
        [ExposureClass.XC4] = new ExposureClassXC4Rule(),
        [ExposureClass.XD1] = new ExposureClassXD1Rule(),
        [ExposureClass.XD2] = new ExposureClassXD2Rule(),
        [ExposureClass.XD3] = new ExposureClassXD3Rule(),
        [ExposureClass.XS1] = new ExposureClassXS1Rule(),
        [ExposureClass.XS2] = new ExposureClassXS2Rule(),
        [ExposureClass.XS3] = new ExposureClassXS3Rule(),
    };

    /// <summary>
    /// The indexer throws KeyNotFoundException for any ExposureClass value that is not in the
    /// table.
    /// </summary>
    public static IExposureClassRule GetRule(ExposureClass ec) => Rules[ec];
}

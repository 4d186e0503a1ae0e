/*
 * Maps each SafetyClass to a numeric factor, a short label and a description, using switch
 * expressions. SC3 gives a factor of 1.0, and SC1 and SC2 give smaller ones. No switch has a
 * default arm, so an unlisted value throws SwitchExpressionException.
 */
namespace ZalroNo.Section.DesignCodes.Common;

public static class SafetyClassExtensions
{
    public static double GetFactor(this SafetyClass safetyClass) =>
        safetyClass switch
        {
            SafetyClass.SC1 => 0.83,
            SafetyClass.SC2 => 0.91,
            SafetyClass.SC3 => 1.0
        };

    public static string GetShortName(this SafetyClass safetyClass) =>
        safetyClass switch
        {
            SafetyClass.SC1 => "SK 1",
            SafetyClass.SC2 => "SK 2",
            SafetyClass.SC3 => "SK 3"
        };

    public static string GetDescription(this SafetyClass safetyClass) =>
        safetyClass switch
        {
            SafetyClass.SC1 => "SK 1 - Low consequence of failure",
            SafetyClass.SC2 => "SK 2 - Normal consequence of failure",
            SafetyClass.SC3 => "SK 3 - High consequence of failure"
        };
}

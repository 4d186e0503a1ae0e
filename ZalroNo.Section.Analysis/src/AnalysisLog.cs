/*
 * Writes the section analysis's warnings and errors as structured Serilog events, all under
 * ConcreteSection's source context.
 */
using Serilog;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// Log entries of the section analysis: failed constructions, solves that did not converge and errors.
/// </summary>
internal static class AnalysisLog
{
    /// <summary>
    /// Evaluated on every call, so each entry uses whatever global logger is configured at that
    /// moment.
    /// </summary>
    private static ILogger Logger => Log.ForContext(typeof(ConcreteSection));

    public static void ConstructionError(string message, Exception exception, string sectionType) =>
        Logger.Error(exception, "Construction of {SectionType} failed: {Message}", sectionType, message);

    /// <summary>
    /// Omitted residual or bracket bounds still appear in the message, rendered as null.
    /// </summary>
    public static void NonConvergence(string operation, double? residual = null, double? lower = null, double? upper = null) =>
        Logger.Warning("{Operation} did not converge (residual {Residual}, bracket {Lower} to {Upper})",
            operation, residual, lower, upper);

    public static void Error(string message, Exception? complication, double? depthOfNeutralAxis, double? axialForceOfInterest) =>
        Logger.Error(complication, "{Message} (neutral axis depth {DepthOfNeutralAxis} m, axial force {AxialForceOfInterest} N)",
            message, depthOfNeutralAxis, axialForceOfInterest);
}

namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

/// <summary>
///     Wording for the <see cref="UlsFailureResolution" /> outcomes, held in one
///     place so they are read together.
/// </summary>
/// <remarks>
///     Callers branch on the outcome, not on this text.
/// </remarks>
internal static class UlsFailureStateCopy
{
    /// <summary>
    /// The two pure-axial wordings differ by approach, a load ray or an increasing moment, but
    /// share one cause: zero moment gives no bending azimuth.
    /// </summary>
    public const string NoAzimuthOnLoadRay =
        "Pure axial load has no bending azimuth, so there is no failure state on a load ray";

    public const string NoAzimuthToIncrease =
        "Pure axial load has no bending azimuth, so there is no moment direction to increase to failure";

    public const string RayMissedSurface =
        "Load ray missed the interaction surface";

    public const string RayMissedCurve =
        "Load ray missed the interaction curve";

    public const string AxialForceNotHeldInEveryDirection =
        "The section cannot hold the applied axial force in every bending direction";

    public const string NoAxialCapacityToMeasureAgainst =
        "The section has no axial capacity to measure the applied axial force against";

    /// <summary>
    /// The detail follows the fixed prefix, so it should read as a reason on its own.
    /// </summary>
    public static string InteractionDiagramUnavailable(string detail)
    {
        return $"Interaction diagram unavailable: {detail}";
    }

    /// <summary>
    /// Reports a curve with fewer than two points, which gives no segment for a load ray to cross;
    /// a count of 1 reads "Interaction curve has 1 point(s); need at least 2".
    /// </summary>
    public static string InteractionCurveTooShort(int pointCount)
    {
        return $"Interaction curve has {pointCount} point(s); need at least 2";
    }

    public static string NoMomentCapacityAtAxial(string detail)
    {
        return $"No moment capacity at the applied axial force: {detail}";
    }

    public static string AxialCapacityUnavailable(string detail)
    {
        return $"Axial capacity unavailable: {detail}";
    }
}

/// <summary>
///     Where a load sits against the section's resistance, settled to a verdict, or the reason
///     there is nothing to resolve.
/// </summary>
public abstract record UlsFailureResolution
{
    /// <summary>
    ///     The section's resistance settles the load as a failure state.
    /// </summary>
    public sealed record Resolved(UlsFailureState State) : UlsFailureResolution;

    /// <summary>
    ///     Resolution is meaningless or impossible, for the given reason.
    /// </summary>
    public sealed record Unresolved(string Reason) : UlsFailureResolution;
}

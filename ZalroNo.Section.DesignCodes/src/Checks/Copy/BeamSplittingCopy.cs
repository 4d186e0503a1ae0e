namespace ZalroNo.Section.DesignCodes.Checks.Copy;

/// <summary>
/// Prose for the splitting order. The check is binary, so none of
/// these sentences is a shortfall.
/// </summary>
internal static class BeamSplittingCopy
{
    /// <summary>The class's name as the results group, the deriver and the style guide share it.</summary>
    public const string Name = "Splitting at release";

    /// <summary>The provisions at release, the model-code edition.</summary>
    public const string Clause = "fib Model Code 2010 §7.13.6.5.4";

    /// <summary>φ_n, the strand's nominal diameter.</summary>
    public const string Diameter = "nominal strand diameter";

    /// <summary>e_n, the strand's centres measured across.</summary>
    public const string CentreSpacing = "strand centre spacing";

    /// <summary>What the clear spacing is measured against.</summary>
    public const string MinimumSpacing = "Minimum clear spacing in Table 7.13-10";

    /// <summary>The spacing between neighbours, clear of both circles.</summary>
    public const string ClearSpacing = "Clear spacing to the nearest strand";

    /// <summary>The cover read off the diagonal when no grade matches exactly.</summary>
    public const string InterpolatedCover = "Minimum cover from Table 7.13-10 by linear interpolation";

    /// <summary>The table's right-hand column.</summary>
    public const string IsolatedCover = "Minimum cover for an isolated strand from Table 7.13-10";

    /// <summary>
    /// Table 7.13-10 is read by concrete strength, so for a strength outside its grades neither
    /// spacing nor cover has a limit to compare against.
    /// </summary>
    public const string OutsideConcreteGrades =
        "Table 7.13-10 gives no splitting limits for this concrete strength.";

    /// <summary>
    /// Closes with the same consequence as SpacingBelowTable, so a cover failure and a spacing
    /// failure read alike.
    /// </summary>
    public const string CoverBelowTable =
        "The strand cover falls below Table 7.13-10. Splitting reinforcement is needed.";

    /// <summary>The strand a cover measurement is taken at.</summary>
    public static string MeasureCover(double x_mm, double y_mm) => FormattableString.Invariant(
        $"Clear cover to the strand at ({x_mm:0.###}, {y_mm:0.###}) mm");

    /// <summary>The working a derivation shows when the clear spacing falls below its limit.</summary>
    public static string SpacingBelowTable(double spacing_mm, double minimum_mm) =>
        FormattableString.Invariant(
            $"The clear strand spacing of {spacing_mm:G10} mm falls below the {minimum_mm:G10} mm limit in Table 7.13-10. Splitting reinforcement is needed.");
}
